/*
 * Asset mapping each character name to FMOD voice events grouped by emotion. FindCharacterIndex
 * finds a character by name, and FindEmotionIndex uses that index to return the first group that
 * lists an emotion; both return -1 when nothing matches.
 */
using System;
using UnityEngine;


[CreateAssetMenu(fileName = "DialogueVoices ", menuName = "Ageless/DialogueVoicesSO")]
public class DialogueVoices : ScriptableObject
{
    public CharacterVoices[] characterVoices;

    public int FindCharacterIndex(string characterName)
    {
        return Array.FindIndex(characterVoices, cv => cv.name == characterName);
    }

    public int FindEmotionIndex(int index, string emotionName)
	{
        // The index must be valid, so a -1 from FindCharacterIndex must be checked before calling
        // this.
        return Array.FindIndex(characterVoices[index].emotionVoices, e => Array.Exists(e.emotions, em => em == emotionName));
    }
}

[Serializable]
public class CharacterVoices
{
    public String name;
    public EmotionVoices[] emotionVoices;
}

[Serializable]
public class EmotionVoices
{
    [FMODUnity.EventRef]
    public string eventPath;
    public FMOD.Studio.EventInstance sound;
    public string[] emotions;
}
