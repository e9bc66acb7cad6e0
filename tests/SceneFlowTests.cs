/*
 * Checks how scenes are left and loaded: by a title screen, a fade zone, an exit trigger and a
 * scene event, with the loading screen's timing. It also covers names and build indices that are
 * not in the build, and ShowcaseScript's return to the start screen. Test scenes are registered
 * with EngineHost as builder callbacks. FramesUntilSceneChanges runs frames one at a time until
 * the active scene's name differs, and returns -1 if it never does within max.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class SceneFlowTests : EngineTest
{
    /// <summary>
    /// Scenes are compared by name, so reloading the same scene would not count as a change.
    /// </summary>
    static string Scene => SceneManager.GetActiveScene().name;

    /// Runs frames until the active scene changes; returns how many it took.
    static int FramesUntilSceneChanges(int max = 300)
    {
        string scene = Scene;
        // Counting from 1 makes the result equal to the frames run; a change on the 62nd frame
        // returns 62.
        for (int i = 1; i <= max; i++)
        {
            EngineHost.RunFrames(1);
            if (Scene != scene) return i;
        }
        return -1;
    }

    [Fact]
    public void The_title_screen_fade_zone_exit_trigger_and_scene_event_each_load_their_scene_the_loading_screen_held_for_its_minimum_time()
    {
        GameManager gameManager = Boot.Start();
        // A fresh save in slot 0, so the title screen's load starts from empty progress.
        gameManager.progressDataSystem.LoadDataSlot(0, new SaveData());
        // Levels whose player stands in a fade zone (0.5 s, then loads "Exit Room"), in the exit
        // trigger to "Event Room", or beside a scene event that loads the level (under a camera
        // with no content fitter).
        EngineHost.RegisterScene("Fade Room", () =>
        {
            Player player = Boot.BuildLevel();
            var fade = Make<FadeScreen>("Fade", player.transform.position).Set("loadSceneAfterFade", true);
            fade.gameObject.AddComponent<SpriteRenderer>();
            fade.sceneToLoad = "Exit Room";
            fade.secondsToFade = 0.5f;
            Box(fade.gameObject, new Vector2(10, 10), true);
        });
        EngineHost.RegisterScene("Exit Room", () =>
        {
            Player player = Boot.BuildLevel();
            Box(Make<LoadSceneTrigger>("Exit", player.transform.position).Set("sceneName", "Event Room").gameObject, new Vector2(10, 10), true);
        });
        EngineHost.RegisterScene("Event Room", () =>
        {
            Boot.BuildLevel();
            Object.DestroyImmediate(Camera.main.GetComponent<Com.LuisPedroFonseca.ProCamera2D.ProCamera2DContentFitter>());
            Make<LoadSceneEvent>("Event").Set("sceneName", Boot.Level);
        });
        Make<TitleScreenController>("Title").Set("sceneName", "Fade Room");
        EngineHost.RunFrames(5);

        // The loading screen fades in (0.5 s), then holds the loaded scene back for 0.5 s more.
        Rewired.ReInput.players.GetPlayer(0).Press("Interact");
        // The title screen's load takes the loading screen's full second and at most six frames
        // more.
        Assert.InRange(FramesUntilSceneChanges(), 60, 66);
        Assert.Equal("Fade Room", Scene);
        // 90 to 96 frames: the fade zone's 0.5 s, then the loading screen's second.
        Assert.InRange(FramesUntilSceneChanges(), 90, 96);
        Assert.Equal("Exit Room", Scene);
        Assert.InRange(FramesUntilSceneChanges(), 60, 66);
        Assert.Equal("Event Room", Scene);
        Assert.Equal(new Vector2(0, 8), (Vector2)gameManager.player.transform.position);
        // LoadScene is called directly and the scene is checked at once, with no frames run in
        // between.
        Object.FindObjectOfType<LoadSceneEvent>().LoadScene();
        Assert.Equal(Boot.Level, Scene);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void A_scene_name_not_in_the_build_is_logged_and_nothing_loads()
    {
        GameManager gameManager = Boot.Start();
        // A name absent from the build must log an error and leave the active scene unchanged for
        // 120 frames.
        gameManager.LoadScene("Intro Pandroa");
        Assert.Equal(-1, FramesUntilSceneChanges(120));
        Assert.Contains(Debug.Lines, l => l.StartsWith("Error: Scene 'Intro Pandroa'"));
        // The loading screen is taken down again, as it is for a build index that isn't in the build.
        GameObject loadingScreen = (GameObject)Object.FindObjectOfType<LoadingScreenHandler>().Get("loadingScreenImage");
        Assert.False(loadingScreen.activeSelf);
        // Build index -1 is checked the same way, including that the loading screen goes down.
        gameManager.LoadScene(-1);
        Assert.Equal(-1, FramesUntilSceneChanges(120));
        Assert.False(loadingScreen.activeSelf);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void Showcase_mode_returns_to_scene_0_with_a_new_save_after_idle_time_and_on_digit_0()
    {
        GameManager gameManager = Boot.Start();
        // Progress is set to the level so the reset to an empty progressLevel is visible later.
        gameManager.progressDataSystem.LoadDataSlot(0, new SaveData { progressLevel = Boot.Level });
        var showcase = new GameObject("Showcase");
        // ShowcaseScript is added under the GameManager while inactive, so its 2 s idle duration
        // and warning are set before it wakes.
        showcase.SetActive(false);
        showcase.transform.SetParent(gameManager.transform);
        var warning = new GameObject("Time Up");
        warning.transform.SetParent(showcase.transform);
        showcase.AddComponent<ShowcaseScript>().Set("showcaseIdleDuration", 2f).Set("showcaseTimeUpWarning", warning);
        showcase.SetActive(true);
        var input = Rewired.ReInput.players.GetPlayer(0);

        gameManager.LoadScene(1);
        EngineHost.RunFrames(70);
        // Holding Interact for 180 frames counts as input, so the level is not left during that
        // time.
        input.Press("Interact");
        EngineHost.RunFrames(180);
        Assert.Equal(Boot.Level, Scene);

        // Idle for 2 s, then back through the loading screen.
        input.Release("Interact");
        // 180 to 190 frames: 2 s of idling, then the loading screen's second.
        Assert.InRange(FramesUntilSceneChanges(), 180, 190);
        Assert.Equal(Boot.StartScreen, Scene);
        Assert.Equal("", gameManager.progressDataSystem.saveData.progressLevel);

        gameManager.LoadScene(1);
        EngineHost.RunFrames(70);
        // The digit 0 key returns at once, so only the loading screen's time remains.
        Input.Press(KeyCode.Alpha0);
        Assert.InRange(FramesUntilSceneChanges(), 60, 66);
        Assert.Equal(Boot.StartScreen, Scene);
        Assert.Empty(EngineHost.Exceptions);
    }
}
