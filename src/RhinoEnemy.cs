/*
 * Runs a walking enemy whose behaviour follows the age stage reported by a FiveStageAger. Awake
 * and OnEnable set up FMOD sound instances, layer masks and ghost mode. Update tracks ground
 * contact, freeze pauses, the ghost and bounce timers and stage changes, and LateUpdate runs the
 * action timers and moves the body. A MonsterLove state machine holds one state per stage, and
 * AgeChecker keeps that state, the top platform collider and the centre point in step with the
 * stage. Movement goes through MoveHPlatform and MoveVPlatform, which turn fractional speed into
 * whole-unit steps and carry or push the actors found by GetEntitiesOnDir. Many methods OR in or
 * clear single bits of the layer masks as ghost mode, charging and wall-running change, and every
 * collision query reads those masks.
 */
using System;
using UnityEngine;
using System.Collections;
using MonsterLove.StateMachine;
using Rewired;
using System.Collections.Generic;
using Com.LuisPedroFonseca.ProCamera2D;
using FMOD.Studio;

#pragma warning disable 0219
/// <summary>
/// Unity adds a Rigidbody2D and a BoxCollider2D if they are missing, so the GetComponent calls in
/// Awake and Start find them.
/// </summary>
[RequireComponent(typeof(Rigidbody2D))]
[RequireComponent(typeof(BoxCollider2D))]
public class RhinoEnemy : Actor, ITeleportable, IPlatform, ICenterPoint, IKillable
{
    #region Debug
    [SerializeField]
    private bool debug;
    /// <summary>
    /// Holds whether the last Update saw time or ion freeze, so sounds are paused or resumed only
    /// on the frame the freeze starts or ends.
    /// </summary>
    bool wasTimeFrozen;
    /// <summary>
    /// Set on the first LateUpdate and never cleared, so only that first call is skipped, after
    /// Update has run at least once.
    /// </summary>
    bool frameWait;
    /// <summary>
    /// True from OnDisable until the next OnEnable; SetWallRun reads it before starting the
    /// antibody reset coroutine.
    /// </summary>
    bool isDisabling;
    #endregion

    #region ShiftProperties
    [SerializeField]
    private ShiftProperties shiftProperties;
    #endregion

    #region STATES
    /// <summary>
    /// Holds one state per age stage. ChangeState and AgeChecker map AgeStage values onto these by
    /// matching name, and the state machine finds methods named like Young_Enter and Young_Update
    /// by these names.
    /// </summary>
    public enum States
    {
        Infant,
        Young,
        Prime,
        Old,
        Death,
    }
    #endregion

    /// <summary>
    /// Scratch buffer shared by CheckColAtPlace and CheckColInDir; each call clears it and refills
    /// it, so results never outlive one query.
    /// </summary>
    protected Collider2D[] overlapAreaColliders;
    [SerializeField]
    protected RaycastHit2D[] stuckfixRaycast_array;

    #region COMPONENTS
    protected Rigidbody2D rb2d;
    #endregion

    #region MOVEMENT VARIABLES
    /// <summary>
    /// Gravity is the per-second step toward MaxFall used in LateUpdate while airborne and not
    /// wall-running.
    /// </summary>
    public float Gravity = 900.0f;
    public float MaxFall = -160f;

    /// <summary>
    /// The stage speeds are made non-negative in Awake; direction always comes from Facing or a
    /// sign applied at the point of use.
    /// </summary>
    [Header("Movement Variables")]
    public float youngSpeed;
    public float primeSpeed;
    public float ChargeSpeed;
    public float ChargeStartupDuration;
    public float ChargeStopDuration;

    /// <summary>
    /// hungerSpeed drives Young movement while isHungry; Young_Update gives it a value of 10 when
    /// it and youngSpeed are both zero.
    /// </summary>
    public float hungerSpeed;
    public float EatingStopDuration;

    public float RunReduce = 400f;
    /// <summary>
    /// Step size per second used to slow Speed.x back toward the stage speed, or toward zero in
    /// other stages while airborne.
    /// </summary>
    public float RunDecelerate = 400;
    public float MaxRun = 90f;
    public float RunAccel = 1000f;
    /// <summary>
    /// Scales horizontal movement while airborne unless isBounced is set.
    /// </summary>
    public float AirMult = .65f;

    /// <summary>
    /// Indexed by (int)ageStage in LaunchTarget, so each array needs an entry for every stage that
    /// can be launched.
    /// </summary>
    public float[] DashSpeedX;
    public float[] DashSpeedY;

    public GameObject foodTarget;

    /// <summary>
    /// Units per second of the push StuckFix applies while the body overlaps level geometry.
    /// </summary>
    public float stuckPushValue = 10.0f;
    /// <summary>
    /// Copied to the top collider's colliderSpeed in AgeChecker whenever a stage position is
    /// applied.
    /// </summary>
    public float colliderPlatformSpeed;
    #endregion

    /// <summary>
    /// Recomputed every Update by StuckFix. While true, LateUpdate zeroes ordinary movement,
    /// collisions no longer halt MoveVExactPlatform, and MoveHExactPlatform halts only while
    /// charging.
    /// </summary>
    public bool isStuck = false;

    public Vector2 SpriteScale = Vector2.one;
    [Header("Facing Direction")]
    public Facings Facing;

    #region StuckFix Properties
    [Header("StuckFix Properties")]
    [SerializeField]
    private float stuckfixCheckDist = 0.1f;
    #endregion

    #region WALLRUN PROPERTIES
    [Header("Wall Run Properties")]
    public bool isWallRunning = false;
    public bool isVerticalRun = false;
    /// <summary>
    /// Antibodies that already started a wall run within the current reset window; a repeat from
    /// one of them does not restart ShieldBashReset.
    /// </summary>
    public List<Antibody> antibodyList;
    /// <summary>
    /// Counts wall-run starts; LateUpdate zeroes it once shieldbash_timer reaches
    /// shieldbash_ctr_resetTimer, and SetWallRun kills the rhino when it reaches shieldbashMaxBash.
    /// </summary>
    public int shieldbash_ctr = 0;
    public int shieldbashMaxBash = 3;
    public float shieldbash_ctr_resetTimer = 0.5f;
    public float shieldbash_timer = 0.0f;
    public float shieldbash_forgetAntibody_resetTimer = 0.5f;
    /// <summary>
    /// Kept so a pending ShieldBashReset can be stopped before a new one starts.
    /// </summary>
    IEnumerator shieldBashResetIenum;
    #endregion

    #region Direction
    [SerializeField]
    public int moveX;
    [SerializeField]
    public int moveY;
    #endregion

    #region Timers
    [Header("Timer Variables")]
    [SerializeField]
    float recoveryTimer;
    [SerializeField]
    float eatingTimer;
    [SerializeField]
    float chargeTimer;
    #endregion

    #region Animator
    [Header("Squash & Stretch")]
    public Transform SpriteHolder;
    [SerializeField]
    SpriteRenderer childSpriteRenderer;
    [Header("Animator")]
    public Animator animator;
    [SerializeField]
    bool isInTransition;
    #endregion

    #region LayerMasks
    [Header("LayerMasks")]
    public LayerMask ground_layer;
    public LayerMask bumper_layer;
    public LayerMask entities_layer;
    public LayerMask interactable_layer;
    public LayerMask stuckfix_layer;
    #endregion

    #region Colliders
    [Header("Colliders")]
    [SerializeField]
    Collider2D[] ignoredColliders;
    [SerializeField]
    public EnemyMovingPlatform topCollider;
    [SerializeField]
    Collider2D topColliderCol2D;
    [SerializeField]
    EnemyMovingPlatform bottomCollider;
    [SerializeField]
    EnemyMovingPlatform leftCollider;
    [SerializeField]
    EnemyMovingPlatform rightCollider;

    #region COLLIDER POSITION
    [Header("Colliders Position")]
    [SerializeField]
    Vector2[] topColliderPosition;
    [SerializeField]
    Vector2[] leftColliderPosition;
    [SerializeField]
    Vector2[] rightColliderPosition;
    #endregion
    #endregion

    #region Sound
    [Header("Sound")]
    PLAYBACK_STATE playbackState;
    [SerializeField]
    AudioManagerActor audioManagerActor;
    [SerializeField]
    FMOD.Studio.EventInstance oldSnoreSound;
    [FMODUnity.EventRef]
    public string oldSnoreEventPath;
    [SerializeField]
    FMOD.Studio.EventInstance primeChargeUpSound;
    [FMODUnity.EventRef]
    public string primeChargeUpEventPath;
    [SerializeField]
    FMOD.Studio.EventInstance primeChargeSound;
    [FMODUnity.EventRef]
    public string primeChargeEventPath;
    [SerializeField]
    FMOD.Studio.EventInstance primeStunSound;
    [FMODUnity.EventRef]
    public string primeStunEventPath;
    #endregion

    #region Other GameObjects
    [Header("Other GameObjects")]
    [SerializeField]
    GameObject exclamationMarkPrefab;
    /// <summary>
    /// Created from exclamationMarkPrefab on the first charge-up and reused, shown or hidden, after
    /// that.
    /// </summary>
    [SerializeField]
    GameObject exclamationMark;
    #endregion

    #region Particles
    [Header("Particles")]
    [SerializeField]
    bool isSpawningDisableParticle;
    [SerializeField]
    GameObject disableParticle;
    [SerializeField]
    GameObject ageDeathParticle;
    #endregion

    #region CenterPoint
    [Header("Center Point")]
    [SerializeField]
    Transform[] centerPoints;
    #endregion

    /// <summary>
    /// Built in Awake and driven by ChangeState, AgeChecker and InitState.
    /// </summary>
    public StateMachine<States> fsm;


    #region Other colliders
    [Header("Other colliders")]
    [SerializeField]
    Collider2D targetBox;
    [SerializeField]
    Collider2D killBox;
    #endregion

    #region AGE_STAGES
    [Header("Age Stage Properties")]
    [SerializeField]
    public FiveStageAger fiveStageAger;
    /// <summary>
    /// Cached stage; Update compares it with fiveStageAger.ageStage to detect a stage change, and
    /// it indexes the dash and centre-point arrays.
    /// </summary>
    public FiveStageAger.AgeStage ageStage;
    public bool isChargingUp;
    public bool isCharging;
    public bool isRecovering;
    public bool isHungry;
    public bool isEating;
    public bool isLaunching;
    public bool isInLaunch;
    public bool isThrown;
    public bool isPortalLaunch;
    [SerializeField]
    public Vector2 previousSpeed;
    #endregion

