/*
 * Tests that AudioController saves its settings and restores them in a fresh instance, and which
 * defaults it uses when no file was saved. Values are checked both on audioData and on the FMOD
 * buses the controller holds.
 */
using FMODUnity;
using UnityEngine;
using Xunit;

public class AudioSettingsTests : EngineTest
{
    [Fact]
    public void Audio_settings_saved_come_back_in_a_new_AudioController()
    {
        var first = Make<AudioController>("AudioController");
        EngineHost.RunFrames(1);
        first.AlterSoundVolume(0.8f, 0.5f, 0.25f, 0.75f, false, true, false, true, false);
        first.SaveAudioData();

        // The buses are set away from the saved values first. A second controller that ends with
        // music at 0.5 and dialogue muted must therefore have read them from the saved file.
        RuntimeManager.GetBus("bus:/MUSIC TRACKS").setVolume(1f);
        RuntimeManager.GetBus("bus:/DIALOGUE").setMute(false);
        var second = Make<AudioController>("AudioController 2");
        EngineHost.RunFrames(1);

        Assert.Equal(0.5f, second.audioData.musicVol);
        Assert.True(second.audioData.dialogueMute);
        Assert.False(second.audioData.muteWhenTabbed);
        second.musicBus.getVolume(out float musicVolume);
        Assert.Equal(0.5f, musicVolume);
        second.dialogueBus.getMute(out bool dialogueMuted);
        Assert.True(dialogueMuted);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void Without_a_saved_file_AudioController_keeps_the_master_level_and_full_volume_elsewhere()
    {
        // The master bus is set to 0.6 before the controller exists. With no saved file, masterVol
        // is expected to take that level while sfx stays at full volume.
        RuntimeManager.GetBus("bus:/").setVolume(0.6f);
        var audio = Make<AudioController>("AudioController");
        EngineHost.RunFrames(1);

        Assert.Equal(0.6f, audio.audioData.masterVol);
        Assert.Equal(1f, audio.audioData.sfxVol);
        Assert.False(audio.audioData.musicMute);
        Assert.True(audio.audioData.muteWhenTabbed);
        Assert.Empty(EngineHost.Exceptions);
    }
}
