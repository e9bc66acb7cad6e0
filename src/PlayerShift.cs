/*
 * Runs the player's time-freeze "shift" ability and its launch follow-up as a per-frame state
 * machine driven from Update. Pressing Shift off cooldown calls ActivateShiftMode, which freezes
 * time in GameManager, starts a grayscale ramp and fades in an audio snapshot. ResetShiftMode ends
 * the mode when its timer runs out or Shift is pressed again, and it also starts the cooldown.
 * While shift mode is on, a contact recorded by OnTriggerStay2D (launchedObject,
 * isTouchingAgedObject, freezePos) or the player's treeEnemyShiftBuffer moves Update into launch
 * mode. Launch mode pins the player, zeroes its movement limits through PlayerMovement, and lets
 * the stick, keys or a mouse cursor pick one of eight directions, which DirectionSelector draws.
 * Confirming a direction dashes the player and hands the target to LaunchTarget.
 */
using UnityEngine;
using System.Collections;
using FMODUnity;
using FMOD.Studio;
using Com.LuisPedroFonseca.ProCamera2D;
using UnityStandardAssets.ImageEffects;


/// <summary>
/// Expects a Player component on the same GameObject, fetched in Start, and GameManager.instance
/// with mainCamera set before Start runs.
/// </summary>
public class PlayerShift : MonoBehaviour
{
    [Header("PlayerShift Mouse Properties")]
    [SerializeField] public Transform shiftCursor;
    /// <summary>
    /// Anchor that mouse aim is measured from. It is set when mouse aiming begins, and it is
    /// dragged one unit per frame toward the mouse whenever the mouse is farther than maxRadius
    /// from it.
    /// </summary>
    [SerializeField] public Vector2 originPoint = new Vector2();
    [SerializeField] public Vector2 playerOffset = new Vector2();
    /// <summary>
    /// If the mouse is closer than minRadius to originPoint, the cursor snaps onto the player and
    /// gives no direction. If it is farther than maxRadius, the cursor offset is clamped to
    /// maxRadius.
    /// </summary>
    [SerializeField] public float minRadius;
    [SerializeField] public float maxRadius;
    /// <summary>
    /// True while the player aims with the mouse cursor. Only a press of Age or DeAge in launch
    /// mode sets it, and a release, Start or ResetShiftMode clears it.
    /// </summary>
    [SerializeField] public bool isUsingMouse;
    [SerializeField] GameObject radialSelector;
    [SerializeField] private GameObject[] radialSelectorArray;
    /// <summary>
    /// Smallest rounded cursor offset, per axis, that counts as a direction in mouse aiming. The
    /// cursor never sits much more than maxRadius from the player, so maxRadius has to reach this
    /// value before any direction can register.
    /// </summary>
    public float mouseAngleOffset = 50;
    /// <summary>
    /// Mouse presses within this distance of the player keep the press point as originPoint.
    /// Farther presses place originPoint by scaling, as traced in Update.
    /// </summary>
    public float startDashDirectionMaxRadius = 20;

    /// <summary>
    /// Aim for the current frame, written in Update and read by DirectionSelector and the launch
    /// confirm. Each value is 0 after the dead-zone filters, the raw axis value for stick or keys,
    /// or ±0.7 for the mouse.
    /// </summary>
    public float moveX;
    public float moveY;

    [Header("PlayerShift Properties")]
    [SerializeField] Player player;
    [SerializeField] AudioManagerActor audioManagerActor;
    /// <summary>
    /// ResetShiftMode loads cooldownTimer with this value. Update lets a new shift start only once
    /// cooldownTimer has counted down to zero.
    /// </summary>
    [SerializeField] float shiftCooldown;
    /// <summary>
    /// Length of a shift in seconds. shiftTimer starts from it, and the grayscale speed formula
    /// measures elapsed time against it.
    /// </summary>
    [SerializeField] float shiftDuration;
    [SerializeField] float shiftTimer;
    [SerializeField] float cooldownTimer;
    [SerializeField] public bool shiftMode;
    [SerializeField] public bool launchMode;
    /// <summary>
    /// Player position captured on the first contact with a launchable object. The value (0.5,
    /// 0.5), set by ResetFreezePos, means nothing has been captured, and Update skips pinning while
    /// it holds that value.
    /// </summary>
    [SerializeField] Vector2 freezePos;
    [SerializeField] GameObject directionSelector;
    [SerializeField] SpriteRenderer[] directionSelectorArray;
    [SerializeField] Sprite[] directionArrow;
    [SerializeField] Sprite[] directionArrowColored;
    [SerializeField] Sprite[] deAgeDirectionArrowColored;
    /// <summary>
    /// One flag per arrow index: 0 left, 1 right, 2 up, 3 down, 4 up-left, 5 up-right, 6
    /// down-right, 7 down-left, as the DirectionSelector tests use them. A disallowed arrow gets no
    /// sprite.
    /// </summary>
    [SerializeField] public bool[] allowedDirection;
    /// <summary>
    /// Copies of the Player movement limits taken in Start, so PlayerMovement(false) can restore
    /// them after PlayerMovement(true) zeroes them.
    /// </summary>
    [SerializeField] float MaxRun;
    [SerializeField] float MaxFall;
    [SerializeField] float WallSlideStartMax;
    [SerializeField] float JumpSpeed;
    /// <summary>
    /// Set while a qualifying launchable object is in contact. Together with shiftMode it moves
    /// Update into launch mode.
    /// </summary>
    [SerializeField] public bool isTouchingAgedObject;

    /// <summary>
    /// Main body of the object in contact, read from ShiftProperties.mainBody. It is cleared when
    /// that object is disabled, ion-frozen or launched, or when a trigger is left outside launch
    /// mode.
    /// </summary>
    [SerializeField] GameObject launchedObject;

    [Header("Grayscale Properties")]
    [SerializeField] public GrayscaleLayers grayscaleLayers;
    /// <summary>
    /// Dead zone for stick and key axes. With the default 0.4, an axis value of 0.3 becomes 0.
    /// </summary>
    [SerializeField] public float equalBuffer = 0.4f;
    /// <summary>
    /// While shift mode runs, the grayscale rampOffset swings between these bounds and reverses
    /// direction at each one.
    /// </summary>
    [SerializeField] float rampOffsetMinRange = -0.02f;
    [SerializeField] float rampOffsetMaxRange = 0.02f;
    [SerializeField] float rampOffsetSpeedIncrement = 0.005f;
    [SerializeField] float rampOffsetInitialSpeed = 0.001f;
    [SerializeField] float rampOffsetMaxSpeed = 0.01f;
    [SerializeField] float rampOffsetCurrentValue;
    [SerializeField] float rampOffsetCurrentSpeed;
    /// <summary>
    /// Seconds after activation before the ramp starts moving. The _timer field counts this delay
    /// down.
    /// </summary>
    [SerializeField] float grayscaleStartDelay;
    [SerializeField] float grayscaleStartDelay_timer;

    [Header("Controller InputManager")]
    [SerializeField] private Vector2 stick_input = new Vector2();

    [Header("Dash Soul")]
    [SerializeField] GameObject dashSoul;
    [SerializeField] Animator dashSoulAnim;

    [Header("Sound Properties")]
    [EventRef]
    public string dashSoulOnCooldownEventPath;
    /// <summary>
    /// One reusable instance, created in Awake and released in OnDestroy. It plays when Shift is
    /// pressed during the cooldown.
    /// </summary>
    [SerializeField] private EventInstance dashSoulOnCooldownSound;
    FMOD.Studio.PLAYBACK_STATE playbackState;

