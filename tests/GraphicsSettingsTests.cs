using TMPro;
using UnityEngine;
using Xunit;

public class GraphicsSettingsTests : EngineTest
{
    [Fact]
    public void Applied_graphics_revert_after_the_countdown_unless_kept_and_kept_ones_are_stored()
    {
        GameManager gameManager = Boot.Start();
        var panel = new GameObject("Graphics Panel");
        panel.SetActive(false);
        panel.transform.SetParent(gameManager.pauseMenuSystem.transform, false);
        var pauseMenuController = panel.AddComponent<PauseMenuController>();
        var graphics = panel.AddComponent<GraphicsMenuHandler>();
        TMP_Dropdown resolution = Make<TMP_Dropdown>("Resolution", default, panel.transform), mode = Make<TMP_Dropdown>("Window Mode", default, panel.transform);
        var popup = new GameObject("Keep Changes Popup");
        popup.SetActive(false);
        var countdown = Make<TextMeshProUGUI>("Countdown");
        graphics.Set("resolutionDropdown", resolution).Set("windowModeDropdown", mode).Set("popupPanel", popup).Set("popupPanelTextbox", countdown);
        panel.SetActive(true);
        EngineHost.RunFrames(1);

        resolution.value = 0;
        mode.value = (int)FullScreenMode.Windowed;
        graphics.Apply();
        EngineHost.RunFrames(30);
        Assert.Equal(1280, Screen.width);
        Assert.Equal(FullScreenMode.Windowed, Screen.fullScreenMode);
        Assert.Equal("10", countdown.text);
        Assert.False(pauseMenuController.enabled);

        EngineHost.RunFrames(10 * 60);
        Assert.False(popup.activeSelf);
        Assert.Equal(1920, Screen.width);
        Assert.Equal(FullScreenMode.FullScreenWindow, Screen.fullScreenMode);
        Assert.True(pauseMenuController.enabled);

        resolution.value = 1;
        graphics.Apply();
        graphics.SaveGraphicsSetting();
        popup.SetActive(false);
        EngineHost.RunFrames(11 * 60);
        Assert.Equal(1600, Screen.width);
        Assert.Equal(1600, PlayerPrefs.GetInt("ResolutionWidth"));
        Assert.Equal(900, PlayerPrefs.GetInt("ResolutionHeight"));
        Assert.Equal((int)FullScreenMode.FullScreenWindow, PlayerPrefs.GetInt("FullScreenMode"));
        Assert.Empty(EngineHost.Exceptions);
    }
}
