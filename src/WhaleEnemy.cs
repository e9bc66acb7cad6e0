/*
 * Drives a swimming creature, built on Stage5Enemy and IRideable, whose behaviour depends on its
 * age stage and which the player can ride. Update keeps a short-delayed water flag and pauses
 * sounds and animation while time is frozen. While the creature is ridden, Update also gives it
 * the player's tag and layer and reads the dismount input. LateUpdate refreshes the entity lists
 * around the body, sets Speed from water, gravity, waterfall and launch rules, then moves pixel by
 * pixel through the platform move methods, which carry and push nearby actors. Mounting and
 * dismounting both go through the PlayerRide coroutine, and ridingIEnum lets only one run at a
 * time. Six FMOD event instances are created in Awake, paused during freezes, stopped on disable
 * and released on destroy.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine.Tilemaps;
using FMOD.Studio;
using FMODUnity;
using DG.Tweening;


/// <summary>
/// Both required components are added by Unity when this script is attached. The age-stage methods
/// below are named by stage with Enter, Update and Exit suffixes, and each one holds only that
/// stage's extra logic on top of the shared physics in LateUpdate.
/// </summary>
[RequireComponent(typeof(Rigidbody2D))]
[RequireComponent(typeof(BoxCollider2D))]
public class WhaleEnemy : Stage5Enemy, IRideable
{
    [Header("WhaleEnemy Properties")]
    [SerializeField] LayerMask playerLayer;
    

    [Header("Water")]
    [SerializeField] Vector2 prevWaterSpeed;
    /// <summary>
    /// Delayed copy of inWater. It turns true on the same frame as inWater, but it turns false only
    /// after inWater has stayed false for isInWaterDuration seconds. Physics, animation and sound
    /// read this flag, so a short gap at the surface does not switch them back and forth.
    /// </summary>
    [SerializeField] public bool isInWater = false;
    [SerializeField] float isInWater_timer = 0;
    /// <summary>
    /// With the default 0.2, a whale that jumps clear of the water keeps isInWater true for about
    /// 0.2 more seconds.
    /// </summary>
    [SerializeField] float isInWaterDuration = 0.2f;
    /// <summary>
    /// Vertical offset, from the pivot, of the lower water ray in BuoyancyControl. A rising whale
    /// is pushed down once this ray no longer finds water.
    /// </summary>
    [SerializeField] float surfaceBottomCheckOffset = 0;
    /// <summary>
    /// BuoyancyControl copies this into its local dragForce and uses it as the per-second step when
    /// it eases Speed.y toward the stage's vertical speed.
    /// </summary>
    [SerializeField] int buoyancyForce = 450;
    /// <summary>
    /// Fixed vertical speed that BuoyancyControl gives a rising whale: upward while the upper ray
    /// still finds water, downward once the lower ray has left it.
    /// </summary>
    [SerializeField] int surfaceMoveSpeed = 20;
    /// <summary>
    /// Height above the top of the collider at which BuoyancyControl casts its upper water ray.
    /// </summary>
    [SerializeField] float surfaceCheckDist = 5;
    /// <summary>
    /// Per-second step LateUpdate uses to ease Speed.y back to the stage's vertical speed after an
    /// outside speed overwrite. BuoyancyControl declares a local with the same name, so that method
    /// never reads this field.
    /// </summary>
    [SerializeField] float dragForce = 0;

    /// <summary>
    /// Each list is rebuilt from GetEntitiesOnDir with entities_layer on every unfrozen LateUpdate,
    /// and again at the end of PlayerRide and TailWhipEnum. The platform move methods carry or push
    /// the actors in these lists.
    /// </summary>
    [Header("Entity Check")]
    [SerializeField] public List<Actor> EntitiesOnBot = new List<Actor>();
    [SerializeField] public List<Actor> EntitiesOnRight = new List<Actor>();
    [SerializeField] public List<Actor> EntitiesOnLeft = new List<Actor>();
    [SerializeField] public List<Actor> EntitiesInside = new List<Actor>();

    /// <summary>
    /// pufferCollider is the young stage's air bubble and is switched only through
    /// SetAirBubbleActive. mountCollider is switched on in every Prime_Update and off in
    /// Prime_Exit. blowCollider is handled the same way by Old_Update and Old_Exit.
    /// </summary>
    [Header("Collider GameObjects")]
    [SerializeField] GameObject pufferCollider;
    [SerializeField] GameObject mountCollider;
    [SerializeField] GameObject blowCollider;

    /// <summary>
    /// player holds the current rider, or null. A non-null value sends Update into rider handling
    /// and changes several branches of LateUpdate. In this class it is set by PlayerRide,
    /// SetPlayerRide, TailWhipEnum, ResetProperties and OnDisable.
    /// </summary>
    [Header("Ride Properties")]
    public Player player;
    /// <summary>
    /// PlayerRide sets this flag as soon as it starts. While it is true and a rider is still set,
    /// Update returns before rider handling, the tail whip timer and input.
    /// </summary>
    bool isDismounting = false;
    /// <summary>
    /// Anchor that RideControls copies into the rider's position every frame. The waterfall anchor
    /// below is used instead while the whale is ascending a waterfall.
    /// </summary>
    [SerializeField] Transform playerRidePos;
    [SerializeField] Transform playerWaterfallRidePos;
    /// <summary>
    /// The prompt object is hidden at once while the whale is ridden, and otherwise shown or hidden
    /// after a delay by RidePrompt. ridePromptTF gets the whale's scale in every Prime_Update.
    /// </summary>
    [SerializeField] public GameObject ridePrompt;
    [SerializeField] Transform ridePromptTF;

    /// <summary>
    /// Target speeds, and per-second accelerate and reduce steps, that RideSpeed uses for ridden
    /// swimming in open water. The X and Y axes are handled separately.
    /// </summary>
    [SerializeField] float rideSpeedX;
    [SerializeField] float rideSpeedY;
    [SerializeField] float rideSpeedAccelX;
    [SerializeField] float rideSpeedAccelY;
    [SerializeField] float rideSpeedReduceX;
    [SerializeField] float rideSpeedReduceY;

    [Header("Young Whale")]
    [SerializeField] float airBubbleCD;
    /// <summary>
    /// After a pop in water, PopAirBubble sets this timer to airBubbleCD seconds. Young_Update
    /// counts it down and refills the bubble once it reaches zero.
    /// </summary>
    [SerializeField] float airBubble_timer;
    /// <summary>
    /// Seconds one SwimSoundFade takes to move the FadeIn parameter from one end to the other.
    /// </summary>
    [SerializeField] float swimSoundFadeTime;
    /// <summary>
    /// Handle of the running fade coroutine, kept so that each new fade can stop the one before it.
    /// </summary>
    [SerializeField] IEnumerator swimSoundIEnum;
    #region Tail Whip
    [Header("Prime Whale")]
    [SerializeField] int tailWhipSetupForce = 150;
    /// <summary>
    /// The rider first gets tailWhipSetupForce as upward speed when the whip starts, then
    /// tailWhipForce when it is launched. The setup time and the whip time run one after the other.
    /// </summary>
    [SerializeField] int tailWhipForce = 500;
    [SerializeField] float tailWhipDur = 0.25f;
    [SerializeField] float tailWhipSetupDur = 0.05f;
    /// <summary>
    /// isTailWhipping stays true until tailWhip_timer runs out. While either flag is true, Update
    /// reads no dismount input and LateUpdate holds the whale still.
    /// </summary>
    [SerializeField] bool isTailWhipping;
    [SerializeField] bool isTailWhipSetup;
    /// <summary>
    /// Update counts this down only while isTailWhipSetup is false. It is started with tailWhipDur
    /// once the setup wait is over.
    /// </summary>
    [SerializeField] float tailWhip_timer;
    [SerializeField] TrailRenderer[] finTrails;
    /// <summary>
    /// Trail time read from the first fin trail in Awake. It is restored on every unfrozen frame,
    /// and freezeTrailDur replaces it while time is frozen.
    /// </summary>
    [SerializeField] float originalTrailDur;
    [SerializeField] float freezeTrailDur = 1000;

    /// <summary>
    /// ridingIEnum is non-null while a PlayerRide coroutine runs. Both Update and Mount start a new
    /// ride or dismount only when it is null, and PlayerRide sets it back to null when it finishes.
    /// </summary>
    [SerializeField] IEnumerator ridingIEnum;
    [SerializeField] IEnumerator promptIEnum;

    /// <summary>
    /// SpawnTailFlipSplash creates a single splash from the prefab the first time it is needed,
    /// keeps it in tailFlipSplashGO and reuses it after that.
    /// </summary>
    [SerializeField] GameObject tailFlipSplashPrefab;
    [SerializeField] GameObject tailFlipSplashGO;
    [SerializeField] Transform tailFlipSplashPos;
    #endregion Tail Whip

    #region Waterfall
    /// <summary>
    /// While the whale ascends, LateUpdate sets Speed.y to waterfallAscensionSpeed, and RideSpeed
    /// also uses it as the horizontal target there. waterfallDescendSpeed is used only as a size,
    /// so its sign has no effect.
    /// </summary>
    [Header("Waterfall")]
    [SerializeField] float waterfallAscensionSpeed = 100;
    [SerializeField] float waterfallDescendSpeed = 100;
    /// <summary>
    /// After a dismount that is not a descent, PlayerRide keeps the whale rising for this many
    /// seconds before it can switch to descending.
    /// </summary>
    [SerializeField] float timeBeforeSwitchFromAsendToDescend = 0.2f;
    /// <summary>
    /// These three flags pick which waterfall rules LateUpdate and BuoyancyControl apply, and
    /// PlayerRide turns a descent into an ascent when a rider mounts. OnDisable clears all of them.
    /// </summary>
    public bool inWaterfall;
    public bool isAscendingWaterfall;
    public bool isDescendingWaterfall;
    /// <summary>
    /// When either flag is false, RideSpeed drops horizontal input in that direction. OnDisable
    /// sets both back to true.
    /// </summary>
    public bool canMoveLeft = true;
    public bool canMoveRight = true;
    /// <summary>
    /// Seconds each swim timer is set to when the rider pushes that way, and pushing one way zeroes
    /// the other timer. Awake replaces a value of zero or less with 0.15, and Prime_Update counts
    /// the timers down.
    /// </summary>
    [SerializeField] float waterfallSwimLeftBuffer = 0.15f;
    [SerializeField] float waterfallSwimRightBuffer = 0.15f;
    [SerializeField] public float waterfallSwimLeft_timer = 0;
    [SerializeField] public float waterfallSwimRight_timer = 0;
    #endregion Waterfall

    /// <summary>
    /// blowForce is the upward speed that BlowholeLaunch gives to an actor.
    /// </summary>
    [Header("Old Whale")]
    [SerializeField] int blowForce = 500;

    #region Sound Properties
    /// <summary>
    /// Each path is turned into one FMOD instance in Awake. Besides its own stage, the old swim
    /// sound also plays as the prime stage's loop while it is ridden and still.
    /// </summary>
    [Header("Sound Properties")]
    [EventRef] public string youngSwimEventPath;
    [SerializeField] EventInstance youngSwimSound;
    [EventRef] public string primeSwimEventPath;
    [SerializeField] EventInstance primeSwimSound;
    [EventRef] public string oldSwimEventPath;
    [SerializeField] EventInstance oldSwimSound;
    [EventRef] public string orcaRideEventPath;
    [SerializeField] EventInstance orcaRideSound;
    [EventRef] public string orcaRideUpEventPath;
    [SerializeField] EventInstance orcaRideUpSound;
    [EventRef] public string orcaSwimDownEventPath;
    [SerializeField] EventInstance orcaSwimDownSound;
    /// <summary>
    /// Scratch value that getPlaybackState writes into before each start or stop decision.
    /// </summary>
    PLAYBACK_STATE playbackState;
    #endregion Sound Properties

    #region MonoBehaviour
    /// <summary>
    /// Runs the base Awake first. finTrails must have at least one element, because index 0 is read
    /// here and again in LateUpdate.
    /// </summary>
    void Awake()
    {
        base.Awake();
        originalTrailDur = finTrails[0].time;
        if (waterfallSwimLeftBuffer <= 0)
            waterfallSwimLeftBuffer = 0.15f;
        if (waterfallSwimRightBuffer <= 0)
            waterfallSwimRightBuffer = 0.15f;

        // Each instance is created once and then started and stopped many times. Only OnDestroy
        // releases them.
        youngSwimSound = RuntimeManager.CreateInstance(youngSwimEventPath);
        primeSwimSound = RuntimeManager.CreateInstance(primeSwimEventPath);
        oldSwimSound = RuntimeManager.CreateInstance(oldSwimEventPath);
        orcaRideSound = RuntimeManager.CreateInstance(orcaRideEventPath);
        orcaRideUpSound = RuntimeManager.CreateInstance(orcaRideUpEventPath);
        orcaSwimDownSound = RuntimeManager.CreateInstance(orcaSwimDownEventPath);
    }
    void Start()
    {
        base.Start();
    }
    /// <summary>
    /// Mount(null) reaches RidePrompt(false) and so hides the prompt. The mask line puts the
    /// player's layer back into entities_layer, since PlayerRide removes it for the length of a
    /// ride.
    /// </summary>
    new void OnEnable()
    {
        base.OnEnable();
        Mount(null);
        entities_layer |= 1 << GameManager.instance.player_layer_value;
    }
    /// <summary>
    /// Puts the whale back in its unridden state: enemy tags, one-way layers, no waterfall state,
    /// both directions allowed. It clears the rider and ridingIEnum, because a handle left set
    /// would block every later mount and dismount.
    /// </summary>
    new void OnDisable()
    {
        base.OnDisable();
        player = null;
        ridingIEnum = null;

        if (gameObject.tag != "Enemy")
            gameObject.tag = "Enemy";
        if (topCollider.tag != "Enemy")
            topCollider.tag = "Enemy";

        if (gameObject.layer != GameManager.instance.oneway_layer_value)
            gameObject.layer = GameManager.instance.oneway_layer_value;
        if (topCollider.gameObject.layer != GameManager.instance.oneway_layer_value)
            topCollider.gameObject.layer = GameManager.instance.oneway_layer_value;

        isWaterSpeedOverwrite = isAscendingWaterfall = isDescendingWaterfall = inWaterfall = false;
        canMoveRight = canMoveLeft = true;

        // IMMEDIATE stops each sound without a fade.
        youngSwimSound.stop(STOP_MODE.IMMEDIATE);
        primeSwimSound.stop(STOP_MODE.IMMEDIATE);
        oldSwimSound.stop(STOP_MODE.IMMEDIATE);
        orcaRideSound.stop(STOP_MODE.IMMEDIATE);
        orcaRideUpSound.stop(STOP_MODE.IMMEDIATE);
        orcaSwimDownSound.stop(STOP_MODE.IMMEDIATE);
    }
    /// <summary>
    /// Releases the six instances created in Awake. Stopping them is left to OnDisable and the
    /// stage Exit methods.
    /// </summary>
    void OnDestroy()
    {
        youngSwimSound.release();
        primeSwimSound.release();
        oldSwimSound.release();
        orcaRideSound.release();
        orcaRideUpSound.release();
        orcaSwimDownSound.release();
    }
    /// <summary>
    /// Runs the base Update, then does four things in order: freeze handling, the delayed water
    /// flag, the prevWaterSpeed capture, and rider handling with input. Both early returns further
    /// down skip everything after them, including the tail whip timer.
    /// </summary>
    void Update()
    {
        base.Update();
        #region Time Frozen
        if (!GameManager.instance.isTimeFrozen && !isIonFrozen)
        {
            // wasTimeFrozen makes this resume step run once, on the first frame after the freeze
            // ends. Only the instances that report themselves paused are unpaused.
            if (wasTimeFrozen)
            {//Play Sound
                wasTimeFrozen = false;

                bool pausedCheck;
                youngSwimSound.getPaused(out pausedCheck);
                if (pausedCheck == true)
                    youngSwimSound.setPaused(false);

                primeSwimSound.getPaused(out pausedCheck);
                if (pausedCheck == true)
                    primeSwimSound.setPaused(false);

                oldSwimSound.getPaused(out pausedCheck);
                if (pausedCheck == true)
                    oldSwimSound.setPaused(false);

                orcaRideSound.getPaused(out pausedCheck);
                if (pausedCheck == true)
                    orcaRideSound.setPaused(false);

                orcaRideUpSound.getPaused(out pausedCheck);
                if (pausedCheck == true)
                    orcaRideUpSound.setPaused(false);

                orcaSwimDownSound.getPaused(out pausedCheck);
                if (pausedCheck == true)
                    orcaSwimDownSound.setPaused(false);
            }
            if (animator.speed != 1)
                animator.speed = 1;
        }
        else if (GameManager.instance.isTimeFrozen && !isIonFrozen ||
                    !GameManager.instance.isTimeFrozen && isIonFrozen ||
                    GameManager.instance.isTimeFrozen && isIonFrozen)
        {
            // Any freeze, time, ion or both, lands here. The sounds are paused once on the first
            // frozen frame, and the animator speed is held at 0 for every frozen frame.
            if (!wasTimeFrozen)
            {//Pause Sound
                wasTimeFrozen = true;
                youngSwimSound.setPaused(true);
                primeSwimSound.setPaused(true);
                oldSwimSound.setPaused(true);
                orcaRideSound.setPaused(true);
                orcaRideUpSound.setPaused(true);
                orcaSwimDownSound.setPaused(true);
            }
            if (animator.speed != 0)
                animator.speed = 0;
        }
        #endregion Time Frozen

        #region In Water
        // Example of the delay: inWater turns false while the timer holds 0.2. The timer runs down
        // over about 0.2 seconds, and on the frame it is no longer above zero, isInWater becomes
        // false and the timer is set back to the full duration.
        if (!inWater && isInWater)
        {
            if (isInWater_timer > 0)
            {
                isInWater_timer -= Time.deltaTime;
            }
            else
            {
                isInWater_timer = isInWaterDuration;
                isInWater = inWater;
            }
        }
        if (inWater)
        {
            isInWater = inWater;
            isInWater_timer = isInWaterDuration;
        }
        #endregion In Water

        #region PrevWaterSpeed
        // Skipped during a launch, so launch speed is never stored as swim momentum.
        if (!isInLaunch)
            if (isInWater || isAscendingWaterfall || inWaterfall)
                prevWaterSpeed = new Vector2(Speed.x, Speed.y);
        #endregion PrevWaterSpeed

        #region Rider Handling
        // In the death stage neither the rider block nor the tag and layer swap runs.
        if (ageStage != FiveStageAger.AgeStage.Death)
        {
            if (player != null)
            {
                // Returning here also skips the tail whip timer and input below for the rest of
                // the frame.
                if (isDismounting) return;
                // The camera's vertical offset follows the rider's ridingCameraOffsetY while the
                // whale ascends, and the default offset otherwise.
                if (isAscendingWaterfall)
                    Camera.main.GetComponent<ProCamera2D>().OffsetY = player.ridingCameraOffsetY;
                else Camera.main.GetComponent<ProCamera2D>().OffsetY = player.defaultCameraOffsetY;

                RideControls();

                #region Change Layer to Player
                // While ridden, the whale and its top collider take the player's layer and tag.
                // When the rider is gone, the branch below puts them back to enemy and one-way.
                // LateUpdate can then switch the unridden whale to the solid layer.
                if (gameObject.layer != GameManager.instance.player_layer_value)
                    gameObject.layer = GameManager.instance.player_layer_value;
                if (topCollider.gameObject.layer != GameManager.instance.player_layer_value)
                    topCollider.gameObject.layer = GameManager.instance.player_layer_value;
                #endregion Change Layer to Player

                #region Change Tag to Player
                if (gameObject.tag != "Player")
                    gameObject.tag = "Player";
                if (topCollider.tag != "Player")
                    topCollider.tag = "Player";
                #endregion Change Tag to Player
            }
            else
            {
                #region Change Tag to Enemy
                if (gameObject.tag != "Enemy")
                    gameObject.tag = "Enemy";
                if (topCollider.tag != "Enemy")
                    topCollider.tag = "Enemy";
                #endregion Change Tag to Enemy

                #region Change Layer to Oneway
                if (gameObject.layer != GameManager.instance.oneway_layer_value)
                    gameObject.layer = GameManager.instance.oneway_layer_value;
                if (topCollider.gameObject.layer != GameManager.instance.oneway_layer_value)
                    topCollider.gameObject.layer = GameManager.instance.oneway_layer_value;
                #endregion Change Layer to Oneway
            }
        }
        #endregion Rider Handling

        #region Time Frozen
        if (!GameManager.instance.isTimeFrozen && !isIonFrozen)
        {
            #region Tail Whip
            // The timer is held during setup. After that it runs down, and when it runs out
            // isTailWhipping is cleared, which releases the WaitUntil in TailWhipEnum.
            if (!isTailWhipSetup)
            {
                if (tailWhip_timer > 0)
                    tailWhip_timer -= Time.deltaTime;
                else isTailWhipping = false;
            }
            #endregion Tail Whip

            #region Input
            if (player != null)
            {
                // No dismount is allowed while a tail whip is running.
                if (isTailWhipping || isTailWhipSetup) return;
                // A jump press, an interact press, or a rider whose ghost state no longer matches
                // the whale's starts PlayerRide(null), which dismounts. Nothing starts if a ride
                // coroutine is already running.
                if (GameManager.RwGetButtonDown("Jump") ||
                    GameManager.RwGetButtonDown("Interact") ||
                    player.isGhost != isGhost)
                {
                    if (debug) print("Jump Off");
                    if (ridingIEnum == null)
                    {
                        ridingIEnum = PlayerRide(null);
                        StartCoroutine(ridingIEnum);
                    }
                }
            }
            #endregion Input
        }

        #endregion Time Frozen
    }
    /// <summary>
    /// Keeps a swimming whale near the surface using two horizontal raycasts on water_layer. Each
    /// ray spans the body's width less 0.1 on each side. It returns at once for the infant stage,
    /// during a speed overwrite and during a launch.
    /// </summary>
    void BuoyancyControl()
    {
        if (ageStage == FiveStageAger.AgeStage.Infant || isWaterSpeedOverwrite || isLaunching) return;

        // The upper ray sits surfaceCheckDist above the top of the collider, and the lower ray
        // sits surfaceBottomCheckOffset above the pivot. The two DrawRay calls draw the same rays
        // in yellow and red in the scene view.
        RaycastHit2D waterCollider = Physics2D.Raycast(
            new Vector2(
            transform.position.x - myCollider.bounds.extents.x + 0.1f,
            transform.position.y + myCollider.bounds.extents.y + surfaceCheckDist),
            Vector2.right,
            myCollider.bounds.size.x - 0.2f,
            water_layer);
        RaycastHit2D waterCollider2 = Physics2D.Raycast(
            new Vector2(
            transform.position.x - myCollider.bounds.extents.x + 0.1f,
            transform.position.y + surfaceBottomCheckOffset),
            Vector2.right,
            myCollider.bounds.size.x - 0.2f,
            water_layer);
        Debug.DrawRay(new Vector2(
            transform.position.x - myCollider.bounds.extents.x + 0.1f,
            transform.position.y + myCollider.bounds.extents.y + surfaceCheckDist),
            new Vector2(myCollider.bounds.size.x - 0.2f, 0),
            Color.yellow);
        Debug.DrawRay(new Vector2(
            transform.position.x - myCollider.bounds.extents.x + 0.1f,
            transform.position.y + surfaceBottomCheckOffset),
            new Vector2(myCollider.bounds.size.x - 0.2f, 0),
            Color.red);

        int dragForce = buoyancyForce;
        // While falling or still, Speed.y is eased toward the stage's vertical speed only when
        // both rays find water. Once the lower ray finds water, a waterfall descent is over.
        if (Speed.y <= 0)
        {
            if (waterCollider.collider != null && waterCollider2.collider != null)
                Speed.y = Calc.Approach(Speed.y, ageSpeed[(int)ageStage].y, Time.deltaTime * dragForce);
            if (waterCollider2.collider != null)
                isDescendingWaterfall = false;
        }
        else
        {
            // While rising, finding water with the upper ray keeps the whale rising at
            // surfaceMoveSpeed. When the lower ray leaves the water, the whale turns down, and
            // this second check wins if both apply.
            if (waterCollider.collider != null) Speed.y = surfaceMoveSpeed;
            if (waterCollider2.collider == null) Speed.y = -surfaceMoveSpeed;

            if (Speed.y == 0)
                Speed.y = UnityEngine.Random.Range(0, 2) == 0 ? surfaceMoveSpeed : -surfaceMoveSpeed;
        }
    }
    /// <summary>
    /// Runs after every Update on the same frame. Order matters here: the entity lists are
    /// refreshed first, then the layer choice, then Speed, then the move. As a result, the move
    /// carries the actors found on this frame. In the death stage the method returns after the base
    /// call, without moving or updating the sprite.
    /// </summary>
    void LateUpdate()
    {
        base.LateUpdate();
        if (ageStage == FiveStageAger.AgeStage.Death) return;

        #region Frozen
        if (!GameManager.instance.isTimeFrozen && !isIonFrozen)
        {
            #region Entity Check
            EntitiesOnTop = GetEntitiesOnDir(Vector2.up, entities_layer); //Check for anything that's on top and in specific layers
            EntitiesOnBot = GetEntitiesOnDir(Vector2.down, entities_layer); //Check for anything that's on bottom and in specific layers
            EntitiesOnLeft = GetEntitiesOnDir(Vector2.left, entities_layer); //Check for anything that's on the left and in specific layers
            EntitiesOnRight = GetEntitiesOnDir(Vector2.right, entities_layer); //Check for anything that's on right and in specific layers
            EntitiesInside = GetEntitiesOnDir(Vector2.zero, entities_layer); //Check for anything that's inside and in specific layers
            #endregion Entity Check

            #region Layer Change
            // Out of water and unridden, the whale becomes solid while the game's player stands on
            // top of it. While the player also overlaps the body, it stays one-way, and it becomes
            // solid only once the player stands clear on top.
            if (!inWater && player == null)
            {
                bool change = true;
                for (int i = 0; i < EntitiesOnTop.Count; i++)
                {
                    if (EntitiesOnTop[i].gameObject == GameManager.instance.player.gameObject)
                    {
                        bool found = false;
                        for (int j = 0; j < EntitiesInside.Count; j++)
                        {
                            if (EntitiesInside[j].gameObject == GameManager.instance.player.gameObject)
                            {
                                found = true;
                                break;
                            }
                        }
                        if (found) continue;
                        change = false;
                        gameObject.layer = topCollider.gameObject.layer = GameManager.instance.solid_layer_value;
                    }
                }
                if (change)
                {
                    if (gameObject.layer != GameManager.instance.oneway_layer_value)
                        gameObject.layer = GameManager.instance.oneway_layer_value;
                    if (topCollider.gameObject.layer != GameManager.instance.oneway_layer_value)
                        topCollider.gameObject.layer = GameManager.instance.oneway_layer_value;
                }
            }

            #endregion Layer Change

            #region Not Grabbed
            if (!isGrabbed)
            {
                if (!isWallRunning)
                {
                    #region Is Water Speed Overwrite
                    // Out of water an overwrite always ends. In water it ends once the whale
                    // starts falling.
                    if (!inWater)
                    {
                        if (isWaterSpeedOverwrite)
                            isWaterSpeedOverwrite = false;
                    }
                    else
                    {
                        if (isWaterSpeedOverwrite && Speed.y < 0)
                            isWaterSpeedOverwrite = false;
                    }
                    #endregion Is Water Speed Overwrite

                    #region General Physics
                    

                    if (!isLaunching)
                    {
                        #region In Water Physics
                        // Unridden swim: the whale swims at the stage's horizontal speed in the
                        // direction it faces. Example with a stage speed of 30 facing right: a
                        // Speed.x of 80 is eased down toward 30 at RunDecelerate per second, while
                        // a Speed.x of -10 becomes 30 at once.
                        if (inWater && !isWaterSpeedOverwrite)
                        {
                            if (player == null)
                            {
                                if (Mathf.Abs(Speed.x) > ageSpeed[(int)ageStage].x)
                                {
                                    Speed.x = Calc.Approach(Speed.x, (int)Facing * ageSpeed[(int)ageStage].x, RunDecelerate * Time.deltaTime);
                                }
                                else
                                {
                                    Speed.x = (int)Facing * ageSpeed[(int)ageStage].x;
                                }
                                if (!inWaterfall) BuoyancyControl();
                            }
                            else
                            {
                                // While the rider is rotating, the whale turns to face wherever
                                // the rider faces.
                                if(player.GetComponent<PlayerAgeShooter>().isRotating)
                                    Facing = player.Facing;
                            }
                            // Touching water during a waterfall descent ends the waterfall state.
                            if (isDescendingWaterfall) inWaterfall = false;
                        }
                        #endregion In Water Physics

                        #region Out Of Water Physics
                        else
                        {
                            // Ridden and out of water but not on a waterfall: while airborne, the
                            // whale keeps the horizontal speed it had in the water. On landing,
                            // both that stored speed and Speed.x are zeroed.
                            if (!isAscendingWaterfall && !isDescendingWaterfall && player != null)
                            {
                                if (!onGround)
                                {
                                    Speed.x = prevWaterSpeed.x;
                                }
                                else
                                {
                                    prevWaterSpeed = Vector2.zero;
                                    Speed.x = 0;
                                }
                            }
                            if (!isAscendingWaterfall && player != null)
                            {
                                if(player.GetComponent<PlayerAgeShooter>().isRotating)
                                    Facing = player.Facing;
                            }
                            // Gravity pulls Speed.y toward MaxFall, except inside a waterfall or
                            // during an overwrite.
                            if (!inWaterfall && !isWaterSpeedOverwrite)
                                Speed.y = Calc.Approach(Speed.y, MaxFall, Gravity * Time.deltaTime);
                        }
                        #endregion Out Of Water Physics
                        // During an overwrite in water, Speed.y is eased back to the stage's
                        // vertical speed using the dragForce field. The overwrite ends on the
                        // frame it gets there.
                        if (inWater && isWaterSpeedOverwrite && Speed.y <= 0)
                        {
                            Speed.y = Calc.Approach(Speed.y, ageSpeed[(int)ageStage].y, dragForce * Time.deltaTime);
                            if (Speed.y == ageSpeed[(int)ageStage].y) isWaterSpeedOverwrite = false;
                        }

                        #region Waterfall Ascension
                        // Fin trails are shown only while the whale is on a waterfall. An ascent
                        // fixes Speed.y, and this replaces any vertical ride input from Update. A
                        // descent zeroes horizontal speed.
                        if (isAscendingWaterfall || isDescendingWaterfall)
                        {
                            foreach (var f in finTrails) if (!f.gameObject.activeSelf) f.gameObject.SetActive(true);
                            if (isAscendingWaterfall)
                            {
                                Speed.y = waterfallAscensionSpeed;
                            }
                            if (isDescendingWaterfall)
                            {
                                Speed.x = 0;
                                Speed.y = -Mathf.Abs(waterfallDescendSpeed);
                            }
                        }
                        else
                        {
                            foreach (var f in finTrails) if (f.gameObject.activeSelf) f.gameObject.SetActive(false);
                        }
                        #endregion Waterfall Ascension
                    }
                    else
                    {
                        #region Out of Water + Launch Mode
                        // Launch out of water: the whale falls under gravity and loses horizontal
                        // speed when it lands. Launch in water once the launch itself is over:
                        // upward speed is bled off and horizontal speed eased to zero, and the
                        // launch ends when Speed.x reaches 0.
                        if (isLaunching)
                        {
                            if (!inWater)
                            {
                                Speed.y = Calc.Approach(Speed.y, MaxFall, Gravity * Time.deltaTime);
                                if (!isInLaunch)
                                {
                                    if (onGround && !wasOnGround && Speed.y <= 0)
                                        Speed.x = 0;
                                }
                            }
                            else if (!isInLaunch)
                            {
                                if (Speed.y > 0)
                                {
                                    Speed.y = Calc.Approach(Speed.y, 0, Gravity * Time.deltaTime);
                                }
                                else Speed.y = Calc.Approach(Speed.y, ageSpeed[(int)ageStage].y, RunReduce * Time.deltaTime);
                                if (Speed.x == 0)
                                {
                                    isLaunching = false;
                                }
                                else Speed.x = Calc.Approach(Speed.x, 0, RunReduce * Time.deltaTime);
                            }

                            // On the ground the horizontal slowdown is twice RunReduce and
                            // vertical speed is zeroed. The launch ends once the whale stops.
                            if (onGround && !isInLaunch)
                            {
                                if (Speed.x == 0)
                                {
                                    isLaunching = false;
                                }
                                else Speed.x = Calc.Approach(Speed.x, 0, RunReduce * 2 * Time.deltaTime);
                                Speed.y = 0;
                            }
                        }
                        #endregion Out of Water + Launch Mode
                    }
                    #region On Ground + Tailwhip
                    // On the ground out of water, outside waterfalls and launches: horizontal
                    // friction at twice RunReduce. Any upward speed is left to fall off, and
                    // downward speed is zeroed.
                    if (!isAscendingWaterfall && !isInLaunch && !isLaunching && onGround && !isInWater)
                    {
                        Speed.x = Calc.Approach(Speed.x, 0, RunReduce * 2 * Time.deltaTime);
                        if (Speed.y > 0)
                        {
                            Speed.y = Calc.Approach(Speed.y, MaxFall, Gravity * Time.deltaTime);
                        }
                        else Speed.y = 0;
                    }
                    // A tail whip holds the whale in place unless a launch is running.
                    if (isTailWhipping && !isInLaunch && !isLaunching)
                    {
                        Speed.x = Speed.y = 0;
                    }
                    #endregion On Ground + Tailwhip
                    #endregion General Physics
                }
                else
                {
                    #region Wall Run
                    // A vertical wall run bleeds off horizontal speed, and a horizontal one bleeds
                    // off vertical speed.
                    if (isVerticalRun)
                    {
                        Speed.x = Calc.Approach(Speed.x, 0, Gravity * Time.deltaTime);
                    }
                    else
                    {
                        Speed.y = Calc.Approach(Speed.y, 0, Gravity * Time.deltaTime);
                    }
                    #endregion Wall Run
                }
            }
            #endregion Not Grabbed

            #region Movement
            // AirMult scales horizontal movement only when the whale is airborne, out of water and
            // not bounced. Water always uses 1. isStuck zeroes movement, but both move calls still
            // run.
            float mult = ((onGround && !isInWater) || isBounced) ? 1f : AirMult;
            if (isInWater) mult = 1f;
            float spdMult = 1f;
            if (isStuck) spdMult = 0;

            // A true result means something blocked the horizontal move. Wall runs and portal
            // launches end there, and so does a bounce.
            bool moveHCheck = MoveHPlatform(Speed.x * mult * spdMult * Time.deltaTime);
            if (moveHCheck)
            {
                if (isWallRunning)
                {
                    SetWallRun(false, false, null);
                    Speed.x = 0;
                }
                if (isPortalLaunch)
                {
                    isPortalLaunch = false;
                    Speed.x = 0;
                }

                if (isBounced) isBounced = false;
                if (player == null)
                {
                    // An unridden whale that hits a wall during a launch loses its horizontal
                    // speed once it is no longer rising. In water this also ends the launch, and
                    // any hit during a launch clears isThrown.
                    if (isLaunching || isInLaunch)
                    {
                        if (Speed.y <= 0)
                        {
                            Speed.x = 0;
                            if (inWater) isLaunching = isInLaunch = false;
                        }
                        if (isThrown) isThrown = false;
                    }
                    // The patrol turns around at walls by reversing Speed.x. This is skipped for
                    // stages with zero swim speed and during an age transition.
                    if (ageSpeed[(int)ageStage].x != 0 && !isInTransition && Speed.x != 0)
                        Speed.x *= -1;
                    // Players on top that are out of water are turned to face the opposite way, so
                    // they keep facing along with the whale as it turns.
                    if (EntitiesOnTop.Count > 0)
                    {
                        foreach (var target in EntitiesOnTop)
                        {
                            if (!target.inWater &&
                            target.GetComponent<Player>() != null)
                                target.GetComponent<Player>().Facing = (Facings)((int)target.GetComponent<Player>().Facing * -1);
                        }
                    }
                }
                else Speed.x = 0;
            }

            // A true result means the vertical move was blocked. For an unridden non-infant whale
            // in water, Speed.y is reversed so it bounces off the surface or floor. During an
            // overwrite, or for an infant, Speed.y is zeroed.
            bool moveVCheck = MoveVPlatform(Speed.y * spdMult * Time.deltaTime);
            if (moveVCheck)
            {
                if (isLaunching && !isInLaunch)
                {
                    if (onGround && !wasOnGround && Speed.y <= 0)
                        Speed.x = 0;
                }

                if (isWallRunning)
                {
                    SetWallRun(false, false, null);
                    Speed.y = 0;
                }

                if (isBounced)
                {
                    isBounced = false;
                }
                if (player == null)
                {
                    if (ageStage != FiveStageAger.AgeStage.Infant)
                    {
                        if (!isWaterSpeedOverwrite)
                        {
                            if (Speed.y != 0 && isInWater)
                            {
                                Speed.y *= -1;
                            }
                        }
                        else Speed.y = 0;
                    }
                    else Speed.y = 0;
                }
            }
            // Trails get their normal lifetime while the clock runs. While frozen they are given
            // freezeTrailDur, so they do not fade mid-freeze.
            if (finTrails[0].gameObject.activeSelf)
            {
                foreach (var t in finTrails)
                {
                    t.time = originalTrailDur;
                }
            }
            #endregion Movement
        }
        else if (finTrails[0].gameObject.activeSelf)
        {
            foreach (var t in finTrails)
            {
                t.time = freezeTrailDur;
            }
        }
        #endregion Frozen

        UpdateSprite();
    }

    /// <summary>
    /// Runs the base reset, then unparents the rider and drops it. The player's rideable and
    /// whaleEnemy links are not cleared here.
    /// </summary>
    void ResetProperties()
    {
        base.ResetProperties();

        if (player != null)
        {
            player.transform.parent = null;
            player = null;
        }
    }
    /// <summary>
    /// Mirrors the sprite holder by using the integer value of Facing as its x scale, and writes
    /// only on change. While ridden up a waterfall, the scale is left as it is.
    /// </summary>
    void UpdateSprite()
    {
        if (player != null)
        {
            if (isAscendingWaterfall) return;
        }
        Vector3 temp = new Vector3((int)Facing, transform.localScale.y, transform.localScale.z);
        if (SpriteHolder.transform.localScale != temp)
            SpriteHolder.transform.localScale = temp;
    }
    #endregion MonoBehaviour


    #region Ride
    /// <summary>
    /// While the whale is ridden, the prompt is always hidden. Showing it cancels any pending hide.
    /// A hide request waits 0.1 seconds, so a show on a later call inside that window keeps the
    /// prompt visible.
    /// </summary>
    public void RidePrompt(bool val)
    {
        if (ridePrompt != null)
        {
            if (player != null)
            {
                ridePrompt.SetActive(false);
                return;
            }
            if (val)
            {
                if (promptIEnum != null) StopCoroutine(promptIEnum);
                ridePrompt.SetActive(true);
            }
            else if (ridePrompt.activeSelf)
            {
                promptIEnum = DisableButtonPrompt();
                StartCoroutine(promptIEnum);
            }
        }
        else Debug.LogWarning("RidePrompt is Null");
    }

    /// <summary>
    /// Delayed half of RidePrompt(false). Clearing promptIEnum at the end shows that no hide is
    /// pending.
    /// </summary>
    IEnumerator DisableButtonPrompt()
    {
        yield return new WaitForSeconds(0.1f);
        if (ridePrompt.activeSelf) ridePrompt.SetActive(false);
        promptIEnum = null;
    }
    /// <summary>
    /// Called from Update for every ridden frame. It snaps the rider to the ride anchor and sets
    /// the rider's animation on both animator layers. It skips replaying the animation while that
    /// state is already playing or the rider is dying. Then it copies the whale's facing to a
    /// non-rotating rider and updates speed through RideSpeed.
    /// </summary>
    void RideControls()
    {
        if (!isAscendingWaterfall)
        {
            player.transform.position = playerRidePos.position;
            if (!player.GetComponent<PlayerAgeShooter>().isRotating)
            {
                if (player.animator.gameObject.activeSelf)
                    if (!player.animator.GetCurrentAnimatorStateInfo(0).IsName("Ride"))
                    if (!player.animator.GetCurrentAnimatorStateInfo(0).IsName("Death"))
                    {
                        player.animator.Play("Ride", 0);
                        player.animator.Play("Ride", 1);
                    }
            }else
            if (player.animator.gameObject.activeSelf)
                if (!player.animator.GetCurrentAnimatorStateInfo(0).IsName("RideShoot"))
                if (!player.animator.GetCurrentAnimatorStateInfo(0).IsName("Death"))
                {
                    player.animator.Play("RideShoot", 0);
                    player.animator.Play("RideShoot", 1);
                }
        }
        else
        {
            player.transform.position = playerWaterfallRidePos.position;
            if (player.animator.gameObject.activeSelf)
                if (!player.animator.GetCurrentAnimatorStateInfo(0).IsName("RideUp"))
                {
                    player.animator.Play("RideUp", 0);
                    player.animator.Play("RideUp", 1);
                }
        }

        if (!player.GetComponent<PlayerAgeShooter>().isRotating)
            player.Facing = Facing;

        RideSpeed();
    }
    /// <summary>
    /// Turns stick or key input into Speed, only while the whale is in water or ascending. A
    /// rotating rider gets no input, and both axes ease to zero at the reduce rates instead.
    /// </summary>
    public void RideSpeed()
    {
        if (!isInWater && !isAscendingWaterfall) return;
        if (player.GetComponent<PlayerAgeShooter>().isRotating)
        {
            Speed.x = Calc.Approach(Speed.x, 0, rideSpeedReduceX * Time.deltaTime);
            Speed.y = Calc.Approach(Speed.y, 0, rideSpeedReduceY * Time.deltaTime);
            return;
        }
        // Raw axes are rounded to -1, 0 or 1, so speed targets are full speed or zero.
        moveX = Mathf.RoundToInt(GameManager.RwGetAxisRaw("Horizontal"));
        moveY = Mathf.RoundToInt(GameManager.RwGetAxisRaw("Vertical"));

        // The swim timers record the last horizontal direction pushed, which Prime_Update then
        // counts down.
        if (moveX < 0)
        {
            waterfallSwimLeft_timer = waterfallSwimLeftBuffer;
            waterfallSwimRight_timer = 0;
        }
        if (moveX > 0)
        {
            waterfallSwimRight_timer = waterfallSwimRightBuffer;
            waterfallSwimLeft_timer = 0;
        }
        // Blocked directions, or a rider not in the Riding state, remove the input. On a
        // controller, the dead-zone check may also reduce it to zero.
        if (!canMoveLeft && moveX < 0) moveX = 0;
        if (!canMoveRight && moveX > 0) moveX = 0;
        if (player.fsm.State != Player.States.Riding) moveX = moveY = 0;

        if (GameManager.instance.isUsingController)
        {
            var tempCheck = ControllerStickHandler.CheckDeadZone(moveX, moveY, GameManager.instance.deadZone);
            moveX = Mathf.RoundToInt(tempCheck.x);
            moveY = Mathf.RoundToInt(tempCheck.y);
        }
        // During a launch, input has already been read but speed is left to the launch rules in
        // LateUpdate.
        if (isLaunching) return;
        #region MoveX
        if (!isAscendingWaterfall)
        {
            // Above MaxRun and still pushing the same way, speed eases toward the target at the
            // reduce rate, and otherwise at the accelerate rate. Example: rideSpeedX 100,
            // rideSpeedAccelX 400, Speed.x 0, pushing right at 60 fps: about 6.7 added per frame,
            // reaching 100 in about 15 frames.
            if (Mathf.Abs(Speed.x) > MaxRun &&
          Mathf.Sign(Speed.x) == moveX)
            {
                Speed.x = Calc.Approach(Speed.x, rideSpeedX * moveX, rideSpeedReduceX * Time.deltaTime);
            }
            else Speed.x = Calc.Approach(Speed.x, rideSpeedX * moveX, rideSpeedAccelX * Time.deltaTime);
        }
        else
        {
            // On a waterfall the horizontal target is waterfallAscensionSpeed times the input,
            // using the base RunReduce and RunAccel steps.
            if (Mathf.Abs(Speed.x) > waterfallAscensionSpeed &&
            Mathf.Sign(Speed.x) == moveX)
            {
                Speed.x = Calc.Approach(Speed.x, waterfallAscensionSpeed * moveX, RunReduce * Time.deltaTime);
            }
            else Speed.x = Calc.Approach(Speed.x, waterfallAscensionSpeed * moveX, RunAccel * Time.deltaTime);
        }
        #endregion MoveX
        #region MoveY
        // The vertical axis follows the same rule with rideSpeedY. During an ascent, LateUpdate
        // overwrites the result.
        if (Mathf.Abs(Speed.y) > MaxRun &&
         Mathf.Sign(Speed.y) == moveY)
        {
            Speed.y = Calc.Approach(Speed.y, rideSpeedY * moveY, rideSpeedReduceY * Time.deltaTime);
        }
        else Speed.y = Calc.Approach(Speed.y, rideSpeedY * moveY, rideSpeedAccelY * Time.deltaTime);
        #endregion MoveY
    }
    #endregion Ride


    #region Young
    void Infant_Enter()
    {

    }
    /// <summary>
    /// Infant swimming: in water and not launching, Speed.y is eased toward the stage's vertical
    /// speed at RunAccel per second. BuoyancyControl does not run for this stage.
    /// </summary>
    void Infant_Update()
    {
        if (!GameManager.instance.isTimeFrozen && !isIonFrozen)
        {
            if (!isLaunching && inWater)
            {
                Speed.y = Calc.Approach(Speed.y, ageSpeed[(int)ageStage].y, RunAccel * Time.deltaTime);
            }
        }
    }
    void Infant_Exit()
    {
    }
    /// <summary>
    /// A zero timer lets the first Young_Update in water refill the bubble at once.
    /// </summary>
    void Young_Enter()
    {
        airBubble_timer = 0;
    }
    /// <summary>
    /// Per-frame young-stage logic, which does nothing while frozen or during an age transition. It
    /// first replaces a leftover infant animation.
    /// </summary>
    void Young_Update()
    {
        if (GameManager.instance.isTimeFrozen || isIonFrozen) return;
        if (isInTransition) return;

        if (animator.GetCurrentAnimatorStateInfo(0).IsName("Infant"))
        {
            animator.Play("Young");
        }
        #region Bubble
        // Out of water the bubble is popped on every frame, and the timer is held at zero so it
        // refills on the first frame the whale is back in water.
        if (!isInWater)
        {
            airBubble_timer = 0;
            PopAirBubble();
        }
        if (airBubble_timer > 0)
        {
            airBubble_timer -= Time.deltaTime;
        }
        else if (isInWater)
        {
            // The refill animation is started only when neither refill nor bubble-swim is already
            // playing. Turning the collider on also starts the swim sound's fade-in.
            if (animator.gameObject.activeSelf)
                if (!animator.GetCurrentAnimatorStateInfo(0).IsName("YoungBubbleRefill"))
                    if (!animator.GetCurrentAnimatorStateInfo(0).IsName("YoungBubbleSwim"))
                        animator.Play("YoungBubbleRefill");
            if (!pufferCollider.activeSelf) EnableAirBubble();
        }
        #endregion Bubble
        // A still young whale leaves its swim animation.
        if (Speed == Vector2.zero && animator.gameObject.activeSelf)
        {
            if (animator.GetCurrentAnimatorStateInfo(0).IsName("YoungSwim"))
            {
                animator.Play("Young");
            }
        }
        #region Sound
        // The swim loop is attached and started in water when it has stopped. Out of water it
        // stops with a fade-out.
        if (isInWater)
        {
            youngSwimSound.getPlaybackState(out playbackState);
            if (playbackState == PLAYBACK_STATE.STOPPED)
            {
                RuntimeManager.AttachInstanceToGameObject(youngSwimSound, transform, GetComponent<Rigidbody2D>());
                youngSwimSound.start();
            }
        }
        else youngSwimSound.stop(STOP_MODE.ALLOWFADEOUT);
        #endregion Sound
    }
    /// <summary>
    /// Moves the young swim sound's FadeIn parameter to val over swimSoundFadeTime seconds: from 0
    /// up to 1 when val is 1, and from 1 down to 0 when val is 0. It exits early if the object is
    /// inactive.
    /// </summary>
    IEnumerator SwimSoundFade(int val)
    {
        if (!gameObject.activeSelf)
            yield break;
        Vector3 euler = transform.eulerAngles;
        float temp;
        if (val == 0)
            temp = 1;
        else temp = 0;
        // Example: with swimSoundFadeTime 0.5 at 60 fps, t grows by about 0.033 per frame and the
        // fade takes about 30 frames. Mathf.Lerp clamps t at 1, so the final value is exactly val.
        // A fade time of 0 finishes in one step.
        float t = 0;
        while (t < 1)
        {
            t += Time.deltaTime / swimSoundFadeTime;
            youngSwimSound.setParameterValue("FadeIn", Mathf.Lerp(temp, val, t));
            // While the player is in launch mode, the fade pauses until launch mode ends, and then
            // continues.
            if (!GameManager.instance.playerIsInLaunchMode)
                yield return null;
            else yield return new WaitUntil(() => !GameManager.instance.playerIsInLaunchMode);
        }

        swimSoundIEnum = null;
    }
    /// <summary>
    /// Leaving the young stage switches off the kill box, pops and disables the bubble, and stops
    /// the swim loop at once.
    /// </summary>
    void Young_Exit()
    {
        if (killBox.gameObject.activeSelf) killBox.gameObject.SetActive(false);
        PopAirBubble();
        SetAirBubbleActive(false);
        youngSwimSound.stop(STOP_MODE.IMMEDIATE);
    }
    /// <summary>
    /// Turns on the bubble collider and restarts the swim sound's fade-in, stopping any fade still
    /// running.
    /// </summary>
    public void EnableAirBubble()
    {
        SetAirBubbleActive(true);
        if (swimSoundIEnum != null) StopCoroutine(swimSoundIEnum);
        swimSoundIEnum = SwimSoundFade(1);
        StartCoroutine(swimSoundIEnum);
    }
    /// <summary>
    /// Writes only when the collider's state would change.
    /// </summary>
    public void SetAirBubbleActive(bool val)
    {
        if (pufferCollider.activeSelf != val)
            pufferCollider.SetActive(val);
    }
    /// <summary>
    /// With the bubble already off while bubble-swim is playing, nothing happens. Otherwise the pop
    /// starts the refill cooldown (in water only) and plays the pop animation over a bubble state.
    /// It then turns the collider off and fades the swim sound out.
    /// </summary>
    public void PopAirBubble()
    {
        if (!pufferCollider.activeSelf)
        {
            if (animator.GetCurrentAnimatorStateInfo(0).IsName("YoungBubbleSwim"))
                return;
        }
        if (debug) print("PopAirBubble");
        if (isInWater)
        {
            airBubble_timer = airBubbleCD;
        }
        if (animator.gameObject.activeSelf)
        {
            if (!animator.GetCurrentAnimatorStateInfo(0).IsName("YoungBubblePop"))
                if (animator.GetCurrentAnimatorStateInfo(0).IsName("YoungBubbleSwim") || animator.GetCurrentAnimatorStateInfo(0).IsName("YoungBubbleRefill"))
                {
                    animator.Play("YoungBubblePop");
                }
        }
        SetAirBubbleActive(false);
        // StartCoroutine needs an active object, hence the check before the fade-out. On an
        // inactive object the old fade is still stopped and no new one starts.
        if (swimSoundIEnum != null) StopCoroutine(swimSoundIEnum);
        if (gameObject.activeSelf)
        {
            swimSoundIEnum = SwimSoundFade(0);
            StartCoroutine(swimSoundIEnum);
        }
    }
    /// <summary>
    /// Puff on: the puff animation plays from the idle or swim states, and the kill box is enabled.
    /// Puff off: the puff idle animation goes back to the idle one, and the kill box is disabled.
    /// </summary>
    public void Puff(bool val)
    {
        if (val)
        {
            if (animator.gameObject.activeSelf)
                if (!animator.GetCurrentAnimatorStateInfo(0).IsName("YoungPuff"))
                    if (animator.GetCurrentAnimatorStateInfo(0).IsName("Young") ||
                        animator.GetCurrentAnimatorStateInfo(0).IsName("YoungSwimUp") ||
                        animator.GetCurrentAnimatorStateInfo(0).IsName("YoungSwim"))
                    {
                        animator.Play("YoungPuff");
                    }
            if (!killBox.gameObject.activeSelf) killBox.gameObject.SetActive(true);
        }
        else
        {
            if (animator.gameObject.activeSelf)
                if (!animator.GetCurrentAnimatorStateInfo(0).IsName("Young"))
                    if (animator.GetCurrentAnimatorStateInfo(0).IsName("YoungPuffIdle"))
                    {
                        animator.Play("Young");
                    }
            if (killBox.gameObject.activeSelf) killBox.gameObject.SetActive(false);
        }
    }
    #endregion Young

    #region Prime
    void Prime_Enter()
    {

    }
    /// <summary>
    /// The mount collider is switched on before the freeze check, so it stays on even while time is
    /// frozen. The rest runs only while unfrozen and outside an age transition.
    /// </summary>
    void Prime_Update()
    {
        if (!mountCollider.activeSelf) mountCollider.SetActive(true);

        if (GameManager.instance.isTimeFrozen || isIonFrozen) return;
        if (isInTransition) return;

        // On a waterfall outside a launch, rising plays the swim-up animation and its sound, and
        // sinking plays the swim-down animation and its sound. Both sounds are started only when
        // stopped. Any other moving case fades both out.
        if (Speed.y != 0)
        {
            if (isAscendingWaterfall || isDescendingWaterfall)
            {
                if (!isLaunching && !isInLaunch)
                {
                    if (Speed.y > 0)
                    {
                        if (animator.gameObject.activeSelf)
                            if (!animator.GetCurrentAnimatorStateInfo(0).IsName("PrimeSwimUp"))
                                if (animator.GetCurrentAnimatorStateInfo(0).IsName("Prime") ||
                                animator.GetCurrentAnimatorStateInfo(0).IsName("PrimeSwim") ||
                                animator.GetCurrentAnimatorStateInfo(0).IsName("PrimeSwimDown"))
                                    if (!animator.GetCurrentAnimatorStateInfo(0).IsName("PrimeTailWhip")) animator.Play("PrimeSwimUp");

                        orcaRideUpSound.getPlaybackState(out playbackState);
                        if (playbackState == PLAYBACK_STATE.STOPPED)
                        {
                            RuntimeManager.AttachInstanceToGameObject(orcaRideUpSound, transform, GetComponent<Rigidbody2D>());
                            orcaRideUpSound.start();
                        }

                        
                    }
                    else
                    {
                        if (animator.gameObject.activeSelf)
                            if (!animator.GetCurrentAnimatorStateInfo(0).IsName("PrimeSwimDown"))
                                if (animator.GetCurrentAnimatorStateInfo(0).IsName("PrimeTailWhip") ||
                                animator.GetCurrentAnimatorStateInfo(0).IsName("PrimeSwimUp"))
                                    animator.Play("PrimeSwimDown");

                        orcaSwimDownSound.getPlaybackState(out playbackState);
                        if (playbackState == PLAYBACK_STATE.STOPPED)
                        {
                            RuntimeManager.AttachInstanceToGameObject(orcaSwimDownSound, transform, GetComponent<Rigidbody2D>());
                            orcaSwimDownSound.start();
                        }
                    }
                }
                else
                {
                    orcaRideUpSound.stop(STOP_MODE.ALLOWFADEOUT);
                    orcaSwimDownSound.stop(STOP_MODE.ALLOWFADEOUT);
                }
            }
            else
            {
                orcaRideUpSound.stop(STOP_MODE.ALLOWFADEOUT);
                orcaSwimDownSound.stop(STOP_MODE.ALLOWFADEOUT);
            }
        }

        // Horizontal swimming in water switches idle, swim-down or tail whip animations to the
        // swim animation.
        if (Speed.x != 0 && !isAscendingWaterfall && !isDescendingWaterfall && isInWater)
        {
            if (!animator.GetCurrentAnimatorStateInfo(0).IsName("PrimeSwim"))
                if (animator.GetCurrentAnimatorStateInfo(0).IsName("Prime") ||
                    animator.GetCurrentAnimatorStateInfo(0).IsName("PrimeSwimDown"))
                    animator.Play("PrimeSwim");
            if (animator.GetCurrentAnimatorStateInfo(0).IsName("PrimeTailWhip") && isInWater == true)
                animator.Play("PrimeSwim");
        }
        // Idle is chosen when the whale is fully still, has no horizontal speed in water, or is
        // out of water and outside a waterfall. Swim animations then drop back to idle, except on
        // a waterfall.
        if (Speed == Vector2.zero || (Speed.x == 0 && isInWater) || (!isInWater && !inWaterfall))
        {
            if (!isAscendingWaterfall && !isDescendingWaterfall)
            if (animator.gameObject.activeSelf)
                if (animator.GetCurrentAnimatorStateInfo(0).IsName("PrimeSwim") ||
                    animator.GetCurrentAnimatorStateInfo(0).IsName("PrimeSwimUp") ||
                    animator.GetCurrentAnimatorStateInfo(0).IsName("PrimeSwimDown"))
                    animator.Play("Prime");
        }

        // Unridden: the ride sound fades out and the prime swim loop plays only in water. Ridden:
        // the prime loop fades out. In water the ride sound plays while moving and the old swim
        // loop while still, and only one of the two runs at a time.
        if (player == null)
        {
            orcaRideSound.getPlaybackState(out playbackState);
            if (playbackState != PLAYBACK_STATE.STOPPED) orcaRideSound.stop(STOP_MODE.ALLOWFADEOUT);

            if (isInWater)
            {
                primeSwimSound.getPlaybackState(out playbackState);
                if (playbackState == PLAYBACK_STATE.STOPPED)
                {
                    RuntimeManager.AttachInstanceToGameObject(primeSwimSound, transform, GetComponent<Rigidbody2D>());
                    primeSwimSound.start();
                }
            }
            else primeSwimSound.stop(STOP_MODE.ALLOWFADEOUT);
        }
        else
        {
            primeSwimSound.getPlaybackState(out playbackState);
            if (playbackState != PLAYBACK_STATE.STOPPED) primeSwimSound.stop(STOP_MODE.ALLOWFADEOUT);

            if (isInWater)
            {
                if (Speed != Vector2.zero)
                {
                    oldSwimSound.stop(STOP_MODE.ALLOWFADEOUT);

                    orcaRideSound.getPlaybackState(out playbackState);
                    if (playbackState == PLAYBACK_STATE.STOPPED)
                    {
                        RuntimeManager.AttachInstanceToGameObject(orcaRideSound, transform, GetComponent<Rigidbody2D>());
                        orcaRideSound.start();
                    }
                }
                else
                {
                    orcaRideSound.stop(STOP_MODE.ALLOWFADEOUT);

                    oldSwimSound.getPlaybackState(out playbackState);
                    if (playbackState == PLAYBACK_STATE.STOPPED)
                    {
                        RuntimeManager.AttachInstanceToGameObject(oldSwimSound, transform, GetComponent<Rigidbody2D>());
                        oldSwimSound.start();
                    }
                }
            }
            else
            {
                orcaRideSound.stop(STOP_MODE.ALLOWFADEOUT);
                oldSwimSound.stop(STOP_MODE.ALLOWFADEOUT);
            }
        }
        // Inside a waterfall the sprite sorts at -1, and otherwise at 1.
        if (inWaterfall)
        {
            if (sr.sortingOrder != -1)
                sr.sortingOrder = -1;
        }
        else
        if (sr.sortingOrder != 1)
            sr.sortingOrder = 1;

        if (ridePromptTF != null)
        {
            ridePromptTF.transform.localScale = transform.localScale;
        }
        // The swim timers set in RideSpeed count down here by the frame time. They can end a
        // little below zero.
        if (waterfallSwimLeft_timer > 0) waterfallSwimLeft_timer -= Time.deltaTime;
        if (waterfallSwimRight_timer > 0) waterfallSwimRight_timer -= Time.deltaTime;
    }


    /// <summary>
    /// Called with a player to offer a ride and with null to withdraw it. The player is refused
    /// while shifting, while being tail-whipped, while this whale is whipping, or while already
    /// riding a whale. For a player who passes, the prompt is shown, and an Interact press starts
    /// PlayerRide when the whale has no rider and no ride coroutine running.
    /// </summary>
    public void Mount(Player _player)
    {
        if (_player != null)
        {
            if (_player.playerShift.shiftMode ||
            _player.isTailWhipped || _player.isTailWhipSetup ||
            isTailWhipping || isTailWhipSetup || _player.whaleEnemy != null)
            {
                return;
            }
            RidePrompt(true);
        }
        else
        {
            RidePrompt(false);
            return;
        }

        if (player == null && ridingIEnum == null)
        {
            if (GameManager.RwGetButtonDown("Interact"))
            {
                if (debug) print("Riding");
                primeSwimSound.stop(STOP_MODE.ALLOWFADEOUT);
                if (ridingIEnum != null) StopCoroutine(ridingIEnum);
                ridingIEnum = PlayerRide(_player);
                StartCoroutine(ridingIEnum);
            }
        }
    }
    #region Tail Whip
    /// <summary>
    /// Public entry that starts one TailWhipEnum. Nothing stops a second whip from starting while
    /// one runs.
    /// </summary>
    public void TailWhip()
    {
        StartCoroutine(TailWhipEnum());
    }
    /// <summary>
    /// Throws the rider off over setupDur plus whipDur seconds. With the defaults, 0.05 plus 0.25
    /// means the rider gets the launch speed about 0.3 seconds after the call.
    /// </summary>
    IEnumerator TailWhipEnum()
    {
        // The rider is copied locally because player is cleared below, and the launch at the end
        // still needs it.
        Player tempPlayer = player;

        if (debug) print("TailWhip");
        if (gameObject.layer != GameManager.instance.oneway_layer_value) gameObject.layer = GameManager.instance.oneway_layer_value;
        if (topCollider.gameObject.layer != GameManager.instance.oneway_layer_value) topCollider.gameObject.layer = GameManager.instance.oneway_layer_value;

        // The rider leaves the ride state and gets a small upward speed. The pre-setup flag marks
        // it as being whipped, so Mount refuses it.
        if (tempPlayer != null)
        {
            tempPlayer.fsm.ChangeState(Player.States.Normal);
            tempPlayer.Speed.y = tailWhipSetupForce;
            tempPlayer.isTailWhipPreSetup = true;
        }
        // Both flags block the dismount input in Update. Because isTailWhipSetup is true, the
        // timer waits until the setup delay is over.
        isTailWhipping = isTailWhipSetup = true;
        player = null;
        animator.Play("PrimeTailWhip");
        yield return new WaitForSeconds(tailWhipSetupDur);
        isTailWhipSetup = false;


        if (tempPlayer != null)
        {
            tempPlayer.isTailWhipSetup = true;
        }

        tailWhip_timer = tailWhipDur;
        // Waits for Update to count tailWhip_timer down and clear isTailWhipping.
        yield return new WaitUntil(() => !isTailWhipping);

        // The lists are refreshed before the launch, so the next platform move uses the actors
        // around the whale as they are now.
        EntitiesOnTop = GetEntitiesOnDir(Vector2.up, entities_layer); //Check for anything that's on top and in specific layers
        EntitiesOnBot = GetEntitiesOnDir(Vector2.down, entities_layer); //Check for anything that's on bottom and in specific layers
        EntitiesOnLeft = GetEntitiesOnDir(Vector2.left, entities_layer); //Check for anything that's on the left and in specific layers
        EntitiesOnRight = GetEntitiesOnDir(Vector2.right, entities_layer); //Check for anything that's on right and in specific layers
        EntitiesInside = GetEntitiesOnDir(Vector2.zero, entities_layer); //Check for anything that's inside and in specific layers
        // The launch: setup flags cleared, full upward speed given, the whipped flag set, and the
        // rider's TailWhipped called.
        if (tempPlayer != null)
        {
            tempPlayer.isTailWhipSetup = false;
            tempPlayer.isTailWhipPreSetup = false;
            tempPlayer.Speed.y = tailWhipForce;
            tempPlayer.isTailWhipped = true;
            tempPlayer.TailWhipped();
        }
        // The player's layer goes back into the entity mask, so the unridden whale can detect and
        // carry players again.
        entities_layer |= 1 << GameManager.instance.player_layer_value;
        yield return null;
    }
    /// <summary>
    /// Moves the reused splash to its anchor and restarts the named animation from the start. Layer
    /// -1 and time 0 make each call replay it even if it is already playing.
    /// </summary>
    public void SpawnTailFlipSplash()
    {
        GameObject tempSplash = tailFlipSplashGO;
        if (tempSplash == null)
        {
            tempSplash = tailFlipSplashGO = GameObject.Instantiate(tailFlipSplashPrefab);
        }
        tempSplash.transform.position = tailFlipSplashPos.position;
        tempSplash.GetComponent<Animator>().Play("Orca_TailWhipParticle", -1, 0);
    }
    #endregion Tail Whip
    /// <summary>
    /// Leaving the prime stage removes the mount collider and prompt and stops the prime swim loop
    /// at once.
    /// </summary>
    void Prime_Exit()
    {
        if (mountCollider.activeSelf) mountCollider.SetActive(false);
        if (ridePrompt.activeSelf) ridePrompt.SetActive(false);
        primeSwimSound.stop(STOP_MODE.IMMEDIATE);
    }
    #endregion Prime

    #region Old
    void Old_Enter()
    {

    }
    /// <summary>
    /// The blow collider is switched on before the freeze check. While unfrozen, the whale swims or
    /// idles by speed, leaving a running blow animation alone, and the old swim loop plays only in
    /// water.
    /// </summary>
    void Old_Update()
    {
        if (!blowCollider.activeSelf) blowCollider.SetActive(true);

        if (GameManager.instance.isTimeFrozen || isIonFrozen) return;
        if (isInTransition) return;

        if (Speed == Vector2.zero)
        {
            if (animator.gameObject.activeSelf)
                if (animator.GetCurrentAnimatorStateInfo(0).IsName("OldSwim"))
                {
                    animator.Play("Old");
                }
        }
        else if (animator.gameObject.activeSelf)
            if (!animator.GetCurrentAnimatorStateInfo(0).IsName("OldSwim"))
                if (!animator.GetCurrentAnimatorStateInfo(0).IsName("OldBlow"))
                    animator.Play("OldSwim");

        if (isInWater)
        {
            oldSwimSound.getPlaybackState(out playbackState);
            if (playbackState == PLAYBACK_STATE.STOPPED)
            {
                RuntimeManager.AttachInstanceToGameObject(oldSwimSound, transform, GetComponent<Rigidbody2D>());
                oldSwimSound.start();
            }
        }
        else oldSwimSound.stop(STOP_MODE.ALLOWFADEOUT);
    }
    /// <summary>
    /// Does nothing for immobile actors or ones whose ghost state differs. Otherwise it sets the
    /// actor's overwrite flag and upward speed to blowForce, and plays the blow animation unless it
    /// is already playing.
    /// </summary>
    public void BlowholeLaunch(Actor actor)
    {
        if (actor.isImmobile || actor.isGhost != isGhost) return;

        actor.isWaterSpeedOverwrite = true;
        actor.Speed.y = blowForce;
        if (animator.gameObject.activeSelf)
            if (!animator.GetCurrentAnimatorStateInfo(0).IsName("OldBlow"))
            {
                animator.Play("OldBlow");
            }
    }
    /// <summary>
    /// Leaving the old stage removes the blow collider and stops the old swim loop at once.
    /// </summary>
    void Old_Exit()
    {
        if (blowCollider.activeSelf) blowCollider.SetActive(false);
        oldSwimSound.stop(STOP_MODE.IMMEDIATE);
    }
    #endregion Old

    #region Death
    /// <summary>
    /// Moves the whale and its top collider to the ignoreDefaults layer and adds one to the kill
    /// count. Each call to this method adds one more.
    /// </summary>
    void Death_Enter()
    {
        gameObject.layer = GameManager.instance.ignoreDefaults_layer_value;
        if (topCollider != null) topCollider.gameObject.layer = GameManager.instance.ignoreDefaults_layer_value;
        GameManager.instance.creaturesKilled++;
    }
    /// <summary>
    /// A dead whale keeps no horizontal speed, while vertical movement still goes through
    /// LateUpdate's move.
    /// </summary>
    void Death_Update()
    {
        Speed.x = 0;
    }
    void Death_Exit()
    {

    }
    #endregion Death

    #region Player Ride
    /// <summary>
    /// Returns the current rider without any checks.
    /// </summary>
    public Player GetPlayerRide()
    {
        return player;
    }
    /// <summary>
    /// Sets the rider directly. Unlike PlayerRide, it does not parent the rider, change its state,
    /// set its links or change the entity mask.
    /// </summary>
    public void SetPlayerRide(Player plyr)
    {
        if (debug) print("SetPlayerRide");
        player = plyr;
    }
    /// <summary>
    /// Mounts plyr, or dismounts when it is null. isDismounting is set at once, and the rest waits
    /// one frame. On finish it refreshes the entity lists and clears ridingIEnum, which lets the
    /// next mount or dismount start.
    /// </summary>
    public IEnumerator PlayerRide(Player plyr)
    {
        if (plyr == null)
            isDismounting = true;
        else isDismounting = false;
        yield return null;

        if (debug) print("PlayerRide called");
        // On a dismount, the current rider's links to this whale are cleared before player is
        // replaced with null.
        if (plyr == null)
        {
            player.rideable = null;
            player.whaleEnemy = null;
        }
        player = plyr;
        if (player != null)
        {
            if (debug) print("PlayerRide");
        }
        else if (debug) print("PlayerExit");

        // Mounting parents the rider to the whale and copies the whale's scale. It then puts the
        // rider into the Riding state and sets both links back to this whale. The method stops
        // early, with ridingIEnum still set, if the object is inactive.
        if (player != null)
        {
            if (!gameObject.activeSelf) yield break;
            player.transform.parent = transform;
            player.transform.localScale = transform.localScale;
            player.fsm.ChangeState(Player.States.Riding);
            player.rideable = this;
            player.whaleEnemy = this;
            // A rider who mounts during a waterfall descent turns it into an ascent.
            if (isDescendingWaterfall)
            {
                isAscendingWaterfall = true;
                isDescendingWaterfall = false;
            }
            // The player's layer is taken out of the entity mask while ridden, so the whale's own
            // checks and carries skip the rider, whom RideControls positions each frame.
            entities_layer &= ~(1 << GameManager.instance.player_layer_value);
        }
        else
        {
            // A dismount puts the one-way layer back at once, so the freed player is not standing
            // on a player-layer body.
            if (gameObject.layer != GameManager.instance.oneway_layer_value)
                gameObject.layer = GameManager.instance.oneway_layer_value;
            if (topCollider.gameObject.layer != GameManager.instance.oneway_layer_value)
                topCollider.gameObject.layer = GameManager.instance.oneway_layer_value;

            // Unless the whale is descending, even in open water, it rises at
            // waterfallAscensionSpeed for timeBeforeSwitchFromAsendToDescend seconds. The ascent
            // then ends, and the whale starts descending only if it is in a waterfall and out of
            // water.
            if (isAscendingWaterfall || !isDescendingWaterfall)
            {
                Speed.y = waterfallAscensionSpeed;
                yield return new WaitForSeconds(timeBeforeSwitchFromAsendToDescend);
                isAscendingWaterfall = false;
                if (!inWater && inWaterfall) isDescendingWaterfall = true;
            }
            entities_layer |= 1 << GameManager.instance.player_layer_value;
        }

        EntitiesOnTop = GetEntitiesOnDir(Vector2.up, entities_layer); //Check for anything that's on top and in specific layers
        EntitiesOnBot = GetEntitiesOnDir(Vector2.down, entities_layer); //Check for anything that's on bottom and in specific layers
        EntitiesOnLeft = GetEntitiesOnDir(Vector2.left, entities_layer); //Check for anything that's on the left and in specific layers
        EntitiesOnRight = GetEntitiesOnDir(Vector2.right, entities_layer); //Check for anything that's on right and in specific layers
        EntitiesInside = GetEntitiesOnDir(Vector2.zero, entities_layer); //Check for anything that's inside and in specific layers
        ridingIEnum = null;
    }
    /// <summary>
    /// Adds moveH to a sub-pixel counter and moves by whole pixels only. Example: counter 0.3 plus
    /// 0.4 gives 0.7, which rounds to 1, so the whale moves 1 pixel and keeps -0.3. The next 0.4
    /// gives 0.1, which rounds to 0, so there is no move. Mathf.Round sends .5 to the even integer.
    /// Returns true when the move was blocked.
    /// </summary>
    public override bool MoveHPlatform(float moveH)
    {
        this.movementCounter.x = this.movementCounter.x + moveH;
        int num = (int)Mathf.Round(this.movementCounter.x);
        if (num != 0)
        {
            this.movementCounter.x = this.movementCounter.x - num;
            return this.MoveHExactPlatform(num);
        }

        return false;
    }

    /// <summary>
    /// Same sub-pixel scheme as MoveHPlatform, for the vertical axis through MoveVExactPlatform.
    /// </summary>
    public override bool MoveVPlatform(float moveV)
    {
        this.movementCounter.y = this.movementCounter.y + moveV;
        int num = (int)Mathf.Round(this.movementCounter.y);
        if (num != 0)
        {
            this.movementCounter.y = this.movementCounter.y - num;
            return this.MoveVExactPlatform(num);
        }

        return false;
    }
    /// <summary>
    /// Moves the whale one pixel at a time, carrying riders and pushing side neighbours on each
    /// step. Returns true and clears the horizontal counter as soon as a bumper blocks the way, and
    /// returns false once the full distance is covered.
    /// </summary>
    public override bool MoveHExactPlatform(int moveH)
    {
        int num = (int)Mathf.Sign((float)moveH);
        while (moveH != 0)
        {
            // One-pixel step up: with a solid pixel ahead but free space one above it, the whale
            // climbs a pixel and lifts the actors on top with it. Dashing players and children of
            // the whale are skipped.
            if (CheckColAtPlace(Vector2.right * (float)num, ignoredColliders, solid_layer) && !CheckColAtPlace(Vector2.right * (float)num + Vector2.up, ignoredColliders, solid_layer))
            {
                transform.position = new Vector2(transform.position.x, transform.position.y + 1);
                foreach (Actor t in EntitiesOnTop)
                {
                    if (t.GetComponent<Player>() != null && t.GetComponent<Player>().fsm.State == Player.States.Dash) continue;
                    if (t.transform.root != transform)
                    {
                        t.MoveVExact(1);
                    }
                }
            }
            // One-pixel step down: with free space ahead and ahead-below but solid two below, the
            // whale drops a pixel with its top actors, so it follows a one-pixel descent instead
            // of stepping out over it.
            if (!CheckColAtPlace(Vector2.right * (float)num, ignoredColliders, solid_layer) && !CheckColAtPlace(Vector2.right * (float)num + Vector2.down, ignoredColliders, solid_layer) && CheckColAtPlace(Vector2.right * (float)num + Vector2.down * (float)2, ignoredColliders, solid_layer))
            {
                transform.position = new Vector2(transform.position.x, transform.position.y - 1);
                foreach (Actor t in EntitiesOnTop)
                {
                    if (t.GetComponent<Player>() != null && t.GetComponent<Player>().fsm.State == Player.States.Dash) continue;
                    if (t.transform.root != transform)
                    {
                        t.MoveVExact(-1);
                    }
                }
            }
            // Only colliders on bumper_layer stop this move, and they do not stop it while isStuck
            // is set.
            bool flag = CheckColInDir(Vector2.right * (float)num, ignoredColliders, bumper_layer);
            if (flag && !isStuck)
            {
                movementCounter.x = 0f;
                return true;
            }

            moveH -= num;
            transform.position = new Vector2(transform.position.x + (float)num, transform.position.y);
            // Entities on top are carried horizontally. When something is also below, a rider is
            // carried once if it is not that same entity. Flying and in-water entities are left
            // alone, because water already drives them.
            if (EntitiesOnTop.Count > 0)
            {
                foreach (Actor t in EntitiesOnTop)
                {
                    if (EntitiesOnBot.Count > 0)
                    {
                        foreach (Actor t2 in EntitiesOnBot)
                        {
                            if (t != t2 && !t.inWater)
                            {
                                if (t.isFlying) continue;
                                if (t.GetComponent<Player>() != null && t.GetComponent<Player>().fsm.State == Player.States.Dash) continue;
                                if (t.transform.root != transform)
                                {
                                    t.MoveHExact(num);
                                }
                                break;
                            }
                        }
                    }
                    else
                    {
                        if (t.isFlying) continue;
                        if (t.GetComponent<Player>() != null && t.GetComponent<Player>().fsm.State == Player.States.Dash) continue;

                        if (!t.inWater && t.transform.root != transform)
                        {
                            t.MoveHExact(num);
                        }
                    }
                }
            }
            // Actors beside the whale on the side it moves toward are pushed one pixel with it,
            // except its own children.
            if (num < 0)
            {
                if (EntitiesOnLeft.Count > 0)
                {
                    foreach (Actor t in EntitiesOnLeft)
                    {
                        if (t.transform.root != transform)
                        {
                            t.MoveHExact(num);
                        }
                    }
                }
            }
            else if (num > 0 && EntitiesOnRight.Count > 0)
            {
                foreach (Actor t in EntitiesOnRight)
                {
                    if (t.transform.root != transform)
                    {
                        t.MoveHExact(num);
                    }
                }
            }
        }

        return false;
    }
    /// <summary>
    /// Whole-pixel horizontal move used when the whale itself is moved. It takes the same one-pixel
    /// steps up and down without carrying anything, stops at solid colliders and drags the rider
    /// pixel by pixel.
    /// </summary>
    public override bool MoveHExact(int moveH)
    {
        int num = (int)Mathf.Sign((float)moveH);
        while (moveH != 0)
        {
            if (CheckColAtPlace(Vector2.right * (float)num, solid_layer) && !CheckColAtPlace(Vector2.right * (float)num + Vector2.up, solid_layer))
            {
                transform.position = new Vector2(transform.position.x, transform.position.y + 1);
            }
            if (!CheckColAtPlace(Vector2.right * (float)num, solid_layer) && !CheckColAtPlace(Vector2.right * (float)num + Vector2.down, solid_layer) && CheckColAtPlace(Vector2.right * (float)num + Vector2.down * (float)2, solid_layer))
            {
                transform.position = new Vector2(transform.position.x, transform.position.y - 1);
            }
            bool flag = CheckColAtPlace(Vector2.right * (float)num, solid_layer);
            // On the ground with canPushBlock set, a solid hit is tested for PushBlock actors, and
            // each one is asked to move one pixel. moveH is clamped to one step, so at most one
            // pixel is moved per call. pushing is set when a block's move returns false.
            if (flag && canPushBlock && onGround)
            {
                moveH = Mathf.Clamp(moveH, -1, 1);
                Collider2D[] array = CheckColAtPlaceAll(Vector2.right * (float)num, solid_layer);
                if (array.Length > 0)
                {
                    foreach (Collider2D collider2D in array)
                    {
                        Actor component = collider2D.GetComponent<Actor>();
                        if (component)
                        {
                            PushBlock pushBlock = component as PushBlock;
                            if (pushBlock)
                            {
                                bool flag2 = component.MoveHExact(num);
                                if (!flag2 && !pushing)
                                {
                                    pushing = true;
                                }
                            }
                        }
                    }
                }
            }
            // After any block push, a solid collider still ahead, other than ignored ones, stops
            // the move and clears the horizontal counter.
            bool flag3 = CheckColAtPlace(Vector2.right * (float)num, ignoredColliders, solid_layer);
            if (flag3)
            {
                movementCounter.x = 0f;
                return true;
            }

            moveH -= num;
            transform.position = new Vector2(transform.position.x + (float)num, transform.position.y);
            // The rider moves by the same pixel so it stays on its anchor between RideControls
            // calls.
            if (player != null)
            {
                player.transform.position = new Vector2(player.transform.position.x + (float)num, player.transform.position.y);
            }
        }

        return false;
    }
    /// <summary>
    /// Moves the whale vertically one pixel at a time. Upward, ground_layer in the way stops it,
    /// and downward, OnGround stops it, unless isStuck is set. Each step carries the top actors and
    /// pushes the ones below down.
    /// </summary>
    public override bool MoveVExactPlatform(int moveV)
    {
        int num = (int)Mathf.Sign((float)moveV);
        while (moveV != 0)
        {
            bool flag = num > 0 ? CheckColInDir(Vector2.up * num, ground_layer) : OnGround();
            if (flag && !isStuck)
            {
                movementCounter.y = 0f;
                return true;
            }

            moveV -= num;
            transform.position = new Vector2(transform.position.x, transform.position.y + num);
            if (EntitiesOnTop.Count > 0)
            {
                foreach (Actor t in EntitiesOnTop)
                {
                    // Top actors are not carried when a flyer is moving down, or when an in-water
                    // actor rides a sinking in-water whale. Dashing players are also left out.
                    if (t.isFlying && num < 0) continue;
                    if (isInWater && t.inWater && Speed.y < 0) continue;
                    if (t.GetComponent<Player>() != null && t.GetComponent<Player>().fsm.State == Player.States.Dash) continue;
                    if (EntitiesOnBot.Count > 0)
                    {
                        foreach (Actor t2 in EntitiesOnBot)
                        {
                            if (t != t2)
                            {
                                // Rhinos and Stage5 enemies run their own platform move instead, so
                                // that anything stacked on them moves too. Immobile Stage5 enemies
                                // take a plain move.
                                if (t.GetComponent<RhinoEnemy>() != null)
                                {
                                    t.GetComponent<RhinoEnemy>().MoveVExactPlatform(num);
                                }
                                else if (t.GetComponent<Stage5Enemy>() != null && !t.GetComponent<Stage5Enemy>().isImmobile)
                                {
                                    t.GetComponent<Stage5Enemy>().MoveVExactPlatform(num);
                                }
                                else if (t.transform.root != transform)
                                {
                                    t.MoveVExact(num);
                                }
                                break;
                            }
                        }
                    }
                    else
                    {
                        if (t.transform.root != transform)
                        {
                            t.MoveVExact(num);
                        }
                    }
                }
            }
            // Moving down pushes the actors below down with the whale. Players are left out while
            // the whale is in water or while they are dashing.
            if (num < 0 && EntitiesOnBot.Count > 0)
            {
                foreach (Actor t in EntitiesOnBot)
                {
                    if (t.GetComponent<Player>() != null && inWater) continue;
                    if (t.GetComponent<Player>() != null && t.GetComponent<Player>().fsm.State == Player.States.Dash) continue;
                    if (t.transform.root != transform)
                    {
                        t.MoveVExact(num);
                    }
                }
            }
        }

        return false;
    }
    /// <summary>
    /// Whole-pixel vertical move without carrying. Solid above, or OnGround when moving down, stops
    /// it, clears the vertical counter and returns true. The rider is moved along with each pixel.
    /// </summary>
    public bool MoveVExact(int moveV)
    {
        int num = (int)Mathf.Sign((float)moveV);
        while (moveV != 0)
        {
            bool flag = num > 0 ? CheckColAtPlace(Vector2.up * num, solid_layer) : OnGround();
            if (flag)
            {
                movementCounter.y = 0f;
                return true;
            }

            moveV -= num;
            transform.position = new Vector2(transform.position.x, transform.position.y + num);
            if (player != null)
            {
                player.transform.position = new Vector2(player.transform.position.x, player.transform.position.y + num);
            }
        }

        return false;
    }
    #endregion Player Ride
}
