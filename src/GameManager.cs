/*
 * Acts as a singleton that persists across scene loads and holds the shared game state and
 * services. It routes input, language changes, scene loading and per-level setup. Awake claims the
 * single instance, subscribes to Rewired controller events, restores saved graphics and language
 * settings, and caches components and layer numbers; any later copy destroys itself instead. Each
 * frame, Update decides whether a gamepad or keyboard/mouse is in use and raises
 * ControllerChangeEvents when that switches, toggles the meter and counts time spent frozen.
 * OnLevelWasLoaded either rebuilds the main menu for scene 0 or places the player at a checkpoint
 * or saved position, reading overworldCheckpointVal and isLoading and then resetting them.
 */
using Com.LuisPedroFonseca.ProCamera2D;
using FMOD.Studio;
using FMODUnity;
using I2.Loc;
using Rewired;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Other code reaches this through the static instance field. Many service references are filled in
/// Awake from components on this object or its children, so those must sit on or below it;
/// controlMenuHandler, overworldCanvas, audioController, mainMenuBGMHandler and
/// loadingScreenHandler come from the inspector instead.
/// </summary>
public class GameManager : MonoBehaviour {

    /// <summary>
    /// Set by whichever of Awake or OnLevelWasLoaded runs first on a surviving object; any other
    /// GameManager that reaches those checks destroys its own GameObject.
    /// </summary>
    public static GameManager instance;
    /// <summary>
    /// Rewired player 0, fetched in Awake; every action-reading Rw helper below goes through it.
    /// </summary>
    Rewired.Player rewiredPlayer;
    public bool isUsingAchievements = false;
    public bool isDemoBuild = false;
    public bool canPause = true;
    public bool isDebugInputEnabled = false;
    public bool isRecordingMode = false;
    public bool isRoomTransition = false;
    /// <summary>
    /// Awake sets it true when no language is stored. Setting it true in the inspector makes Awake
    /// wipe the stored language first. Both language setters clear it.
    /// </summary>
    public bool isFirstTimeOpenGame = false;

    [Header("Room Debug")]
    public bool isShowingRoomName = false;
    public TMPro.TextMeshProUGUI roomNameUI = null;

    [Header("GameManager Properties")]

    // The main camera for the game
    public Camera mainCamera = null;
    public ProCamera2D proCamera2D = null;
    public ProCamera2DContentFitter proCamera2DContentFitter = null;
    public GameObject grayscaleCamera = null;
    public ProgressDataSystem progressDataSystem = null;
    public PauseMenuSystem pauseMenuSystem = null;
    public ControlMenuHandler controlMenuHandler = null;
    public MainMenuBGMHandler mainMenuBGMHandler = null;
    public GraphicsMenuHandler graphicsMenuHandler = null;
    public AudioController audioController = null;
    public AchievementManager achievementManager = null;
    public ScreenFader screenFader = null;
    public AreaRecordManager areaRecordManager = null;
    /// <summary>
    /// When true at the next gameplay level load, OnLevelWasLoaded re-anchors the parallax root to
    /// the camera and clears it.
    /// </summary>
    public bool isLoading = false;
    public bool isScreenFading = false;
    public bool isPaused = false;

    // Max stick distance 1.0, Dead stick distance 0.25 (we're limiting)
    public float deadZone = .25f;

    // Active Input
    public bool isUsingController = false;
    public bool isControllerConnected = false;

    [SerializeField] Vector2 playerLocation;

    public Player player;
    public Player vi;
    /// <summary>
    /// Checkpoint index used by the next gameplay load. It is reset to -1 at the end of that load,
    /// and a negative value makes the load use the saved position instead.
    /// </summary>
    public int overworldCheckpointVal = 0;
    public GameObject gameCursor;
    public Image gameCursorSR;
    public GameObject titleCursor;


    public RectTransform overworldCursor;
    public Vector2 overworldCursorSize;
    public Vector2 overworldCursorOffset;

    [Header("Configuration")]
    public Vector2 TileSize;
    [Header("Level Spawn Point")]
    public Vector2 SpawnPosVec2;

