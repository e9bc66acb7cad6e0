/*
 * Runs scripted scenes inside a booted engine. Each test builds a room through LoadRoom, whose
 * callback receives the level's player and creates the scene objects. The test then drives the
 * first Rewired player with Tap and SetAxis while EngineHost steps frames, and asserts on the
 * objects it captured from the callback. Zone creates its object inactive, so fields set through
 * Set are in place before the component's enable logic runs. Dialogue writes a text file under the
 * Resources folder and records its path in dialogueFiles, which Dispose deletes before the base
 * teardown; each test ends by asserting that the engine reported no exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class ScriptedSceneTests : EngineTest, IDisposable
{
    /// <summary>
    /// Paths written by Dialogue, kept so Dispose can delete them once the test ends.
    /// </summary>
    readonly List<string> dialogueFiles = new List<string>();

    /// <summary>
    /// Hides the base Dispose; because the class lists IDisposable again, the interface call lands
    /// here, deletes the dialogue files and only then runs the base teardown.
    /// </summary>
    public new void Dispose()
    {
        foreach (string file in dialogueFiles) File.Delete(file);
        base.Dispose();
    }

    /// <summary>
    /// Looked up afresh on each access, so every helper talks to whatever player 0 the input system
    /// holds at that moment.
    /// </summary>
    static Rewired.Player Input0 => Rewired.ReInput.players.GetPlayer(0);

    /// <summary>
    /// One press frame and one release frame: the action is seen pressed for a single frame, and
    /// the next Tap starts from a released state. EngineHost still steps these frames while
    /// Time.timeScale is 0, which the prompt checks rely on.
    /// </summary>
    static void Tap(string action)
    {
        Input0.Press(action);
        EngineHost.RunFrames(1);
        Input0.Release(action);
        EngineHost.RunFrames(1);
    }

    /// <summary>
    /// Checks done before each frame, so a condition already true costs no frames; after at most
    /// max frames (600 by default) the final Assert.True fails the test if done is still false.
    /// </summary>
    static void RunUntil(Func<bool> done, int max = 600)
    {
        for (int i = 0; i < max && !done(); i++) EngineHost.RunFrames(1);
        Assert.True(done());
    }

    /// Loads a level built with build(player) through GameManager, as a level would load.
    static Player LoadRoom(Action<Player> build)
    {
        GameManager gameManager = Boot.Start();
        // The scene factory builds the level and hands its player to build, so the callback's
        // objects are made in the same load as the player.
        EngineHost.RegisterScene("Test Room", () => build(Boot.BuildLevel()));
        gameManager.LoadScene("Test Room");
        // Seventy frames let the load run before gameManager.player is read.
        EngineHost.RunFrames(70);
        return gameManager.player;
    }

    /// <summary>
    /// The Image gives the object a graphic; the active flag is applied last, so a prompt built
    /// with active false starts hidden and a test can wait on its activeSelf.
    /// </summary>
    static GameObject UI(string name, bool active = true)
    {
        var go = new GameObject(name);
        go.AddComponent<Image>();
        go.SetActive(active);
        return go;
    }

    /// <summary>
    /// The object stays inactive while it is positioned and boxed, and T is added last, so T's
    /// Awake and OnEnable wait until the caller has set its fields and calls SetActive(true).
    /// </summary>
    static T Zone<T>(Vector2 position, Vector2 size) where T : MonoBehaviour
    {
        var zone = new GameObject(typeof(T).Name);
        zone.SetActive(false);
        zone.transform.position = position;
        Box(zone, size, true);
        return zone.AddComponent<T>();
    }

    /// The boot's dialogue system, with a dialogue file in Resources.
    DialogueSystem Dialogue(Player player, string level, string text)
    {
        // The directory is created first because File.WriteAllText does not create missing
        // folders.
        string file = Path.Combine(Resources.Folder, "Dialogue", "en", level, "Cutscene0", "dialogue0.txt");
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllText(file, text);
        dialogueFiles.Add(file);
        // Returns the shared DialogueSystem instance with its player field pointed at the room's
        // player.
        return DialogueSystem.instance.Set("player", player);
    }

    [Fact]
    public void Waking_up_starts_from_its_cutscene_and_timed_Jump_presses_feed_the_shrinking_value_until_the_last_stage_fades_out()
    {
        // Declared outside the build callback so the asserts can reach the objects it creates.
        GameObject ui = null, prompt = null, campfire = null;
        Player player = LoadRoom(p =>
        {
            // One wait line: the dialogue box closes after 0.2 s.
            Dialogue(p, "Campfire", "wait:0.2");
            prompt = UI("Prompt", false);
            campfire = new GameObject("Campfire");
            campfire.AddComponent<Animator>();
            ui = UI("Waking Up");
            ui.AddComponent<RectTransform>();
            // currentValue 3 starts above the first threshold 2 and well above playerDeathValue
            // 0.5; the first stage waits 0 s before its prompt, the later three 0.5 s each.
            var waking = ui.AddComponent<WakingUpScene>().Set("level", "Campfire").Set("eventValue", -1).Set("currentValue", 3f).Set("playerDeathValue", 0.5f)
                .Set("playerAnimations", new[] { "Sleep", "Stir", "Wake", "Sit", "Stand" }).Set("decayValue", new[] { 1f, 1f, 1f, 1f })
                .Set("thresholdValue", new[] { 2f, 3f, 4.5f }).Set("promptValue", new[] { 1f, 1f, 1f, 1f }).Set("waitDuration", new[] { 0f, 0.5f, 0.5f, 0.5f })
                .Set("imageSizeH", 100).Set("imageSizeV", 50).Set("fadeOutDuration", 0.5f).Set("fadeScreenDuration", 0.5f)
                .Set("fadeScreen", UI("Fade Screen")).Set("campfire", campfire).Set("promptImage", prompt).Set("player", p);
            // Disabled so the test can detect the cutscene starting it through waking.enabled.
            waking.enabled = false;
            // A cutscene ahead that starts the scene; it is marked played until the controller
            // zone the player starts in lets it start again.
            var cutscene = Zone<Cutscene>(new Vector2(40, 8), new Vector2(10, 10)).Set("isSceneScript", true).Set("sceneScript", waking);
            cutscene.isActivated = true;
            cutscene.gameObject.SetActive(true);
            Zone<CutsceneController>(p.transform.position, new Vector2(10, 10)).Set("cutscenes", new[] { cutscene }).gameObject.SetActive(true);
        });
        // Fetched again because the callback's local waking is out of scope here.
        var waking = ui.GetComponent<WakingUpScene>();

        // Walks right toward the cutscene zone at x 40 until it enables the scene, then releases
        // the axis.
        Input0.SetAxis("Horizontal", 1);
        RunUntil(() => waking.enabled);
        Input0.SetAxis("Horizontal", 0);
        // 45 frames outlast the 0.2 s wait line, so the dialogue box is expected closed while the
        // scene keeps the player disabled.
        EngineHost.RunFrames(45);
        Assert.False(player.enabled);
        Assert.False(DialogueSystem.instance.dialogueBox.activeSelf);

        // Age lifts the fade screen; then the value shrinks until time stops at the first prompt.
        Tap("Age");
        RunUntil(() => prompt.activeSelf);
        // A timeScale of 0 holds the moment at a prompt; the Jump in the following Tap is expected
        // to restore 1.
        Assert.Equal(0, Time.timeScale);
        Assert.True(campfire.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Tiny"));
        Tap("Jump");
        Assert.Equal(1, Time.timeScale);
        Assert.Equal(1, waking.Get("eventValue"));
        // Stages 1 and 3 take one press after their wait; stage 2 two, to reach its threshold.
        for (int stage = 1; stage <= 4; stage++)
        {
            RunUntil(() => prompt.activeSelf);
            Tap("Jump");
        }
        // One Jump before the loop and four inside it leave eventValue at 4.
        Assert.Equal(4, waking.Get("eventValue"));
        Assert.True(campfire.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Large"));
        // Capped at 60 frames: fadeOutDuration is 0.5 s, so the scene's root is expected hidden
        // well within that.
        RunUntil(() => !ui.activeSelf, 60);
        Assert.True(player.enabled);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void Waking_up_too_slowly_kills_the_player_and_reloads_the_level_once()
    {
        GameObject prompt = null;
        Player player = LoadRoom(p =>
        {
            Dialogue(p, "Campfire", "wait:0.2");
            prompt = UI("Prompt", false);
            var ui = UI("Waking Up");
            ui.AddComponent<RectTransform>();
            // Only two stages: stage 1 decays twenty times faster than stage 0 and waits 5 s
            // before its prompt, so after the first Jump the value is expected to fall past
            // playerDeathValue 0.5 before any prompt appears. loadToScene is this room's build
            // index, so the death reloads the same room.
            ui.AddComponent<WakingUpScene>().Set("level", "Campfire").Set("eventValue", -1).Set("currentValue", 3f).Set("playerDeathValue", 0.5f)
                .Set("playerAnimations", new[] { "Sleep", "Stir" }).Set("decayValue", new[] { 1f, 20f }).Set("thresholdValue", new[] { 2f, 3f, 4.5f })
                .Set("promptValue", new[] { 1f, 1f }).Set("waitDuration", new[] { 0f, 5f }).Set("fadeScreenDuration", 0.5f)
                .Set("fadeScreen", UI("Fade Screen")).Set("promptImage", prompt).Set("player", p)
                .Set("loadToScene", SceneManager.GetSceneByName("Test Room").buildIndex).Set("secondsUntilLoadScene", 0.5f);
        });
        EngineHost.RunFrames(45);
        Tap("Age");
        RunUntil(() => prompt.activeSelf);
        Tap("Jump");
        RunUntil(() => player.isDead, 30);

        // A different player object on GameManager marks that the room was loaded again.
        RunUntil(() => GameManager.instance.player != player, 300);
        // Sixty more frames give any repeated load time to happen before the log is counted.
        EngineHost.RunFrames(60);
        // Exactly one LoadScene line naming the active scene's build index shows the death led to
        // a single reload.
        Assert.Single(Debug.Lines, l => l == "GameManager LoadScene: " + SceneManager.GetActiveScene().buildIndex);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void A_falling_zone_caps_the_players_fall_and_sets_its_gravity_and_a_zone_without_the_fall_restores_them()
    {
        Player player = LoadRoom(p =>
        {
            // Covers the player's start and is flagged isStartFall with fall speed -60 and
            // acceleration 3; after two frames the test expects MaxFall -60 and Gravity 300.
            Zone<FallingScene>(p.transform.position, new Vector2(20, 20)).Set("isStartFall", true).Set("setFallSpeed", -60f).Set("setFallAccel", 3f).gameObject.SetActive(true);
            // Keeps every field at its default; entering it is expected to restore MaxFall -160
            // and Gravity 900.
            Zone<FallingScene>(new Vector2(100, 8), new Vector2(20, 20)).gameObject.SetActive(true);
        });
        EngineHost.RunFrames(2);
        Assert.Equal(-60f, player.MaxFall);
        Assert.Equal(300f, player.Gravity);

        // Moved by position instead of by walking, so only the zone overlap changes between the
        // asserts.
        player.transform.position = new Vector2(100, 8);
        EngineHost.RunFrames(2);
        Assert.Equal(-160f, player.MaxFall);
        Assert.Equal(900f, player.Gravity);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void The_age_orb_shows_its_text_on_entry_and_its_button_closes_it_fades_the_screen_and_starts_every_orb_part()
    {
        GameObject textbox = null, prompt = null, lastDialogue = null, startMusic = null, orbMusic = null, white = null;
        Animator part = null;
        LoadRoom(p =>
        {
            Dialogue(p, "Orb", "The orb hums.");
            textbox = UI("Textbox", false);
            prompt = UI("Prompt", false);
            lastDialogue = UI("Last Dialogue", false);
            startMusic = new GameObject("Start Music");
            orbMusic = new GameObject("Orb Music");
            orbMusic.SetActive(false);
            white = UI("White");
            // Starts fully transparent, so alpha 1 later shows the fade ran.
            white.GetComponent<Image>().color = new Color(1, 1, 1, 0);
            var fade = white.AddComponent<FadeScreen>().Set("isTriggerOnEnable", true);
            fade.fadeToValue = 1;
            fade.secondsToFade = 0.5f;
            // Disabled with isTriggerOnEnable set, so the fade starts only when the orb enables
            // it; its 0.5 s fits in the 40 frames waited after Age.
            fade.enabled = false;
            part = new GameObject("Orb Ring").AddComponent<Animator>();
            // The part carries the animation name the orb is expected to start on it.
            part.gameObject.AddComponent<AgeOrbSceneParts>().Set("animName", "Awaken");
            Zone<AgeOrbScene>(p.transform.position, new Vector2(20, 20)).Set("level", "Orb").Set("textboxGameObject", textbox)
                .Set("textbox", textbox.AddComponent<TMPro.TextMeshProUGUI>()).Set("inputName", "Age").Set("promptImage", prompt)
                .Set("LastDialogue", lastDialogue).Set("startMusic", startMusic).Set("orbRoomMusic", orbMusic).Set("fadeScreen", fade).gameObject.SetActive(true);
        });
        // Two frames inside the zone: the Orb file's line shows in the textbox, the prompt appears
        // and the start music gives way to the orb-room music.
        EngineHost.RunFrames(2);
        Assert.True(textbox.activeSelf);
        Assert.Equal("The orb hums.", textbox.GetComponent<TMPro.TextMeshProUGUI>().text);
        Assert.True(prompt.activeSelf && orbMusic.activeSelf && !startMusic.activeSelf);

        Tap("Age");
        Assert.False(textbox.activeSelf || prompt.activeSelf);
        Assert.True(lastDialogue.activeSelf);
        Assert.True(part.GetCurrentAnimatorStateInfo(0).IsName("Awaken"));
        // 40 frames exceed the 0.5 s fade to full white.
        EngineHost.RunFrames(40);
        Assert.Equal(1f, white.GetComponent<Image>().color.a);

        // Left and entered again after the answer, the orb shows no textbox it could not close.
        Transform player = GameManager.instance.player.transform;
        Vector3 inside = player.position;
        // Forty units right is outside the 20 by 20 zone; the player then returns to enter it
        // again.
        player.position = inside + new Vector3(40, 0);
        EngineHost.RunFrames(2);
        player.position = inside;
        EngineHost.RunFrames(2);
        Assert.False(textbox.activeSelf || prompt.activeSelf);
        // The fade component stays enabled, so re-entry did not undo it.
        Assert.True(white.GetComponent<FadeScreen>().enabled);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void A_quick_time_event_slows_time_while_the_player_is_inside_until_its_button_restores_it_and_swaps_the_listed_parts()
    {
        GameObject prompt = null, gate = null;
        MapCursorHandler script = null;
        LoadRoom(p =>
        {
            prompt = UI("Prompt", false);
            gate = new GameObject("Gate");
            script = new GameObject("Map Cursor").AddComponent<MapCursorHandler>();
            // Starts disabled so its enabling by the event is observable.
            script.enabled = false;
            Zone<QuickTimeEvent>(p.transform.position, new Vector2(20, 20)).Set("inputName", "Jump").Set("promptImage", prompt)
                .Set("scriptsToEnable", new MonoBehaviour[] { script }).Set("gameObjectsToDisable", new[] { gate }).gameObject.SetActive(true);
        });
        // Thirty frames inside the zone: time is expected at half speed with the prompt shown.
        EngineHost.RunFrames(30);
        Assert.Equal(0.5f, Time.timeScale);
        Assert.True(prompt.activeSelf);

        Tap("Jump");
        // Ten more frames before checking that time, prompt, script and gate have all changed.
        EngineHost.RunFrames(10);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(prompt.activeSelf);
        Assert.True(script.enabled);
        Assert.False(gate.activeSelf);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void Time_slows_with_the_players_distance_to_the_trigger_target_and_a_time_scaler_ramps_it_on_enable()
    {
        // The 100 by 20 zone sits at x 50 with its target at x 100, and measures only the x
        // distance to the target.
        Player player = LoadRoom(p => Zone<TimeScaleTrigger>(new Vector2(50, 8), new Vector2(100, 20)).Set("timeScale", 0.2f)
            .Set("targetPos", new Vector2(100, 8)).Set("isUsingXDist", true).gameObject.SetActive(true));
        Input0.SetAxis("Horizontal", 1);
        RunUntil(() => player.transform.position.x >= 50);
        EngineHost.RunFrames(1);
        // Halfway to the target, time is expected between 0.55 and 0.65; near the target, at x 91,
        // it is expected at the configured 0.2.
        Assert.InRange(Time.timeScale, 0.55f, 0.65f);
        RunUntil(() => player.transform.position.x >= 91);
        EngineHost.RunFrames(1);
        Assert.Equal(0.2f, Time.timeScale, 3);

        // The scaler, on enable: from 1 to 0.25 over 0.5 s of scaled time.
        var scaler = new GameObject("Time Scaler");
        // Inactive while configured, so the scaler's enable sees the start, end and duration.
        scaler.SetActive(false);
        scaler.AddComponent<TimeScaler>().Set("startValue", 1f).Set("endValue", 0.25f).Set("timeToFinish", 0.5f);
        // The trigger is switched off so only the scaler writes Time.timeScale from here on.
        UnityEngine.Object.FindObjectOfType<TimeScaleTrigger>().enabled = false;
        scaler.SetActive(true);
        EngineHost.RunFrames(10);
        // Ten frames in, the ramp is only partway from 1 to 0.25.
        Assert.InRange(Time.timeScale, 0.5f, 0.9f);
        // The 0.5 s is scaled time and the scale is falling, so the ramp takes longer than 30 real
        // frames; 70 frames in all leave it finished at 0.25.
        EngineHost.RunFrames(60);
        Assert.Equal(0.25f, Time.timeScale);
        Assert.Empty(EngineHost.Exceptions);
    }
}
