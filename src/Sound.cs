using UnityEngine;

/// <summary>
/// A named AudioSource sound, played by the Old* methods of the audio managers.
/// </summary>
[System.Serializable]
public class Sound
{
    public string name;
    public AudioSource source;
    public AudioClip clip;
    public float volume = 1f;
    public bool randomPitch;
    public float pitchMin;
    public float pitchMax;
}