    [Header("Events")]
    // Events
    public UnityEngine.Events.UnityEvent OnPlayerDeadEvents = null;
    public UnityEngine.Events.UnityEvent OnPlayerRespawnEvents = null;
    public UnityEngine.Events.UnityEvent NextLevelEvents = null;
    public UnityEngine.Events.UnityEvent LanguageChangeEvents = null;
    public UnityEngine.Events.UnityEvent ControllerChangeEvents = null;

    //set this to true when the player is doing a meter launch.
    public bool isTimeFrozen = false;
    public bool playerIsInLaunchMode = false;
    public bool playerIsInPortalMode = false;
    public bool isMeterVisible = false;

    [Header("Secret Values")]
    //Used for Secrets
    public int creaturesKilled = 0;
    /// <summary>
    /// Grows in Update by Time.deltaTime while isTimeFrozen is true.
    /// </summary>
    public float secondsInShift = 0;

    [Header("Level Values")]
    public RoomCheckpoint currentRoomCP;
    public string location = "";
    public string level = "";
    public int scene = 0;
    public int number = 0;
    public string cpLevel = "";
    /// <summary>
    /// cpScene and cpNumber are set back to 0 on each non-menu level load.
    /// </summary>
    public int cpScene = 0;
    public float cpNumber = 0;
    public LevelNameListSO levelNameListSO = null;

    [Header("Loading Screen Variables")]
    [SerializeField]
    LoadingScreenHandler loadingScreenHandler = null;

    [Header("Content Fitter Properties")]
    [SerializeField] float contentFitterOriginalWidth;

    [SerializeField]
    GameObject startMenuCanvas = null;
    [SerializeField]
    public GameObject overworldCanvas = null;
    [SerializeField]
    public OverworldLevelSelectScript overworldLevelSelectScript = null;

    [SerializeField]
    bool isExitToMainMenu = false;
    [SerializeField]
    public bool isExitingLevel = false;

    public InputTranslation inputTranslation = null;

    [Header("Actor Manager")]
    [SerializeField]
    Dictionary<GameObject, GhostActor> activeActorList = null;
    [SerializeField]
    Dictionary<GameObject, PlantFood> activePlantFoodList = null;

    [Header("Layers")]
    public int player_layer_value;
    public int deathGround_layer_value;
    public int ground_layer_value;
    public int solid_layer_value;
    public int oneway_layer_value;
    public int ignoreDefaults_layer_value;
    public int interactable_layer_value;
    public int glowbug_layer_value;
    public int destructible_layer_value;
    public int enemyIgnoreDefaults_layer_value;
    public int ui_layer_value;

    /// <summary>
    /// Non-null while a freeze is pending or running; FreezeFrames ignores new requests until the
    /// coroutine sets it back to null.
    /// </summary>
    IEnumerator freezeFrameIEnum = null;

    [Header("Audio Properties")]
    [SerializeField, EventRef]
    public string backButtonEventPath = "";

    void Awake()
    {
        // Keeps this object and its children across scene changes. The early return below keeps a
        // duplicate from subscribing to events or touching shared state.
        DontDestroyOnLoad(gameObject);

        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(gameObject);
            return;
        }

        // Have to do because we disable this object
        Rewired.ReInput.ControllerConnectedEvent += OnControllerConnected;
        Rewired.ReInput.ControllerDisconnectedEvent += OnControllerDisconnected;
        Rewired.ReInput.ControllerPreDisconnectEvent += OnControllerPreDisconnect;

        // Clearing the stored language here makes the empty-string check below take the first-open
        // path.
        if(isFirstTimeOpenGame)
        {
            PlayerPrefs.SetString("Language", "");
        }

        if(graphicsMenuHandler != null)
        {
            graphicsMenuHandler.LoadGraphicsSetting();
        }

        // A stored language code is re-applied through ChangeLanguageCode, which writes it back
        // and raises LanguageChangeEvents. With nothing stored, the game is treated as opened for
        // the first time.
        if (!string.IsNullOrEmpty(PlayerPrefs.GetString("Language")))
        {
            print("PlayerPrefs.GetString(Language): " + PlayerPrefs.GetString("Language"));
            ChangeLanguageCode(PlayerPrefs.GetString("Language"));
        }
        else
        {
            isFirstTimeOpenGame = true;
        }