    [Header("Snapshot Properties")]
    [SerializeField] private FMODUnity.StudioEventEmitter agelessSnapshot;
    [SerializeField] private float emitterTimeTakenToTransition;
    /// <summary>
    /// The fade currently running, kept so that a new fade can stop it. The coroutine sets it back
    /// to null when it finishes.
    /// </summary>
    [SerializeField] private System.Collections.IEnumerator intensityTransitionIEnum;

    void Awake()
    {      
        // The instance lives as long as this component does. dashSoul must be assigned in the
        // inspector for the Animator lookup to work.
        dashSoulOnCooldownSound = RuntimeManager.CreateInstance(dashSoulOnCooldownEventPath);
        dashSoulAnim = dashSoul.GetComponent<Animator>();
        // Compiles the shader variants that are currently loaded, so the first use of one does not
        // stall a frame.
        Shader.WarmupAllShaders();
    }

    void OnDestroy()
    {
        // Pairs with the CreateInstance call in Awake.
        dashSoulOnCooldownSound.release();
    }

    // Use this for initialization
    void Start()
    {
        grayscaleLayers = GameManager.instance.mainCamera.GetComponent<GrayscaleLayers>();
        player = GetComponent<Player>();
        // These are cached here, before any freeze, so that a later restore does not pick up the
        // zeros written by PlayerMovement(true).
        MaxRun = player.MaxRun;
        MaxFall = player.MaxFall;
        WallSlideStartMax = player.WallSlideStartMax;
        JumpSpeed = player.JumpSpeed;
        // directionSelector and radialSelector each need at least eight children, ordered by arrow
        // index, or GetChild throws.
        directionSelectorArray = new SpriteRenderer[8];
        radialSelectorArray = new GameObject[8];
        for (int i = 0; i < directionSelectorArray.Length; i++)
        {
            directionSelectorArray[i] = directionSelector.transform.GetChild(i).GetComponent<SpriteRenderer>();
            radialSelectorArray[i] = radialSelector.transform.GetChild(i).gameObject;
        }

        // A shorter array from the inspector is replaced whole by eight true flags, and any values
        // it held are lost. DirectionSelector indexes all eight.
        if (allowedDirection.Length < 8)
        {
            allowedDirection = new bool[8];
            for (int i = 0; i < allowedDirection.Length; i++)
            {
                allowedDirection[i] = true;
            }
        }

        // Starts with the marker for "no position captured".
        ResetFreezePos();
    }

