/*
 * Plays, stops and pauses named FMOD Studio events held in fmodSounds, and also keeps an older
 * path that drives Unity AudioSources held in sounds. Start creates one event instance per FMOD
 * entry. Every play and stop call finds its entry by name with Array.Find, and OnDisable then
 * OnDestroy stop and release those instances. Update watches GameManager.instance.isTimeFrozen: it
 * pauses every FMOD instance when time freezes and resumes them when it thaws, unless
 * isPlayOnTimeFrozen is set. The legacy AudioSources are not paused by this.
 */
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// For SFX temporary, BGM eternal
/// </summary>
public class AudioManagerActor : MonoBehaviour {

    /// <summary>
    /// Legacy AudioSource entries, used only by the Old methods; a name lookup returns the first
    /// matching entry.
    /// </summary>
    public Sound[] sounds;
    /// <summary>
    /// FMOD entries; each entry's fmodSoundEvent is assigned in Start, and a name lookup returns
    /// the first match, so a duplicate name is never reached.
    /// </summary>
    public FMODSound[] fmodSounds;
    /// <summary>
    /// Cached in Awake, so entries added to fmodSounds afterwards are neither paused nor resumed by
    /// Update.
    /// </summary>
    private int fmodSoundsLength;

    /// <summary>
    /// When true, Update skips the freeze handling entirely and FMOD events keep playing while time
    /// is frozen.
    /// </summary>
    [SerializeField]
    private bool isPlayOnTimeFrozen;
    /// <summary>
    /// Freeze state that Update last acted on, so pausing and resuming each run once per transition
    /// rather than every frame.
    /// </summary>
    [SerializeField]
    private bool wasTimeFrozen;
    
    void Awake()
    {
        fmodSoundsLength = fmodSounds.Length;
    }

    private void Update()
    {
        if (!isPlayOnTimeFrozen)
        {
            // Edge from thawed to frozen: pause every instance once.
            if (GameManager.instance.isTimeFrozen && !wasTimeFrozen)
            {
                wasTimeFrozen = true;
                for (int i = 0; i < fmodSoundsLength; i++)
                {
                    fmodSounds[i].fmodSoundEvent.setPaused(true);
                }
            }

            else if (!GameManager.instance.isTimeFrozen && wasTimeFrozen)
            {
                // Edge from frozen to thawed: any instance found paused is resumed, whatever
                // paused it.
                wasTimeFrozen = false;
                bool isPaused;
                for (int i = 0; i < fmodSoundsLength; i++)
                {
                    fmodSounds[i].fmodSoundEvent.getPaused(out isPaused);
                    if (isPaused)
                    {
                        fmodSounds[i].fmodSoundEvent.setPaused(false);
                    }
                }
            }
        }
    }

    private void Start()
    {
        foreach (FMODSound f in fmodSounds)
        {
            f.fmodSoundEvent = FMODUnity.RuntimeManager.CreateInstance(f.eventPath);

        }
    }

    /// <summary>
    /// Releases each instance handle; when the object is destroyed while enabled, OnDisable has
    /// already stopped them.
    /// </summary>
    private void OnDestroy()
    {
        foreach (FMODSound fmod in fmodSounds)
        {
            fmod.fmodSoundEvent.release();
        }
    }

    /// <summary>
    /// Cuts every FMOD event off at once, with no fade-out, whenever this component or its object
    /// is disabled.
    /// </summary>
    private void OnDisable()
    {
        foreach (FMODSound fmod in fmodSounds)
        {
            fmod.fmodSoundEvent.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        }
    }

    /// <summary>
    /// Hands back the instance itself so callers can start or adjust it directly; on a miss it logs
    /// a warning and returns a default EventInstance.
    /// </summary>
    public FMOD.Studio.EventInstance FindEventInstance(string name)
    {
        FMODSound s = System.Array.Find(fmodSounds, fmodSounds => fmodSounds.name == name);
        if (s == null)
        {
            Debug.LogWarning("Cannot find FMODSound");
            return default(FMOD.Studio.EventInstance);
        }
        return s.fmodSoundEvent;
    }

    /// <summary>
    /// Starts the named event at this transform. The condition reduces to stopped or overwrite. A
    /// stopped event always starts, while a playing one restarts only when overwrite is true, so
    /// overwrite false while PLAYING does nothing.
    /// </summary>
    public void Play2(string name, bool overwrite)
	{
        FMODSound s = System.Array.Find(fmodSounds, fmodSounds => fmodSounds.name == name);
        if (s == null)
        {
            Debug.LogWarning("FMOD Sound: " + name + " not found");
            return;
        }

        FMOD.Studio.PLAYBACK_STATE playbackState;
        s.fmodSoundEvent.getPlaybackState(out playbackState);
        if ((playbackState != FMOD.Studio.PLAYBACK_STATE.STOPPED && overwrite) || playbackState == FMOD.Studio.PLAYBACK_STATE.STOPPED)
        {
            // Attaching before each start keeps the event positioned at this transform; no
            // Rigidbody2D is passed.
            FMODUnity.RuntimeManager.AttachInstanceToGameObject(s.fmodSoundEvent, transform, (Rigidbody2D)null);
            s.fmodSoundEvent.start();
        }

    }