        // overworldCanvas and controlMenuHandler are assigned in the inspector and are used here
        // without null checks.
        overworldLevelSelectScript = overworldCanvas.GetComponent<OverworldLevelSelectScript>();
        controlMenuHandler.SetupDefaultControls();

        Application.targetFrameRate = 60;
        rewiredPlayer = ReInput.players.GetPlayer(0);

        if (gameCursor == null)
        {
            // Falls back to the first CursorHandler among the children when no cursor was
            // assigned.
            gameCursor = GetComponentInChildren<CursorHandler>().gameObject;
        }
        gameCursorSR = gameCursor.GetComponentInChildren<Image>();

        // Camera.main is found by tag; the camera, ProCamera2D and content fitter are looked up
        // again on each level load.
        mainCamera = Camera.main;

        proCamera2D = mainCamera.GetComponent<ProCamera2D>();
        proCamera2DContentFitter = mainCamera.GetComponent<ProCamera2DContentFitter>();

        if (proCamera2DContentFitter != null)
        {
            contentFitterOriginalWidth = proCamera2DContentFitter.TargetWidth;
        }

        progressDataSystem = GetComponentInChildren<ProgressDataSystem>();
        achievementManager = GetComponent<AchievementManager>();
        progressDataSystem.gameObject.SetActive(true);

        pauseMenuSystem = GetComponentInChildren<PauseMenuSystem>();
        screenFader = GetComponentInChildren<ScreenFader>();

        activeActorList = new Dictionary<GameObject, GhostActor>();

        // Plant
        activePlantFoodList = new Dictionary<GameObject, PlantFood>();

        areaRecordManager = GetComponent<AreaRecordManager>();

        player_layer_value = LayerMask.NameToLayer("Player");
        deathGround_layer_value = LayerMask.NameToLayer("DeathGround");
        ground_layer_value = LayerMask.NameToLayer("Ground");
        ignoreDefaults_layer_value = LayerMask.NameToLayer("IgnoreDefaults");
        solid_layer_value = LayerMask.NameToLayer("Solid");
        oneway_layer_value = LayerMask.NameToLayer("OneWay");
        interactable_layer_value = LayerMask.NameToLayer("Interactable");
        destructible_layer_value = LayerMask.NameToLayer("Destructible");
        enemyIgnoreDefaults_layer_value = LayerMask.NameToLayer("EnemyIgnoreDefaults");
        ui_layer_value = LayerMask.NameToLayer("UI");
        glowbug_layer_value = LayerMask.NameToLayer("Glowbug");

        // Keeps the device screen from dimming or sleeping while the game runs.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }

    /// <summary>
    /// Removes the three Rewired handlers added in Awake, so the static events no longer point at a
    /// destroyed object.
    /// </summary>
    void OnDestroy()
    {
        // Have to do because we disable this object
        Rewired.ReInput.ControllerConnectedEvent -= OnControllerConnected;
        Rewired.ReInput.ControllerDisconnectedEvent -= OnControllerDisconnected;
        Rewired.ReInput.ControllerPreDisconnectEvent -= OnControllerPreDisconnect;
    }

    void OnControllerConnected(ControllerStatusChangedEventArgs args)
    {
        isControllerConnected = true;
    }

    void OnControllerDisconnected(ControllerStatusChangedEventArgs args)
    {
        // Losing a controller switches back to keyboard/mouse and zeroes the player's move axes,
        // so the last stick input stops driving movement. This path expects player to be set.
        isControllerConnected = false;
        if (isUsingController)
        {
            isUsingController = false;
            player.moveX = player.moveY = 0;
        }
    }

    void OnControllerPreDisconnect(ControllerStatusChangedEventArgs args)
    {
        Debug.Log("A controller is being disconnected! Name = " + args.name + " Id = " + args.controllerId + " Type = " + args.controllerType);
    }

    // Start is called before the first frame update
    void Start()
    {
        // Looks up the grayscale helper camera by name and hides it if it exists.
        grayscaleCamera = GameObject.Find("_Main Camera_GrayScaleTmpCam");
        if (grayscaleCamera != null)
        {
            grayscaleCamera.SetActive(false);
        }

        if(roomNameUI != null)
        {
            // Shows the room-name label only when isShowingRoomName is on.
            roomNameUI.gameObject.SetActive(isShowingRoomName);
        }
    }