    // Update is called once per frame
    void Update()
    {
        //Nothing can happen when game pauses
        if (Time.timeScale == 0)
        {
            // With timeScale at 0, nothing below runs, including the shift timer and the cooldown
            // countdown.
            return;
        }

        // Portal mode and the tail whip setup suspend all shift handling for the frame, the
        // cooldown countdown at the end included.
        if (GameManager.instance.playerIsInPortalMode || player.isTailWhipPreSetup)
        {
            return;
        }

        //If launched object has ben disabled or deleted, just disable everything
        if (launchedObject != null)
        {
            // When the held object is switched off, the target is dropped. isTouchingAgedObject
            // stays set only if the state machine is already in LaunchMode.
            if (!launchedObject.gameObject.activeSelf)
            {                
                if (player.fsm.State != Player.States.LaunchMode)
                {
                    isTouchingAgedObject = false;
                }

                launchedObject = null;
                ResetFreezePos();
            }
            else
            {
                // An ion-frozen enemy can't be launched. The target is dropped and the rest of the
                // frame is skipped, so no shift input or cooldown tick is handled this frame.
                if (launchedObject.GetComponent<Stage5Enemy>() != null)
                {
                    if (launchedObject.GetComponent<Stage5Enemy>().isIonFrozen)
                    {                        
                        if (player.fsm.State != Player.States.LaunchMode)
                        {
                            isTouchingAgedObject = false;
                        }

                        launchedObject = null;
                        ResetFreezePos();
                        return;
                    }
                }

                if (launchedObject.GetComponent<RhinoEnemy>() != null)
                {
                    if (launchedObject.GetComponent<RhinoEnemy>().isIonFrozen)
                    {                        
                        if (player.fsm.State != Player.States.LaunchMode)
                        {
                            isTouchingAgedObject = false;
                        }

                        launchedObject = null;
                        ResetFreezePos();
                        return;
                    }
                }
            }
        }

        if (!isUsingMouse)
        {
            // Keys give the base direction. The aim stick, once it is past the dead zone,
            // overrides them and marks controller use.
            moveX = GameManager.RwGetAxisRaw("Horizontal");
            moveY = GameManager.RwGetAxisRaw("Vertical");

            stick_input = ControllerStickHandler.CheckDeadZone(GameManager.RwGetAxisRaw("Aim X"), GameManager.RwGetAxisRaw("Aim Y"), GameManager.instance.deadZone);
            if (stick_input != Vector2.zero)
            {
                if (!GameManager.instance.isUsingController)
                {
                    GameManager.instance.isUsingController = true;
                }
                moveX = stick_input.x;
                moveY = stick_input.y;
            }
        }

        if (GameManager.instance.isTimeFrozen)
        {
            // During the freeze, when the last input came from mouse or keyboard, the mouse drives
            // the on-screen cursor.
            if (Rewired.ReInput.controllers.GetLastActiveControllerType() == Rewired.ControllerType.Mouse || Rewired.ReInput.controllers.GetLastActiveControllerType() == Rewired.ControllerType.Keyboard)
            {
                // The cursor follows the mouse freely only while neither Age nor DeAge is held or
                // being released. While they are, the aiming code below places it instead.
                if (!GameManager.RwGetButton("Age") && !GameManager.RwGetButton("DeAge") && !GameManager.RwGetButtonUp("Age") && !GameManager.RwGetButtonUp("DeAge"))
                {
                    shiftCursor.transform.position = Camera.main.ScreenToWorldPoint(Rewired.ReInput.controllers.Mouse.screenPosition);
                }

                if (GameManager.RwGetButtonDown("Age") || GameManager.RwGetButtonDown("DeAge"))
                {
                    // A press of Age or DeAge starts mouse aiming only in launch mode.
                    if (GameManager.instance.playerIsInLaunchMode)
                    {
                        isUsingMouse = true;

                        // Near the player, the press point itself becomes the origin, so the aim
                        // is measured from where the mouse started.
                        if (Vector2.Distance(Camera.main.ScreenToWorldPoint(Rewired.ReInput.controllers.Mouse.screenPosition), (Vector2)transform.position + playerOffset) < startDashDirectionMaxRadius)
                        {
                            print("Normal Shift Direction");
                            originPoint = Camera.main.ScreenToWorldPoint(Rewired.ReInput.controllers.Mouse.screenPosition);
                        }
                        else
                        {
                            print("Altered Shift Direction");
                            // Far from the player, the offset from the player is scaled down to
                            // maxRadius and the origin is placed that far back from the mouse.
                            // Example: with maxRadius 3 and the mouse 10 units right of the
                            // player, dirVector (10,0) becomes (3,0). The cursor then sits 3 units
                            // right of player plus offset, and originPoint ends up 7 units right
                            // of the player. This distance leaves out playerOffset, although the
                            // check above includes it.
                            Vector2 dirVector = (Vector2)Camera.main.ScreenToWorldPoint(Rewired.ReInput.controllers.Mouse.screenPosition) - (Vector2)transform.position;
                            float dirMagnitude = Vector2.Distance(Camera.main.ScreenToWorldPoint(Rewired.ReInput.controllers.Mouse.screenPosition), transform.position);
                            

                            dirVector = dirVector * (maxRadius) / dirMagnitude;

                            shiftCursor.position = (Vector2)transform.position + playerOffset + dirVector;

                            originPoint = (Vector2)Camera.main.ScreenToWorldPoint(Rewired.ReInput.controllers.Mouse.screenPosition) - dirVector;
                        }                        
                    }
                }
            }

            // The cursor object is visible only in mouse aiming.
            shiftCursor.gameObject.SetActive(isUsingMouse);
        }

        if (!GameManager.instance.isUsingController)
        {
            // Mouse aiming runs only while the last input isn't a controller and Age or DeAge is
            // held or released this frame.
            if (GameManager.RwGetButton("Age") || GameManager.RwGetButton("DeAge") || GameManager.RwGetButtonUp("Age") || GameManager.RwGetButtonUp("DeAge"))
            {                               
                if (isUsingMouse)
                {
                    Vector2 dirVector = (Vector2)Camera.main.ScreenToWorldPoint(Rewired.ReInput.controllers.Mouse.screenPosition) - originPoint;
                    float dirMagnitude = Vector2.Distance(Camera.main.ScreenToWorldPoint(Rewired.ReInput.controllers.Mouse.screenPosition), originPoint);

                    // If the mouse is beyond maxRadius, the cursor offset is clamped to maxRadius
                    // and the origin is dragged one unit toward the mouse. Example: origin (0,0),
                    // mouse (5,0), maxRadius 3. The origin moves to (1,0), then to (2,0) on the
                    // next frame. At distance 3 the else branch takes over and the cursor offset
                    // stays (3,0).
                    if (dirMagnitude > maxRadius)
                    {
                        dirVector = (Vector2)Camera.main.ScreenToWorldPoint(Rewired.ReInput.controllers.Mouse.screenPosition) - originPoint;
                        dirVector = dirVector * (maxRadius) / dirMagnitude;

                        shiftCursor.position = (Vector2)transform.position + playerOffset + dirVector;

                        originPoint += dirVector.normalized;
                    }
                    else if (dirMagnitude < minRadius)
                    {
                        // A zero cursor offset rounds to 0 on both axes, so no direction is
                        // chosen.
                        shiftCursor.position = (Vector2)transform.position + playerOffset;
                    }
                    else
                    {
                        shiftCursor.position = dirVector + (Vector2)transform.position + playerOffset;                        
                    }                    
                                        
                    print("shiftCursor.position: " + shiftCursor.position);

                    // The cursor offset from the player is rounded per axis and then reduced to a
                    // sign. Offsets under mouseAngleOffset become 0 and larger ones ±0.7. Example
                    // with mouseAngleOffset 50: an offset of (60.4, -10) gives moveX 0.7 and moveY
                    // 0.
                    moveX = Mathf.RoundToInt(shiftCursor.position.x - transform.position.x - playerOffset.x);
                    moveY = Mathf.RoundToInt(shiftCursor.position.y - transform.position.y - playerOffset.y);

                    if(moveX != 0)
                    {
                        print("moveX: " + moveX);
                    }

                    if(moveY != 0)
                    {
                        print("moveY: " + moveY);
                    }

                    if (Mathf.Abs(moveX) < mouseAngleOffset)
                    {
                        moveX = 0;
                    }
                    else
                    {
                        moveX = 0.7f * Mathf.Sign(moveX);
                    }

                    if (Mathf.Abs(moveY) < mouseAngleOffset)
                    {
                        moveY = 0;
                    }
                    else
                    {
                        moveY = 0.7f * Mathf.Sign(moveY);
                    }
                }
            }
        }

        if (!isUsingMouse)
        {
            // The mouse path above has already filtered its values, so only stick and keys go
            // through the equalBuffer dead zone.
            if (Mathf.Abs(moveX) < equalBuffer)
            {
                moveX = 0;
            }

            if (Mathf.Abs(moveY) < equalBuffer)
            {
                moveY = 0;
            }
        }

        Vector2 moveDir = new Vector2(moveX, moveY).normalized;

        if (shiftMode)
        {
            // Shift time is added to a GameManager total on every unpaused frame, frames spent in
            // launch mode included.
            GameManager.instance.secondsInShift += Time.deltaTime;
        }

        if (launchMode && shiftMode)
        {         
            // Pins the player where the contact was first captured, unless nothing has been
            // captured yet.
            if(freezePos != new Vector2(0.5f, 0.5f))
            {
                transform.position = freezePos;
            }

            // With a tree enemy buffer and no contact target, the player is held at the position
            // the Player recorded for it. This runs after the freezePos pin, so it wins.
            if(player.treeEnemyShiftBuffer != null && launchedObject == null)
            {
                transform.position = player.treeEnemyShiftBufferPos;
            }

            if (GameManager.instance.player.Speed != Vector2.zero)
            {
                GameManager.instance.player.Speed = Vector2.zero;
            }

            // Passes the already filtered moveX and moveY, so mouse, stick and key aim all reach
            // the same arrow logic.
            DirectionSelector(moveX, moveY);

            if (isTouchingAgedObject || (player.treeEnemyShiftBuffer != null && launchedObject == null))
            {         
                //Cancel LaunchMode and QSA
                if (GameManager.RwGetButtonDown("Shift"))
                {
                    // Shift cancels the launch. Movement limits are restored first, and then shift
                    // mode ends and the cooldown starts.
                    PlayerMovement(false);
                    directionSelector.SetActive(false);
                    GameManager.instance.playerIsInLaunchMode = launchMode = false;
                    ResetShiftMode();
                }

                //Select direction to launch, player dash forward is selecting nothing.
                if (GameManager.RwGetButtonDown("Jump") || ((GameManager.RwGetButtonUp("Age") || GameManager.RwGetButtonUp("DeAge")) && isUsingMouse))
                {
                    // A confirm with no direction does nothing, and the player stays in launch
                    // mode.
                    if (moveY != 0 || moveX != 0)
                    {
                        // Order matters. ResetShiftMode stops every coroutine on this component,
                        // so it has to run before LaunchTarget starts the target's launch
                        // coroutine here; otherwise that coroutine would be cancelled.
                        PlayerMovement(false);
                        directionSelector.SetActive(false);
                        GameManager.instance.playerIsInLaunchMode = launchMode = false;
                        ResetShiftMode();
                        ProCamera2DShake.Instance.Shake("Dash");                        
                        // Overwrite makes the Dash state take over even from LaunchMode.
                        player.fsm.ChangeState(Player.States.Dash, MonsterLove.StateMachine.StateTransition.Overwrite);

                        if (launchedObject == null && player.treeEnemyShiftBuffer == null)
                        {
                            // With no target at all the dash still happens, and the rest of this
                            // frame is skipped.
                            return;
                        }
                        else if (launchedObject != null)
                        {
                            LaunchTarget(launchedObject);
                        }
                        else if (player.treeEnemyShiftBuffer != null)
                        {
                            LaunchTarget(player.treeEnemyShiftBuffer.gameObject);
                            // The tree enemy buffer is used up by the launch.
                            player.treeEnemyShiftBuffer = null;
                        }
                    }
                }

                if (((GameManager.RwGetButtonUp("Age") || GameManager.RwGetButtonUp("DeAge")) && isUsingMouse) || GameManager.RwGetButtonDown("Start"))
                {
                    // Releasing the mouse button, or pressing Start, ends mouse aiming while
                    // launch mode stays on.
                    isUsingMouse = false;
                }
            }
        }

        else
        {            
            // Outside launch mode the shift timer runs down. After the start delay, each frame
            // moves the grayscale ramp.
            if (shiftTimer > 0)
            {
                shiftTimer -= Time.deltaTime;

                if (grayscaleStartDelay_timer > 0)
                {
                    grayscaleStartDelay_timer -= Time.deltaTime;
                }
                else
                {
                    if (Mathf.Abs(rampOffsetCurrentSpeed) < Mathf.Abs(rampOffsetMaxSpeed))
                    {
                        // Speed grows by increment times whole seconds elapsed, minus the delay.
                        // Example: shiftDuration 5, delay 1, shiftTimer 3.6, so the floor is 3 and
                        // 5-(3+1)=1, which adds 0.005. A speed of 0.001 becomes 0.006, then 0.011.
                        // On the frame after that, the else branch clamps it to 0.01.
                        rampOffsetCurrentSpeed = Mathf.Sign(rampOffsetCurrentSpeed) * Mathf.Abs(rampOffsetCurrentSpeed + (((shiftDuration - (Mathf.FloorToInt(shiftTimer) + grayscaleStartDelay)) * rampOffsetSpeedIncrement)));
                    }
                    else
                    {
                        rampOffsetCurrentSpeed = Mathf.Sign(rampOffsetCurrentSpeed) * rampOffsetMaxSpeed;
                    }

                    // Ping-pong: a value past a bound is clamped onto that bound and the speed
                    // reverses. Example: 0.021 becomes 0.02, and a speed of 0.01 becomes -0.01.
                    if (rampOffsetCurrentValue >= rampOffsetMaxRange || rampOffsetCurrentValue <= rampOffsetMinRange)
                    {
                        if (rampOffsetCurrentValue >= rampOffsetMaxRange)
                        {
                            rampOffsetCurrentValue = rampOffsetMaxRange;
                        }
                        if (rampOffsetCurrentValue <= rampOffsetMinRange)
                        {
                            rampOffsetCurrentValue = rampOffsetMinRange;
                        }

                        rampOffsetCurrentSpeed *= -1;
                    }

                    rampOffsetCurrentValue += rampOffsetCurrentSpeed;
                    GameManager.instance.mainCamera.GetComponent<GrayscaleLayers>().rampOffset = rampOffsetCurrentValue;
                }
            }
            else if (shiftTimer <= 0 && shiftMode)
            {
                // The timer ran out while shifting, so the mode ends and the cooldown starts.
                ResetShiftMode();
            }
        }

        // Shift starts a shift only when one isn't running and the player can shift, isn't a ghost
        // and isn't dead.
        if (GameManager.RwGetButtonDown("Shift") && !shiftMode && player.canShift && !player.isGhost && !player.isDead)
        {
            if (cooldownTimer <= 0)
            {
                ActivateShiftMode();
            }
            else
            {
                // The cooldown sound starts only when its instance is stopped, so repeated presses
                // don't restart it while it plays.
                dashSoulOnCooldownSound.getPlaybackState(out playbackState);
                if (playbackState == FMOD.Studio.PLAYBACK_STATE.STOPPED)
                {
                    // Attached so that the sound follows the player's transform and Rigidbody2D.
                    RuntimeManager.AttachInstanceToGameObject(dashSoulOnCooldownSound, transform, GetComponent<Rigidbody2D>());
                    dashSoulOnCooldownSound.start();
                }
            }
        }
        else if (GameManager.RwGetButtonDown("Shift") && shiftMode && !launchMode)
        {
            // Outside launch mode, a second Shift press ends the shift early. In launch mode the
            // cancel above handles it.
            ResetShiftMode();
        }

        if (isTouchingAgedObject || (player.treeEnemyShiftBuffer != null && launchedObject == null))
        {
            if (shiftMode && !launchMode)
            {
                // Entering launch mode also sets GameManager.playerIsInLaunchMode. That flag makes
                // OnTriggerStay2D stop updating the target, and launchMode keeps OnTriggerExit2D
                // from clearing it, so the target stays fixed while the player aims.
                GameManager.instance.playerIsInLaunchMode = launchMode = true;
                PlayerMovement(true);
                player.fsm.ChangeState(Player.States.LaunchMode, MonsterLove.StateMachine.StateTransition.Overwrite);
            }
        }

        if (cooldownTimer > 0)
        {
            // The cooldown counts down on every unpaused frame and is clamped at zero.
            cooldownTimer -= Time.deltaTime;
        }
        else
        {
            cooldownTimer = 0;
        }
    }