    #region TreeEnemy Properties
    [Header("TreeEnemy Properties")]
    public bool isBouncedBuffer;
    public float bounced_timer;
    public float bouncedDuration;
    #endregion

    #region EntitiesOnTopOfEnemy
    [SerializeField]
    public List<Actor> EntitiesOnTop = new List<Actor>();
    [SerializeField]
    public List<Actor> EntitiesOnBot = new List<Actor>();
    [SerializeField]
    public List<Actor> EntitiesOnRight = new List<Actor>();
    [SerializeField]
    public List<Actor> EntitiesOnLeft = new List<Actor>();
    [SerializeField]
    public List<Actor> EntitiesInside = new List<Actor>();
    #endregion

    private Vector2 topLeft;
    private Vector2 topRight;
    private Vector2 botLeft;
    private Vector2 botRight;
    
    void Awake()
    {
        base.Awake();
        // Binds the state methods of this object by their names; it must run before anything calls
        // fsm.ChangeState.
        fsm = StateMachine<States>.Initialize(this);
        audioManagerActor = GetComponent<AudioManagerActor>();

        // Starts from the ager's configured start stage; InitState later re-reads the live stage.
        ageStage = fiveStageAger.startStage;

        // Taking absolute values lets the code multiply by (int)Facing or pick a sign without
        // checking the designer's sign.
        youngSpeed = Mathf.Abs(youngSpeed);
        primeSpeed = Mathf.Abs(primeSpeed);
        ChargeSpeed = Mathf.Abs(ChargeSpeed);
        hungerSpeed = Mathf.Abs(hungerSpeed);
        colliderPlatformSpeed = Mathf.Abs(colliderPlatformSpeed);

        // Each sound instance is created once here, stopped on disable and released only in
        // OnDestroy, so it survives repeated enable and disable.
        oldSnoreSound = FMODUnity.RuntimeManager.CreateInstance(oldSnoreEventPath);
        primeChargeUpSound = FMODUnity.RuntimeManager.CreateInstance(primeChargeUpEventPath);
        primeChargeSound = FMODUnity.RuntimeManager.CreateInstance(primeChargeEventPath);
        primeStunSound = FMODUnity.RuntimeManager.CreateInstance(primeStunEventPath);

        // Sets the no-saved-speed marker that LateUpdate checks.
        previousSpeed = new Vector2(0,1000);

        // A zero bouncedDuration gets 0.2 seconds.
        if (bouncedDuration == 0)
        {
            bouncedDuration = 0.2f; //default val
        }
        // The stuck check mask starts as ground plus solid; the ghost mode methods later clear or
        // set its death-ground bit.
        stuckfix_layer = ground_layer | solid_layer;
        stuckfixRaycast_array = new RaycastHit2D[5];
        overlapAreaColliders = new Collider2D[5];

        childSpriteRenderer = GetComponentInChildren<SpriteRenderer>();
        topColliderCol2D = topCollider.GetComponent<Collider2D>();
        // Looks in parents first and falls back to children when none is found.
        shiftProperties = GetComponentInParent<ShiftProperties>();
        if(shiftProperties == null)
        {
            shiftProperties = GetComponentInChildren<ShiftProperties>();
        }

        // Replaces the five-slot buffer made above, so overlap queries report at most 20 colliders
        // per call.
        overlapAreaColliders = new Collider2D[20];
        rb2d = GetComponent<Rigidbody2D>();
    }

    void Start()
    {
        // The collision helpers read myCollider, so it is assigned here rather than in Awake.
        myCollider = GetComponent<BoxCollider2D>();
    }

    private void OnEnable()
    {
        // Registers with GameManager; DisableGameObject removes the entry again.
        GameManager.instance.AddActor(gameObject);
        spriteRenderer.enabled = true;
        isDisabling = false;
        isIonFrozen = false;
        isDead = false;
        isSpawningDisableParticle = false;
        isPortalLaunch = false;
        isBounced = false;

        // Clears any wall run left from before, which also empties antibodyList and removes the
        // player bit from bumper_layer.
        SetWallRun(false, false, null);
        // Adds the death-ground layer bit to three masks so that layer blocks the rhino until
        // ghost mode clears it again.
        solid_layer = solid_layer | 1 << GameManager.instance.deathGround_layer_value;
        ground_layer = ground_layer | 1 << GameManager.instance.deathGround_layer_value;
        bumper_layer = bumper_layer | 1 << GameManager.instance.deathGround_layer_value;
        
        // Both branches copy isStartGhost into isGhost, the top collider and isInDeathZone. Here
        // isGhost has just been set false, so ExitGhostMode returns at once; the masks above
        // already hold the death-ground bit.
        if(isStartGhost == false)
        {
            isGhost = topCollider.isGhost = isInDeathZone = isStartGhost;
            ExitGhostMode();
        }
        else
        {
            isGhost = topCollider.isGhost = isInDeathZone = isStartGhost;
            EnterGhostMode();
        }
        Speed = Vector2.zero;
        // The state is set one frame later so GameManager and the ager can settle first.
        StartCoroutine(InitStateCoroutine());

        // A zero duration is raised to 0.1 seconds so the recovery and eating timers do not expire
        // on the same frame they start.
        if (ChargeStopDuration == 0)
        {
            ChargeStopDuration = 0.1f;
        }
        if (EatingStopDuration == 0)
        {
            EatingStopDuration = 0.1f;
        }
        ResetProperties();
        isLaunching = isInLaunch = false;
    }

    protected override void OnDisable()
    {
        // Set before the base call so SetWallRun and anything else run during disabling can see
        // it.
        isDisabling = true;
        base.OnDisable();
        SetWallRun(false, false, null);
        Speed.x = Speed.y = 0;

        // IMMEDIATE cuts sounds without fade; the instances stay allocated for the next enable.
        oldSnoreSound.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        primeChargeUpSound.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        primeChargeSound.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        primeStunSound.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);