    // Update is called once per frame
    void Update()
    {
        // check controls for icons
        if (!controlMenuHandler.gameObject.activeSelf)
        {
            // Rewired's last active controller type decides isUsingController.
            // ControllerChangeEvents fires only on a switch: toward the gamepad in this branch,
            // away from it in the else branch. None of this runs while the control menu object is
            // active.
            if (!isUsingController)
            {
                // If we are TAS checking the player's inputs don't check the controller as the player is controlling the player.
                if (player != null)
                {
                    if (player.playerAgeShooter != null && player.playerShift != null)
                    {
                        // A switch to the gamepad waits while the age shooter is rotating or the
                        // shift is driven by the mouse.
                        if (!player.playerAgeShooter.isRotating && !player.playerShift.isUsingMouse)
                        {
                                isUsingController = ReInput.controllers.GetLastActiveControllerType() == ControllerType.Joystick;
                                if (isUsingController)
                                {
                                    ControllerChangeEvents.Invoke();
                                }
                        }
                    }
                    else
                    {
                        // When the player lacks either component, detection runs with no guard.
                        isUsingController = ReInput.controllers.GetLastActiveControllerType() == ControllerType.Joystick;
                        if (isUsingController)
                        {
                            ControllerChangeEvents.Invoke();
                        }
                    }
                }
                else
                {
                    isUsingController = ReInput.controllers.GetLastActiveControllerType() == ControllerType.Joystick;
                    if (isUsingController)
                    {
                        ControllerChangeEvents.Invoke();
                    }
                }
            }
            else
            {
                // If we are TAS checking the player's inputs don't check the controller as the player is controlling the player.
                if (player != null)
                {
                    if (player.playerAgeShooter != null && player.playerShift != null)
                    {
                        // Switching away from the gamepad waits only for the rotation;
                        // isUsingMouse is not consulted here.
                        if (!player.playerAgeShooter.isRotating)
                        {
                            isUsingController = ReInput.controllers.GetLastActiveControllerType() == ControllerType.Joystick;

                            if (!isUsingController)
                            {
                                ControllerChangeEvents.Invoke();
                            }
                        }
                    }
                    else
                    {
                        isUsingController = ReInput.controllers.GetLastActiveControllerType() == ControllerType.Joystick;

                        if (!isUsingController)
                        {
                            ControllerChangeEvents.Invoke();
                        }
                    }
                }
                else
                {
                    isUsingController = ReInput.controllers.GetLastActiveControllerType() == ControllerType.Joystick;

                    if (!isUsingController)
                    {
                        ControllerChangeEvents.Invoke();
                    }
                }
            }
        }

        // Turn on the cursor
        if(titleCursor != null && !gameCursor.activeSelf)
        {
            // While the in-game cursor is hidden, the title cursor shows only when the overworld
            // canvas is inactive.
            titleCursor.SetActive(!overworldCanvas.activeSelf);
        }

        #region Debug
        // Loads the scene below the current scene.
        if (isDebugInputEnabled && Input.GetKeyDown(KeyCode.I))
        {
            LoadScene(SceneManager.GetActiveScene().buildIndex - 1);
        }
        // Loads the scene above the current scene.
        if (isDebugInputEnabled && Input.GetKeyDown(KeyCode.O))
        {
            LoadScene(SceneManager.GetActiveScene().buildIndex + 1);
        }
        #endregion

        if (!isPaused && RwGetButtonDown("Toggle"))
        {
            // The Toggle action flips meter visibility, but is ignored while paused.
            isMeterVisible = !isMeterVisible;
        }

        // check to see if the player shifts or not.
        if (isTimeFrozen)
        {
            // Time.deltaTime is scaled, so nothing is added on frames where timeScale is 0.
            secondsInShift += Time.deltaTime;
        }
        
        if(isExitingLevel)
        {
            // Forces normal speed every frame while exiting, overriding any freeze or slowdown.
            Time.timeScale = 1f;
        }
    }