    /// <summary>
    /// Fades the ageless snapshot in or out. Any fade already running is cancelled first, so two
    /// fades never fight over the parameter.
    /// </summary>
    private void SetAgelessSnapshot(bool val)
    {
        print("SetAgelessSnapshot: " + val);

        if (intensityTransitionIEnum != null)
        {
            StopCoroutine(intensityTransitionIEnum);
        }

        // Turning off an emitter that is already inactive needs no fade.
        if (!agelessSnapshot.gameObject.activeSelf && !val) return;

        // If Enabled
        if (val)
        {
            // Each fade starts from its fixed end value rather than the current one: 0 to 100 for
            // fading in and 100 to 0 for fading out.
            intensityTransitionIEnum = IntensityTransitionCoroutine(agelessSnapshot, true, 0f, 100f, emitterTimeTakenToTransition);
        }
        else
        {
            intensityTransitionIEnum = IntensityTransitionCoroutine(agelessSnapshot, false, 100f, 0f, emitterTimeTakenToTransition);
        }

        StartCoroutine(intensityTransitionIEnum);
    }

    /// <summary>
    /// Lerps the emitter's first parameter from a to b over timeToMove seconds of scaled time, one
    /// step per frame. Example: with timeToMove 0.5 at 60 fps, t grows by about 0.033 per frame and
    /// the fade ends after about 30 frames. While paused it makes no progress.
    /// </summary>
    IEnumerator IntensityTransitionCoroutine(FMODUnity.StudioEventEmitter eventEmitter, bool isEnable, float a, float b, float timeToMove)
    {
        // A zero duration would divide by zero, and a negative one would never let t reach 1. Both
        // cases, and a dead player, use 0.01 s, which ends the fade almost at once.
        if (timeToMove <= 0 || player.isDead)
        {
            timeToMove = 0.01f;
        }

        // The emitter is activated even for a fade-out, so that its parameter can be driven.
        eventEmitter.gameObject.SetActive(true);
        float t = 0f;
        while (t < 1)
        {
            t += Time.deltaTime / timeToMove;
            eventEmitter.Params[0].Value = Mathf.Lerp(a, b, t);

            yield return null;
        }

        // t usually overshoots 1, so the end value is written exactly.
        eventEmitter.Params[0].Value = b;

        if (!isEnable)
        {
            eventEmitter.gameObject.SetActive(false);
        }

        // Clearing the handle tells SetAgelessSnapshot that no fade is running.
        intensityTransitionIEnum = null;
    }

