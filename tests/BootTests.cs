using I2.Loc;
using UnityEngine;
using Xunit;

public class BootTests : EngineTest
{
    [Fact]
    public void GameManager_comes_up_from_the_start_with_the_stored_language_and_a_second_copy_removes_itself()
    {
        PlayerPrefs.SetString("Language", "ja");
        int languageChanges = 0;

        GameManager gameManager = Boot.Start();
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
        Assert.True(gameManager.isFirstTimeOpenGame);

        gameManager.ChangeLanguageCode("fr");
        Assert.False(gameManager.isFirstTimeOpenGame);
        Assert.Equal("fr", PlayerPrefs.GetString("Language"));
    }
}