    /// <summary>
    /// Takes a language name as I2 Localization knows it. It sets the current language, stores the
    /// resolved code in PlayerPrefs and raises LanguageChangeEvents.
    /// </summary>
    public void ChangeLanguage(string language)
    {
        if(isFirstTimeOpenGame)
        {
            isFirstTimeOpenGame = false;
        }

        // The stored value is the language code that I2 resolves, not the name passed in, so Awake
        // later passes a code to ChangeLanguageCode.
        LocalizationManager.CurrentLanguage = language;
        PlayerPrefs.SetString("Language", LocalizationManager.CurrentLanguageCode);
        print("Changed Language to " + LocalizationManager.CurrentLanguage);
        LanguageChangeEvents.Invoke();
    }

    /// <summary>
    /// Sets the language by code and otherwise behaves like ChangeLanguage. Awake uses it to
    /// restore the code stored in PlayerPrefs.
    /// </summary>
    public void ChangeLanguageCode(string languageCode)
    {
        if(isFirstTimeOpenGame)
        {
            isFirstTimeOpenGame = false;
        }

        LocalizationManager.CurrentLanguageCode = languageCode;
        PlayerPrefs.SetString("Language", LocalizationManager.CurrentLanguageCode);
        print("Changed Language to " + LocalizationManager.CurrentLanguage);
        LanguageChangeEvents.Invoke();
    }

    /// <summary>
    /// PlayerDead, PlayerRespawn and NextLevel only pass the moment on to their inspector-bound
    /// UnityEvents; a null event is skipped.
    /// </summary>
    public void PlayerDead()
    {
        Debug.Log("Player Dead");
        if (OnPlayerDeadEvents != null)
        {
            print("OnPlayerDeadEvents.Invoke");
            OnPlayerDeadEvents.Invoke();
        }
    }

    public void PlayerRespawn()
    {
        Debug.Log("Player Respawn");
        if (OnPlayerRespawnEvents != null)
        {
            print("OnPlayerRespawnEvents.Invoke");
            OnPlayerRespawnEvents.Invoke();
        }
    }

    public void NextLevel()
    {
        Debug.Log("Next Level");
        if (NextLevelEvents != null)
        {
            NextLevelEvents.Invoke();
        }
    }

    /// <summary>
    /// Emits a certain amount of particles around a single point.
    /// </summary>
    /// <param name="particlePrefab">The particle prefab that will generate around the point.</param>
    /// <param name="amount">The amount of particles to generate.</param>
    /// <param name="position">The position the particles are generating around.</param>
    /// <param name="positionRange">The range from the position the particles can generate.</param>
    public void Emit(GameObject particlePrefab, int amount, Vector2 position, Vector2 positionRange)
    {
        // Each of the amount copies lands at a uniform random point in the box position ±
        // positionRange. For example, position (2,3) and range (1,0.5) give x in [1,3] and y in
        // [2.5,3.5]. An amount of 0 or less spawns nothing.
        for (int i = 0; i < amount; i++)
        {
            Emit(particlePrefab, new Vector2(Random.Range(position.x - positionRange.x, position.x + positionRange.x),
                    Random.Range(position.y - positionRange.y, position.y + positionRange.y)));
        }
    }

    /// <summary>
    /// The basic emit function.
    /// </summary>
    /// <param name="particlePrefab">The gameobject prefab to be emitted.</param>
    /// <param name="position">The position at which it is emitted</param>
    public GameObject Emit(GameObject particlePrefab, Vector2 position)
    {
        // Spawns with no rotation and no parent; the caller owns the returned object.
        return Instantiate(particlePrefab, position, Quaternion.identity);
    }

    /// <summary>
    /// The basic emit function but with a scale.
    /// </summary>
    /// <param name="particlePrefab">The gameobject prefab to be emitted.</param>
    /// <param name="position">The position at which it is emitted.</param>
    /// <param name="scale">The scale of the emitted object.</param>
    public GameObject Emit(GameObject particlePrefab, Vector2 position, Vector3 scale)
    {
        // The scale is applied as localScale after the spawn, replacing the prefab's own scale.
        GameObject go = Instantiate(particlePrefab, position, Quaternion.identity);
        go.transform.localScale = scale;
        return go;
    }

