/*
 * Plays, stops and tunes named sounds from two lists. FMOD entries each have one persistent event
 * instance, created in Awake, stopped on disable and released on destroy; older entries play
 * through a Unity AudioSource. Each public method looks up the name with Array.Find, which takes
 * the first entry with that name, and logs a warning and returns when none matches. The overwrite
 * flag is checked against the persistent instance or the source: playback goes ahead when it is
 * stopped, or when it is playing and overwrite is true. One-shot methods fire separate instances
 * from the same event path, so they never change that checked state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Ageless;
using FMOD;
using FMOD.Studio;
using FMODUnity;

public class AudioManager : MonoBehaviour
{

    /// <summary>
    /// Only the first AudioManager to wake sets this; later ones leave it pointing at the first.
    /// </summary>
    public static AudioManager instance;

    // OLD but working sound
    public Sound[] sounds;

    // FMOD sound
    public FMODSound[] fmodSounds;

    void Awake(){
        // NOTE: Cannot DontDestroyOnLoad audiomanager or the FMOD sounds will overlap
        if(instance == null) instance = this;

        foreach(FMODSound s in fmodSounds){
            // One instance per entry is reused by Play, PlayPitch, the parameter methods, Stop and
            // StopFade.
            s.fmodSoundEvent = RuntimeManager.CreateInstance(s.eventPath);
        }
    }

    void OnDisable(){
        // NOTE: When the audiomanager is disabled terminate all of the sound effects. Else, there will be overlapping sound issue.
        foreach(FMODSound s in fmodSounds){
            s.fmodSoundEvent.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        }
    }

    void OnDestroy(){
        foreach(FMODSound s in fmodSounds){
            // After release the persistent instances can no longer be started or stopped.
            s.fmodSoundEvent.release();
        }
    }

    // FMOD PLAYBACK

    public void Play(string name, bool overwrite) {
        FMODSound s = Array.Find(fmodSounds, fmodSounds => fmodSounds.name == name);

        if (s == null){
            Debug.LogWarning("Sound: " + name + " not found");
            return;
        }

        PLAYBACK_STATE playbackState;
        s.fmodSoundEvent.getPlaybackState(out playbackState);

        // Calling start on an instance that is already playing restarts it from the beginning, so
        // overwrite true restarts the sound rather than layering it.
        if((playbackState != PLAYBACK_STATE.STOPPED && overwrite) || playbackState == PLAYBACK_STATE.STOPPED) s.fmodSoundEvent.start();

    }

    public void PlayOneShot(string name, bool overwrite) {
        FMODSound s = Array.Find(fmodSounds, fmodSounds => fmodSounds.name == name);

        if (s == null){
            Debug.LogWarning("Sound: " + name + " not found");
            return;
        }

        PLAYBACK_STATE playbackState;
        s.fmodSoundEvent.getPlaybackState(out playbackState);

        // RuntimeManager.PlayOneShot creates, starts and releases its own instance. The check
        // above only looks at the persistent instance, which stays stopped unless Play or a
        // similar method has started it.
        if((playbackState != PLAYBACK_STATE.STOPPED && overwrite) || playbackState == PLAYBACK_STATE.STOPPED) RuntimeManager.PlayOneShot(s.eventPath);

    }

    /// <summary>
    /// A call with only name and overwrite binds to the two-parameter overload. This one plays at
    /// the given world position, which is the origin by default.
    /// </summary>
    public void PlayOneShot(string name, bool overwrite, Vector3 vector3 = new Vector3()) {
        FMODSound s = Array.Find(fmodSounds, fmodSounds => fmodSounds.name == name);

        if (s == null){
            Debug.LogWarning("Sound: " + name + " not found");
            return;
        }

        PLAYBACK_STATE playbackState;
        s.fmodSoundEvent.getPlaybackState(out playbackState);

        if((playbackState != PLAYBACK_STATE.STOPPED && overwrite) || playbackState == PLAYBACK_STATE.STOPPED) RuntimeManager.PlayOneShot(s.eventPath, vector3);

    }

    public void PlayOneShotAttached(string name, bool overwrite, GameObject attachedGO) {
        FMODSound s = Array.Find(fmodSounds, fmodSounds => fmodSounds.name == name);

        if (s == null){
            Debug.LogWarning("Sound: " + name + " not found");
            return;
        }

        PLAYBACK_STATE playbackState;
        s.fmodSoundEvent.getPlaybackState(out playbackState);
        
        // The one-shot follows attachedGO's position while it plays.
        if((playbackState != PLAYBACK_STATE.STOPPED && overwrite) || playbackState == PLAYBACK_STATE.STOPPED) RuntimeManager.PlayOneShotAttached(s.eventPath,attachedGO);

    }

    public void PlayPitch(string name, bool overwrite, float pitch){
        FMODSound s = Array.Find(fmodSounds, fmodSounds => fmodSounds.name == name);
        if (s == null){
            Debug.LogWarning("FMOD Sound: " + name + " not found");
            return;
        }
        // The pitch stays set on the persistent instance and also applies to later Play calls.
        s.fmodSoundEvent.setPitch(pitch);
        PLAYBACK_STATE playbackState;
        s.fmodSoundEvent.getPlaybackState(out playbackState);
        if((playbackState != PLAYBACK_STATE.STOPPED && overwrite) || playbackState == PLAYBACK_STATE.STOPPED) s.fmodSoundEvent.start();
    }

    public void ParameterPlay(string name, bool overwrite, Dictionary<string,float> parameter){
        FMODSound s = Array.Find(fmodSounds, fmodSounds => fmodSounds.name == name);
        if (s == null){
            Debug.LogWarning("FMOD Sound: " + name + " not found");
            return;
        }
        foreach(KeyValuePair<string,float> p in parameter){
            // Parameters are set through FMODSound, whose code is not shown. For one-shot calls
            // they are set on the one-shot event itself.
            s.SetParameter(p.Key, p.Value);
        }
        PLAYBACK_STATE playbackState;
        s.fmodSoundEvent.getPlaybackState(out playbackState);
        if((playbackState != PLAYBACK_STATE.STOPPED && overwrite) || playbackState == PLAYBACK_STATE.STOPPED) s.fmodSoundEvent.start();
        
    }

    public void ParameterPlayPitch(string name, bool overwrite, float pitch, Dictionary<string,float> parameter){
        FMODSound s = Array.Find(fmodSounds, fmodSounds => fmodSounds.name == name);
        if (s == null){
            Debug.LogWarning("FMOD Sound: " + name + " not found");
            return;
        }
        foreach(KeyValuePair<string,float> p in parameter){
            s.SetParameter(p.Key, p.Value);
        }
        // Pitch, like the parameters, stays on the persistent instance for later plays.
        s.fmodSoundEvent.setPitch(pitch);

        PLAYBACK_STATE playbackState;
        s.fmodSoundEvent.getPlaybackState(out playbackState);
        if((playbackState != PLAYBACK_STATE.STOPPED && overwrite) || playbackState == PLAYBACK_STATE.STOPPED) s.fmodSoundEvent.start();
    }

    public void ParameterPlayOneShot(string name, bool overwrite, Dictionary<string,float> parameter, Vector3 vector3 = new Vector3()){
        FMODSound s = Array.Find(fmodSounds,fmodSounds => fmodSounds.name == name);
        if(s == null){
            Debug.LogWarning("Sound: " + name + " not found");
            return;
        }
        // A fresh instance lets this call's parameter values differ from the persistent instance
        // and from other overlapping one-shots.
        EventInstance oneShot = RuntimeManager.CreateInstance(s.eventPath);
        foreach(KeyValuePair<string,float> p in parameter){
            oneShot.setParameterValue(p.Key,p.Value);
        }
        PLAYBACK_STATE playbackState;
        s.fmodSoundEvent.getPlaybackState(out playbackState);
        if((playbackState != PLAYBACK_STATE.STOPPED && overwrite) || playbackState == PLAYBACK_STATE.STOPPED){
            // The position is set only when the instance is actually going to start.
            oneShot.set3DAttributes(RuntimeUtils.To3DAttributes(vector3));
            oneShot.start();
        }
        // Releasing right after start lets the instance play to its end and then free itself; if
        // it was never started, it is freed now.
        oneShot.release();
    }

    public void ParameterPlayOneShotAttached(string name, bool overwrite, GameObject attachedGO, Dictionary<string,float> parameter){
        FMODSound s = Array.Find(fmodSounds,fmodSounds => fmodSounds.name == name);
        if(s == null){
            Debug.LogWarning("Sound: " + name + " not found");
            return;
        }
        EventInstance oneShot = RuntimeManager.CreateInstance(s.eventPath);
        foreach(KeyValuePair<string,float> p in parameter){
            oneShot.setParameterValue(p.Key, p.Value);
        }
        PLAYBACK_STATE playbackState;
        s.fmodSoundEvent.getPlaybackState(out playbackState);
        if((playbackState != PLAYBACK_STATE.STOPPED && overwrite) || playbackState == PLAYBACK_STATE.STOPPED){
            // The instance follows attachedGO's transform, and also its Rigidbody2D when it has
            // one.
            RuntimeManager.AttachInstanceToGameObject(oneShot, attachedGO.transform, attachedGO.GetComponent<Rigidbody2D>());
            oneShot.start();
        }
        oneShot.release();
    }

    public void Stop(string name){
        FMODSound s = Array.Find(fmodSounds, fmodSounds => fmodSounds.name == name);
        if (s == null){
            Debug.LogWarning("FMOD Sound: " + name + " not found");
            return;
        }
        // IMMEDIATE cuts the sound at once, whereas StopFade below uses ALLOWFADEOUT so that fades
        // authored on the event finish first.
        s.fmodSoundEvent.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
    }

    public void StopFade(string name){
        FMODSound s = Array.Find(fmodSounds, fmodSounds => fmodSounds.name == name);
        if (s == null){
            Debug.LogWarning("FMOD Sound: " + name + " not found");
            return;
        }
        s.fmodSoundEvent.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
    }

    // OLD PLAYBACK SYSTEM
    public void OldPlay(string name, bool overwrite) {
        Sound s = Array.Find(sounds, sound => sound.name == name);
        if (s == null){
            Debug.LogWarning("Sound: " + name + " not found");
            return;
        }

        // Random.Range with floats picks a pitch between pitchMin and pitchMax inclusive, and the
        // pitch stays on the source afterwards.
        if (s.randomPitch) s.source.pitch = UnityEngine.Random.Range(s.pitchMin, s.pitchMax);
        // AudioSource.Play restarts the source's clip when it is already playing.
        if ((s.source.isPlaying && overwrite) || !s.source.isPlaying) s.source.Play();
    }

    public void OldPlayOneShot(string name, bool overwrite)
    {
        Sound s = Array.Find(sounds, sound => sound.name == name);
        if (s == null)
        {
            Debug.LogWarning("Sound: " + name + " not found");
            return;
        }

        if (s.randomPitch) s.source.pitch = UnityEngine.Random.Range(s.pitchMin, s.pitchMax);
        // PlayOneShot layers s.clip, scaled by s.volume, on top of whatever the source is playing
        // without interrupting it.
        if ((s.source.isPlaying && overwrite) || !s.source.isPlaying) s.source.PlayOneShot(s.clip, s.volume);
    }

    public void OldPlayPitch(string name, bool overwrite,float pitch){
        Sound s = Array.Find(sounds, sound => sound.name == name);
        if (s == null)
        {
            Debug.LogWarning("Sound: " + name + " not found");
            return;
        }

        // This pitch stays on the source for later OldPlay calls unless randomPitch overrides it.
        s.source.pitch = pitch;
        if ((s.source.isPlaying && overwrite) || !s.source.isPlaying) s.source.Play();
    }


    public void OldStop(string name){
        Sound s = Array.Find(sounds, sound => sound.name == name);
        if (s == null){
            Debug.LogWarning("Sound: " + name + " not found");
            return;
        }
        s.source.Stop();
    }



}
