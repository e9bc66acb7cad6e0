/*
 * Tests the FMOD-backed audio components and the Unity audio sources driven by zones, cameras and
 * scene loads. State and Parameter read FMOD's out-parameters and return them. Sounds builds
 * FMODSound entries whose event paths are "event:/" plus the name. The later tests load rooms
 * through CameraTests.LoadRoom, walk the player with its helpers and step frames before checking
 * playback state, parameters, volumes and cutoff frequencies.
 */
using System.Linq;
using Ageless;
using FMOD.Studio;
using FMODUnity;
using UnityEngine;
using Xunit;

public class AudioTests : EngineTest
{
    /// <summary>
    /// The result code from getPlaybackState is discarded, so a failed call returns whatever state
    /// the out-parameter holds.
    /// </summary>
    static PLAYBACK_STATE State(EventInstance e)
    {
        e.getPlaybackState(out PLAYBACK_STATE state);
        return state;
    }

    static float Parameter(EventInstance e, string name)
    {
        e.getParameterValue(name, out float value);
        return value;
    }

    static FMODSound[] Sounds(params string[] names) => names.Select(n => new FMODSound { name = n, eventPath = "event:/" + n }).ToArray();

    [Fact]
    public void AudioManager_plays_overwrites_and_stops_its_events_as_EventSounds_names_them_and_stops_all_when_disabled()
    {
        var managerObject = new GameObject("AudioManager");
        // The manager is added while its object is inactive, so fmodSounds is in place before it
        // wakes. The event instances read just below exist only after reactivation.
        managerObject.SetActive(false);
        var manager = managerObject.AddComponent<AudioManager>();
        manager.fmodSounds = Sounds("Jump", "Click");
        managerObject.SetActive(true);
        EventInstance jump = manager.fmodSounds[0].fmodSoundEvent, click = manager.fmodSounds[1].fmodSoundEvent;
        // EventSounds gets no reference to the manager. It is expected to reach the one registered
        // as AudioManager.instance, which is checked at the end.
        var sounds = Make<EventSounds>("Player Sprite");

        sounds.Play("Jump");
        Assert.Equal(PLAYBACK_STATE.PLAYING, State(jump));
        // A one-shot plays over its playing event only when it overwrites.
        sounds.PlayOneShot("Jump");
        sounds.PlayOneShotOverwrite("Jump");
        sounds.PlayOneShot("Click");
        // The recorded one-shots are only the overwrite of Jump and the Click. The plain
        // PlayOneShot("Jump") added nothing while Jump was playing.
        Assert.Equal(new[] { "event:/Jump", "event:/Click" }, RuntimeManager.OneShots.Select(o => o.path));

        manager.Stop("Jump");
        Assert.Equal(PLAYBACK_STATE.STOPPED, State(jump));
        sounds.PlayOverwrite("Click");
        // Click was started by PlayOverwrite, and disabling the manager's object is expected to
        // stop it.
        managerObject.SetActive(false);
        Assert.Equal(PLAYBACK_STATE.STOPPED, State(click));
        Assert.Same(manager, AudioManager.instance);
    }