    /// <summary>
    /// Same start rule as Play2, but every parameter pair is written first, so the parameters
    /// change even when the start is skipped.
    /// </summary>
    public void ParameterPlay2(string name, bool overwrite, Dictionary<string, float> parameter)
    {
        FMODSound s = System.Array.Find(fmodSounds, fmodSounds => fmodSounds.name == name);
        if (s == null)
        {
            Debug.LogWarning("FMOD Sound: " + name + " not found");
            return;
        }

        foreach (KeyValuePair<string, float> item in parameter)
        {
            s.SetParameter(item.Key, item.Value);
        }

        FMOD.Studio.PLAYBACK_STATE playbackState;
        s.fmodSoundEvent.getPlaybackState(out playbackState);
        if ((playbackState != FMOD.Studio.PLAYBACK_STATE.STOPPED && overwrite) || playbackState == FMOD.Studio.PLAYBACK_STATE.STOPPED)
        {
            FMODUnity.RuntimeManager.AttachInstanceToGameObject(s.fmodSoundEvent, transform, (Rigidbody2D)null);
            s.fmodSoundEvent.start();
        }

    }

    /// <summary>
    /// For Enemy SFX only
    /// </summary>
    /// <param name="name"></param>
    /// <param name="overwrite"></param>
    /// <param name="parameter"></param>
    public void ParameterPlayPitch(string name, bool overwrite, float pitch, Dictionary<string, float> parameter)
    {
        FMODSound s = System.Array.Find(fmodSounds, fmodSounds => fmodSounds.name == name);
        if (s == null)
        {
            Debug.LogWarning("FMOD Sound: " + name + " not found");
            return;
        }

        foreach (KeyValuePair<string, float> item in parameter)
        {
            s.SetParameter(item.Key, item.Value);
        }

        // Pitch is set before the start check, so it also changes a still-playing event when
        // overwrite is false.
        s.fmodSoundEvent.setPitch(pitch);

        FMOD.Studio.PLAYBACK_STATE playbackState;
        s.fmodSoundEvent.getPlaybackState(out playbackState);
        if ((playbackState != FMOD.Studio.PLAYBACK_STATE.STOPPED && overwrite) || playbackState == FMOD.Studio.PLAYBACK_STATE.STOPPED)
        {
            FMODUnity.RuntimeManager.AttachInstanceToGameObject(s.fmodSoundEvent, transform, (Rigidbody2D)null);
            s.fmodSoundEvent.start();
        }

    }

    /// <summary>
    /// For Enemy SFX only
    /// </summary>
    /// <param name="name"></param>
    /// <param name="overwrite"></param>
    public void PlayPitch(string name, bool overwrite, float pitch)
    {
        FMODSound s = System.Array.Find(fmodSounds, fmodSounds => fmodSounds.name == name);
        if (s == null)
        {
            Debug.LogWarning("FMOD Sound: " + name + " not found");
            return;
        }

        // As in ParameterPlayPitch, the pitch changes even when the start is skipped.
        s.fmodSoundEvent.setPitch(pitch);

        FMOD.Studio.PLAYBACK_STATE playbackState;
        s.fmodSoundEvent.getPlaybackState(out playbackState);
        if ((playbackState != FMOD.Studio.PLAYBACK_STATE.STOPPED && overwrite) || playbackState == FMOD.Studio.PLAYBACK_STATE.STOPPED)
        {
            FMODUnity.RuntimeManager.AttachInstanceToGameObject(s.fmodSoundEvent, transform, (Rigidbody2D)null);
            s.fmodSoundEvent.start();
        }

    }

    /// <summary>
    /// Immediate stop with no fade; the instance is kept and can be started again.
    /// </summary>
    public void Stop(string name)
    {
        FMODSound s = System.Array.Find(fmodSounds, fmodSounds => fmodSounds.name == name);
        if (s == null)
        {
            Debug.LogWarning("FMOD Sound: " + name + " not found");
            return;
        }
        s.fmodSoundEvent.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
    }

    /// <summary>
    /// ALLOWFADEOUT lets the event's authored fade or release finish instead of cutting off.
    /// </summary>
    public void StopFade(string name)
    {
        FMODSound s = System.Array.Find(fmodSounds, fmodSounds => fmodSounds.name == name);
        if (s == null)
        {
            Debug.LogWarning("FMOD Sound: " + name + " not found");
            return;
        }
        s.fmodSoundEvent.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
    }

    /// <summary>
    /// Legacy path. The random pitch is rolled before the playing check, so it applies even when
    /// the play is skipped, and a disabled source is never played.
    /// </summary>
    public void OldPlay2(string name, bool overwrite)
	{
        Sound s = System.Array.Find(sounds, sound => sound.name == name);
        if (s == null)
        {
            Debug.LogWarning("Sound: " + name + " not found");
            return;
        }
        if (s.randomPitch)
        {
            s.source.pitch = UnityEngine.Random.Range(s.pitchMin, s.pitchMax);
        }
        if ((s.source.isPlaying && overwrite) || (!s.source.isPlaying)) {
            if (s.source.enabled)
            {
                s.source.Play();
            }
        }
    }

    /// <summary>
    /// For Enemy SFX only
    /// </summary>
    /// <param name="name"></param>
    /// <param name="overwrite"></param>
    public void OldPlayPitch(string name, bool overwrite, float pitch)
    {
        Sound s = System.Array.Find(sounds, sound => sound.name == name);
        if (s == null)
        {
            Debug.LogWarning("Sound: " + name + " not found");
            return;
        }
        //for enemy sounds
        s.source.pitch = pitch;
        // Pitch is written unconditionally; playing then follows the same stopped-or-overwrite
        // rule as Play2.
        if ((s.source.isPlaying && overwrite) || (!s.source.isPlaying))
        {
            s.source.Play();
        }
    }

    /// <summary>
    /// Stops the legacy AudioSource at once.
    /// </summary>
    public void OldStop(string name)
	{
        Sound s = System.Array.Find(sounds, sound => sound.name == name);
        if (s == null)
        {
            Debug.LogWarning("Sound: " + name + " not found");
            return;
        }
        s.source.Stop();
        
    }

}
