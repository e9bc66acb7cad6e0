/*
 * Builds in code the objects that scene assets would otherwise hold. Start registers two scene
 * builders with EngineHost and loads the first one. That builder makes a GameManager root whose
 * children are its managers, menus, loading screen and dialogue system. The level builder lays a
 * floor, a checkpoint list with one entry, a camera and the player at the checkpoint's position.
 * Private fields are filled through chained Set calls by name once the objects they point to
 * exist, and the player is built inactive and switched on only after all its parts are wired.
 */
using System.Collections.Generic;
using System.Linq;
using Com.LuisPedroFonseca.ProCamera2D;
using FMODUnity;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

/// <summary>
/// The engine's part that scene files would do: the boot objects, wired the way GameManager.Awake
/// looks them up, and a level with a floor, a checkpoint, a camera and the player.
/// </summary>
public static class Boot
{
    /// <summary>
    /// Level is also the only entry in the boot scene's level list, so the list and the registered
    /// scene share one name.
    /// </summary>
    public const string StartScreen = "Start Screen", Level = "Intro Pandora";

    /// Registers the scenes and loads the boot scene; returns the GameManager that came up.
    public static GameManager Start()
    {
        EngineHost.RegisterScene(StartScreen, BuildBootScene);
        // The lambda discards BuildLevel's Player result so the level can be registered as a plain
        // builder, like BuildBootScene.
        EngineHost.RegisterScene(Level, () => BuildLevel());
        EngineHost.StartFirstScene(0);
        // This is read after the first scene has loaded, so it is whatever GameManager.instance
        // holds by then; Program reports a null result as missing.
        return GameManager.instance;
    }