    /// <summary>
    /// Emits a certain amount of particles around a single point. Can
    /// take a number of prefabs and will randomly choose from the array.
    /// </summary>
    /// <param name="particlePrefab">The array of prefabs.</param>
    /// <param name="amount">The amount of particles to generate.</param>
    /// <param name="position">The position the particles are generating around.</param>
    /// <param name="positionRange">The range from the position the particles can generate.</param>
    public void Emit(GameObject[] particlePrefab, int amount, Vector2 position, Vector2 positionRange)
    {
        for (int i = 0; i < amount; i++)
        {
            // The int overload of Random.Range excludes its upper bound, so with 3 prefabs the
            // index is 0, 1 or 2. The array needs at least one element.
            Emit(particlePrefab[Random.Range(0,particlePrefab.Length)], new Vector2(Random.Range(position.x - positionRange.x, position.x + positionRange.x),
                    Random.Range(position.y - positionRange.y, position.y + positionRange.y)));
        }
    }

    /// <summary>
    /// Used in the pause menu.
    /// </summary>
    public void CloseApplication()
    {
        // Application.Quit closes a built player; in the Unity Editor it does nothing.
        Application.Quit();
    }

    /// <summary>
    /// Used for overworld and main menu.
    /// </summary>
    /// <param name="scene"></param>
    public void LoadScene(int scene)
    {
        print("GameManager LoadScene: " + scene);
        // This int overload first stops every FMOD event on the master bus, allowing fade-out,
        // then hands the build index to the loading screen. The string overload below leaves audio
        // playing.
        audioController.masterBus.stopAllEvents(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        loadingScreenHandler.Show(scene);
    }

    public void LoadScene(string scene)
    {
        print("GameManager LoadScene: " + scene);
        loadingScreenHandler.Show(scene);
    }

    /// <summary>
    /// Requests a hit pause lasting val real seconds. Requests that arrive while the guard field is
    /// set are dropped, not queued or extended.
    /// </summary>
    public void FreezeFrames(float val)
    {
        if (freezeFrameIEnum != null)
        {
            return;
        }
        freezeFrameIEnum = FreezeFramesCoroutine(val);
        StartCoroutine(FreezeFramesCoroutine(val));
    }

    public IEnumerator FreezeFramesCoroutine(float val)
    {
        // The freeze begins one frame after the call.
        yield return null;
        // Restores the prior time scale afterwards, so a slowed scale survives the pause.
        // WaitForSecondsRealtime keeps counting while timeScale is 0; for example, val 0.1 freezes
        // about 0.1 s of real time.
        float tempTimeScale = Time.timeScale;
        Time.timeScale = 0.0f;
        yield return new WaitForSecondsRealtime(val);
        Time.timeScale = tempTimeScale;
        // Clearing the guard lets the next FreezeFrames call start a new pause.
        freezeFrameIEnum = null;
    }

    public void ExitToOverWorld()
    {
        // These two methods only set a flag; OnLevelWasLoaded reads it on the next scene-0 load.
        isExitToMainMenu = false;
    }

    public void ExitToMainMenu()
    {
        isExitToMainMenu = true;
    }

    // Called every time a new level is loaded
    void OnLevelWasLoaded(int level)
    {
        // Runs after each scene load and repeats Awake's singleton check, so a duplicate stops
        // here before touching any state.
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(gameObject);
            return;
        }

        if (mainCamera == null)
        {
            mainCamera = Camera.main;
        }

        proCamera2D = mainCamera.GetComponent<ProCamera2D>();
        proCamera2DContentFitter = mainCamera.GetComponent<ProCamera2DContentFitter>();

        if (proCamera2DContentFitter != null)
        {
            contentFitterOriginalWidth = proCamera2DContentFitter.TargetWidth;
        }

        if(isRoomTransition)
        {
            isRoomTransition = false;
        }

        // Build index 0 with a save slot chosen restores the title screen: the fade is cleared,
        // the menu canvas, title cursor and menu music are enabled, and the overworld opens unless
        // exiting to the main menu. It returns before any player setup.
        if (level == 0 && progressDataSystem.currentSaveSlotID >= 0)
        {
            screenFader.FadeImage.color = new Color(0f, 0f, 0f, 0f);
            startMenuCanvas.SetActive(true);
            gameCursor.SetActive(false);
            titleCursor.SetActive(true);
            mainMenuBGMHandler.gameObject.SetActive(true);
            if (!isExitToMainMenu)
            {
                overworldCanvas.SetActive(true);
            }
            isExitingLevel = false;
            return;
        }

        // Any other load counts as gameplay: the in-game cursor replaces the title cursor and menu
        // music is turned off.
        gameCursor.SetActive(true);
        titleCursor.SetActive(false);
        mainMenuBGMHandler.gameObject.SetActive(false);
        
        cpScene = 0;
        cpNumber = 0;
        startMenuCanvas.SetActive(false);

        grayscaleCamera = GameObject.Find("_Main Camera_GrayScaleTmpCam");
        if(grayscaleCamera != null)
        {
            grayscaleCamera.SetActive(false);
        }

        // we update the player.
        player = FindObjectOfType<Player>();

        // The width is only read when the new main camera has a content fitter, as in the lookup
        // above.
        ProCamera2DContentFitter newContentFitter = Camera.main.GetComponent<ProCamera2DContentFitter>();
        if (newContentFitter != null)
        {
            contentFitterOriginalWidth = newContentFitter.TargetWidth;
        }
        // AreaRecordManager receives the checkpoint index before it is reset at the end of this
        // method.
        areaRecordManager.overworldCheckpointVal = overworldCheckpointVal;
        // if we are not in checkpoint mode.
        if (!isRecordingMode)
        {
            // In recording mode the player keeps the position the scene gives it.
            if (overworldCheckpointVal >= 0)
            {
                if (CheckpointManager.instance != null)
                {
                    // With 3 checkpoints, values 0 to 2 call SetSpawnPos on that checkpoint, while
                    // 3 only logs an error. In both cases the player then moves to whatever
                    // SpawnPosVec2 holds.
                    if (overworldCheckpointVal < CheckpointManager.instance.checkpoints.Count)
                    {
                        CheckpointManager.instance.checkpoints[overworldCheckpointVal].SetSpawnPos();
                    }
                    else
                    {
                        Debug.LogError("GameManager Error: overworldCheckpointVal " + overworldCheckpointVal + " doesn't exist in the CheckpointManager");
                    }

                    player.transform.position = SpawnPosVec2;
                    print("OnLevelLoaded: player.transform.position: " + player.transform.position);
                    // Re-anchors the parallax to where the camera is now, so layers are offset
                    // from the new spawn point.
                    Camera.main.GetComponent<ProCamera2DParallax>().RootPosition = Camera.main.transform.position;
                }
                else
                {
                    Debug.LogError("CheckpointManager.instance is missing");
                }
            }
            else
            {
                // A negative index means the saved spot is restored, but only when the save's
                // scene number equals this build index. Otherwise the method returns early,
                // skipping the isLoading handling and the resets at its end.
                if (progressDataSystem.saveData.sceneNumber != level)
                {
                    Debug.LogError("Cannot load to saved position because progressDataSystem.saveData.sceneNumber != level");
                    return;
                }

                if (level != 0)
                {
                    player.transform.position = new Vector2(progressDataSystem.saveData.spawnLocationX, progressDataSystem.saveData.spawnLocationY);
                }
            }
        }

        print("player.transform.position 3: " + player.transform.position);

        // if isLoading is true set it to false set the camera to the player position
        if (isLoading)
        {
            // The parallax root is set now and again one frame later by the coroutine.
            StartCoroutine(SetRootPositionCoroutine());            
            Camera.main.GetComponent<ProCamera2DParallax>().RootPosition = Camera.main.transform.position;
            isLoading = false;
        }

        // Resetting means the next load uses the saved position unless an index is set again, and
        // no launch, portal or freeze state carries into the new level.
        overworldCheckpointVal = -1;
        isTimeFrozen = playerIsInLaunchMode = playerIsInPortalMode = false;
    }

