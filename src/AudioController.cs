/*
 * Applies the player's volume and mute settings to four FMOD buses and stores them as a binary
 * file. Start resolves the buses from their path strings, loads the saved AudioData or builds
 * defaults, then pushes the values to the buses, and each scene load pushes them again. A settings
 * screen can call the parameterised AlterSoundVolume to replace and apply every value at once, and
 * SaveAudioData to write them; applying alone does not save.
 */
using System;
using FMODUnity;
using FMOD;
using FMOD.Studio;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

public class AudioController : MonoBehaviour{
    /// <summary>
    /// The class is serializable so the binary serializer can write it. Volumes go straight to
    /// Bus.setVolume, where 1 is the bus's full level.
    /// </summary>
    [Serializable]
    public class AudioData{
        public float masterVol, musicVol, sfxVol,dialogueVol;
        public bool masterMute, musicMute, sfxMute,dialogueMute;
        public bool muteWhenTabbed;

        public AudioData(float _masterVol, float _musicVol, float _sfxVol,float _dialogueVol,
            bool _masterMute,bool _musicMute,bool _sfxMute,bool _dialogueMute, bool _muteWhenTabbed){

            masterVol = _masterVol;
            musicVol = _musicVol;
            sfxVol = _sfxVol;
            dialogueVol = _dialogueVol;

            masterMute = _masterMute;
            musicMute = _musicMute;
            sfxMute = _sfxMute;
            dialogueMute = _dialogueMute;
            muteWhenTabbed = _muteWhenTabbed;
        }
    }

    public AudioData audioData;

    [SerializeField] bool isMuteAllEvents;

    public Bus masterBus;
    public Bus musicBus;
    public Bus sfxBus;
    public Bus dialogueBus;

    /// <summary>
    /// In FMOD Studio the master bus has the root path bus:/.
    /// </summary>
    [SerializeField] string masterBusString = "bus:/";
    [SerializeField] string musicBusString = "bus:/MUSIC TRACKS";
    [SerializeField] string sfxBusString = "bus:/SFX";
    [SerializeField] string dialogueBusString = "bus:/DIALOGUE";

	void Start(){
        InitAudioProperties();
	}

	void Update(){
        
	}

    void OnEnable(){
        
    }

    void OnApplicationFocus(bool focus){
        
    }

    void OnLevelWasLoaded(int level){
        AlterSoundVolume();
    }

    void InitAudioProperties(){

        float volume = 1f;
        float finalVolume = 1f;

        masterBus = RuntimeManager.GetBus(masterBusString);
        musicBus = RuntimeManager.GetBus(musicBusString);
        sfxBus = RuntimeManager.GetBus(sfxBusString);
        dialogueBus = RuntimeManager.GetBus(dialogueBusString);

        // A null result means no saved settings were read.
        audioData = LoadAudioData();

        if(audioData == null){
            // With no saved file, the master bus keeps its current volume, the other buses are set
            // to 1, everything is unmuted, and muteWhenTabbed is turned on.
            masterBus.getVolume(out volume, out finalVolume);
            audioData = new AudioData(volume, 1, 1, 1, false, false, false, false,true);
        }

        AlterSoundVolume();
    }

    // overload
    public void AlterSoundVolume(float _masterVol, float _musicVol, float _sfxVol, float _dialogueVol,
        bool _masterMute, bool _musicMute, bool _sfxMute, bool _dialogueMute,bool _muteTab){
        
        // Every field is replaced before the values are pushed, so callers pass the full set,
        // including unchanged values.
        audioData.masterVol = _masterVol;
        audioData.musicVol = _musicVol;
        audioData.sfxVol = _sfxVol;
        audioData.dialogueVol = _dialogueVol;

        audioData.masterMute = _masterMute;
        audioData.musicMute = _musicMute;
        audioData.sfxMute = _sfxMute;
        audioData.dialogueMute = _dialogueMute;
            
        audioData.muteWhenTabbed = _muteTab;

        AlterSoundVolume();

    }

	/// <summary>
	/// InitAudioProperties must have run first, since this reads audioData and the resolved buses.
	/// </summary>
	public void AlterSoundVolume(){

        masterBus.setVolume(audioData.masterVol);
        musicBus.setVolume(audioData.musicVol);
        sfxBus.setVolume(audioData.sfxVol);
        dialogueBus.setVolume(audioData.dialogueVol);


        masterBus.setMute(audioData.masterMute);
        musicBus.setMute(audioData.musicMute);
        sfxBus.setMute(audioData.sfxMute);
        dialogueBus.setMute(audioData.dialogueMute);
	}

    public AudioData LoadAudioData() {

        // The file sits in a subfolder named a, which SaveAudioData creates under
        // Application.persistentDataPath before writing.
        string path = "a" + System.IO.Path.DirectorySeparatorChar;
        AudioData data = Ageless.DataProcessing.DeserializeBinary<AudioData>(path + "dat.age");
        return data;
    }

    public void SaveAudioData() {

        print("SaveAudioData");

        string path = "a" + System.IO.Path.DirectorySeparatorChar;


        if (!System.IO.Directory.Exists(System.IO.Path.Combine(Application.persistentDataPath, path))) System.IO.Directory.CreateDirectory(System.IO.Path.Combine(Application.persistentDataPath, path));
        // Writes the current audioData as last set by InitAudioProperties or the parameterised
        // AlterSoundVolume.
        Ageless.DataProcessing.SerializeBinary(path + "dat.age", audioData);
    }

}
