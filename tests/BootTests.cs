/*
 * Tests that GameManager starts up from the boot scene, how it handles a second copy and the
 * stored language, and a first level load with movement. Each test begins with Boot.Start and
 * steps frames before checking the manager's state.
 */
using I2.Loc;
using UnityEngine;
using Xunit;

public class BootTests : EngineTest
{
    [Fact]
    public void GameManager_comes_up_from_the_start_with_the_stored_language_and_a_second_copy_removes_itself()
    {
        // Storing "ja" before boot means the manager is expected to apply Japanese and to treat
        // this as a repeat launch.
        PlayerPrefs.SetString("Language", "ja");
        int languageChanges = 0;

        GameManager gameManager = Boot.Start();
        // The listener is added after startup, so it counts only changes made afterwards, such as
        // one caused by the duplicate manager.
        gameManager.LanguageChangeEvents.AddListener(() => languageChanges++);
        EngineHost.RunFrames(2);

        Assert.Same(gameManager, GameManager.instance);
        Assert.Equal("Japanese", LocalizationManager.CurrentLanguage);
        Assert.False(gameManager.isFirstTimeOpenGame);
        Assert.Equal(LayerMask.NameToLayer("Player"), gameManager.player_layer_value);
        Assert.Equal(LayerMask.NameToLayer("Glowbug"), gameManager.glowbug_layer_value);
        Assert.NotNull(gameManager.progressDataSystem);

        // A scene that brings its own GameManager: the copy removes itself, the first one stays.
        EngineHost.BuildScene(Boot.BuildBootScene);
        EngineHost.RunFrames(1);
        Assert.Same(gameManager, GameManager.instance);
        Assert.Single(Object.FindObjectsOfType<GameManager>());
        Assert.Equal(0, languageChanges);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void A_first_launch_keeps_the_default_language_until_one_is_chosen()
    {
        GameManager gameManager = Boot.Start();
        // No language is stored in this test, so the launch counts as a first one until
        // ChangeLanguageCode saves a code to PlayerPrefs.
        Assert.True(gameManager.isFirstTimeOpenGame);

        gameManager.ChangeLanguageCode("fr");
        Assert.False(gameManager.isFirstTimeOpenGame);
        Assert.Equal("fr", PlayerPrefs.GetString("Language"));
    }

    [Fact]
    public void The_level_loads_through_GameManager_and_the_player_runs_and_jumps_without_exceptions()
    {
        GameManager gameManager = Boot.Start();
        EngineHost.RunFrames(10);
        gameManager.LoadScene(1);
        EngineHost.RunFrames(70);
        Player player = gameManager.player;
        Assert.True(player.onGround);

        var input = Rewired.ReInput.players.GetPlayer(0);
        // The player runs right for 30 frames, then jumps. The checks on x above 20 and y above 8
        // show that both moves took effect.
        input.SetAxis("Horizontal", 1);
        EngineHost.RunFrames(30);
        input.SetAxis("Horizontal", 0);
        input.Press("Jump");
        EngineHost.RunFrames(10);

        Assert.True(player.transform.position.x > 20);
        Assert.True(player.transform.position.y > 8);
        Assert.Equal(Player.States.Normal, player.fsm.State);
        Assert.Empty(EngineHost.Exceptions);
    }
}