        ResetProperties();
        isPortalLaunch = isLaunching = isInLaunch = false;
        // Re-syncs ageStage and the state machine with the ager while disabling, so the next
        // enable starts from the ager's current stage.
        InitState();
        DisableGameObject();
    }
    void OnDestroy()
    {
        // Frees the FMOD instances created in Awake.
        oldSnoreSound.release();
        primeChargeUpSound.release();
        primeChargeSound.release();
        primeStunSound.release();
    }

    #region Die
    /// <summary>
    /// Kills the rhino on death-zone contact only if it is in the Old stage and not a ghost; in any
    /// other case it does nothing.
    /// </summary>
    public virtual void OldDieDeathZone()
    {
        if(isInDeathZone == false)
        {
            return;
        }
        //Only Die upon being touched by DeathBlock when it's in OldStage
        if(isGhost == false && fsm.State == States.Old)
        {
            //play particle
            if (ageDeathParticle != null)
            {
                GameObject snowParticle = GameManager.instance.Emit(ageDeathParticle, transform.position);
                // Copies the rhino's scale so the particle matches its size and flip.
                snowParticle.transform.localScale = (transform.localScale);
            }
            Die();
        }
    }

    /// <summary>
    /// Order matters: isDead is set even for ghosts, which return early. Inside a death zone the
    /// rhino turns ghost instead of dying, unless it is wall-running while stuck; otherwise it
    /// leaves ghost mode and is disabled.
    /// </summary>
    public void Die()
    {
        print(gameObject.name + " Die");
        isGrabbed = false;
        isDead = true;
        if (isGhost == true)
        {
            return;
        }
        if (ageStage != FiveStageAger.AgeStage.Death)
        {
            if (disableParticle != null)
            {
                if (isGhost == false)
                {
                    if (isSpawningDisableParticle == false)
                    {
                        isSpawningDisableParticle = true;
                        // Spawned at the stage centre point chosen by AgeChecker, not at the
                        // transform origin.
                        GameManager.instance.Emit(disableParticle, currCenterPoint.position);
                    }
                }
            }
        }
        if (isInDeathZone == true)
        {
            // Equivalent to "not both wall-running and stuck"; only that combination falls through
            // to a real death inside a death zone.
            if ((isWallRunning == true && isStuck == false) || (isWallRunning == false))
            {
                EnterGhostMode();
                // Clearing the flag lets a later Die call emit the particle again.
                isSpawningDisableParticle = false;
                //This is for preventing the death behavior when it's exiting deathzone (both startghost true and false)
                return;
            }
        }
        if (ageStage != FiveStageAger.AgeStage.Death)
        {
            if (disableParticle != null)
            {
                if (isGhost == false)
                {
                    if (isSpawningDisableParticle == false)
                    {
                        isSpawningDisableParticle = true;
                        GameManager.instance.Emit(disableParticle, currCenterPoint.position);
                    }
                }
            }
        }
        // Restores the death-ground mask bits before the object goes inactive, so a re-enabled
        // rhino starts solid.
        ExitGhostMode();
        DisableGameObject();
    }

    /// <summary>
    /// Clears the death-ground bit from all four masks so the rhino passes through that layer,
    /// tells the top collider it is a ghost, and tints the sprite with ghostColor.
    /// </summary>
    void EnterGhostMode()
    {
        print("EnterGhostMode");
        isGhost = topCollider.isGhost = true;
        solid_layer = solid_layer & (~(1 << GameManager.instance.deathGround_layer_value));
        ground_layer = ground_layer & (~(1 << GameManager.instance.deathGround_layer_value));
        bumper_layer = bumper_layer  & (~(1 << GameManager.instance.deathGround_layer_value));
        stuckfix_layer = stuckfix_layer  & (~(1 << GameManager.instance.deathGround_layer_value));
        childSpriteRenderer.color = ghostColor;
    }

    /// <summary>
    /// Does nothing unless the rhino is a ghost; otherwise it puts the death-ground bit back into
    /// the four masks and resets the sprite tint to white.
    /// </summary>
    void ExitGhostMode()
    {
        if(isGhost == false)
        {
            return;
        }
        print("ExitGhostMode");
        isGhost = topCollider.isGhost = false;
        //Retain solid_layer, ground_layer, bumper_layer
        solid_layer = solid_layer | 1 << GameManager.instance.deathGround_layer_value;
        ground_layer = ground_layer | 1 << GameManager.instance.deathGround_layer_value;
        bumper_layer = bumper_layer | 1 << GameManager.instance.deathGround_layer_value;
        stuckfix_layer = stuckfix_layer | 1 << GameManager.instance.deathGround_layer_value;

        childSpriteRenderer.color = Color.white;
    }

    public void DisableGameObject()
    {
        // A Prime charge runs a constant camera shake that is stopped here, because no later
        // update will stop it once the object is inactive.
        if (isCharging == true && ageStage == FiveStageAger.AgeStage.Prime)
        {
            ProCamera2DShake.Instance.StopConstantShaking(0.3f);
        }
        gameObject.SetActive(false);
        // Runs after SetActive(false), which itself triggers OnDisable, so the removal happens
        // after that disable work.
        GameManager.instance.RemoveActor(gameObject);
    }
    #endregion

    #region INIT
    IEnumerator InitStateCoroutine()
    {
        // Waits one frame before reading freeze state and choosing the state.
        yield return null;
        if (debug == true)
        {
            print("RhinoEnemy InitSlider");
        }
        wasTimeFrozen = GameManager.instance.isTimeFrozen || isIonFrozen;
        //set initial state
        InitState();
    }
    /// <summary>
    /// Copies the ager's live stage, enters the matching state, then runs AgeChecker, which sees
    /// the state already set and only refreshes colliders, centre point and flags.
    /// </summary>
    void InitState()
    {
        ageStage = fiveStageAger.ageStage;
        // This ChangeState is the local mapping method below, whose result is passed to the state
        // machine.
        fsm.ChangeState(ChangeState());
        AgeChecker();
        isGrabbed = isInLaunch = isLaunching = isInTransition = false;
    }
    /// <summary>
    /// Maps an AgeStage to the state of the same name; a value outside the five cases yields
    /// Infant.
    /// </summary>
    States ChangeState()
    {
        switch ((int)ageStage)
        {
            case (int)FiveStageAger.AgeStage.Infant:
                return States.Infant;
            case (int)FiveStageAger.AgeStage.Young:
                return States.Young;
            case (int)FiveStageAger.AgeStage.Prime:
                return States.Prime;
            case (int)FiveStageAger.AgeStage.Old:
                return States.Old;
            case (int)FiveStageAger.AgeStage.Death:
                return States.Death;
        }
        return States.Infant;
    }
    #endregion

    #region UPDATE
    // Update is called once per frame
    void Update()
    {
        // Flags are updated before anything else because StuckFix and LateUpdate read onGround,
        // wasOnGround and inWater in the same frame.
        base.Update();
        wasOnGround = onGround;
        onGround = OnGround();
        inWater = InWater();

        #region Time Frozen
        if (!GameManager.instance.isTimeFrozen && isIonFrozen == false)
        {
            // Runs once on the first unfrozen frame after a freeze and resumes each sound that the
            // freeze paused.
            if (wasTimeFrozen == true)
            {
                wasTimeFrozen = false;
                bool value;
                oldSnoreSound.getPaused(out value);
                if (value == true)
                {
                    oldSnoreSound.setPaused(false);
                }
                primeChargeUpSound.getPaused(out value);
                if (value == true)
                {
                    primeChargeUpSound.setPaused(false);

                }
                primeChargeSound.getPaused(out value);
                if (value == true)
                {
                    primeChargeSound.setPaused(false);

                }
                primeStunSound.getPaused(out value);
                if (value == true)
                {
                    primeStunSound.setPaused(false);
                }
            }
            // A ghost outside a death zone lives only until ghostDeath_timer runs out; it then
            // leaves ghost state and goes through Die as a solid rhino.
            if (isGhost == true && isInDeathZone == false)
            {
                if (ghostDeath_timer > 0)
                {
                    ghostDeath_timer -= Time.deltaTime;
                }
                else
                {
                    isGhost = topCollider.isGhost = false;
                    Die();
                }
            }
            // Example: with bouncedDuration 0.2 and a full timer, the flag stays set for about 0.2
            // seconds of unfrozen time and the timer is reloaded when it clears.
            if (isBouncedBuffer == true)
            {
                if (bounced_timer > 0)
                {
                    bounced_timer -= Time.deltaTime;
                }
                else
                {
                    bounced_timer = bouncedDuration;
                    isBouncedBuffer = false;
                }
            }
            

        }
        else
        {
            // Pauses the sounds on the first frozen frame only; wasTimeFrozen stops this from
            // repeating.
            if (wasTimeFrozen == false)
            {
                wasTimeFrozen = true;
                oldSnoreSound.setPaused(true);
                primeChargeUpSound.setPaused(true);
                primeChargeSound.setPaused(true);
                primeStunSound.setPaused(true);
            }
        }

        if (GameManager.instance.isTimeFrozen || isIonFrozen)
        {
            // Keeps the position on whole units while frozen.
            transform.position = new Vector3(
                Mathf.Round(transform.position.x),
                Mathf.Round(transform.position.y),
                Mathf.Round(transform.position.z));
        }
        #endregion

        if (Speed.x != 0)
        {
            animator.SetBool("Walking", true);
        }
        else
        {
            animator.SetBool("Walking", false);
        }

        // Once the cached stage is Death, later changes in the ager are ignored here; only
        // InitState re-reads the stage after that.
        if(fiveStageAger.ageStage != ageStage && ageStage != FiveStageAger.AgeStage.Death)
        {
            AgeChecker();
        }

        // Runs last so it checks the position left by the previous LateUpdate movement.
        StuckFix();
    }


    /// <summary>
    /// Solid ground counts as ground outright. One-way ground counts only when the probe one unit
    /// down hits it while the rhino does not already overlap it, so the rhino can stand on one-way
    /// tops but not while inside them.
    /// </summary>
    public override bool OnGround()
    {
        if (ignoredColliders.Length > 0)
        {
            // The ignored colliders are excluded from both probes when the array is not empty.
            return (CheckColAtPlace(Vector2.down, ignoredColliders, solid_layer) || (CheckColAtPlace(Vector2.down, ignoredColliders, oneway_layer) && !CollisionSelf(oneway_layer, ignoredColliders)));
        }
        else if (topCollider != null)
        {
            return (CheckColAtPlace(Vector2.down, solid_layer)
                || (base.CheckColAtPlace(Vector2.down, topColliderCol2D, oneway_layer) && !CollisionSelf(oneway_layer, topColliderCol2D)));
        }
        else
        {
            return (CheckColAtPlace(Vector2.down, solid_layer) || (CheckColAtPlace(Vector2.down, oneway_layer) && !CollisionSelf(oneway_layer)));
        }
    }


    /// <summary>
    /// Skipped while frozen, immobile or grabbed. It checks the rhino's own box against ground
    /// first, then solid, sets isStuck, and nudges the body by stuckPushValue per second through
    /// the platform move methods so riders move with it.
    /// </summary>
    protected virtual void StuckFix()
    {
        if (GameManager.instance.isTimeFrozen || isIonFrozen || isImmobile || isGrabbed)
        {
            return;
        }

        // Ground overlap pushes toward the first open side, checked left, right, down, up.
        // Example: at 10 units per second and 60 fps each call adds about 0.167 to the counter,
        // and the body steps one whole unit each time the rounded counter leaves zero.
        if (CheckColInDir(Vector2.zero, ignoredColliders, ground_layer))
        {
            isStuck = true;
            if (!CheckColInDir(Vector2.left, ignoredColliders, ground_layer))
            {
                print("StuckFix ground empty left");
                MoveHPlatform(-1f * stuckPushValue * Time.deltaTime);
            }
            else if (!CheckColInDir(Vector2.right,ignoredColliders, ground_layer))
            {
                print("StuckFix ground empty right");
                MoveHPlatform(1f  * stuckPushValue * Time.deltaTime);
            }
            else if (!CheckColInDir(Vector2.down, ignoredColliders, ground_layer))
            {
                print("StuckFix ground empty down");
                MoveVPlatform(-1f * stuckPushValue * Time.deltaTime);
            }
            else if (!CheckColInDir(Vector2.up, ignoredColliders, ground_layer))
            {
                print("StuckFix ground empty up");
                MoveVPlatform(1f  * stuckPushValue * Time.deltaTime);
            }
            else
            {
                //Die if stuck after there is no space on all 4 sides
                print("StuckFix ground Die");
                Die();
            }
        }
        else if (CheckColInDir(Vector2.zero, ignoredColliders, solid_layer))
        {
            isStuck = true;
            //check the hit collider for further stuck identifications
            if (CheckColInDir(Vector2.left,ignoredColliders, solid_layer))
            {
                print("StuckFix solid left");
                MoveHPlatform(1f * Time.deltaTime * stuckPushValue);
            }
            else if (CheckColInDir(Vector2.right,ignoredColliders, solid_layer))
            {
                print("StuckFix solid right");
                MoveHPlatform(-1f * Time.deltaTime * stuckPushValue);
            }
            else if (CheckColInDir(Vector2.down,ignoredColliders, solid_layer))
            {
                print("StuckFix solid down");
                MoveVPlatform(1f * Time.deltaTime * stuckPushValue);
            }
            else if (CheckColInDir(Vector2.up,ignoredColliders, solid_layer))
            {
                print("StuckFix solid up");
                MoveVPlatform(-1f * Time.deltaTime  * stuckPushValue);
            }
        }
        else
        {
            isStuck = false;
        }
        #region Disable Wallrun
        // Being stuck ends any wall run; the bumper bit for the player is left as it was because
        // SetWallRun is not called here.
        if (isStuck)
        {
            isWallRunning = false;
        }
        #endregion
    }

    /// <summary>
    /// Called on a stage change and from InitState. It resets the per-stage flags and timers, makes
    /// the rhino solid, moves the top collider, picks the centre point, switches the state and
    /// starts the transition wait.
    /// </summary>
    void AgeChecker()
    {
        if (debug == true)
        {
            print(gameObject.name + " AgeChecker");
        }
        ResetProperties();
        #region Animator
        animator.SetBool("Walking", false);
        #endregion

        // Destructibles block the rhino again after a stage change; Old_Enter and Charge clear
        // this bit again.
        bumper_layer = bumper_layer | (1 << GameManager.instance.destructible_layer_value);

        //Set layer and collider position 
        gameObject.layer = GameManager.instance.solid_layer_value;
        if (topCollider != null)
        {
            topCollider.gameObject.layer = GameManager.instance.oneway_layer_value;
            // Example: at Prime, index 2 under the declared order of States, the entry is used
            // only when topColliderPosition has at least three elements.
            if (topColliderPosition.Length > (int)fiveStageAger.ageStage)
            {
                topCollider.targetPosition = topColliderPosition[(int)fiveStageAger.ageStage];
                topCollider.colliderSpeed = colliderPlatformSpeed;
            }
        }
        //if centerpoints is 0, it will be the default transform of this gameobject
        if (centerPoints.Length == 0)
        {
            currCenterPoint = transform;
        }
        else
        {
            currCenterPoint = centerPoints[(int)fiveStageAger.ageStage];
        }

        // The state changes only when it differs, so a repeated call does not re-run the enter
        // method.
        switch ((int)fiveStageAger.ageStage)
        {
            case (int)FiveStageAger.AgeStage.Infant:
                if (fsm.State != States.Infant)
                {
                    fsm.ChangeState(States.Infant);
                }
                break;
            case (int)FiveStageAger.AgeStage.Young:
                if (fsm.State != States.Young)
                {
                    fsm.ChangeState(States.Young);
                }
                break;
            case (int)FiveStageAger.AgeStage.Prime:
                if (fsm.State != States.Prime)
                {
                    fsm.ChangeState(States.Prime);
                }
                break;
            case (int)FiveStageAger.AgeStage.Old:
                if (fsm.State != States.Old)
                {
                    fsm.ChangeState(States.Old);
                }
                break;
            case (int)FiveStageAger.AgeStage.Death:
                if (fsm.State != States.Death)
                {
                    fsm.ChangeState(States.Death);
                }
                break;
        }
        // Set after the state change, so the new state's update methods wait for
        // AgeTransitionEndAnimCall before acting.
        isInTransition = true;
        ageStage = fiveStageAger.ageStage;
    }
    /// <summary>
    /// Returns the rhino to plain walking: stops camera shake and the kill box, clears the hunger,
    /// eating, charge and recovery flags and mirrors them into the animator, reloads the timers,
    /// forgets antibodies, resets fade colours and restores the no-saved-speed marker.
    /// </summary>
    void ResetProperties()
    {
        if (ProCamera2DShake.Instance != null)
        {
            ProCamera2DShake.Instance.StopConstantShaking(0.3f);
        }
        killBox.gameObject.SetActive(false);
        isHungry = isEating = isRecovering = isChargingUp = isCharging = false;
        #region Animator
        // Each animator parameter is written only when it differs from the flag it mirrors.
        if (animator.GetBool("Hungry") != isHungry)
        {
            animator.SetBool("Hungry", isHungry);
        }
        if (animator.GetBool("Eating") != isEating)
        {
            animator.SetBool("Eating", isEating);
        }
        if (animator.GetBool("WindUp") != isChargingUp)
        {
            animator.SetBool("WindUp", isChargingUp);
        }
        if (animator.GetBool("Charging") != isCharging)
        {
            animator.SetBool("Charging", isCharging);
        }
        if (animator.GetBool("Stunned") != isRecovering)
        {
            animator.SetBool("Stunned", isRecovering);
        }
        #endregion
        chargeTimer = ChargeStartupDuration;
        eatingTimer = EatingStopDuration;
        recoveryTimer = ChargeStopDuration;
        // Forgetting antibodies means the next wall run from any antibody counts as new.
        antibodyList.Clear();
        for (int i = 0; i < fiveStageAger.fadeImages_length; i++)
        {
            if (fiveStageAger.fadeImages[i] != null)
            {
                fiveStageAger.fadeImages[i].color = Color.white;
            }
        }
        for (int i = 0; i < fiveStageAger.fadeSpriteRenderers_length; i++)
        {
            if (fiveStageAger.fadeSpriteRenderers[i] != null)
            {
                // Fade renderers keep the ghost tint if the rhino is a ghost, so a stage change
                // does not reveal a ghost as solid.
                fiveStageAger.fadeSpriteRenderers[i].color = (isGhost) ? ghostColor : Color.white;
            }
        }
        previousSpeed = new Vector2(0, 1000);
    }

    #region TIMERS
    /// <summary>
    /// Counts down only while recovering and unfrozen, keeps the kill box off during the stun, and
    /// calls ChargeRecover when the time runs out. Example: ChargeStopDuration 0.1 at 60 fps ends
    /// the stun on the seventh counted frame.
    /// </summary>
    void RecoveringTimer()
    {
        if (GameManager.instance.isTimeFrozen || isIonFrozen)
        {
            return;
        }
        if (isRecovering)
        {
            if (killBox.gameObject.activeSelf)
            {
                killBox.gameObject.SetActive(false);
            }
            if (recoveryTimer > 0)
            {
                recoveryTimer -= Time.deltaTime;
            }
            else
            {
                ChargeRecover();
                recoveryTimer = ChargeStopDuration;
            }
        }
    }

    /// <summary>
    /// Counts down only while eating and standing still, so any horizontal speed pauses the meal;
    /// when time is up EatingStop resumes walking.
    /// </summary>
    void EatingTimer()
    {
        if (GameManager.instance.isTimeFrozen || isIonFrozen)
        {
            return;
        }
        if (isEating && Speed.x == 0)
        {
            if (eatingTimer > 0)
            {
                eatingTimer -= Time.deltaTime;
            }
            else
            {
                EatingStop();
                eatingTimer = EatingStopDuration;
            }
        }
    }

    /// <summary>
    /// Called by prime enemy to charge up for some time before charging
    /// </summary>
    void ChargeTimer()
    {
        // A freeze stops the countdown, the exclamation mark and the sound start.
        if (GameManager.instance.isTimeFrozen || isIonFrozen)
        {
            return;
        }
        if (isChargingUp)
        {
            if (exclamationMark != null)
            {
                exclamationMark.SetActive(true);
            }
            else if (exclamationMarkPrefab != null)
            {
                exclamationMark = Instantiate(exclamationMarkPrefab, transform.position, transform.rotation, this.transform);
            }
            // The charge-up sound is started only when stopped, so it plays once per charge-up
            // rather than restarting each frame.
            primeChargeUpSound.getPlaybackState(out playbackState);
            if (playbackState == PLAYBACK_STATE.STOPPED)
            {
                FMODUnity.RuntimeManager.AttachInstanceToGameObject(primeChargeUpSound, transform, rb2d);
                primeChargeUpSound.start();
            }
            // Example: ChargeStartupDuration 1 at 60 fps gives roughly 60 counting frames before
            // Charge runs.
            if (chargeTimer > 0)
            {
                chargeTimer -= Time.deltaTime;
            }
            else
            {
                // Expiry in mid-air without a wall run starts a full new countdown instead of
                // charging.
                if(!isWallRunning && !onGround)
                {
                    chargeTimer = ChargeStartupDuration;
                    return;
                }
                Charge();
                chargeTimer = ChargeStartupDuration;
            }
        }
    }
    #endregion

    /// <summary>
    /// The only place that clears isInTransition, ending the wait started by AgeChecker or
    /// LaunchTarget.
    /// </summary>
    public void AgeTransitionEndAnimCall()
    {
        isInTransition = false;
    }

    /// <summary>
    /// Runs after every Update: sets facing from speed, rebuilds the neighbour lists, ticks the
    /// timers, then moves horizontally and vertically, handles collisions and finally steers Speed
    /// toward the stage's cruise speed for the next frame.
    /// </summary>
    void LateUpdate()
    {
        if (frameWait == false)
        {
            frameWait = true;
            return;
        }
        // During a launch the facing is kept, so a backwards launch does not flip the sprite.
        if (!isLaunching)
        {
            if (Speed.x < 0)
            {
                Facing = Facings.Left;
            }
            else if (Speed.x > 0)
            {
                Facing = Facings.Right;
            }
        }
        // Each call builds a new list, so the lists reflect positions after Update and before this
        // frame's move.
        EntitiesOnTop = GetEntitiesOnDir(Vector2.up, entities_layer);
        EntitiesOnBot = GetEntitiesOnDir(Vector2.down, entities_layer);
        EntitiesOnLeft = GetEntitiesOnDir(Vector2.left, entities_layer);
        EntitiesOnRight = GetEntitiesOnDir(Vector2.right, entities_layer);
        EntitiesInside = GetEntitiesOnDir(Vector2.zero, entities_layer);

        // Timers run before movement, so a charge starting this frame already takes part in the
        // collision handling below.
        RecoveringTimer();
        EatingTimer();
        ChargeTimer();


        if (!GameManager.instance.isTimeFrozen && isIonFrozen == false && !isImmobile && !isGrabbed)
        {
            // shieldbash_timer runs from the first bash while the counter is above zero; once it
            // reaches shieldbash_ctr_resetTimer the count and timer go back to zero.
            if (shieldbash_ctr > 0)
            {
                if (shieldbash_timer < shieldbash_ctr_resetTimer)
                {
                    shieldbash_timer += Time.deltaTime;
                }
                else
                {
                    shieldbash_ctr = 0;
                    shieldbash_timer = 0;
                }
            }
            // Example: Speed.x 90 in the air with AirMult 0.65 at 60 fps asks MoveHPlatform for
            // 0.975 units this frame.
            float mult = ((onGround) || isBounced) ? 1f : AirMult;
            int timeMult = 1;
            if (isStuck)
            {
                timeMult = 0;
            }
            // A true result means a bumper-layer collider stopped the move part-way.
            bool moveHRes = MoveHPlatform(Speed.x * mult * timeMult * Time.deltaTime);
            if (moveHRes)
            {
                if (isWallRunning)
                {
                    SetWallRun(false, false, null);
                    Speed.x = 0f;
                }
                if(isPortalLaunch == true)
                {
                    isPortalLaunch = false;
                    Speed.x = 0;
                }
                if (isBounced == true)
                {
                    isBounced = false;

                }
                // Hitting something while charging turns the charge into a stun: the charge sound
                // fades, the stun sound and a camera shake play, and isRecovering starts
                // RecoveringTimer.
                if (isCharging)
                {
                    print("Stunned");
                    isLaunching = false;
                    primeChargeSound.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                    primeStunSound.getPlaybackState(out playbackState);
                    if (playbackState == PLAYBACK_STATE.STOPPED)
                    {
                        FMODUnity.RuntimeManager.AttachInstanceToGameObject(primeStunSound, transform, rb2d);
                        primeStunSound.start();
                    }
                    ProCamera2DShake.Instance.StopConstantShaking(0.3f);
                    Speed.x = 0;
                    animator.SetBool("Charging", false);
                    animator.SetBool("Stunned", true);
                    isCharging = false;
                    isRecovering = true;

                    ProCamera2DShake.Instance.Shake("RhinoHit");
                }
                else
                {
                    #region Timeout thrown from Portal2
                    // A launch that hits a wall while not rising loses its horizontal speed and
                    // ends.
                    if (isLaunching || isInLaunch)
                    {
                        if (Speed.y <= 0)
                        {
                            Speed.x = 0;
                            isLaunching = isInLaunch = false;
                        }
                        if (isThrown == true)
                        {
                            isThrown = false;
                        }
                    }
                    #endregion
                    if (!isInLaunch && !isLaunching && !isInTransition)
                    {
                        // Only walking Young and Prime stages with a non-zero speed turn around on
                        // a wall.
                        if ((ageStage == FiveStageAger.AgeStage.Young && youngSpeed != 0) || (ageStage == FiveStageAger.AgeStage.Prime && primeSpeed != 0))
                        {
                            if(isBounced == false)
                            {
                                // Flips the facing: when (int)Facing is 1 the test gives -1 and
                                // the result is Left, otherwise Right.
                                Facing = ((int)Facing * -1 == -1) ? Facings.Left : Facings.Right;
                            }
                            if (moveX != 0)
                            {
                                moveX *= -1;
                            }
                            if(Speed.x != 0)
                            {
                                Speed.x *= -1;
                            }

                        }
                    }
                    #region Entity on top of Rhino
                    // A player standing on top and facing the same way as the rhino is turned
                    // around when the rhino bumps a wall.
                    if (EntitiesOnTop.Count > 0)
                    {
                        foreach (Actor entity in EntitiesOnTop)
                        {
                            if (!(entity.inWater))
                            {
                                if (entity == GameManager.instance.player)
                                {
                                    if (Facing == GameManager.instance.player.Facing)
                                    {
                                        GameManager.instance.player.Facing = (Facings)((int)GameManager.instance.player.Facing * -1);
                                    }
                                }
                            }
                        }
                    }
                    #endregion
                }
            }

            if (!isGrabbed)
            {
                if (isWallRunning == false)
                {
                    if (!onGround)
                    {
                        float maxFall = MaxFall;
                        // Steps Speed.y toward MaxFall by Gravity times deltaTime, which is 15 per
                        // frame at 900 and 60 fps.
                        Speed.y = Calc.Approach(Speed.y, maxFall, Gravity * Time.deltaTime);
                    }
                    else if (Speed.y == 0 && isInLaunch == false)
                    {
                        isLaunching = false;
                        // Once resting on ground with no vertical speed, the position is rounded
                        // to whole units.
                        transform.position = new Vector3(
                        Mathf.Round(transform.position.x),
                        Mathf.Round(transform.position.y),
                        Mathf.Round(transform.position.z)
                        );
                    }
                }
            }
            // timeMult is zero while stuck, so only StuckFix moves the body in that case.
            bool moveVRes = MoveVPlatform(Speed.y * timeMult * Time.deltaTime);
            if (moveVRes)
            {
                // Landing after a launch, apart from the timed part, stops the horizontal drift.
                if(isLaunching == true && isInLaunch == false && onGround == true && wasOnGround == false && Speed.y <= 0)
                {
                    Speed.x = 0;
                }
                if (isWallRunning)
                {
                    SetWallRun(false, false, null);
                    Speed.y = 0f;
                }
                if (isPortalLaunch == true)
                {
                    isPortalLaunch = false;
                    Speed.x = 0;
                }
                if (isBounced == true)
                {
                    isBounced = false;

                }
                // Any vertical collision ends vertical speed whatever caused it.
                Speed.y = 0;
            }

            // The sprite is flipped only while not frozen, immobile or grabbed.
            UpdateSprite();
        }
        else
        {
            // No camera shake is kept while frozen, immobile or grabbed.
            ProCamera2DShake.Instance.StopConstantShaking(0.3f);
        }


        if (GameManager.instance.isTimeFrozen || isIonFrozen)
        {
            if (animator != null)
            {
                // A freeze stops animation by setting the animator speed to 0; the else branch
                // sets it back to 1.
                if (animator.speed != 0)
                {
                    animator.speed = 0;
                }
            }
        }
        else
        {
            // Returns before the animator speed reset below.
            if (isImmobile || isGrabbed)
            {
                return;
            }
            if (!isGrabbed)
            {
                if (isWallRunning == false)
                {
                    if (!isLaunching && !isHungry && !isEating && !isCharging && !isRecovering)
                    {
                        // A saved speed differing from the current one is restored on ground,
                        // pointed along the current facing, and the marker is put back.
                        if (Speed != previousSpeed && previousSpeed != new Vector2(0, 1000))
                        {
                            if (onGround)
                            {
                                previousSpeed.x = (int)Facing * Mathf.Abs(previousSpeed.x);
                                Speed = previousSpeed;
                                previousSpeed = new Vector2(0, 1000);
                            }
                        }
                        else
                        {
                            if (!isHungry && !isEating && !isCharging && !isChargingUp && !isLaunching)
                            {
                                if (ageStage == FiveStageAger.AgeStage.Young)
                                {
                                    if (Mathf.Abs(Speed.x) != youngSpeed)
                                    {
                                        // Faster than cruise speed decelerates by RunDecelerate
                                        // per second; slower snaps straight to cruise speed.
                                        // Example: youngSpeed 30 facing left with Speed.x -20
                                        // becomes -30 at once.
                                        if (Mathf.Abs(Speed.x) > youngSpeed)
                                        {
                                            Speed.x = Calc.Approach(Speed.x, (int)Facing * youngSpeed, RunDecelerate * Time.deltaTime);
                                        }
                                        else
                                        {
                                            Speed.x = (int)Facing * youngSpeed;
                                        }
                                    }
                                }
                                else if (ageStage == FiveStageAger.AgeStage.Prime)
                                {
                                    if (Mathf.Abs(Speed.x) != primeSpeed)
                                    {
                                        if (Mathf.Abs(Speed.x) > primeSpeed)
                                        {
                                            Speed.x = Calc.Approach(Speed.x, (int)Facing * primeSpeed, RunDecelerate * Time.deltaTime);
                                        }
                                        else
                                        {
                                            Speed.x = (int)Facing * primeSpeed;
                                        }
                                    }
                                }
                                else if (!onGround)
                                {
                                    Speed.x = Calc.Approach(Speed.x, 0f, RunDecelerate * Time.deltaTime);
                                }
                                else
                                {
                                    Speed.x = 0;
                                }
                            }
                        }
                    }
                    #region TIMEOUT collider platform launching after landing
                    // Same landing stop as after the vertical move, checked again after the speed
                    // steering above.
                    if (isLaunching && isInLaunch == false && onGround && !wasOnGround && Speed.y <= 0)
                    {
                        Speed.x = 0;
                    }
                    #endregion
                }
                else
                {
                    if (isLaunching || isInLaunch)
                    {
                        isLaunching = isInLaunch = false;
                    }
                    // During a wall run the speed across the run direction bleeds off at the
                    // gravity rate while the speed along it is kept.
                    if (isVerticalRun == true)
                    {
                        Speed.x = Calc.Approach(Speed.x, 0f, Gravity * Time.deltaTime);
                    }
                    else
                    {
                        Speed.y = Calc.Approach(Speed.y, 0f, Gravity * Time.deltaTime);
                    }
                }
            }

            if (animator != null && animator.speed != 1)
            {
                animator.speed = 1;
            }
        }
    }
    #endregion

    #region FSM
    /// <summary>
    /// Infants have neither kill box nor target box; Infant_Update re-applies this each frame.
    /// </summary>
    void Infant_Enter()
    {
        killBox.gameObject.SetActive(false);
        targetBox.gameObject.SetActive(false);
    }

    void Infant_Update()
    {
        killBox.gameObject.SetActive(false);
        targetBox.gameObject.SetActive(false);
    }

    void Young_Enter()
    {
        killBox.gameObject.SetActive(false);
        targetBox.gameObject.SetActive(true);
    }

    /// <summary>
    /// Runs every frame in the Young state after the transition animation ends; hunger walks at
    /// hungerSpeed, eating holds still, otherwise the speed is steered to youngSpeed along the
    /// facing.
    /// </summary>
    void Young_Update()
    {
        Vector2 tileSize = (GameManager.instance != null) ? GameManager.instance.TileSize : Vector2.one * 16f;
        int timeMult = 2;
        #region Wait for Transition Anim to finish
        if (isInTransition)
        {
            return;
        }
        #endregion

        #region TIME FROZEN FALSE
        if (!GameManager.instance.isTimeFrozen && isIonFrozen == false)
        {
            #region Animation
            if (animator.GetBool("Hungry") != isHungry)
            {
                animator.SetBool("Hungry", isHungry);
            }
            #endregion
            if (!isWallRunning)
            {
                if (!isLaunching)
                {
                    #region if isHungry
                    if (isHungry == true)
                    {

                        // Gives a hungry Young with no configured speeds a speed of 10 so it can
                        // still reach food; the value stays set afterwards.
                        if(youngSpeed == 0 && hungerSpeed == 0)
                        {
                            hungerSpeed = (1 * 10);
                        }
                        if (hungerSpeed != 0)
                        {
                            Speed.x = (Facing == Facings.Left) ? -hungerSpeed : hungerSpeed;
                        }
                    }
                    #endregion
                    #region if isEating
                    else if (isEating == true)
                    {
                        // Eating ends the hunger, so once EatingStop runs the rhino returns to
                        // normal walking.
                        isHungry = false;

                        #region Animation
                        animator.SetBool("Eating", true);
                        #endregion

                        Speed.x = 0;
                    }
                    #endregion
                    #region Normal Behaviour
                    else
                    {
                        if (Mathf.Abs(Speed.x) != Mathf.Abs(youngSpeed))
                        {
                            if (Mathf.Abs(Speed.x) > youngSpeed)
                            {
                                Speed.x = Calc.Approach(Speed.x, (int)Facing * youngSpeed, RunDecelerate * Time.deltaTime);
                            }
                            else
                            {
                                Speed.x = (int)Facing * youngSpeed;
                            }
                        }
                    }
                    #endregion
                }
            }
            #region Disable Prime Behaviour
            // Young never charges, so any charge flags carried over from another stage are
            // dropped.
            if (isCharging)
            {
                isCharging = false;
            }
            if (isChargingUp)
            {
                isChargingUp = false;
            }
            #endregion
        }
        #endregion
    }

    /// <summary>
    /// Enables the target box and, when free to walk, starts moving at primeSpeed along the facing.
    /// </summary>
    void Prime_Enter()
    {
        killBox.gameObject.SetActive(false);
        #region Animation
        animator.SetBool("Walking", true);
        #endregion
        targetBox.gameObject.SetActive(true);
        #region Units
        if (!isWallRunning)
        {
            if (!isLaunching)
            {
                Speed.x = (Facing == Facings.Left) ? -primeSpeed : primeSpeed;
            }
        }
        #endregion
    }

    /// <summary>
    /// Runs every frame in the Prime state after the transition animation ends: during a charge it
    /// keeps the charge sound, camera rumble, ChargeSpeed and kill box going, and while winding up
    /// or stunned it holds still.
    /// </summary>
    void Prime_Update()
    {
        #region Wait for Transition Anim to finish
        if (isInTransition)
        {
            return;
        }
        #endregion
        if (!GameManager.instance.isTimeFrozen && isIonFrozen == false)
        {
            if (!isWallRunning)
            {
                if (!isLaunching)
                {
                    if (isCharging)
                    {
                        // isCharging with isChargingUp false means Charge has run; the wind-up
                        // sound is cut when the run starts.
                        if (isChargingUp == false)
                        {
                            primeChargeUpSound.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
                            primeChargeSound.getPlaybackState(out playbackState);
                            if (playbackState == PLAYBACK_STATE.STOPPED)
                            {
                                FMODUnity.RuntimeManager.AttachInstanceToGameObject(primeChargeSound, transform, rb2d);
                                primeChargeSound.start();
                            }

                            ProCamera2DShake.Instance.ConstantShake("Rumble");
                            Speed.x = (Facing == Facings.Left) ? -ChargeSpeed : ChargeSpeed;
                            if (killBox.gameObject.activeSelf == false)
                            {
                                killBox.gameObject.SetActive(true);
                            }
                        }
                    }
                    if (isChargingUp == true)
                    {
                        Speed.x = 0;
                    }
                    if (isRecovering == true)
                    {
                        Speed.x = 0;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Leaving Prime cuts all Prime sounds and hides the exclamation mark, so a stage change
    /// mid-charge leaves nothing playing.
    /// </summary>
    void Prime_Exit()
    {
        primeStunSound.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        primeChargeUpSound.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        primeChargeSound.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        if (exclamationMark != null)
        {
            if (exclamationMark.activeSelf)
            {
                exclamationMark.SetActive(false);
            }
        }

    }

    /// <summary>
    /// Old rhinos are not blocked by destructibles; this runs after AgeChecker has set that bit, so
    /// it removes it again.
    /// </summary>
    private void Old_Enter()
    {
        killBox.gameObject.SetActive(false);
        targetBox.gameObject.SetActive(false);
        bumper_layer = bumper_layer & (~(1 << GameManager.instance.destructible_layer_value));
    }
    /// <summary>
    /// Plays the snore loop once the transition animation ends and restarts it whenever it has
    /// stopped.
    /// </summary>
    private void Old_Update()
    {
        #region Wait for Transition Anim to finish
        if (isInTransition)
        {
            return;
        }
        #endregion
        oldSnoreSound.getPlaybackState(out playbackState);
        if (playbackState == PLAYBACK_STATE.STOPPED)
        {
            FMODUnity.RuntimeManager.AttachInstanceToGameObject(oldSnoreSound, transform, rb2d);
            oldSnoreSound.start();
        }
    }

    private void Old_Exit()
    {
        oldSnoreSound.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
    }
    /// <summary>
    /// Moves the body and top collider to the "IgnoreDefaults" layer and counts the kill in
    /// GameManager once per entry into Death.
    /// </summary>
    void Death_Enter()
    {
        isDead = true;
        killBox.gameObject.SetActive(false);
        #region Animation
        targetBox.gameObject.SetActive(false);
        #endregion
        gameObject.layer = LayerMask.NameToLayer("IgnoreDefaults");
        topCollider.gameObject.layer = LayerMask.NameToLayer("IgnoreDefaults");
        GameManager.instance.creaturesKilled++;
    }


    /// <summary>
    /// Holds the body still once the transition animation ends; gravity still applies through
    /// LateUpdate.
    /// </summary>
    void Death_Update()
    {
        #region Wait for Transition Anim to finish
        if (isInTransition)
        {
            return;
        }
        #endregion
        Speed.x = 0;
    }
    #endregion

    /// <summary>
    /// val false ends the run, forgets antibodies and removes the player bit. val true adds the
    /// player bit, counts a shield bash, starts the antibody reset for a new antibody and records
    /// it; reaching shieldbashMaxBash kills the rhino.
    /// </summary>
    public void SetWallRun(bool val, bool _isVerticalRun, Antibody _antibody)
    {
        bool antibodyRunning = false;
        if (val == false)
        {
            isWallRunning = val;
            antibodyList.Clear();
            bumper_layer = bumper_layer & (~(1 << GameManager.instance.player_layer_value));
            return;
        }
        else
        {
            bumper_layer = bumper_layer | (1 << GameManager.instance.player_layer_value);
            for (int i = 0; i < antibodyList.Count; i++)
            {
                if (antibodyList[i] == _antibody)
                {
                    antibodyRunning = true;
                    break;
                }
            }
            // Only an antibody not yet in the list restarts the reset delay, so one antibody
            // cannot keep the window open alone.
            if (antibodyRunning == false)
            {
                if (shieldBashResetIenum != null)
                {
                    StopCoroutine(shieldBashResetIenum);
                }
                if (isDisabling == false)
                {
                    shieldBashResetIenum = ShieldBashReset();
                    StartCoroutine(shieldBashResetIenum);
                }
            }

            // Every true call counts, repeats included. Example: with shieldbashMaxBash 3, the
            // third start before LateUpdate resets the counter calls Die.
            shieldbash_ctr += 1;
            if (shieldbash_ctr >= shieldbashMaxBash)
            {
                shieldbash_ctr = 0;
                Die();
            }
            isWallRunning = val;
            if (isWallRunning)
            {
                isVerticalRun = _isVerticalRun;
            }
            // A wall run overrides any launch in progress.
            if (isLaunching || isInLaunch)
            {
                isLaunching = isInLaunch = false;
            }
        }
        if (antibodyRunning == false)
        {
            antibodyList.Add(_antibody);
        }
    }

    /// <summary>
    /// After the delay the list empties, so the same antibody is treated as new again.
    /// </summary>
    IEnumerator ShieldBashReset()
    {
        yield return new WaitForSeconds(shieldbash_forgetAntibody_resetTimer);
        antibodyList.Clear();
    }

    void OnTriggerEnter2D(Collider2D other)
    {

    }
    void OnTriggerStay2D(Collider2D other)
    {

    }

    void OnPlayerTrigger(Player player)
    {

    }

    /// <summary>
    /// Flips the sprite holder by facing; the x scale is the negated (int)Facing, with y and z
    /// copied from the root's scale.
    /// </summary>
    void UpdateSprite()
    {
        Vector3 newScale = new Vector3((int)Facing * -1f, this.transform.localScale.y, this.transform.localScale.z);

        if (SpriteHolder.transform.localScale != newScale)
        {
            SpriteHolder.transform.localScale = newScale;
        }
    }
    #region Prime Ability
    /// <summary>
    /// Public entry that starts the Prime wind-up; ChargeTimer then counts down and calls Charge.
    /// </summary>
    public void ChargeUp()
    {
        print("ChargeUp");
        isChargingUp = true;
        animator.SetBool("WindUp", true);
    }

    /// <summary>
    /// Ends the wind-up and starts the run. Removing the destructible and one-way bits from
    /// bumper_layer means only other bumper layers can stop the charge and stun the rhino.
    /// </summary>
    void Charge()
    {
        print("Charge");
        isChargingUp = false;
        isCharging = true;
        animator.SetBool("WindUp", false);
        animator.SetBool("Charging", true);
        bumper_layer = bumper_layer & (~(1 << GameManager.instance.destructible_layer_value));
        bumper_layer = bumper_layer & (~(1 << GameManager.instance.oneway_layer_value));
        if(exclamationMark != null)
        {
            exclamationMark.SetActive(false);
        }
    }

    /// <summary>
    /// Ends the stun: walking resumes at primeSpeed unless launching or wall-running, the bumper
    /// bits that Charge removed come back, and the facing is reversed last, after the speed was set
    /// from the old facing.
    /// </summary>
    void ChargeRecover()
    {
        isCharging = false;
        isRecovering = false;
        killBox.gameObject.SetActive(false);
        primeStunSound.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        if (!isLaunching && !isWallRunning)
        {
            Speed.x = (Facing == Facings.Left) ? -primeSpeed : primeSpeed;
        }

        animator.SetBool("Walking", true);
        animator.SetBool("Stunned", false);

        bumper_layer = bumper_layer | (1 << GameManager.instance.destructible_layer_value);
        bumper_layer = bumper_layer | (1 << GameManager.instance.oneway_layer_value);

        //Stop chasing player for that one frame
        if (EntitiesOnTop.Count > 0)
        {
            foreach (Actor entity in EntitiesOnTop)
            {
                if (!(entity.inWater))
                {
                    if (entity == GameManager.instance.player)
                    {
                        if (Facing == GameManager.instance.player.Facing)
                        {
                            GameManager.instance.player.Facing = (Facings)((int)GameManager.instance.player.Facing * -1);
                        }
                    }
                }
            }
        }
        //Change direction after recovery
        Facing = (Facing == Facings.Left) ? Facings.Right : Facings.Left;
    }
    #endregion

    #region SnakeEnemy Ability
    /// <summary>
    /// Ends a meal and resumes at youngSpeed along the current facing.
    /// </summary>
    void EatingStop()
    {
        animator.SetBool("Eating", false);
        isEating = false;
        Speed.x = (Facing == Facings.Left) ? -youngSpeed : youngSpeed;
    }

    #endregion

    #region IPlatform
    /// <summary>
    /// Accumulates fractional movement and moves only whole units. Example: counter 0.3 plus 0.4
    /// gives 0.7, rounds to 1, leaves -0.3 and moves one unit; Mathf.Round sends halves to the even
    /// number, so 0.5 moves nothing. Returns true only when the move was blocked.
    /// </summary>
    public bool MoveHPlatform(float moveH)
    {
        movementCounter.x += moveH;
        int moveH_2 = (int)Mathf.Round(movementCounter.x);
        if (moveH_2 != 0)
        {
            
            movementCounter.x -= moveH_2;
            return MoveHExactPlatform(moveH_2);
        }
        return false;
    }
    /// <summary>
    /// Same whole-unit accumulation as MoveHPlatform, on the vertical counter.
    /// </summary>
    public bool MoveVPlatform(float moveV)
    {
        movementCounter.y += moveV;
        int moveV_2 = (int)Mathf.Round(movementCounter.y);
        if (moveV_2 != 0)
        {
            movementCounter.y -= moveV_2;
            return MoveVExactPlatform(moveV_2);
        }
        return false;
    }

   

    /// <summary>
    /// Moves one unit per loop pass. Each pass first climbs or drops a one-unit step, then tests
    /// bumper_layer ahead, then moves and drags riders and side neighbours by that unit. Returns
    /// true when blocked, after clearing the horizontal counter.
    /// </summary>
    public bool MoveHExactPlatform(int moveH)
    {
        int signH = (int)Mathf.Sign(moveH);

        while (moveH != 0)
        {
            #region Stairs
            //This is for moving upwards on tile by 1 pixel
            if (CheckColAtPlace(Vector2.right * signH, solid_layer) &&
                !CheckColAtPlace((Vector2.right * signH) + Vector2.up, solid_layer))
            {
                transform.position = new Vector2(transform.position.x, transform.position.y + 1);
                foreach (Actor entitiy in EntitiesOnTop)
                {
                    if (entitiy == GameManager.instance.player && GameManager.instance.player.fsm.State == Player.States.Dash)
                    {
                        continue;
                    }
                    entitiy.MoveVExact(1);
                }
            }
            //This is for moving downwards on tile by 1 pixel
            if (!CheckColAtPlace(Vector2.right * signH, solid_layer) &&
                    !CheckColAtPlace((Vector2.right * signH) + Vector2.down, solid_layer) &&
                    CheckColAtPlace((Vector2.right * signH) + (Vector2.down * 2f), solid_layer))
            {
                transform.position = new Vector2(transform.position.x, transform.position.y - 1);
                foreach (Actor entitiy in EntitiesOnTop)
                {
                    if (entitiy == GameManager.instance.player && GameManager.instance.player.fsm.State == Player.States.Dash)
                    {
                        continue;
                    }
                    entitiy.MoveVExact(-1);
                }
            }

            #endregion

            bool collidedH = CheckColAtPlace(Vector2.right * signH, ignoredColliders, bumper_layer);
            if (collidedH)
            {
                // While stuck, blocking is ignored unless charging, so StuckFix pushes can pass
                // through bumpers.
                if (isStuck == false || isCharging == true)
                {
                    movementCounter.x = 0;
                    return true;
                }
            }
            moveH -= signH;
            transform.position = new Vector2(transform.position.x + signH, transform.position.y);
            if (EntitiesOnTop.Count > 0)
            {
                foreach (Actor entity in EntitiesOnTop)
                {
                    // With actors below, a rider is carried only if some actor below is a
                    // different one; flying riders, a dashing player, riders in water and the
                    // rhino's own children are left behind.
                    if (EntitiesOnBot.Count > 0)
                    {
                        foreach (Actor entity2 in EntitiesOnBot)
                        {
                            if (entity != entity2)
                            {
                                if (entity.inWater == false)
                                {
                                    if (entity.transform.root != transform)
                                    {
                                        if (entity.isFlying == true)
                                        {
                                            continue;
                                        }
                                        if (entity == GameManager.instance.player)
                                        {
                                            if (GameManager.instance.player.fsm.State == Player.States.Dash)
                                            {
                                                continue;
                                            }
                                        }
                                        entity.MoveHExact(signH);
                                    }
                                }
                                break;
                            }
                        }
                    }
                    else
                    {
                        if (entity.inWater == false)
                        {
                            if (entity.transform.root != transform)
                            {
                                if (entity.isFlying == true)
                                {
                                    continue;
                                }
                                if (entity == GameManager.instance.player)
                                {
                                    if (GameManager.instance.player.fsm.State == Player.States.Dash)
                                    {
                                        continue;
                                    }
                                }
                                entity.MoveHExact(signH);
                            }
                        }
                    }
                }
            }
            // Neighbours on the side the rhino moves toward are shoved one unit per step, except a
            // dashing player.
            if (signH < 0)
            {
                if (EntitiesOnLeft.Count > 0)
                {
                    foreach (Actor entity in EntitiesOnLeft)
                    {
                        if (entity == GameManager.instance.player)
                        {
                            if (GameManager.instance.player.fsm.State == Player.States.Dash)
                            {
                                continue;
                            }
                        }
                        entity.MoveHExact(signH);
                    }
                }
            }
            else
            {
                if (signH > 0)
                {
                    if (EntitiesOnRight.Count > 0)
                    {
                        foreach (Actor entity in EntitiesOnRight)
                        {
                            if (entity == GameManager.instance.player)
                            {
                                if (GameManager.instance.player.fsm.State == Player.States.Dash)
                                {
                                    continue;
                                }
                            }
                            entity.MoveHExact(signH);
                        }
                    }
                }
            }
        }
        return false;
    }
    /// <summary>
    /// Override used when the rhino itself is moved by another mover. It has the same step handling
    /// without riders, and it can push PushBlocks when canPushBlock is set and it stands on ground.
    /// </summary>
    public override bool MoveHExact(int moveH)
    {
        int signH = (int)Mathf.Sign(moveH);

        while (moveH != 0)
        {
            #region Stairs
            //This is for moving upwards on tile by 1 pixel
            if (CheckColAtPlace(Vector2.right * signH, solid_layer) &&
                !CheckColAtPlace((Vector2.right * signH) + Vector2.up, solid_layer))
            {
                transform.position = new Vector2(transform.position.x, transform.position.y + 1);
            }
            //This is for moving downwards on tile by 1 pixel
            if (!CheckColAtPlace(Vector2.right * signH, solid_layer) &&
                    !CheckColAtPlace((Vector2.right * signH) + Vector2.down, solid_layer) &&
                    CheckColAtPlace((Vector2.right * signH) + (Vector2.down * 2f), solid_layer))
            {
                transform.position = new Vector2(transform.position.x, transform.position.y - 1);
            }

            #endregion
            bool collidedH = CheckColAtPlace(Vector2.right * signH, solid_layer);
            if (collidedH && canPushBlock == true && onGround == true)
            {
                // Clamping to one step means a push advances at most one unit per call.
                moveH = Mathf.Clamp(moveH, -1, 1);
                Collider2D[] hit_array = CheckColAtPlaceAll(Vector2.right * signH, solid_layer);
                if (hit_array.Length > 0)
                {
                    foreach (Collider2D hit in hit_array)
                    {
                        Actor hitActor = hit.GetComponent<Actor>();
                        if (!(bool)hitActor)
                        {
                            continue;
                        }
                        PushBlock pushBlock = hitActor as PushBlock;
                        if (pushBlock)
                        {
                            // A block that cannot move sets pushing; the rhino's own blocking test
                            // follows and stops it.
                            bool movedFormerPosition = hitActor.MoveHExact(signH);
                            if (!movedFormerPosition)
                            {
                                if (!pushing)
                                {
                                    pushing = true;
                                }
                            }
                        }
                    }
                }
            }
            // Uses the exception list, unlike the push test above, so ignored colliders do not
            // stop the move.
            bool collidedH2 = CheckColAtPlace(Vector2.right * signH, ignoredColliders, solid_layer);
            if (collidedH2)
            {
                movementCounter.x = 0;
                return true;
            }
            moveH -= signH;
            transform.position = new Vector2(transform.position.x + signH, transform.position.y);

        }
        return false;
    }

    /// <summary>
    /// Moves one unit per pass; rising tests solid above and falling uses OnGround, so one-way tops
    /// stop a fall. Riders move with each unit unless flying while the rhino descends, or a dashing
    /// player. Returns true when blocked.
    /// </summary>
    public bool MoveVExactPlatform(int moveV)
    {
        int signV = (int)Mathf.Sign(moveV);

        while (moveV != 0)
        {
            bool collidedV = (signV > 0) ? CheckColAtPlace(Vector2.up * signV, solid_layer) : OnGround();
            if (collidedV)
            {
                // While stuck, vertical blocking is ignored so StuckFix can push the body out.
                if (isStuck == false)
                {
                    movementCounter.y = 0;
                    return true;
                }
            }
            moveV -= signV;
            transform.position = new Vector2(transform.position.x, transform.position.y + signV);

            if (EntitiesOnTop.Count > 0)
            {
                foreach (Actor entity in EntitiesOnTop)
                {
                    // Flying riders are left behind when the rhino moves down.
                    if (entity.isFlying == true)
                    {
                        if (signV < 0)
                        {
                            continue;
                        }
                    }
                    if (entity == GameManager.instance.player)
                    {
                        if (GameManager.instance.player.fsm.State == Player.States.Dash)
                        {
                            continue;
                        }
                    }
                    // As in the horizontal move, a rider is carried only when an actor below
                    // differs from it or when nothing is below.
                    if (EntitiesOnBot.Count > 0)
                    {
                        foreach (Actor entity2 in EntitiesOnBot)
                        {
                            if (entity != entity2)
                            {
                                entity.MoveVExact(signV);
                                break;
                            }
                        }
                    }
                    else
                    {
                        entity.MoveVExact(signV);
                    }
                }
            }
        }
        return false;
    }
    #endregion

    /// <summary>
    /// Collects the Actors touching one side, or overlapping when dir is zero, skipping duplicates,
    /// immobile actors and actors whose ghost state differs from the rhino's.
    /// </summary>
    List<Actor> GetEntitiesOnDir(Vector2 dir, LayerMask layer)
    {
        List<Actor> entityList = new List<Actor>();
        Collider2D[] hit_array = CheckColsInDirAll(dir, ignoredColliders, layer);
        if (hit_array.Length > 0)
        {
            foreach (Collider2D hit in hit_array)
            {
                Actor compareEntity = hit.GetComponent<Actor>();
                if ((bool)compareEntity)
                {
                    if (!entityList.Contains(compareEntity)) {
                        if (compareEntity.isImmobile == true)
                        {
                            continue;
                        }
                        if (compareEntity.isGhost != isGhost)
                        {
                            continue;
                        }
                        entityList.Add(compareEntity);
                    }
                }
            }
        }
        return entityList;
    }
    #region TREEENEMY BOUNCE(NOT EXAMPLED)
    /// <summary>
    /// Coroutine that throws the rhino opposite to DashDir at stage-indexed speeds, then clears
    /// isInLaunch after waitTime of unfrozen time. isLaunching stays set until landing or a
    /// collision in LateUpdate clears it, and isInTransition stays set until
    /// AgeTransitionEndAnimCall.
    /// </summary>
    public IEnumerator LaunchTarget(Vector2 DashDir, float waitTime)
    {
        Vector2 prevSpeed = Speed;

        #region Wait for Transition Anim to finish
        isInTransition = true;
        #endregion

        #region Animation
        if (this.gameObject.layer != GameManager.instance.oneway_layer_value)
        {
            // The one-way layer lets actors stand on the thrown rhino.
            this.gameObject.layer = GameManager.instance.oneway_layer_value;
        }
        #endregion
        Speed = Vector2.zero;
        // Example: DashDir (0, -1) becomes (0, 1), giving Speed.x 0 and Speed.y 2 times DashSpeedY
        // at this stage.
        DashDir *= -1;
        isLaunching = isInLaunch = true;
        #region Enable water physics
        if (inWater)
        {
            isWaterSpeedOverwrite = true; //This bool makes the upward speed more
        }
        #endregion
        if (DashDir.x != 0)
        {
            Speed.x = DashDir.x * DashSpeedX[(int)ageStage];
        }
        else
        {
            Speed.x = 0;
        }
        // Upward throws get one extra multiple of the stage speed; downward throws use it once; a
        // zero y keeps the vertical speed at zero.
        if (DashDir.y > 0)
        {
            Speed.y = (DashDir.y + 1f) * DashSpeedY[(int)ageStage];
        }
        if (DashDir.y < 0)
        {
            Speed.y = DashDir.y * DashSpeedY[(int)ageStage];
        }

        killBox.gameObject.SetActive(false);
        #region Charge wait for Ion
        while (isIonFrozen)
        {
            yield return null;
        }
        #endregion
        // WaitForSeconds uses scaled time, and the ion loops before and after keep a freeze from
        // eating into the launch.
        yield return new WaitForSeconds(waitTime);
        #region Launch wait for Ion
        while (isIonFrozen)
        {
            yield return null;
        }
        #endregion
        isInLaunch = false;
    }
    #endregion
    /// <summary>
    /// Places the current centre point on newPos and shifts riders by the same offset. Example:
    /// centre point 8 units above the origin and newPos (100, 50) puts the origin at (100, 42).
    /// </summary>
    public void Teleport(Vector2 newPos)
    {
        Vector2 oldPos = (Vector2)currCenterPoint.position;
        // Riders are shifted before the body, using the centre point read before the move.
        if (EntitiesOnTop.Count > 0) //Enable to lift other objects upwards after instant height adjustment
        {
            for (int i = 0; i < EntitiesOnTop.Count; i++)
            {
                EntitiesOnTop[i].transform.position = new Vector2(EntitiesOnTop[i].transform.position.x + (newPos.x - oldPos.x), (EntitiesOnTop[i].transform.position.y + (newPos.y - oldPos.y)));
            }
        }
        transform.position = newPos -
            new Vector2(currCenterPoint.position.x - transform.position.x,
            currCenterPoint.position.y - transform.position.y);
        // Marking a launch keeps the facing and skips the speed steering in LateUpdate until the
        // rhino lands.
        isLaunching = true;
    }
    #region Interface IPlatform
    /// <summary>
    /// Reports the current velocity to actors riding the rhino.
    /// </summary>
    public Vector2 GetPlatformSpeed()
    {
        return Speed;
    }
    #endregion
    #region Interface ICenterPoint
    /// <summary>
    /// Indexed by stage; stages without an entry in centerPoints use the current centre point.
    /// </summary>
    public Transform GetCenterPoint()
    {
        if ((int)ageStage < centerPoints.Length)
            return centerPoints[(int)ageStage];
        return currCenterPoint;
    }
    #endregion

    #region Custom Type3
    /// <summary>
    /// Tests the collider box shrunk by 0.1 on each side and offset by extraPos. Plant food is
    /// never an obstacle; ghost rules can also skip a hit; the first remaining hit that is neither
    /// myCollider nor in colException returns true.
    /// </summary>
    public bool CheckColAtPlace(Vector2 extraPos, Collider2D[] colException, LayerMask layer)
    {
        bool hasCollider = false;
        Vector2 topLeft = Vector2.zero;
        Vector2 bottomRight = Vector2.zero;
        topLeft = new Vector2(
            myCollider.bounds.center.x - myCollider.bounds.extents.x + 0.1f,
        myCollider.bounds.center.y + myCollider.bounds.extents.y - 0.1f
        ) + extraPos;
        bottomRight = new Vector2(
        myCollider.bounds.center.x + myCollider.bounds.extents.x - 0.1f,
        myCollider.bounds.center.y - myCollider.bounds.extents.y + 0.1f
        ) + extraPos;
        // Clearing is needed because the loop walks the whole buffer, and stale entries from an
        // earlier query would otherwise count.
        Array.Clear(overlapAreaColliders, 0, overlapAreaColliders.Length);
        if (Physics2D.OverlapAreaNonAlloc(topLeft, bottomRight, overlapAreaColliders, layer) > 0)
        {
            foreach (Collider2D col in overlapAreaColliders)
            {
                if(col == null)
                {
                    continue;
                }
                hasCollider = true;
                if (col.GetComponent<PlantFood>() != null)
                {
                    hasCollider = false;
                }
                else
                {
                    GhostActor ghostActor = col.GetComponent<GhostActor>();
                    Destructibles destructibles = col.GetComponent<Destructibles>();
                    //Check for ghostactor, if reached here, at least self or otherColInException is not null
                    if (isGhost && destructibles != null && ghostActor.isGhost)
                    {
                        hasCollider = false;
                    }
                    else if (ghostActor != null && destructibles == null && isGhost != ghostActor.isGhost)
                    {
                        hasCollider = false;
                    }
                    else
                    {
                        foreach (var otherColInException in colException)
                        {
                            if ((col == myCollider) || (col == otherColInException))
                            {
                                hasCollider = false;
                                break;
                            }
                        }
                        if (hasCollider == true)
                        {
                            break;
                        }
                    }
                }

            }
        }
        return hasCollider;
    }

    /// <summary>
    /// Probes a 0.5-unit strip outside the chosen side, or the shrunk box itself for a zero
    /// direction; a diagonal direction uses its x side. A hit counts only when, for every entry of
    /// colException, it is neither myCollider nor that entry and passes the plant-food and ghost
    /// filters.
    /// </summary>
    public bool CheckColInDir(Vector2 dir, Collider2D[] colException, LayerMask layer)
    {
        Vector2 tr = Vector2.zero;
        Vector2 br = Vector2.zero;
        if (dir.x > 0)
        {
            tr = new Vector2(myCollider.bounds.center.x + myCollider.bounds.extents.x, myCollider.bounds.center.y + myCollider.bounds.extents.y - 0.1f);
            br = new Vector2(myCollider.bounds.center.x + myCollider.bounds.extents.x + .5f, myCollider.bounds.center.y - myCollider.bounds.extents.y + 0.1f);
        }
        else if (dir.x < 0)
        {
            tr = new Vector2(myCollider.bounds.center.x - myCollider.bounds.extents.x - .5f, myCollider.bounds.center.y + myCollider.bounds.extents.y - 0.1f);
            br = new Vector2(myCollider.bounds.center.x - myCollider.bounds.extents.x, myCollider.bounds.center.y - myCollider.bounds.extents.y + 0.1f);
        }
        else if (dir.y > 0)
        {
            tr = new Vector2(myCollider.bounds.center.x - myCollider.bounds.extents.x + 0.1f, myCollider.bounds.center.y + myCollider.bounds.extents.y + 0.5f);
            br = new Vector2(myCollider.bounds.center.x + myCollider.bounds.extents.x - 0.1f, myCollider.bounds.center.y + myCollider.bounds.extents.y);
        }
        else if (dir.y < 0)
        {
            tr = new Vector2(myCollider.bounds.center.x - myCollider.bounds.extents.x + 0.1f, myCollider.bounds.center.y - myCollider.bounds.extents.y);
            br = new Vector2(myCollider.bounds.center.x + myCollider.bounds.extents.x - 0.1f, myCollider.bounds.center.y - myCollider.bounds.extents.y - .5f);
        }
        else if (dir.x == 0 && dir.y == 0)
        {
            tr = new Vector2(myCollider.bounds.center.x - myCollider.bounds.extents.x + 0.1f, myCollider.bounds.center.y + myCollider.bounds.extents.y - 0.1f);
            br = new Vector2(myCollider.bounds.center.x + myCollider.bounds.extents.x - 0.1f, myCollider.bounds.center.y - myCollider.bounds.extents.y + 0.1f);
        }
        Array.Clear(overlapAreaColliders, 0, overlapAreaColliders.Length);
        if (Physics2D.OverlapAreaNonAlloc(tr, br, overlapAreaColliders, layer) > 0)
        {
            foreach (Collider2D possibleCol in overlapAreaColliders)
            {
                if (possibleCol == null)
                {
                    continue;
                }
                // Example: with two exceptions, a hit matching neither passes both and reaches 2,
                // returning true; a hit equal to the second entry stops at 1 and is not counted.
                int colExCtr = 0;
                foreach (var colEx in colException)
                {
                    if ((possibleCol == myCollider) || (possibleCol == colEx))
                    {
                        break;
                    }
                    else
                    {
                        GhostActor ghostActor = possibleCol.GetComponentInParent<GhostActor>();
                        Destructibles destructibles = possibleCol.GetComponent<Destructibles>();
                        if (possibleCol.GetComponent<PlantFood>() != null)
                        {
                            continue;
                        }
                        else if (ghostActor != null && destructibles == null && ghostActor.isGhost != isGhost) //for ghostactor which are not destructible
                        {
                            continue;
                        }
                        else if (isGhost && destructibles != null && destructibles.isGhost == true)//ghost core entrapment prevention
                        {
                            continue;
                        }
                        colExCtr += 1;
                    }
                }
                if (colExCtr == colException.Length)
                {
                    return true;
                }
            }
        }
        return false;
    }
    
    #endregion
}