    /// <summary>
    /// Starts shift mode. Update calls it only once cooldownTimer has reached zero; the method
    /// itself does not check the cooldown.
    /// </summary>
    public void ActivateShiftMode()
    {
        shiftMode = true;
        GameManager.instance.isTimeFrozen = true;
        shiftTimer = shiftDuration;
        grayscaleStartDelay_timer = grayscaleStartDelay;
        // The ramp starts at its lower bound, moving upward at the initial speed.
        rampOffsetCurrentValue = rampOffsetMinRange;
        rampOffsetCurrentSpeed = rampOffsetInitialSpeed;
        GameManager.instance.mainCamera.GetComponent<GrayscaleLayers>().enabled = true;
        ProCamera2DShake.Instance.StopConstantShaking(0.3f);
        // The grayscale camera is looked up by name only when it isn't cached yet. An object with
        // that name must exist for the SetActive call below.
        if(GameManager.instance.grayscaleCamera == null)
        {
            GameManager.instance.grayscaleCamera = GameObject.Find("_Main Camera_GrayScaleTmpCam");
        }
        GameManager.instance.grayscaleCamera.SetActive(true);

        audioManagerActor.Play2("Player_ShiftMode", true);
        dashSoulAnim.Play("Active");
        SetAgelessSnapshot(true);
    }
    