    [Fact]
    public void An_actors_sounds_start_on_enable_blend_their_parameters_pause_while_time_is_frozen_and_end_with_the_actor()
    {
        AudioManagerActor actor = null;
        CameraTests.LoadRoom(p =>
        {
            var go = new GameObject("Enemy");
            go.transform.position = new Vector2(30, 0);
            actor = go.AddComponent<AudioManagerActor>();
            actor.fmodSounds = Sounds("Roar", "Music");
            go.AddComponent<EventSoundsActor>();
            go.AddComponent<AudioStart>().Set("audioManagerActor", actor).Set("audioName", "Music").Set("onGameObjectEnable", true);
            var blend = new TrackSwitchData { audioName = "Music", parameterName = "Intensity", toValue = 1, transitionTimeSecond = 2 };
            go.AddComponent<AlterFMODParameter>().Set("audioManagerActor", actor).Set("trackSwitchData", new[] { blend })
                .Set("isTriggeredFromGameObjectEnable", true);
        });
        GameManager gameManager = GameManager.instance;
        // Event looks the instance up by name on every call rather than keeping the result.
        EventInstance Event(string name) => actor.FindEventInstance(name);

        // The blend moves a quarter of the way in half a second of its 2 s, and ends on its value.
        Assert.Equal(PLAYBACK_STATE.PLAYING, State(Event("Music")));
        float intensity = Parameter(Event("Music"), "Intensity");
        EngineHost.RunFrames(30);
        Assert.Equal(intensity + 0.25f, Parameter(Event("Music"), "Intensity"), 3);
        EngineHost.RunFrames(120);
        // The total is 150 frames, 2.5 s, which is past the 2 s transition, so the parameter has
        // reached its target value.
        Assert.Equal(1f, Parameter(Event("Music"), "Intensity"));

        actor.GetComponent<EventSoundsActor>().Play("Roar");
        Assert.Equal(PLAYBACK_STATE.PLAYING, State(Event("Roar")));
        // The roar is expected to be attached to the actor's own transform.
        Assert.Same(actor.transform, Event("Roar").AttachedTo);

        gameManager.isTimeFrozen = true;
        EngineHost.RunFrames(1);
        Assert.All(new[] { Event("Roar"), Event("Music") }, e => { e.getPaused(out bool paused); Assert.True(paused); });
        gameManager.isTimeFrozen = false;
        EngineHost.RunFrames(1);
        Assert.All(new[] { Event("Roar"), Event("Music") }, e => { e.getPaused(out bool paused); Assert.False(paused); });

        // The instance is kept before the destroy so its validity can still be checked once the
        // actor is gone.
        EventInstance roar = Event("Roar");
        Object.Destroy(actor.gameObject);
        EngineHost.RunFrames(1);
        Assert.False(roar.isValid());
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void Passing_sound_zones_fades_the_music_and_plays_then_stops_the_ambience_and_on_screen_sounds_play_only_in_view()
    {
        AudioSource music = null, ambience = null, waterfall = null;
        PlayingList playingList = null;
        Player player = CameraTests.LoadRoom(p =>
        {
            music = new GameObject("Music") { tag = "Music" }.AddComponent<AudioSource>();
            ambience = new GameObject("Ambience").AddComponent<AudioSource>();
            // This zone is a 20-unit box at x 40. Walking past x 36 enters it and starts the
            // ambience, and walking past x 56 leaves it and stops it.
            var zone = CameraTests.Zone<FadeAudio>(new Vector2(40, 12), new Vector2(20, 20), ("fadeDuration", 0.5f));
            zone.gameObject.AddComponent<SoundTrigger>().Set("activateOnEnter", true).Set("deactivateOnExit", true)
                .Set("activateAudioSource", new[] { ambience }).Set("deactivateAudioSource", new[] { ambience });
            // A waterfall off screen, its source off until seen and playing when enabled.
            var falls = new GameObject("Waterfall");
            falls.transform.position = new Vector2(100, 8);
            falls.AddComponent<SpriteRenderer>();
            waterfall = falls.AddComponent<AudioSource>();
            waterfall.clip = new AudioClip();
            waterfall.enabled = false;
            falls.AddComponent<SoundOnScreen>();
            playingList = new GameObject("Playing List").AddComponent<PlayingList>();
        });
        // The list holds the music and the ambience but not the waterfall, which is disabled at
        // this point.
        Assert.Equal(new[] { music, ambience }, (AudioSource[])playingList.Get("sources"));

        CameraTests.WalkUntil(() => player.transform.position.x > 36);
        Assert.True(ambience.isPlaying);
        CameraTests.WalkUntil(() => player.transform.position.x > 56);
        Assert.False(ambience.isPlaying);
        EngineHost.RunFrames(30);
        // The 30 frames are the zone's 0.5 s fadeDuration, after which the music is silent.
        Assert.Equal(0f, music.volume);

        // Moving the camera onto the waterfall at (100, 8) brings it into view. Moving back to the
        // origin is expected to stop the source and disable it again.
        Camera.main.transform.position = new Vector3(100, 8, -10);
        EngineHost.RunFrames(1);
        Assert.True(waterfall.isPlaying);
        Camera.main.transform.position = new Vector3(0, 0, -10);
        EngineHost.RunFrames(1);
        Assert.False(waterfall.isPlaying || waterfall.enabled);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void Chase_music_lives_on_between_the_two_chase_scenes_only()
    {
        GameManager gameManager = Boot.Start();
        // Both scenes build a level plus their own ChaseMusic, so each load brings a new copy.
        foreach (string scene in new[] { "Pandora Chase Scene Dialogue", "Pandora Chase Scene Demo New" })
            EngineHost.RegisterScene(scene, () => { Boot.BuildLevel(); new GameObject("Chase Music").AddComponent<ChaseMusic>(); });

        gameManager.LoadScene("Pandora Chase Scene Dialogue");
        EngineHost.RunFrames(70);
        ChaseMusic music = ChaseMusic.instance;
        gameManager.LoadScene("Pandora Chase Scene Demo New");
        EngineHost.RunFrames(70);
        // Only the instance from the first chase scene is left after the second loads.
        Assert.Equal(new[] { music }, Object.FindObjectsOfType<ChaseMusic>());
        gameManager.LoadScene(Boot.Level);
        EngineHost.RunFrames(70);
        Assert.Empty(Object.FindObjectsOfType<ChaseMusic>());
    }

    [Fact]
    public void The_low_pass_filter_muffles_while_time_is_frozen_and_while_the_player_is_under_water()
    {
        AudioLowPassFilter filter = null;
        Player player = CameraTests.LoadRoom(p =>
        {
            var listener = new GameObject("Listener");
            listener.AddComponent<AudioLowPassFilterController>().Set("player", p);
            filter = listener.GetComponent<AudioLowPassFilter>();
        });
        EngineHost.RunFrames(30);
        // The filter is expected to sit at 22000 normally and 500 when fully muffled. The check 20
        // frames into the freeze expects a value strictly between the two.
        Assert.Equal(22000, filter.cutoffFrequency);

        GameManager.instance.isTimeFrozen = true;
        EngineHost.RunFrames(20);
        Assert.InRange(filter.cutoffFrequency, 501, 21999);
        EngineHost.RunFrames(60);
        Assert.Equal(500, filter.cutoffFrequency);
        GameManager.instance.isTimeFrozen = false;
        EngineHost.RunFrames(70);
        Assert.Equal(22000, filter.cutoffFrequency);

        // A Water-layer box 40 by 60, centred on the player, puts the player under water.
        var water = new GameObject("Water");
        water.transform.position = player.transform.position;
        Box(water, new Vector2(40, 60), true, "Water");
        EngineHost.RunFrames(70);
        Assert.True(player.isUnderWater);
        Assert.Equal(500, filter.cutoffFrequency);
        Assert.Empty(EngineHost.Exceptions);
    }
}