    /// <summary>
    /// Waits one frame, then sets the parallax root to the camera position at that time.
    /// </summary>
    IEnumerator SetRootPositionCoroutine()
    {
        print("SetRootPositionCoroutine");
        yield return null;
        Camera.main.GetComponent<ProCamera2DParallax>().RootPosition = Camera.main.transform.position;
    }

    /// <summary>
    /// Puts back the width last recorded from a fitter; it does nothing when the current camera has
    /// no fitter.
    /// </summary>
    public void ResetContentFitter()
    {
        if (proCamera2DContentFitter != null)
        {
            proCamera2DContentFitter.TargetWidth = contentFitterOriginalWidth;
        }
    }

    /// <summary>
    /// A second registration of the same object is ignored. The stored value is whatever
    /// GetComponent returns, which can be null.
    /// </summary>
    public void AddActor(GameObject go)
    {
        if (activeActorList.ContainsKey(go))
        {
            return;
        }

        activeActorList.Add(go, go.GetComponent<GhostActor>());
    }

    public void RemoveActor(GameObject go)
    {
        // Removing an object that was never added is a no-op.
        activeActorList.Remove(go);
    }

    public GhostActor GetActor(GameObject go)
    {
        GhostActor tempGhostActor;
        // TryGetValue leaves the out value null when the key is absent, so unregistered objects
        // give null.
        activeActorList.TryGetValue(go, out tempGhostActor);
        return tempGhostActor;
    }