    /// <summary>
    /// Reads the stick or keys itself, applies equalBuffer and mirrors by facing, then runs the
    /// same highlighting as the two-argument overload. When isUsingMouse is true, it skips the read
    /// and the mirroring, and moveX and moveY then refer to the fields Update filled.
    /// </summary>
    public void DirectionSelector()
    {
        if (!directionSelector.activeSelf)
        {
            directionSelector.SetActive(true);
        }

        if (!isUsingMouse)
        {
            // A local scale x of -1 mirrors the whole arrow set horizontally for a left-facing
            // player.
            if (GameManager.instance.player.Facing == Facings.Left)
            {
                if (directionSelector.transform.localScale.x != -1)
                {
                    directionSelector.transform.localScale = new Vector2(-1, 1);
                }
            }
            else if (GameManager.instance.player.Facing == Facings.Right)
            {
                if (directionSelector.transform.localScale.x != 1)
                {
                    directionSelector.transform.localScale = new Vector2(1, 1);
                }
            }

            // These locals exist only inside this block.
            float moveX = GameManager.RwGetAxisRaw("Horizontal");
            float moveY = GameManager.RwGetAxisRaw("Vertical");

            stick_input = ControllerStickHandler.CheckDeadZone(GameManager.RwGetAxisRaw("Aim X"), GameManager.RwGetAxisRaw("Aim Y"), GameManager.instance.deadZone);
            if (stick_input != Vector2.zero)
            {
                if (!GameManager.instance.isUsingController)
                {
                    GameManager.instance.isUsingController = true;
                }

                moveX = stick_input.x;
                moveY = stick_input.y;
            }

            if (Mathf.Abs(moveX) < equalBuffer)
            {
                moveX = 0;
            }

            if (Mathf.Abs(moveY) < equalBuffer)
            {
                moveY = 0;
            }
        }

        print("moveX : " + moveX);
        print("moveY : " + moveY);

        // The radial ring shows only during mouse aiming. Every segment is hidden in the loop
        // below, and only the chosen direction's segment is shown again, and only when an object
        // is held.
        radialSelector.SetActive(isUsingMouse);
        // Resets every arrow to its plain sprite, or to no sprite when it is disallowed, before
        // the chosen one is coloured.
        for (int i = 0; i < directionSelectorArray.Length; i++)
        {
            if (allowedDirection[i])
            {
                if (directionSelectorArray[i].sprite != directionArrow[i])
                {
                    directionSelectorArray[i].sprite = directionArrow[i];
                }

                if (radialSelectorArray[i].activeSelf)
                {
                    radialSelectorArray[i].SetActive(false);
                }
            }
            else
            {
                directionSelectorArray[i].sprite = null;
            }
        }

		//Player has cycled through normally                
		if (moveX < 0 && moveY > 0)
		{
			// With no held object, only this arrow is coloured (or cleared when disallowed), and
			// the method returns so no later case runs.
			if (launchedObject == null)
			{
				if (allowedDirection[4])
				{
					directionSelectorArray[4].sprite = directionArrowColored[4];
				}
				else
				{
					directionSelectorArray[4].sprite = null;
				}
				return;
			}
			else
			{
				// With a held object this case doesn't return, and it also shows this direction's
				// radial segment.
				if (directionSelectorArray[4].sprite != directionArrowColored[4])
				{
					directionSelectorArray[4].sprite = directionArrowColored[4];
				}

				if (!radialSelectorArray[4].activeSelf)
				{
					radialSelectorArray[4].SetActive(true);
				}

				// Every held object needs a ShiftProperties component. For a mobile one, the
				// opposite arrow, here 6 (down-right), gets the deAge sprite.
				if (!launchedObject.GetComponent<ShiftProperties>().isImmobile)
				{
					if (directionSelectorArray[6].sprite != deAgeDirectionArrowColored[6])
					{
						directionSelectorArray[6].sprite = deAgeDirectionArrowColored[6];
					}
				}
			}
		}
		// Up-right, index 5, whose opposite is 7.
		if (moveX > 0 && moveY > 0)
        {
            if (launchedObject == null)
            {
                if (allowedDirection[5])
                {
                    directionSelectorArray[5].sprite = directionArrowColored[5];
                }
                else
                {
                    directionSelectorArray[5].sprite = null;
                }
                return;
            }
            else
            {
                if (directionSelectorArray[5].sprite != directionArrowColored[5])
                {
                    directionSelectorArray[5].sprite = directionArrowColored[5];
                }

                if (!radialSelectorArray[5].activeSelf)
                {
                    radialSelectorArray[5].SetActive(true);
                }

                if (!launchedObject.GetComponent<ShiftProperties>().isImmobile)
                {
                    if (directionSelectorArray[7].sprite != deAgeDirectionArrowColored[7])
                    {
                        directionSelectorArray[7].sprite = deAgeDirectionArrowColored[7];
                    }
                }
            }
        }
        // Down-right, index 6, whose opposite is 4.
        if (moveX > 0 && moveY < 0)
        {
            if (launchedObject == null)
            {
                if (allowedDirection[6])
                {
                    directionSelectorArray[6].sprite = directionArrowColored[6];
                }
                else
                {
                    directionSelectorArray[6].sprite = null;
                }
                return;
            }
            else
            {
                if (directionSelectorArray[6].sprite != directionArrowColored[6])
                {
                    directionSelectorArray[6].sprite = directionArrowColored[6];
                }

                if (!radialSelectorArray[6].activeSelf)
                {
                    radialSelectorArray[6].SetActive(true);
                }

                if (!launchedObject.GetComponent<ShiftProperties>().isImmobile)
                {
                    if (directionSelectorArray[4].sprite != deAgeDirectionArrowColored[4])
                    {
                        directionSelectorArray[4].sprite = deAgeDirectionArrowColored[4];
                    }
                }
            }
        }
        // Down-left, index 7, whose opposite is 5.
        if (moveX < 0 && moveY < 0)
        {
            if (launchedObject == null)
            {
                if (allowedDirection[7])
                {
                    directionSelectorArray[7].sprite = directionArrowColored[7];
                }
                else
                {
                    directionSelectorArray[7].sprite = null;
                }
                return;
            }
            else
            {
                if (directionSelectorArray[7].sprite != directionArrowColored[7])
                {
                    directionSelectorArray[7].sprite = directionArrowColored[7];
                }

                if (!radialSelectorArray[7].activeSelf)
                {
                    radialSelectorArray[7].SetActive(true);
                }

                if (!launchedObject.GetComponent<ShiftProperties>().isImmobile)
                {
                    if (directionSelectorArray[5].sprite != deAgeDirectionArrowColored[5])
                    {
                        directionSelectorArray[5].sprite = deAgeDirectionArrowColored[5];
                    }
                }
            }
        }
        // Left, index 0, whose opposite is 1. Unlike the other straight cases, this test has no
        // condition on the other axis.
        if (moveX < 0)
        {
            if (launchedObject == null)
            {
                if (allowedDirection[0])
                {
                    directionSelectorArray[0].sprite = directionArrowColored[0];
                }
                else
                {
                    directionSelectorArray[0].sprite = null;
                }
                return;
            }
            else
            {
                if (directionSelectorArray[0].sprite != directionArrowColored[0])
                {
                    directionSelectorArray[0].sprite = directionArrowColored[0];
                }

                if (!radialSelectorArray[0].activeSelf)
                {
                    radialSelectorArray[0].SetActive(true);
                }

                if (!launchedObject.GetComponent<ShiftProperties>().isImmobile)
                {
                    if (directionSelectorArray[1].sprite != deAgeDirectionArrowColored[1])
                    {
                        directionSelectorArray[1].sprite = deAgeDirectionArrowColored[1];
                    }
                }
            }
        }
        // Right, index 1, whose opposite is 0.
        if (moveX > 0 && moveY == 0)
        {
            if (launchedObject == null)
            {
                if (allowedDirection[1])
                {
                    directionSelectorArray[1].sprite = directionArrowColored[1];
                }
                else
                {
                    directionSelectorArray[1].sprite = null;
                }
                return;
            }
            else
            {
                if (directionSelectorArray[1].sprite != directionArrowColored[1])
                {
                    directionSelectorArray[1].sprite = directionArrowColored[1];
                }

                if (!radialSelectorArray[1].activeSelf)
                {
                    radialSelectorArray[1].SetActive(true);
                }

                if (!launchedObject.GetComponent<ShiftProperties>().isImmobile)
                {
                    if (directionSelectorArray[0].sprite != deAgeDirectionArrowColored[0])
                    {
                        directionSelectorArray[0].sprite = deAgeDirectionArrowColored[0];
                    }
                }
            }
        }

        // Up, index 2, whose opposite is 3.
        if (moveY > 0 && moveX == 0)
        {
            if (launchedObject == null)
            {
                if (allowedDirection[2])
                {
                    directionSelectorArray[2].sprite = directionArrowColored[2];
                }
                else
                {
                    directionSelectorArray[2].sprite = null;
                }
                return;
            }
            else
            {
                if (directionSelectorArray[2].sprite != directionArrowColored[2])
                {
                    directionSelectorArray[2].sprite = directionArrowColored[2];
                }

                if (!radialSelectorArray[2].activeSelf)
                {
                    radialSelectorArray[2].SetActive(true);
                }

                if (!launchedObject.GetComponent<ShiftProperties>().isImmobile)
                {
                    if (directionSelectorArray[3].sprite != deAgeDirectionArrowColored[3])
                    {
                        directionSelectorArray[3].sprite = deAgeDirectionArrowColored[3];
                    }
                }
            }
        }
        // Down, index 3, whose opposite is 2.
        if (moveY < 0 && moveX == 0)
        {
            if (launchedObject == null)
            {
                if (allowedDirection[3])
                {
                    directionSelectorArray[3].sprite = directionArrowColored[3];
                }
                else
                {
                    directionSelectorArray[3].sprite = null;
                }
                return;
            }
            else
            {
                if (directionSelectorArray[3].sprite != directionArrowColored[3])
                {
                    directionSelectorArray[3].sprite = directionArrowColored[3];
                }

                if (!radialSelectorArray[3].activeSelf)
                {
                    radialSelectorArray[3].SetActive(true);
                }

                if (!launchedObject.GetComponent<ShiftProperties>().isImmobile)
                {
                    if (directionSelectorArray[2].sprite != deAgeDirectionArrowColored[2])
                    {
                        directionSelectorArray[2].sprite = deAgeDirectionArrowColored[2];
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Called by Update in launch mode with the already filtered aim, so stick, keys and mouse all
    /// share it. It always mirrors by facing, and unlike the parameterless form its left case
    /// requires moveY == 0.
    /// </summary>
    public void DirectionSelector(float moveX, float moveY)
    {
        if (!directionSelector.activeSelf)
        {
            directionSelector.SetActive(true);
        }

        if (GetComponent<Player>().Facing == Facings.Left)
        {
            if (directionSelector.transform.localScale.x != -1)
            {
                directionSelector.transform.localScale = new Vector2(-1, 1);
            }
        }
        else if (GetComponent<Player>().Facing == Facings.Right)
        {
            if (directionSelector.transform.localScale.x != 1)
            {
                directionSelector.transform.localScale = new Vector2(1, 1);
            }
        }

        // The ring is visible only for mouse aiming, and every segment starts hidden.
        radialSelector.SetActive(isUsingMouse);
        for (int i = 0; i < directionSelectorArray.Length; i++)
        {
            if (allowedDirection[i])
            {
                if (directionSelectorArray[i].sprite != directionArrow[i])
                {
                    directionSelectorArray[i].sprite = directionArrow[i];
                }

                if (radialSelectorArray[i].activeSelf)
                {
                    radialSelectorArray[i].SetActive(false);
                }
            }
            else
            {
                directionSelectorArray[i].sprite = null;
            }
        }

		//Player has cycled through normally                
		if (moveX < 0 && moveY > 0)
		{
			// Same cases and index pairs as the parameterless version: with no held object the
			// first match returns, and with one the opposite arrow may be marked.
			if (launchedObject == null)
			{
				if (allowedDirection[4])
				{
					directionSelectorArray[4].sprite = directionArrowColored[4];
				}
				else
				{
					directionSelectorArray[4].sprite = null;
				}
				return;
			}
			else
			{
				if (directionSelectorArray[4].sprite != directionArrowColored[4])
				{
					directionSelectorArray[4].sprite = directionArrowColored[4];
				}

				if (!radialSelectorArray[4].activeSelf)
				{
					radialSelectorArray[4].SetActive(true);
				}

				if (!launchedObject.GetComponent<ShiftProperties>().isImmobile)
				{
					if (directionSelectorArray[6].sprite != deAgeDirectionArrowColored[6])
					{
						directionSelectorArray[6].sprite = deAgeDirectionArrowColored[6];
					}
				}
			}
		}
		if (moveX > 0 && moveY > 0)
		{
			if (launchedObject == null)
			{
				if (allowedDirection[5])
				{
					directionSelectorArray[5].sprite = directionArrowColored[5];
				}
				else
				{
					directionSelectorArray[5].sprite = null;
				}
				return;
			}
			else
			{
				if (directionSelectorArray[5].sprite != directionArrowColored[5])
				{
					directionSelectorArray[5].sprite = directionArrowColored[5];
				}

				if (!radialSelectorArray[5].activeSelf)
				{
					radialSelectorArray[5].SetActive(true);
				}

				if (!launchedObject.GetComponent<ShiftProperties>().isImmobile)
				{
					if (directionSelectorArray[7].sprite != deAgeDirectionArrowColored[7])
					{
						directionSelectorArray[7].sprite = deAgeDirectionArrowColored[7];
					}
				}
			}
		}
		if (moveX > 0 && moveY < 0)
		{
			if (launchedObject == null)
			{
				if (allowedDirection[6])
				{
					directionSelectorArray[6].sprite = directionArrowColored[6];
				}
				else
				{
					directionSelectorArray[6].sprite = null;
				}
				return;
			}
			else
			{
				if (directionSelectorArray[6].sprite != directionArrowColored[6])
				{
					directionSelectorArray[6].sprite = directionArrowColored[6];
				}

				if (!radialSelectorArray[6].activeSelf)
				{
					radialSelectorArray[6].SetActive(true);
				}

				if (!launchedObject.GetComponent<ShiftProperties>().isImmobile)
				{
					if (directionSelectorArray[4].sprite != deAgeDirectionArrowColored[4])
					{
						directionSelectorArray[4].sprite = deAgeDirectionArrowColored[4];
					}
				}
			}
		}
		if (moveX < 0 && moveY < 0)
		{
			if (launchedObject == null)
			{
				if (allowedDirection[7])
				{
					directionSelectorArray[7].sprite = directionArrowColored[7];
				}
				else
				{
					directionSelectorArray[7].sprite = null;
				}
				return;
			}
			else
			{
				if (directionSelectorArray[7].sprite != directionArrowColored[7])
				{
					directionSelectorArray[7].sprite = directionArrowColored[7];
				}

				if (!radialSelectorArray[7].activeSelf)
				{
					radialSelectorArray[7].SetActive(true);
				}

				if (!launchedObject.GetComponent<ShiftProperties>().isImmobile)
				{
					if (directionSelectorArray[5].sprite != deAgeDirectionArrowColored[5])
					{
						directionSelectorArray[5].sprite = deAgeDirectionArrowColored[5];
					}
				}
			}
		}
		// Left needs moveY to be exactly 0, so a diagonal that matched above does not also light
		// index 0.
		if (moveX < 0 && moveY == 0)
		{
			if (launchedObject == null)
			{
				if (allowedDirection[0])
				{
					directionSelectorArray[0].sprite = directionArrowColored[0];
				}
				else
				{
					directionSelectorArray[0].sprite = null;
				}
				return;
			}
			else
			{
				if (directionSelectorArray[0].sprite != directionArrowColored[0])
				{
					directionSelectorArray[0].sprite = directionArrowColored[0];
				}

				if (!radialSelectorArray[0].activeSelf)
				{
					radialSelectorArray[0].SetActive(true);
				}

				if (!launchedObject.GetComponent<ShiftProperties>().isImmobile)
				{
					if (directionSelectorArray[1].sprite != deAgeDirectionArrowColored[1])
					{
						directionSelectorArray[1].sprite = deAgeDirectionArrowColored[1];
					}
				}
			}
		}
		if (moveX > 0 && moveY == 0)
		{
			if (launchedObject == null)
			{
				if (allowedDirection[1])
				{
					directionSelectorArray[1].sprite = directionArrowColored[1];
				}
				else
				{
					directionSelectorArray[1].sprite = null;
				}
				return;
			}
			else
			{
				if (directionSelectorArray[1].sprite != directionArrowColored[1])
				{
					directionSelectorArray[1].sprite = directionArrowColored[1];
				}

				if (!radialSelectorArray[1].activeSelf)
				{
					radialSelectorArray[1].SetActive(true);
				}

				if (!launchedObject.GetComponent<ShiftProperties>().isImmobile)
				{
					if (directionSelectorArray[0].sprite != deAgeDirectionArrowColored[0])
					{
						directionSelectorArray[0].sprite = deAgeDirectionArrowColored[0];
					}
				}
			}
		}

		if (moveY > 0 && moveX == 0)
		{
			if (launchedObject == null)
			{
				if (allowedDirection[2])
				{
					directionSelectorArray[2].sprite = directionArrowColored[2];
				}
				else
				{
					directionSelectorArray[2].sprite = null;
				}
				return;
			}
			else
			{
				if (directionSelectorArray[2].sprite != directionArrowColored[2])
				{
					directionSelectorArray[2].sprite = directionArrowColored[2];
				}

				if (!radialSelectorArray[2].activeSelf)
				{
					radialSelectorArray[2].SetActive(true);
				}

				if (!launchedObject.GetComponent<ShiftProperties>().isImmobile)
				{
					if (directionSelectorArray[3].sprite != deAgeDirectionArrowColored[3])
					{
						directionSelectorArray[3].sprite = deAgeDirectionArrowColored[3];
					}
				}
			}
		}
		if (moveY < 0 && moveX == 0)
		{
			if (launchedObject == null)
			{
				if (allowedDirection[3])
				{
					directionSelectorArray[3].sprite = directionArrowColored[3];
				}
				else
				{
					directionSelectorArray[3].sprite = null;
				}
				return;
			}
			else
			{
				if (directionSelectorArray[3].sprite != directionArrowColored[3])
				{
					directionSelectorArray[3].sprite = directionArrowColored[3];
				}

				if (!radialSelectorArray[3].activeSelf)
				{
					radialSelectorArray[3].SetActive(true);
				}

				if (!launchedObject.GetComponent<ShiftProperties>().isImmobile)
				{
					if (directionSelectorArray[2].sprite != deAgeDirectionArrowColored[2])
					{
						directionSelectorArray[2].sprite = deAgeDirectionArrowColored[2];
					}
				}
			}
		}
	}

	/// <summary>
	/// Starts the target's own launch, or for objects without ILaunchable steps their agers back
	/// one stage. Either way, it then clears the contact state and the pin.
	/// </summary>
	private void LaunchTarget(GameObject go)
    {
        print("PlayerShift LaunchTarget: " + go.name);

        if (go.GetComponent<ILaunchable>() != null)
        {
            print("PlayerShift: " + go.name);
            // The target's coroutine runs on this component, so a later StopAllCoroutines in
            // ResetShiftMode would cancel it.
            StartCoroutine(go.GetComponent<ILaunchable>().LaunchTarget(player.DashDir, player.DashTime));
        }
        else
        {
            //--------------------------
            if (launchedObject.GetComponentInParent<ShiftProperties>().twoStageAger != null)
            {
                if (launchedObject.GetComponentInParent<ShiftProperties>().twoStageAger != null)
                {
                    // Sets the two-stage ager to one stage below its current ageStage.
                    launchedObject.GetComponentInParent<ShiftProperties>().twoStageAger.AgeChanger(launchedObject.GetComponentInParent<ShiftProperties>().twoStageAger.ageStage - 1);
                }
            }
            else if (launchedObject.GetComponentInChildren<ShiftProperties>().twoStageAger != null)
            {
                launchedObject.GetComponentInChildren<ShiftProperties>().twoStageAger.AgeChanger(launchedObject.GetComponentInChildren<ShiftProperties>().twoStageAger.ageStage - 1);
            }

            // Independently of the two-stage check, a five-stage ager has its slider moved by -1.
            if (launchedObject.GetComponentInParent<ShiftProperties>().fiveStageAger != null)
            {
                if (launchedObject.GetComponentInParent<ShiftProperties>().fiveStageAger != null)
                {
                    launchedObject.GetComponentInParent<ShiftProperties>().fiveStageAger.UpdateSlider(-1);
                }
            }
            else if (launchedObject.GetComponentInChildren<ShiftProperties>().fiveStageAger != null)
            {
                launchedObject.GetComponentInChildren<ShiftProperties>().fiveStageAger.UpdateSlider(-1);
            }
            //--------------------------
        }

        // A RhinoEnemy also gets its own launch coroutine, whichever path ran above.
        if (go.GetComponent<RhinoEnemy>() != null)
        {
            StartCoroutine(go.GetComponent<RhinoEnemy>().LaunchTarget(player.DashDir, player.DashTime));
        }

        // Clearing here means the next frame's trigger contact must pick a target again.
        isTouchingAgedObject = false;
        launchedObject = null;
        ResetFreezePos();
    }
    
    /// <summary>
    /// Ends shift and launch mode, restores visuals and audio, starts the cooldown and returns the
    /// state machine to Normal. Update calls it both for a timeout and for a cancel.
    /// </summary>
    public void ResetShiftMode()
    {
        print("ResetShiftMode");
        // Stops every coroutine on this component, including a running snapshot fade and any
        // target launch started through LaunchTarget.
        StopAllCoroutines();
        ResetFreezePos();
        shiftMode = false;
        isUsingMouse = false;
        GameManager.instance.playerIsInLaunchMode = launchMode = false;
        GameManager.instance.isTimeFrozen = false;
		shiftCursor.gameObject.SetActive(false);
        if (GameManager.instance.grayscaleCamera == null)
        {
            GameManager.instance.grayscaleCamera = GameObject.Find("_Main Camera_GrayScaleTmpCam");
        }
        // isTimeFrozen was just cleared, so the grayscale camera stays on only for portal mode.
        GameManager.instance.grayscaleCamera.SetActive(GameManager.instance.isTimeFrozen || GameManager.instance.playerIsInPortalMode);

        // The Reform animation is skipped when the player is dead, or when cooldownTimer already
        // equals shiftCooldown, as it does right after an earlier reset.
        if (!player.isDead && cooldownTimer != shiftCooldown)
        {
            dashSoulAnim.Play("Reform");
        }
        shiftTimer = 0;
        // Starting the cooldown here is what blocks a new shift in Update until it has counted
        // down.
        cooldownTimer = shiftCooldown;
        GameManager.instance.mainCamera.GetComponent<GrayscaleLayers>().enabled = false;
        directionSelector.SetActive(false);
        // Runs after StopAllCoroutines, so the fade-out it starts survives.
        SetAgelessSnapshot(false);

        // WallRun is left alone, and every other state is overwritten with Normal.
        if (player.fsm.State != Player.States.WallRun)
        {
            player.fsm.ChangeState(Player.States.Normal, MonsterLove.StateMachine.StateTransition.Overwrite);
        }
    }

    /// <summary>
    /// true zeroes the player's speed and movement limits, so input can't move it while aiming.
    /// false restores the values cached in Start.
    /// </summary>
    public void PlayerMovement(bool isFrozen)
    {
        if (isFrozen)
        {
            player.Speed = Vector2.zero;
            player.Speed.x = 0;
            player.MaxRun = 0;
            player.MaxFall = 0;
            player.WallSlideStartMax = 0;
            player.JumpSpeed = 0;
        }
        else
        {
            player.MaxRun = MaxRun;
            player.MaxFall = MaxFall;
            player.WallSlideStartMax = WallSlideStartMax;
            player.JumpSpeed =  JumpSpeed;
        }
    }

    /// <summary>
    /// (0.5, 0.5) is the marker that Update and OnTriggerStay2D read as "no position captured".
    /// </summary>
    public void ResetFreezePos()
    {
        freezePos = new Vector2(0.5f, 0.5f);
    }

    /// <summary>
    /// Clears the contact state and idles the dash soul animation, without touching shiftMode, the
    /// timers or the cooldown.
    /// </summary>
    public void ResetShiftValues()
    {
        ResetFreezePos();
        isTouchingAgedObject = false;
        dashSoulAnim.Play("Idle");
    }

    /// <summary>
    /// On every physics step it re-evaluates each overlapping object as the launch target. When
    /// several overlap, the last one processed wins.
    /// </summary>
    void OnTriggerStay2D(Collider2D collision)
    {
        // The target stays fixed during portal mode and while aiming in launch mode.
        if (GameManager.instance.playerIsInPortalMode || GameManager.instance.playerIsInLaunchMode)
        {
            return;
        }

        if (collision.GetComponent<ShiftProperties>() != null)
        {
            // Objects in a different ghost state from the player are ignored.
            if (collision.GetComponent<GhostActor>() != null)
            {
                if (collision.GetComponent<GhostActor>().isGhost != player.isGhost)
                {
                    return;
                }
            }

            // The same ghost check, applied to the object's main body.
            if (collision.GetComponent<ShiftProperties>().mainBody != null)
            {
                if (collision.GetComponent<ShiftProperties>().mainBody.GetComponent<GhostActor>() != null)
                {
                    if (collision.GetComponent<ShiftProperties>().mainBody.GetComponent<GhostActor>().isGhost != player.isGhost)
                    {
                        return;
                    }
                }
            }

            if (collision.GetComponent<RhinoEnemy>() != null)
            {
                // A rhino counts only while it isn't at the Death stage and isn't ion-frozen.
                // Otherwise any held target is dropped.
                if (collision.GetComponent<RhinoEnemy>().fiveStageAger.ageStage != FiveStageAger.AgeStage.Death && !collision.GetComponent<RhinoEnemy>().isIonFrozen)
                {
                    isTouchingAgedObject = true;
                    // Outside shift mode the position is recaptured on every stay, so it follows
                    // the player. During a shift only the first capture is kept, so the player is
                    // later pinned where the contact began.
                    if (!shiftMode || freezePos == new Vector2(0.5f, 0.5f))
                    {
                        freezePos = transform.position;
                    }
                    launchedObject = collision.GetComponent<ShiftProperties>().mainBody;
                }
                else
                {
                    isTouchingAgedObject = false;
                    launchedObject = null;
                    ResetFreezePos();
                }
            }
            else
            {
                // Ion-frozen Stage5 enemies are skipped, whether the frozen flag is on the
                // contacted collider or on its main body.
                if (collision.GetComponent<Stage5Enemy>() != null)
                {
                    if (collision.GetComponent<Stage5Enemy>().isIonFrozen)
                    {
                        return;
                    }
                }

                if (collision.GetComponent<ShiftProperties>().mainBody.GetComponent<Stage5Enemy>() != null)
                {
                    if (collision.GetComponent<ShiftProperties>().mainBody.GetComponent<Stage5Enemy>().isIonFrozen)
                    {
                        return;
                    }
                }

                isTouchingAgedObject = true;
                if (!shiftMode || freezePos == new Vector2(0.5f, 0.5f))
                {
                    freezePos = transform.position;
                }
                // The launch target is the main body, not the collider's own object.
                launchedObject = collision.GetComponent<ShiftProperties>().mainBody;
            }
        }
    }

    /// <summary>
    /// Leaving any trigger that has ShiftProperties drops the target, even if it isn't the one
    /// held. In launch mode the target persists while the player aims.
    /// </summary>
    void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.GetComponent<ShiftProperties>() != null && !launchMode)
        {
            isTouchingAgedObject = false;
            launchedObject = null;
            ResetFreezePos();
        }
    }
}
