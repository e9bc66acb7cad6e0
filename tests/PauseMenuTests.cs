/*
 * Tests the pause menu's back navigation. Start toggles pause, and UICancel closes the active
 * sub-panel and reopens the panel recorded as its predecessor. This is checked inside a level and
 * on the title screen, where there is no player. Tap presses and releases an action over two
 * frames, so each input is seen as one press.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class PauseMenuTests : EngineTest
{
    /// <summary>
    /// One frame held and one frame released, so a handler reading button-down sees the press once
    /// and the release is done before the next tap.
    /// </summary>
    static void Tap(string action)
    {
        var input = Rewired.ReInput.players.GetPlayer(0);
        input.Press(action);
        EngineHost.RunFrames(1);
        input.Release(action);
        EngineHost.RunFrames(1);
    }

    [Fact]
    public void Start_pauses_the_level_UICancel_steps_back_through_the_panels_and_Start_resumes_to_the_saved_scale()
    {
        GameManager gameManager = Boot.Start();
        gameManager.LoadScene(1);
        EngineHost.RunFrames(70);
        PauseMenuSystem pause = gameManager.pauseMenuSystem;
        // Read from the system's private field, so the test opens and checks the same panel object
        // the system toggles.
        GameObject menu = (GameObject)pause.Get("menuPanel");

        // The pause panel's Controls button opens the control menu, which steps back to the pause
        // panel; the options panel steps back through its Back button.
        GameObject controls = gameManager.controlMenuHandler.gameObject;
        // The control menu panel: UICancel closes it and reopens the pause panel named in
        // prevPanel.
        controls.AddComponent<PauseMenuController>().Set("pauseMenuSystem", pause).Set("prevPanel", menu);
        var controlsButton = Make<Button>("Controls", default, menu.transform);
        controlsButton.onClick.AddListener(() => { menu.SetActive(false); controls.SetActive(true); });
        var options = new GameObject("Options Panel");
        options.SetActive(false);
        options.transform.SetParent(pause.transform, false);
        var back = Make<Button>("Back", default, options.transform);
        back.onClick.AddListener(() => options.SetActive(false));
        // Cancel on the options panel acts through its Back button, which here only hides the
        // panel; the pause panel reappears through prevPanel.
        options.AddComponent<PauseMenuButtonController>().Set("prevPanel", menu).Set("triggeredButton", back);

        // Makes the Controls button the selection when the pause opens, as asserted after the
        // first tap.
        pause.eventSystem.firstSelectedGameObject = controlsButton.gameObject;

        // A time scale other than 1, so resuming can be shown to restore the value saved at pause.
        Time.timeScale = 0.5f;
        Tap("Start");
        Assert.Equal(0f, Time.timeScale);
        Assert.True(gameManager.isPaused);
        Assert.True(menu.activeSelf);
        // The boot scene's EventSystem outlives the level load and takes the selection.
        Assert.Same(pause.eventSystem, EventSystem.current);
        Assert.Same(controlsButton.gameObject, EventSystem.current.currentSelectedGameObject);

        controlsButton.Press();
        Assert.True(controls.activeSelf);
        Tap("UICancel");
        Assert.False(controls.activeSelf);
        Assert.True(menu.activeSelf);
        // Stepping back from a sub-panel leaves the game paused.
        Assert.True(gameManager.isPaused);

        menu.SetActive(false);
        options.SetActive(true);
        Tap("UICancel");
        Assert.False(options.activeSelf);
        Assert.True(menu.activeSelf);

        Tap("Start");
        EngineHost.RunFrames(10);
        // The scale saved at pause, 0.5, comes back rather than 1.
        Assert.Equal(0.5f, Time.timeScale);
        Assert.False(menu.activeSelf);
        Assert.False(gameManager.isPaused);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void UICancel_steps_back_from_the_title_screens_panels_where_there_is_no_player()
    {
        GameManager gameManager = Boot.Start();
        // One frame after boot the game is still on the title screen, so no player exists.
        EngineHost.RunFrames(1);
        Transform pause = gameManager.pauseMenuSystem.transform;
        var title = new GameObject("Title Panel");
        var controls = new GameObject("Controls Panel");
        controls.transform.SetParent(pause, false);
        // Unlike in the level test, no pause system is set here; cancel has to work from prevPanel
        // alone.
        controls.AddComponent<PauseMenuController>().Set("prevPanel", title);
        var options = new GameObject("Options Panel");
        options.transform.SetParent(pause, false);
        var back = Make<Button>("Back", default, options.transform);
        back.onClick.AddListener(() => options.SetActive(false));
        options.AddComponent<PauseMenuButtonController>().Set("prevPanel", title).Set("triggeredButton", back);

        // Each round opens one panel alone with the title hidden, so the title coming back can
        // only be that panel's own controller at work.
        foreach (GameObject panel in new[] { controls, options })
        {
            title.SetActive(false);
            controls.SetActive(panel == controls);
            options.SetActive(panel == options);
            Tap("UICancel");
            Assert.False(panel.activeSelf);
            Assert.True(title.activeSelf);
        }
        Assert.Empty(EngineHost.Exceptions);
    }
}