    /// <summary>
    /// Works like AddActor but for PlantFood, and logs the registry size after each addition.
    /// </summary>
    public void AddPlantFood(GameObject go)
    {
        if (activePlantFoodList.ContainsKey(go))
        {
            return;
        }

        activePlantFoodList.Add(go, go.GetComponent<PlantFood>());
        print("activePlantFoodList " + activePlantFoodList.Count);
    }

    public void RemovePlantFood(GameObject go)
    {
        activePlantFoodList.Remove(go);
    }

    public PlantFood GetPlantFood(GameObject go)
    {
        PlantFood plantFood;
        activePlantFoodList.TryGetValue(go, out plantFood);
        return plantFood;
    }

    public bool MouseScreenCheck()
    {
        // Returns false when the mouse is on or past any screen edge. On 1920×1080, only x from 1
        // to 1918 together with y from 1 to 1078 return true.
        if (ReInput.controllers.Mouse.screenPosition.x <= 0 || ReInput.controllers.Mouse.screenPosition.y <= 0 || ReInput.controllers.Mouse.screenPosition.x >= Screen.width - 1 || ReInput.controllers.Mouse.screenPosition.y >= Screen.height - 1)
        {
            return false;
        }

        return true;
    }

    #region Rewired
    /// <summary>
    /// These static wrappers read actions through the instance's Rewired player, so calling them
    /// before Awake assigns instance has no player to use.
    /// </summary>
    public static float RwGetAxis(string action)
    {
        return instance.rewiredPlayer.GetAxis(action);
    }

    public static float RwGetAxisRaw(string action)
    {
        return instance.rewiredPlayer.GetAxisRaw(action);
    }

    public static bool RwGetButton(string action)
    {
        return instance.rewiredPlayer.GetButton(action);
    }

    public static bool RwGetButtonDown(string action)
    {
        return instance.rewiredPlayer.GetButtonDown(action);
    }

    public static bool RwGetButtonUp(string action)
    {
        return instance.rewiredPlayer.GetButtonUp(action);
    }

    public static bool RwGetAnyButton()
    {
        return instance.rewiredPlayer.GetAnyButton();
    }

    public static bool RwGetKey(KeyCode key)
    {
        // The key wrappers query Rewired's keyboard directly, bypassing action maps, and return
        // false when Rewired reports no keyboard.
        if (ReInput.controllers.Keyboard != null)
        {
            return ReInput.controllers.Keyboard.GetKey(key);
        }
        return false;
    }

    public static bool RwGetKeyDown(KeyCode key)
    {
        if (ReInput.controllers.Keyboard != null)
        {
            return ReInput.controllers.Keyboard.GetKeyDown(key);
        }
        return false;
    }

    public static bool RwGetKeyUp(KeyCode key)
    {
        if (ReInput.controllers.Keyboard != null)
        {
            return  ReInput.controllers.Keyboard.GetKeyUp(key);
        }
        return false;        
    }

    /// <summary>
    /// Gives other code direct access to the Rewired player fetched in Awake.
    /// </summary>
    public static Rewired.Player GetRewiredPlayer()
    {
        return instance.rewiredPlayer;
    }
    #endregion
}