    /// <summary>
    /// Passing false to SetParent keeps the child at zero local position under the parent. An
    /// inactive child keeps its components from starting until something activates it.
    /// </summary>
    static GameObject Child(string name, Transform parent, bool active = true)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.SetActive(active);
        return go;
    }

    public static GameObject Camera()
    {
        // The MainCamera tag is what Unity's Camera.main looks for.
        var camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.AddComponent<Camera>();
        camera.AddComponent<ProCamera2D>();
        camera.AddComponent<ProCamera2DContentFitter>();
        camera.AddComponent<ProCamera2DParallax>();
        camera.AddComponent<GrayscaleLayers>().enabled = false;
        return camera;
    }

    public static void BuildBootScene()
    {
        // Each scene builder makes its own camera; BuildLevel calls Camera again for the level.
        Camera();

        var levels = ScriptableObject.CreateInstance<LevelNameListSO>();
        levels.levelNames = new List<string> { Level };
        // This gives one group whose last level is index 0, the only level in levelNames.
        levels.levelGrouping = new List<int> { 0 };

        var root = new GameObject("GameManager");
        var gameManager = root.AddComponent<GameManager>();
        // Kept with GameManager across loads: PauseMenuSystem looks it up once.
        Child("EventSystem", root.transform).AddComponent<EventSystem>();
        root.AddComponent<AchievementManager>();
        root.AddComponent<AreaRecordManager>();
        Child("ProgressDataSystem", root.transform).AddComponent<ProgressDataSystem>();
        var pause = Child("PauseMenuSystem", root.transform).AddComponent<PauseMenuSystem>();
        // The pause panel, background and cursor start inactive, so nothing of the pause menu
        // shows until it is opened.
        pause.Set("menuPanel", Child("Pause Panel", pause.transform, false)).Set("backgroundGO", Child("Pause Background", pause.transform, false))
            .Set("pauseMenuCursor", Child("Pause Cursor", pause.transform, false));
        // This public field is assigned directly; the graphics panel is built under the pause menu
        // object.
        gameManager.graphicsMenuHandler = BuildGraphicsMenu(pause.transform);
        var fader = Child("ScreenFader", root.transform).AddComponent<ScreenFader>();
        // The fade image sits on the fader's own object, not on a child.
        fader.FadeImage = fader.gameObject.AddComponent<Image>();
        var cursor = Child("Cursor", root.transform);
        cursor.AddComponent<CursorHandler>();
        cursor.AddComponent<Image>();
        cursor.AddComponent<Animator>();
        // The overworld canvas starts hidden; only its level-select component is given the level
        // list.
        var overworld = Child("Overworld Canvas", root.transform, false);
        overworld.AddComponent<OverworldLevelSelectScript>().levelNameListSO = levels;
        var loading = Child("Loading Screen", root.transform).AddComponent<LoadingScreenHandler>();
        var loadingImage = Child("Loading Image", loading.transform);
        loadingImage.AddComponent<Image>();
        // Set accepts plain values as well as objects, here a float for MIN_TIME_TO_SHOW.
        loading.Set("loadingScreenImage", loadingImage).Set("percentLoadedText", Child("Percent", loading.transform).AddComponent<TextMeshProUGUI>())
            .Set("MIN_TIME_TO_SHOW", 0.5f);

        BuildDialogueSystem(root.transform);

        // GameManager's own fields are set last because they refer to objects built above, such as
        // the overworld's component and the loading handler. The remaining targets are created
        // inline in the chain.
        gameManager.Set("overworldCanvas", overworld).Set("overworldLevelSelectScript", overworld.GetComponent<OverworldLevelSelectScript>())
            .Set("controlMenuHandler", Child("Control Menu", root.transform, false).AddComponent<ControlMenuHandler>())
            .Set("gameCursor", cursor).Set("titleCursor", Child("Title Cursor", root.transform))
            .Set("startMenuCanvas", Child("Start Menu Canvas", root.transform))
            .Set("mainMenuBGMHandler", Child("Main Menu BGM", root.transform).AddComponent<MainMenuBGMHandler>())
            .Set("audioController", Child("Audio Controller", root.transform).AddComponent<AudioController>())
            .Set("loadingScreenHandler", loading).Set("levelNameListSO", levels);
    }

    /// The graphics panel of the pause menu: the dropdowns it fills and the keep-changes popup
    /// with its countdown; GameManager applies the kept settings through it at launch.
    static GraphicsMenuHandler BuildGraphicsMenu(Transform pause)
    {
        // The panel and its keep-changes popup both start inactive, the popup nested inside the
        // panel.
        var panel = Child("Graphics Panel", pause, false);
        panel.AddComponent<PauseMenuController>();
        var popup = Child("Keep Changes Popup", panel.transform, false);
        return panel.AddComponent<GraphicsMenuHandler>().Set("resolutionDropdown", Child("Resolution", panel.transform).AddComponent<TMP_Dropdown>())
            .Set("windowModeDropdown", Child("Window Mode", panel.transform).AddComponent<TMP_Dropdown>())
            .Set("popupPanel", popup).Set("popupPanelTextbox", Child("Countdown", popup.transform).AddComponent<TextMeshProUGUI>());
    }

    /// The dialogue system GameManager keeps across levels: the box with its portrait and text, the
    /// voices (PlayVoice falls back to NPC, then Default), source texts in "en", and the player freed
    /// when a dialogue ends.
    static void BuildDialogueSystem(Transform parent)
    {
        var voices = ScriptableObject.CreateInstance<DialogueVoices>();
        // The voices are listed in the order named in the summary: Pandora, then the NPC and
        // Default fallbacks.
        voices.characterVoices = new[] { Voice("Pandora"), Voice("NPC"), Voice("Default") };
        var dialogue = Child("Dialogue System", parent).AddComponent<DialogueSystem>();
        var box = Child("Dialogue Box", dialogue.transform, false);
        var portrait = Child("Portrait", box.transform).AddComponent<Image>();
        dialogue.dialogueBox = box;
        dialogue.language = "en";
        dialogue.textSfxEventPath = "event:/SFX/Dialogue Text";
        // The chained assignment sets all five end flags to true in one statement.
        dialogue.playerCanAnimateEnd = dialogue.playerCanMoveEnd = dialogue.playerCanJumpEnd = dialogue.playerCanShiftEnd = dialogue.playerCanShootEnd = true;
        // The text sits under the portrait, and the arrow starts hidden. The single Dialogue Box
        // Position transform is the only place the box can be put.
        dialogue.Set("dialogueVoices", voices).Set("image", portrait).Set("textbox", Child("Text", portrait.transform).AddComponent<TextMeshProUGUI>())
            .Set("arrowNext", Child("Arrow Next", box.transform, false)).Set("displaySpeed", 0.01f)
            .Set("dialogueBoxPositions", new[] { Child("Dialogue Box Position", dialogue.transform).transform });
    }

    /// <summary>
    /// Each voice has a single "Normal" emotion whose event path is the name appended to the voices
    /// path; for example, Voice("NPC") gives "event:/Voices/NPC".
    /// </summary>
    static CharacterVoices Voice(string name)
        => new CharacterVoices { name = name, emotionVoices = new[] { new EmotionVoices { eventPath = "event:/Voices/" + name, emotions = new[] { "Normal" } } } };

    /// A level: a solid floor, the checkpoint the player starts at, a camera and the player.
    public static Player BuildLevel()
    {
        Camera();
        var floor = new GameObject("Floor") { layer = LayerMask.NameToLayer("Ground") };
        floor.transform.position = new Vector2(0, -10);
        // With its center at y = -10 and a height of 20, the floor's top is at y = 0, and it spans
        // x from -200 to 200.
        floor.AddComponent<BoxCollider2D>().size = new Vector2(400, 20);

        var checkpoints = new GameObject("CheckpointManager").AddComponent<CheckpointManager>();
        var checkpoint = Child("Checkpoint 0", checkpoints.transform);
        checkpoint.transform.position = new Vector2(0, 8);
        // The list holds this one checkpoint.
        checkpoints.checkpoints = new List<Checkpoint> { checkpoint.AddComponent<Checkpoint>() };

        // Here is a worked check of the start height. The player's 8 by 16 box, centered at y = 8,
        // has its bottom at y = 0, exactly on the floor's top. Actor's 0.1 inset keeps that touch
        // from counting as an overlap, while the one-unit-down check sees the floor.
        return BuildPlayer(new Vector2(0, 8));
    }

    /// The player prefab: Player, PlayerShift and PlayerAgeShooter with the children they read.
    public static Player BuildPlayer(Vector2 position)
    {
        var go = new GameObject("Player") { tag = "Player", layer = LayerMask.NameToLayer("Player") };
        go.SetActive(false);
        go.transform.position = position;
        // The collider is added before Player so that Actor.Awake finds it through GetComponent
        // when the object activates.
        go.AddComponent<BoxCollider2D>().size = new Vector2(8, 16);
        // A kinematic body is not moved by physics gravity, which leaves position changes to
        // Actor's whole-unit moves.
        go.AddComponent<Rigidbody2D>().isKinematic = true;
        var player = go.AddComponent<Player>();
        // The root has no SpriteRenderer, so Actor.Awake's GetComponentInChildren lands on a
        // child, starting with this first-created "Sprite".
        player.animator = Sprite("Sprite", go.transform).AddComponent<Animator>();
        player.animator2 = Sprite("Sprite 2", go.transform).AddComponent<Animator>();
        player.solid_layer = LayerMask.GetMask("Ground", "Solid", "DeathGround");
        // Ground and solid checks use the same three layers.
        player.ground_layer = LayerMask.GetMask("Ground", "Solid", "DeathGround");
        player.oneway_layer = LayerMask.GetMask("OneWay");
        player.water_layer = LayerMask.GetMask("Water");
        player.ionKeyPosition = Child("Ion Key Position", go.transform).transform;
        player.DashDustParticle = new GameObject("Dash Dust");

        var shift = go.AddComponent<PlayerShift>();
        shift.shiftCursor = Child("Shift Cursor", go.transform, false).transform;
        var dashSoul = Child("Dash Soul", go.transform);
        dashSoul.AddComponent<Animator>();
        // Each ring has eight sprite children under an inactive parent, and each arrow set has
        // eight sprites.
        shift.Set("dashSoul", dashSoul).Set("directionSelector", Ring("Direction Selector", go.transform))
            .Set("radialSelector", Ring("Radial Selector", go.transform)).Set("shiftDuration", 5f).Set("shiftCooldown", 0.5f)
            .Set("grayscaleStartDelay", 1f).Set("directionArrow", Arrows("Arrow")).Set("directionArrowColored", Arrows("Arrow Lit"))
            .Set("deAgeDirectionArrowColored", Arrows("Arrow De-Age"));
        var audio = Child("Audio", go.transform).AddComponent<AudioManagerActor>();
        audio.fmodSounds = new[] { new FMODSound { name = "Player_ShiftMode" } };
        // The snapshot emitter starts inactive and carries a single "Intensity" parameter.
        var snapshot = Child("Ageless Snapshot", go.transform, false).AddComponent<StudioEventEmitter>();
        snapshot.Params = new[] { new ParamRef { Name = "Intensity" } };
        shift.Set("audioManagerActor", audio).Set("agelessSnapshot", snapshot);

        var shooter = go.AddComponent<PlayerAgeShooter>();
        var bow = Sprite("Bow And Arms", go.transform);
        shooter.bowAndArmsAnim = bow.AddComponent<Animator>();
        // The two width markers sit one unit above and one unit below the bow's origin.
        shooter.Set("bowAndArmsGO", bow).Set("projectileOrigin", Child("Projectile Origin", bow.transform))
            .Set("bowArmsArrowWidthTop", Place(Child("Arrow Width Top", bow.transform), new Vector2(0, 1)))
            .Set("bowArmsArrowWidthBot", Place(Child("Arrow Width Bottom", bow.transform), new Vector2(0, -1)))
            .Set("line_layer", (LayerMask)LayerMask.GetMask("Ground", "Solid", "Interactable", "Destructible", "Glowbug", "Enemy"))
            .Set("lineRenderer", Child("Line", go.transform).AddComponent<LineRenderer>())
            .Set("ageProjectile", AgeShotPrefab()).Set("projectileSpeed", 300f).Set("projectileDuration", 1f).Set("projectileMaxPower", 1f);

        // Activation starts every component added above at once, with all fields in place.
        go.SetActive(true);
        return player;
    }

    /// The age shot prefab the shooter pools: a small trigger that hits agers, enemies and mounts,
    /// and the player once reflected or thrown back; the burst it leaves where it ages.
    static GameObject AgeShotPrefab()
    {
        var shot = new GameObject("Age Shot");
        // The template stays inactive itself; only the copies taken from it are meant to run.
        shot.SetActive(false);
        shot.AddComponent<SpriteRenderer>();
        shot.AddComponent<BoxCollider2D>().size = new Vector2(4, 2);
        shot.GetComponent<BoxCollider2D>().isTrigger = true;
        // The mask includes Player, so a shot can also hit the player.
        shot.AddComponent<AgeShot>().shotCollision = LayerMask.GetMask("Solid", "OneWay", "Interactable", "Destructible", "Glowbug", "Enemy", "Player");
        shot.GetComponent<AgeShot>().Set("ageParticlePrefab", new GameObject("Age Burst"));
        return shot;
    }

    /// <summary>
    /// This returns the transform rather than the object, so the result can go straight into Set.
    /// </summary>
    static Transform Place(GameObject go, Vector2 localPosition)
    {
        go.transform.localPosition = localPosition;
        return go.transform;
    }

    static GameObject Sprite(string name, Transform parent)
    {
        var go = Child(name, parent);
        go.AddComponent<SpriteRenderer>();
        return go;
    }

    /// <summary>
    /// The result is eight textureless sprites named with the given name plus 0 to 7; for example,
    /// Arrows("Arrow") gives "Arrow 0" through "Arrow 7".
    /// </summary>
    static Sprite[] Arrows(string name) => Enumerable.Range(0, 8).Select(i => new Sprite { name = name + " " + i }).ToArray();

    /// The eight direction arrows (or highlights) PlayerShift indexes, hidden until launch mode.
    static GameObject Ring(string name, Transform parent)
    {
        var ring = Child(name, parent, false);
        // Only the ring itself is inactive; its eight children, named with the ring's name plus 0
        // to 7, are active under it.
        for (int i = 0; i < 8; i++) Sprite(name + " " + i, ring.transform);
        return ring;
    }
}
