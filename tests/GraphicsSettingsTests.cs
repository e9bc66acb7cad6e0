/*
 * Drives the graphics menu through one reverted change and one kept change. Applying shows a popup
 * whose countdown starts at 10 while the pause menu controller is off; if the countdown runs out,
 * the previous resolution and mode come back. Saving writes width, height and mode to PlayerPrefs,
 * and a fresh boot after an engine reset applies them. Private menu fields are read by name with
 * Get.
 */
using TMPro;
using UnityEngine;
using Xunit;

public class GraphicsSettingsTests : EngineTest
{
    [Fact]
    public void Applied_graphics_revert_after_the_countdown_unless_kept_and_kept_ones_are_applied_at_the_next_launch()
    {
        GameManager gameManager = Boot.Start();
        GraphicsMenuHandler graphics = gameManager.graphicsMenuHandler;
        GameObject panel = graphics.gameObject, popup = (GameObject)graphics.Get("popupPanel");
        var pauseMenuController = panel.GetComponent<PauseMenuController>();
        TMP_Dropdown resolution = (TMP_Dropdown)graphics.Get("resolutionDropdown"), mode = (TMP_Dropdown)graphics.Get("windowModeDropdown");
        var countdown = (TextMeshProUGUI)graphics.Get("popupPanelTextbox");
        panel.SetActive(true);
        EngineHost.RunFrames(1);

        // Dropdown index 0 gives 1280 wide, and index 1 gives 1600 by 900.
        resolution.value = 0;
        mode.value = (int)FullScreenMode.Windowed;
        graphics.Apply();
        EngineHost.RunFrames(30);
        Assert.Equal(1280, Screen.width);
        Assert.Equal(FullScreenMode.Windowed, Screen.fullScreenMode);
        Assert.Equal("10", countdown.text);
        Assert.False(pauseMenuController.enabled);

        // 10 * 60 frames span the ten-second countdown at 60 frames a second, after which the
        // 1920-wide full-screen window is back.
        EngineHost.RunFrames(10 * 60);
        Assert.False(popup.activeSelf);
        Assert.Equal(1920, Screen.width);
        Assert.Equal(FullScreenMode.FullScreenWindow, Screen.fullScreenMode);
        Assert.True(pauseMenuController.enabled);

        resolution.value = 1;
        graphics.Apply();
        graphics.SaveGraphicsSetting();
        // The popup is hidden after saving; 11 seconds then pass with no revert.
        popup.SetActive(false);
        EngineHost.RunFrames(11 * 60);
        Assert.Equal(1600, Screen.width);
        Assert.Equal(1600, PlayerPrefs.GetInt("ResolutionWidth"));
        Assert.Equal(900, PlayerPrefs.GetInt("ResolutionHeight"));
        Assert.Equal((int)FullScreenMode.FullScreenWindow, PlayerPrefs.GetInt("FullScreenMode"));
        Assert.Empty(EngineHost.Exceptions);

        // The next launch applies what was kept.
        EngineHost.Reset();
        // This repeats the constructor's setup, so the second boot uses the same data folder.
        Application.persistentDataPath = dataPath;
        Assert.Equal(1920, Screen.width);
        Boot.Start();
        Assert.Equal(1600, Screen.width);
        Assert.Equal(900, Screen.height);
    }
}
