/*
 * Serializable pairing of a label and an FMOD event path with its live EventInstance, whose named
 * parameters SetParameter writes.
 */
using UnityEngine;
using FMODUnity;
using FMOD.Studio;

[System.Serializable]
public class FMODSound
{
    public string name;

    [EventRef]
    public string eventPath;

    public EventInstance fmodSoundEvent;

    public void SetParameter(string name, float value)
    {
        ParameterInstance parameter;
        fmodSoundEvent.getParameter(name, out parameter);
        parameter.setValue(value);
    }
}
