/*
 * Drives an enemy whose behavior follows a state per life stage: an Infant; a Young egg that
 * cracks and leaves a yolk after falling too far; a Prime bird that winds up, darts sideways
 * killing enemies in its own ghost state, and sticks into walls; and an Old bird that glides while
 * something rides it and fires downward gusts. AgeChecker maps the ager's stage index to a state,
 * and the Infant, Young, Prime and Old exits all call ResetValues. Per-state update methods set
 * flags, and LateUpdate turns them into Speed and then moves the body unit by unit through the
 * platform move overrides, which carry riders and push neighbors. FMOD darting and glide instances
 * live from Awake to OnDestroy and pause while time is frozen.
 */
using System;
using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Unity adds a Rigidbody2D and a BoxCollider2D when this component is added; the Rigidbody2D is
/// also what both FMOD instances are attached to when they start.
/// </summary>
[RequireComponent(typeof(Rigidbody2D))]
[RequireComponent(typeof(BoxCollider2D))]
public class DartBird : Stage5Enemy
{
    /// <summary>
    /// isCracked marks a Young egg that has broken. It zeroes horizontal speed, stops LateUpdate
    /// and AgeChecker from switching the object's layers, makes StuckFix a no-op, and changes the
    /// layer Die picks in a death zone. ResetValues clears it.
    /// </summary>
    [Header("EggBoy Properties")]
    [SerializeField] private bool isCracked;
    /// <summary>
    /// Layers the three downward rays in FallPosCheck look for when measuring how far below the
    /// ground lies.
    /// </summary>
    [SerializeField] private LayerMask crackEgg_layer;
    /// <summary>
    /// World point of the nearest ray hit from the latest FallPosCheck; it keeps its old value when
    /// every ray misses.
    /// </summary>
    [SerializeField] private Vector2 groundPos;
    /// <summary>
    /// Highest point reached during the current airborne stretch; Young_Update compares its y with
    /// groundPos.y to decide whether landing cracks the egg.
    /// </summary>
    [SerializeField] public Vector2 startFallPosition;
    /// <summary>
    /// Local-space vertical distance to the nearest ground hit kept by FallPosCheck; 0 means no hit
    /// has been kept.
    /// </summary>
    [SerializeField] private float fallingHeight;
    /// <summary>
    /// Minimum drop, from startFallPosition.y down to groundPos.y, that cracks the egg on landing;
    /// the comparison is strict, so a drop exactly equal to it leaves the egg whole.
    /// </summary>
    [SerializeField] private float crackHeight;
    /// <summary>
    /// Prefab for the yolk left behind by a cracked egg or an uncracked Young egg that dies.
    /// </summary>
    [SerializeField] private GameObject yolkPrefab;
    /// <summary>
    /// The one yolk instance this bird owns; SpawnYolk creates it on first need and moves the same
    /// object on every later spawn.
    /// </summary>
    [SerializeField] private GameObject yolkGO;
    /// <summary>
    /// DartBirdYolk component of yolkGO, looked up once and then cached.
    /// </summary>
    [SerializeField] private DartBirdYolk dartBirdYolk;

    /// <summary>
    /// beakCollider is the box tested by the charge and wall-stick checks; Prime_Update switches it
    /// on during a dash and ResetValues switches it off.
    /// </summary>
    [Header("DartBird Properties")]
    [SerializeField] public Collider2D beakCollider;
    /// <summary>
    /// Platform object kept active every Prime frame by Prime_Update and hidden by ResetValues.
    /// </summary>
    [SerializeField] private GameObject beakPlatform;
    /// <summary>
    /// Layers a charging beak sticks into; Die adds the death-ground layer to it for a non-ghost
    /// bird and removes it for a ghost bird.
    /// </summary>
    [SerializeField] public LayerMask stuck_layer;
    /// <summary>
    /// The Prime charge uses three flags in order: isChargingUp during the wind-up, isCharging
    /// during the dash, isStuckInWall after the beak hits stuck_layer. ChargeUp refuses to start
    /// while any of them is set.
    /// </summary>
    [SerializeField] private bool isChargingUp;
    [SerializeField] public bool isCharging;
    [SerializeField] public bool isStuckInWall;
    /// <summary>
    /// Horizontal speed magnitude during the dash; LateUpdate multiplies it by Facing.
    /// </summary>
    [SerializeField] private float chargeSpeed;
    /// <summary>
    /// Counts down the wind-up in Prime_Update; it starts at ChargeStartupDuration and is refilled
    /// after each Charge and by ResetValues.
    /// </summary>
    [SerializeField] private float charge_timer;
    [SerializeField] private float ChargeStartupDuration;
    /// <summary>
    /// Warning marker shown while winding up and hidden when the dash starts.
    /// </summary>
    [SerializeField] private GameObject exclamationMark;
    /// <summary>
    /// When set, a bird stuck in a wall launches what stands on it upward at bounceForce.
    /// </summary>
    [SerializeField] private bool isBouncable;
    [SerializeField] private float bounceForce;

    /// <summary>
    /// gustPool holds every gust this bird has created; GustAnimCall reuses the first inactive one
    /// before instantiating another, and nothing removes entries, so the pool only grows.
    /// </summary>
    [Header("Eagle Properties")]
    [SerializeField] private Transform gustSpawnPosition;
    [SerializeField] private GameObject gustPrefab;
    [SerializeField] private List<GameObject> gustPool;
    /// <summary>
    /// shotSpeed and shotDuration are copied onto each gust's GustShot every time it fires, so an
    /// edit takes effect on the next shot.
    /// </summary>
    [SerializeField] private float shotSpeed;
    [SerializeField] private float shotDuration;
    /// <summary>
    /// Copied into a fresh list for each fired gust's ignoredColliders.
    /// </summary>
    [SerializeField] public Collider2D[] shotIgnoredColliders;
    /// <summary>
    /// Vertical speed set on the bird after each gust shot unless it is grabbed, giving the Old
    /// bird its upward thrust.
    /// </summary>
    [SerializeField] private float eagleFlyUpSpeed;
    /// <summary>
    /// Time left in the current glide hover; Old_Update refills it to glideDelay every frame
    /// something is above, and EagleFlyUp counts it down.
    /// </summary>
    [SerializeField] private float glide_timer;
    [SerializeField] private float glideDelay;
    /// <summary>
    /// Vertical speed held while something is above the Old bird.
    /// </summary>
    [SerializeField] private float glideSpeed;

    [Header("Sound Properties")]
    [FMODUnity.EventRef]
    public string dartingEventPath;
    [SerializeField] FMOD.Studio.EventInstance dartingSound;
    [FMODUnity.EventRef]
    public string glideEventPath;
    [SerializeField] FMOD.Studio.EventInstance glideSound;
    /// <summary>
    /// Scratch value that Prime_Update and Old_Update both fill right before reading it, to see
    /// whether their sound has stopped.
    /// </summary>
    FMOD.Studio.PLAYBACK_STATE playbackState;

    //====================================================================================================================================

    void Awake()
    {
        // Base setup runs first, then the two FMOD instances are created once. They are only
        // stopped on disable and released in OnDestroy, so a re-enabled bird reuses the same
        // instances.
        base.Awake();
        dartingSound = FMODUnity.RuntimeManager.CreateInstance(dartingEventPath);
        glideSound = FMODUnity.RuntimeManager.CreateInstance(glideEventPath);
    }

    private void Start()
    {
        base.Start();
    }

    private void OnEnable()
    {
        base.OnEnable();
        // Every enable starts from ResetValues after the base enable logic; a Young egg also
        // records its current position as the fall start and measures the ground below it, so its
        // fall is measured from where it appears.
        ResetValues();

        if (fsm.State == States.Young)
        {
            startFallPosition = transform.position;
            FallPosCheck();
        }
    }

    void OnDisable()
    {
        base.OnDisable();
        // onGround is cleared on disable, and both sounds stop at once with no fade-out; the
        // instances stay valid, so they can start again after a later enable.
        onGround = false;
        dartingSound.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        glideSound.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
    }
    private void OnDestroy()
    {
        // Releasing here pairs with the two CreateInstance calls in Awake.
        dartingSound.release();
        glideSound.release();
    }

    /// <summary>
    /// Contact lists refreshed by LateUpdate on each unfrozen frame; the move overrides read them
    /// to decide which actors to carry, drag or push.
    /// </summary>
    [Header("Bird Properties")]
    [Header("Entity Check")]
    [SerializeField] public List<Actor> EntitiesOnBot = new List<Actor>();
    [SerializeField] public List<Actor> EntitiesOnRight = new List<Actor>();
    [SerializeField] public List<Actor> EntitiesOnLeft = new List<Actor>();
    [SerializeField] public List<Actor> EntitiesInside = new List<Actor>();
    /// <summary>
    /// Length of the downward rays in FallPosCheck; ground farther than this below the collider is
    /// not found.
    /// </summary>
    [SerializeField] float groundCheckDist = 1000;


    private void Update()
    {
        base.Update();

        // On the first frozen frame both sounds are paused; wasTimeFrozen makes the pause and the
        // later resume happen once per freeze instead of every frame.
        if (GameManager.instance.isTimeFrozen || isIonFrozen)
        {
            if (!wasTimeFrozen)
            {
                wasTimeFrozen = true;
                dartingSound.setPaused(true);
                glideSound.setPaused(true);
            }
            return;
        }
        else
        {
            if (wasTimeFrozen)
            {
                wasTimeFrozen = false;
                // On the first unfrozen frame each sound is resumed only if it is still paused.
                bool isPaused;
                glideSound.getPaused(out isPaused);
                if (isPaused)
                {
                    glideSound.setPaused(false);
                }
                dartingSound.getPaused(out isPaused);
                if (isPaused)
                {
                    dartingSound.setPaused(false);
                }
            }
        }
    }

    /// <summary>
    /// Carries out the whole movement step each frame: contact lists, layer choice, Speed steering,
    /// unit-by-unit moves with their collision responses, then sprite facing.
    /// </summary>
    private void LateUpdate()
    {
        base.LateUpdate();

        // At the Death stage the bird neither moves nor updates its sprite here.
        if (ageStage == FiveStageAger.AgeStage.Death)
        {
            return;
        }
        // Outside Young, myCollider is re-pointed at the first Collider2D on this object whenever
        // the two differ.
        if (fsm.State != States.Young && myCollider != GetComponent<Collider2D>())
        {
            myCollider = GetComponent<Collider2D>();
        }

        // Movement runs only while time is not frozen; the else branch zeroes Speed and stops the
        // animator instead.
        if (!GameManager.instance.isTimeFrozen && !isIonFrozen)
        {
            EntitiesOnTop = GetEntitiesOnDir(Vector2.up, entities_layer);
            EntitiesOnBot = GetEntitiesOnDir(Vector2.down, entities_layer);
            EntitiesOnLeft = GetEntitiesOnDir(Vector2.left, entities_layer);
            EntitiesOnRight = GetEntitiesOnDir(Vector2.right, entities_layer);
            // EntitiesInside is read here only to tell a player overlapping the bird apart from a
            // player standing on it.
            EntitiesInside = GetEntitiesOnDir(Vector2.zero, entities_layer);
            // isPlayerOnTop starts true and turns false only when the player is among the top
            // entities but not inside; then an uncracked bird and its top collider switch to the
            // solid layer. In every other case they go to the one-way layer, and a cracked egg
            // keeps whatever layers it has.
            bool isPlayerOnTop = true;
            for (int i = 0; i < EntitiesOnTop.Count; i++)
            {
                if (EntitiesOnTop[i].gameObject == GameManager.instance.player.gameObject)
                {
                    // Check if Player is inside
                    bool playerIsInside = false;
                    for (int j = 0; j < EntitiesInside.Count; j++)
                    {
                        if (EntitiesInside[j].gameObject == GameManager.instance.player.gameObject)
                        {
                            playerIsInside = true;
                            break;
                        }
                    }
                    // Player is inside
                    if (playerIsInside)
                    {

                    }
                    // Player is not inside
                    else
                    {
                        isPlayerOnTop = false;
                        if (!isCracked)
                        {
                            base.gameObject.layer = GameManager.instance.solid_layer_value;
                            topCollider.gameObject.layer = GameManager.instance.solid_layer_value;
                        }
                    }
                }
            }
            if (isPlayerOnTop && !isCracked)
            {
                if (base.gameObject.layer != GameManager.instance.oneway_layer_value)
                {
                    base.gameObject.layer = GameManager.instance.oneway_layer_value;
                }
                if (topCollider.gameObject.layer != GameManager.instance.oneway_layer_value)
                {
                    topCollider.gameObject.layer = GameManager.instance.oneway_layer_value;
                }
            }
            // When resting with no vertical speed, the position is rounded to whole units so the
            // unit-step movers start from an integer grid, and isLaunching is cleared; a flying
            // bird also drops its horizontal speed, which the walking branch below then sets
            // again.
            if (!isGrabbed && !isWallRunning && Speed.y == 0 && (onGround || isFlying) && !isInTransition && !isInLaunch)
            {
                isLaunching = false;
                transform.position = new Vector3(Mathf.Round(transform.position.x), Mathf.Round(transform.position.y), Mathf.Round(transform.position.z));
                if (isFlying)
                {
                    Speed.x = 0;
                }
            }
            // Speed steering: a grabbed bird is left untouched, a wall run bleeds off one axis, a
            // launched bird follows its thrown velocity, and otherwise the bird walks or charges.
            if (!isGrabbed)
            {
                if (!isWallRunning)
                {
                    if (!isLaunching)
                    {
                        if (!isChargingUp && !isCharging)
                        {
                            // Walking: a bird faster than its stage's speed eases down at
                            // RunDecelerate per second; otherwise speed snaps to that pace. For
                            // example ageSpeed.x 2 with Facing -1 gives Speed.x -2.
                            if (Mathf.Abs(Speed.x) > ageSpeed[(int)ageStage].x)
                            {
                                Speed.x = Calc.Approach(Speed.x, (int)Facing * ageSpeed[(int)ageStage].x, RunDecelerate * Time.deltaTime);
                            }
                            else
                            {
                                Speed.x = (int)Facing * ageSpeed[(int)ageStage].x;
                            }

                            if (isCracked)
                            {
                                Speed.x = 0;
                            }
                        }
                        else
                        {
                            // During the wind-up the bird holds still; once isCharging is set it
                            // moves at Facing times chargeSpeed.
                            if (!isCharging && isChargingUp)
                            {
                                Speed.x = 0;
                            }
                            else
                            {
                                Speed.x = (int)Facing * chargeSpeed;
                            }
                        }
                        // Prime and Old stages fly: vertical speed eases toward the stage's y
                        // speed at Gravity per second, except an Old state bird leaves it alone
                        // while glide_timer runs, since Old_Update sets it then. Other stages fall
                        // toward MaxFall only while airborne.
                        if (ageStage == FiveStageAger.AgeStage.Prime || ageStage == FiveStageAger.AgeStage.Old)
                        {
                            if (fsm.State != States.Old || glide_timer <= 0)
                            {
                                Speed.y = Calc.Approach(Speed.y, ageSpeed[(int)ageStage].y, Gravity * Time.deltaTime);
                            }
                        }
                        else
                        {
                            if (!onGround)
                            {
                                Speed.y = Calc.Approach(Speed.y, MaxFall, Gravity * Time.deltaTime);
                            }
                        }
                    }
                    else
                    {
                        // Thrown Velocity
                        if (!isInLaunch)
                        {
                            // A thrown bird that has just landed while not rising loses its
                            // horizontal speed, and the launch ends once that speed is zero.
                            if (onGround)
                            {
                                if (!wasOnGround)
                                {
                                    if (Speed.y <= 0)
                                    {
                                        Speed.x = 0;
                                    }
                                }
                            }
                            if (Speed.x == 0)
                            {
                                isLaunching = false;
                            }
                        }
                        // Launched flying stages settle to zero vertical speed, except an Old
                        // state bird with something above it, whose glide speed is kept.
                        if (ageStage == FiveStageAger.AgeStage.Prime || ageStage == FiveStageAger.AgeStage.Old)
                        {
                            if (fsm.State != States.Old || !CheckColInDir(Vector2.up, ignoredColliders, entities_layer))
                            {
                                Speed.y = Calc.Approach(Speed.y, 0, Gravity * Time.deltaTime);
                            }
                        }
                        else
                        {
                            if (!onGround)
                            {
                                Speed.y = Calc.Approach(Speed.y, MaxFall, Gravity * Time.deltaTime);
                            }
                        }

                    }
                }
                else
                {
                    // A vertical wall run bleeds off horizontal speed and a horizontal one bleeds
                    // off vertical speed, both at the Gravity rate.
                    if (isVerticalRun)
                    {
                        Speed.x = Calc.Approach(Speed.x, 0, Gravity * Time.deltaTime);
                    }
                    else
                    {
                        Speed.y = Calc.Approach(Speed.y, 0, Gravity * Time.deltaTime);
                    }
                }
            }
            // Horizontal Movement
            float airModifier = onGround && (fsm.State != States.Prime || fsm.State != States.Old) || isBounced ? 1 : AirMult;
            // isStuck scales both moves to zero, so the bird stays put while its Speed values are
            // kept.
            float netStuckModifier = 1;
            // Make it sit still if stuck
            if (isStuck)
            {
                netStuckModifier = 0;
            }

            // MoveHPlatform returns true only on a blocking hit; the branch below then ends a wall
            // run, turns a dash into a wall stick, ends a falling launch, clears portal-launch and
            // bounce flags, and reverses a walking bird.
            bool didXColl = MoveHPlatform(Speed.x * airModifier * netStuckModifier * Time.deltaTime);

            if (didXColl)
            {
                if (isWallRunning)
                {
                    SetWallRun(false, false);
                    Speed.x = 0;
                }
                if (isCharging)
                {
                    GetStuckInWall();
                }
                if (isLaunching || isInLaunch)
                {
                    if (Speed.y <= 0)
                    {
                        Speed.x = 0;
                        isLaunching = isInLaunch = false;
                    }
                    if (isThrown)
                    {
                        isThrown = false;
                    }
                }
                if (isPortalLaunch)
                {
                    isPortalLaunch = false;
                    Speed.x = 0;
                }
                if (isBounced)
                {
                    isBounced = false;
                }
                // Reversal needs a stage with walking speed, no age transition and a nonzero
                // Speed.x, so a bird just stopped by the launch branch above stays stopped.
                if (ageSpeed[(int)ageStage].x != 0 && !isInTransition && Speed.x != 0)
                {
                    Speed.x *= -1;
                }

                // On any horizontal hit, a rider that is the player and not in water has its
                // Facing flipped.
                if (EntitiesOnTop.Count > 0)
                {
                    foreach (var item in EntitiesOnTop)
                    {
                        if (!item.inWater && item == GameManager.instance.player)
                        {
                            GameManager.instance.player.Facing = (Facings)((int)GameManager.instance.player.Facing * -1);
                        }
                    }
                }
            }
            // A vertical hit ends a wall run and a bounce and zeroes vertical speed; a launched
            // bird landing while not rising also loses horizontal speed.
            bool didYColl = MoveVPlatform(Speed.y * netStuckModifier * Time.deltaTime);
            if (didYColl)
            {
                if (isLaunching && !isInLaunch && onGround)
                {
                    if (!wasOnGround)
                    {
                        if (Speed.y <= 0)
                        {
                            Speed.x = 0;
                        }
                    }
                }
                if (isWallRunning)
                {
                    SetWallRun(false, false);
                    Speed.y = 0;
                }
                if (isBounced)
                {
                    isBounced = false;
                }
                Speed.y = 0;
            }

            // The animator runs at normal speed while unfrozen and at 0 while frozen, so animation
            // pauses with the world.
            if (animator != null && animator.speed != 1)
            {
                animator.speed = 1;
            }
        }
        else
        {
            // Speed is zeroed during a freeze, so motion resumes from rest, not from the speed
            // held before the freeze.
            if (Speed != Vector2.zero)
            {
                Speed = Vector2.zero;
            }

            if (animator != null && animator.speed != 0)
            {
                animator.speed = 0;
            }
        }


        // Sprite facing is updated even while frozen.
        UpdateSprite();
    }

    /// <summary>
    /// Re-syncs the bird to fiveStageAger.ageStage: hides the kill and target boxes, resets base
    /// properties, sets layers, places the top collider and center point for the stage, then
    /// switches state by stage index.
    /// </summary>
    protected override void AgeChecker()
    {
        if (debug)
        {
            print(gameObject.name + " AgeChecker");
        }
        if (killBox != null)
        {
            killBox.gameObject.SetActive(false);
        }
        if (targetBox != null)
        {
            targetBox.gameObject.SetActive(false);
        }

        ResetProperties();
        // Adding the destructible layer to bumper_layer makes the non-charging horizontal check in
        // MoveHExactPlatform stop at destructibles.
        bumper_layer |= (1 << GameManager.instance.destructible_layer_value);

        if (!isCracked)
        {
            gameObject.layer = GameManager.instance.oneway_layer_value;
        }
        if (topCollider != null)
        {
            if (!isCracked)
            {
                topCollider.gameObject.layer = GameManager.instance.oneway_layer_value;
            }
            // The top collider target only changes when topColliderPosition has an entry for this
            // stage index; stage 3, for example, needs at least four entries.
            if (topColliderPosition.Length > (int)fiveStageAger.ageStage)
            {
                topCollider.targetPosition = topColliderPosition[(int)fiveStageAger.ageStage];
                topCollider.colliderSpeed = colliderPlatformSpeed;
            }
        }


        // With no center points the transform itself is used; an index past the end keeps the
        // previous center point.
        if (centerPoints.Length == 0)
        {
            currCenterPoint = transform;
        }
        else if ((int)fiveStageAger.ageStage < centerPoints.Length)
        {
            currCenterPoint = centerPoints[(int)fiveStageAger.ageStage];
        }

        // Stage index to state: 0 Infant, 1 Young, 2 Prime, 3 Old, 4 Death; any other index
        // changes no state but still sets isInTransition below.
        switch ((int)fiveStageAger.ageStage)
        {
            // Infant            
            case 0:
                if (fsm.State != States.Infant)
                {
                    fsm.ChangeState(States.Infant);
                }
                break;
            case 1:
                if (fsm.State != States.Young)
                {
                    fsm.ChangeState(States.Young);
                }
                break;
            case 2:
                if (fsm.State != States.Prime)
                {
                    fsm.ChangeState(States.Prime);
                }
                break;
            case 3:
                if (fsm.State != States.Old)
                {
                    fsm.ChangeState(States.Old);
                }
                break;
            case 4:
                if (fsm.State != States.Death)
                {
                    fsm.ChangeState(States.Death);
                }
                break;
        }
        // isInTransition makes the Young, Prime and Old updates return early and blocks the
        // resting snap and wall reversal in LateUpdate; ageStage is synced last.
        isInTransition = true;
        ageStage = fiveStageAger.ageStage;
    }

    /// <summary>
    /// A cracked egg skips the base StuckFix; an uncracked bird uses it unchanged.
    /// </summary>
    protected override void StuckFix()
    {
        if (!isCracked)
        {
            base.StuckFix();
        }
    }

    /// <summary>
    /// Returns the bird to a neutral state on enable and on each Infant, Young, Prime or Old exit:
    /// charge, crack and flight flags off, glide and fall values cleared, one-way layers, wind-up
    /// timer full, and every hitbox, marker and beak object hidden. topCollider, targetBox,
    /// killBox, beakPlatform, exclamationMark and beakCollider are used without null checks, so all
    /// must be assigned.
    /// </summary>
    void ResetValues()
    {

        if (debug)
        {
            print("ResetValues");
        }
        isCharging = isChargingUp = isStuckInWall = isCracked = isImmobile = false;
        isFlying = false;
        glide_timer = 0;
        fallingHeight = 0;
        base.gameObject.layer = GameManager.instance.oneway_layer_value;
        topCollider.gameObject.layer = GameManager.instance.oneway_layer_value;
        charge_timer = ChargeStartupDuration;
        targetBox.gameObject.SetActive(false);
        killBox.gameObject.SetActive(false);
        beakPlatform.SetActive(false);
        exclamationMark.SetActive(false);
        beakCollider.gameObject.SetActive(false);
        // Launch flags are cleared only in the Prime and Old states and only when isThrown is set;
        // other states keep them.
        if (fsm.State == States.Prime || fsm.State == States.Old)
        {
            if (isThrown)
            {
                isThrown = isPortalLaunch = isLaunching = isInLaunch = false;
            }
        }
        // An airborne bird restarts its fall measurement from here, so a drop already under way
        // counts only from the reset point.
        if (!OnGround())
        {
            startFallPosition = transform.position;
        }
    }

    /// <summary>
    /// Entering Infant resets rotation to identity and hides the target box.
    /// </summary>
    void Infant_Enter()
    {
        transform.rotation = Quaternion.Euler(Vector3.zero);
        targetBox.gameObject.SetActive(false);
    }

    void Infant_Update()
    {
        if (GameManager.instance.isTimeFrozen || isIonFrozen)
        {
            return;
        }
    }

    void Infant_Exit()
    {
        ResetValues();
    }

    /// <summary>
    /// Entering Young seeds startFallPosition through SetStartFallPos.
    /// </summary>
    void Young_Enter()
    {
        SetStartFallPos();
    }

    /// <summary>
    /// Keeps startFallPosition at the peak of the current airborne stretch: it is overwritten when
    /// the bird was on the ground last frame or is now higher than the stored point. Example:
    /// stored y 30, the bird rises to 34, the stored y becomes 34; falling back to 20 leaves 34.
    /// </summary>
    public void SetStartFallPos()
    {
        if (wasOnGround || startFallPosition.y < transform.position.y)
        {
            startFallPosition = transform.position;
        }
    }

    /// <summary>
    /// Casts three rays straight down, starting 0.1 below the collider's bottom edge at its center
    /// and at both side edges, and keeps the closest hit in groundPos and fallingHeight. Height is
    /// the absolute y of the hit in this transform's local space, so it is measured from the pivot
    /// and scaled by the transform; a pivot at y 20 and a hit at y 5 with unit scale gives 15.
    /// </summary>
    void FallPosCheck()
    {
        RaycastHit2D raycastHit = Physics2D.Raycast(new Vector2(myCollider.bounds.center.x, myCollider.bounds.center.y - myCollider.bounds.extents.y - 0.1f), Vector2.down, groundCheckDist, crackEgg_layer);
        RaycastHit2D raycastHitLeft = Physics2D.Raycast(new Vector2(myCollider.bounds.center.x - myCollider.bounds.extents.x, myCollider.bounds.center.y - myCollider.bounds.extents.y - 0.1f), Vector2.down, groundCheckDist, crackEgg_layer);
        RaycastHit2D raycastHitRight = Physics2D.Raycast(new Vector2(myCollider.bounds.center.x + myCollider.bounds.extents.x, myCollider.bounds.center.y - myCollider.bounds.extents.y - 0.1f), Vector2.down, groundCheckDist, crackEgg_layer);
        float netHeight = 0;
        fallingHeight = 0;
        if (raycastHit.collider != null)
        {
            netHeight = Mathf.Abs(transform.InverseTransformPoint(raycastHit.point).y);
            // A fallingHeight of 0 reads as no hit kept yet, so the first hit is always taken.
            if (netHeight < fallingHeight || fallingHeight == 0)
            {
                groundPos = raycastHit.point;
                fallingHeight = netHeight;
            }


        }
        else
        {
            fallingHeight = 0;
        }
        if (raycastHitLeft.collider != null)
        {
            netHeight = Mathf.Abs(transform.InverseTransformPoint(raycastHitLeft.point).y);
            if (netHeight < fallingHeight || fallingHeight == 0)
            {
                groundPos = raycastHitLeft.point;
                fallingHeight = netHeight;
            }
        }
        else
        {
            fallingHeight = 0;
        }
        if (raycastHitRight.collider != null)
        {
            netHeight = Mathf.Abs(transform.InverseTransformPoint(raycastHitRight.point).y);
            if (netHeight < fallingHeight || fallingHeight == 0)
            {
                groundPos = raycastHitRight.point;
                fallingHeight = netHeight;
            }
        }

    }
    /// <summary>
    /// Young egg each frame: measure the ground, track the fall peak while airborne, and on the
    /// ground compare the drop against crackHeight. Example: peak y 40, ground y 10 and crackHeight
    /// 24 give a drop of 30, which cracks the egg.
    /// </summary>
    void Young_Update()
    {
        if (isInTransition)
        {
            return;
        }
        if (isCracked)
        {
            Speed.x = 0;
        }
        if (!GameManager.instance.isTimeFrozen && !isIonFrozen)
        {

            FallPosCheck();
            if (!OnGround())
            {
                SetStartFallPos();
                FallPosCheck();
            }
            else
            {
                // Landing in water never cracks the egg, however long the drop.
                if (!inWater)
                {
                    if (startFallPosition.y - groundPos.y > crackHeight)
                    {
                        CrackEgg();

                    }
                }
                // A moving egg plays the walk animation; a standing cracked egg keeps its crack
                // animation instead of going back to idle.
                if (Speed.x != 0)
                {
                    animator.Play("YoungMove");
                }
                else
                {
                    if (!isCracked)
                    {
                        animator.Play("Young");
                    }
                }

            }
        }
    }
    /// <summary>
    /// Cracks only once: an ion freeze or an existing crack makes this a no-op, so the yolk spawns
    /// only on the first crack.
    /// </summary>
    void CrackEgg()
    {

        if (isIonFrozen || isCracked)
        {
            return;
        }

        isCracked = true;
        Speed.x = 0;
        Debug.Log("Egg Cracked");
        animator.Play("YoungCrack");
        SpawnYolk();
    }

    /// <summary>
    /// Places the single yolk at the bird. It is deactivated, moved and reactivated, so even an
    /// already active yolk comes back enabled at the new position; both its isGhost and
    /// isInDeathZone are set to this bird's isGhost OR isInDeathZone.
    /// </summary>
    void SpawnYolk()
    {
        // Spawn Yolk Platform Here
        if (yolkGO == null)
        {
            // The yolk is parented under the spawner when there is one, otherwise created at the
            // scene root.
            yolkGO = enemySpawner != null ? Instantiate(yolkPrefab, enemySpawner.transform) : Instantiate(yolkPrefab);
        }

        if (dartBirdYolk == null)
        {
            dartBirdYolk = yolkGO.GetComponent<DartBirdYolk>();
        }
        yolkGO.SetActive(false);
        dartBirdYolk.isStuck = false;
        yolkGO.transform.position = this.transform.position;
        dartBirdYolk.isGhost = dartBirdYolk.isInDeathZone = isGhost || isInDeathZone;
        yolkGO.SetActive(true);
    }

    void DieAnim()
    {
        Die();
    }

    /// <summary>
    /// An uncracked Young egg leaves a yolk when killed. In a death zone the layers are set before
    /// base.Die: one-way for an intact bird, interactable for a cracked one.
    /// </summary>
    public override void Die()
    {
        print(gameObject.name + " Die()");

        if (!isCracked && fsm.State == States.Young)
        {
            SpawnYolk();
        }
        if (isInDeathZone)
        {
            if (!isWallRunning || !isStuck)
            {
                if (!isCracked)
                {
                    gameObject.layer = topCollider.gameObject.layer = GameManager.instance.oneway_layer_value;
                }
                else
                {
                    gameObject.layer = topCollider.gameObject.layer = GameManager.instance.interactable_layer_value;
                }
            }
        }
        base.Die();

        // After base.Die, a non-ghost bird adds the death-ground layer to stuck_layer and a ghost
        // bird removes it, so later dashes stick into death ground only when not a ghost.
        if (!isGhost)
        {
            stuck_layer |= (1 << GameManager.instance.deathGround_layer_value);
        }
        else
        {
            stuck_layer &= ~(1 << GameManager.instance.deathGround_layer_value);
        }
    }

    /// <summary>
    /// Deactivates the whole object, which also runs OnDisable and stops both sounds.
    /// </summary>
    void DisableSelfAnim()
    {
        this.gameObject.SetActive(false);
    }

    void Young_Exit()
    {
        ResetValues();
    }

    void Prime_Enter()
    {
    }

    /// <summary>
    /// Prime each frame: keeps the beak platform and target box active, marks the bird as flying,
    /// runs the wind-up timer and handles the wall stick. An ion-frozen bird also hides its kill
    /// box; a plain time freeze leaves it as it is.
    /// </summary>
    void Prime_Update()
    {
        if (GameManager.instance.isTimeFrozen || isIonFrozen)
        {
            if (isIonFrozen)
            {
                if (killBox.gameObject.activeSelf)
                {
                    killBox.gameObject.SetActive(false);
                }
            }
            return;
        }

        if (isInTransition)
        {
            return;
        }

        // While dashing, the kill box and beak collider are kept on, and the darting sound is
        // attached to this transform and started again whenever it has stopped.
        if (isCharging)
        {
            if (!killBox.gameObject.activeSelf)
            {
                killBox.gameObject.SetActive(true);
            }
            if (!beakCollider.gameObject.activeSelf)
            {
                beakCollider.gameObject.SetActive(true);
            }
            dartingSound.getPlaybackState(out playbackState);
            if (playbackState == FMOD.Studio.PLAYBACK_STATE.STOPPED)
            {
                FMODUnity.RuntimeManager.AttachInstanceToGameObject(dartingSound, transform, GetComponent<Rigidbody2D>());
                dartingSound.start();
            }
        }
        else
        {
            if (!beakCollider.gameObject.activeSelf)
            {
                beakCollider.gameObject.SetActive(false);
            }
        }

        if (!beakPlatform.activeSelf)
        {
            beakPlatform.SetActive(true);
        }
        // isFlying is set every Prime frame; ResetValues clears it when the bird leaves Prime.
        isFlying = true;

        // -----------
        // abilities
        // -----------
        if (!targetBox.gameObject.activeSelf)
        {
            targetBox.gameObject.SetActive(true);
        }
        if (isChargingUp)
        {
            if (exclamationMark != null)
            {
                exclamationMark.SetActive(true);
            }

            // Wind-up countdown: ChargeStartupDuration 0.5 at 60 frames per second fires Charge
            // after about 30 frames, then refills the timer for the next wind-up.
            if (charge_timer > 0)
            {
                charge_timer -= Time.deltaTime;
            }
            else
            {
                Charge();
                charge_timer = ChargeStartupDuration;
            }
        }

        // A stuck bird frees itself once the beak no longer overlaps stuck_layer in the facing
        // direction. If bouncing is on and something sits on top, Bounce launches the top entities
        // that are not also below.
        if (isStuckInWall)
        {
            if (!CheckColInDir(beakCollider, Vector2.right * (int)Facing, ignoredColliders, stuck_layer))
            {
                UnStuckInWall();
            }
            if (isBouncable)
            {
                if (CheckColAtPlace(Vector2.up, ignoredColliders, entities_layer))
                {
                    Bounce(EntitiesOnTop, EntitiesOnBot);
                }
            }
        }
    }

    /// <summary>
    /// Reached from LateUpdate when a dashing bird's horizontal move is blocked: the dash ends,
    /// motion stops, the darting sound fades out, the kill box goes off, and isImmobile stays set
    /// until UnStuckInWall.
    /// </summary>
    public void GetStuckInWall()
    {
        Speed = Vector2.zero;
        dartingSound.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        animator.Play("PrimeStuck");

        isCharging = false;
        isStuckInWall = true;
        if (killBox.gameObject.activeSelf)
        {
            killBox.gameObject.SetActive(false);
        }
        isImmobile = true;
    }

    /// <summary>
    /// Leaves the stuck pose and clears isImmobile; with isStuckInWall cleared, ChargeUp can start
    /// a new wind-up.
    /// </summary>
    public void UnStuckInWall()
    {
        animator.Play("Prime");

        isStuckInWall = false;
        isImmobile = false;
    }

    /// <summary>
    /// Public trigger for the wind-up. It is ignored while frozen or while a wind-up, dash or wall
    /// stick is under way, so repeated calls never restart it; Prime_Update calls Charge once
    /// charge_timer runs out.
    /// </summary>
    public void ChargeUp()
    {
        if (GameManager.instance.isTimeFrozen || isIonFrozen)
        {
            return;
        }
        if (!isChargingUp && !isCharging && !isStuckInWall)
        {
            print("ChargeUp");
            isChargingUp = true;
            animator.Play("PrimeChargeUp");
        }
    }

    /// <summary>
    /// Switches from wind-up to dash: LateUpdate now drives Speed.x at chargeSpeed, and the kill
    /// box stays on until GetStuckInWall, ResetValues or an ion freeze turns it off.
    /// </summary>
    void Charge()
    {
        print("Charge");
        isChargingUp = false;
        isCharging = true;


        animator.Play("PrimeDart");
        if (exclamationMark != null)
        {
            exclamationMark.SetActive(false);
        }
        if (!killBox.gameObject.activeSelf)
        {
            killBox.gameObject.SetActive(true);
        }

    }

    /// <summary>
    /// Sets Speed.y to bounceForce on each actor in actorList, up to the first excluded one: this
    /// bird, an actor also in actorList2, a GravityObjects, a parented, dashing or wall-running
    /// player, a wall-running or immobile Stage5Enemy, or a wall-running RhinoEnemy or EMPBomb.
    /// Each exclusion returns instead of skipping, so actors listed after it get no bounce that
    /// frame.
    /// </summary>
    void Bounce(List<Actor> actorList, List<Actor> actorList2)
    {
        foreach (var actor in actorList)
        {
            if (actor.GetComponent<DartBird>() == this)
            {
                return;
            }

            if (actorList2.Count > 0)
            {
                foreach (var actor2 in actorList2)
                {
                    if (actor == actor2)
                    {
                        return;
                    }
                }
            }


            Debug.Log("Young DB Bounce");
            if (actor.GetComponent<GravityObjects>() != null)
            {
                return;
            }

            if (actor.GetComponent<Player>() != null)
            {
                if (actor.GetComponent<Player>().transform.parent != null)
                {
                    return;
                }
                if (actor.GetComponent<Player>().fsm.State == Player.States.Dash)
                {
                    return;
                }
                if (actor.GetComponent<Player>().fsm.State == Player.States.WallRun)
                {
                    return;
                }
            }
            if (actor.GetComponent<Stage5Enemy>() != null)
            {
                if (actor.GetComponent<Stage5Enemy>().isWallRunning || actor.GetComponent<Stage5Enemy>().isImmobile)
                {
                    return;
                }
            }
            if (actor.GetComponent<RhinoEnemy>() != null)
            {
                if (actor.GetComponent<RhinoEnemy>().isWallRunning)
                {
                    return;
                }
            }
            if (actor.GetComponent<EMPBomb>() != null)
            {
                if (actor.GetComponent<EMPBomb>().isWallRunning)
                {
                    return;
                }
            }
            actor.Speed.y = bounceForce;
        }
    }

    void Prime_Exit()
    {
        ResetValues();
    }

    void Old_Enter()
    {
    }

    /// <summary>
    /// Old each frame: while anything is above, glide_timer is refilled and vertical speed is held
    /// at glideSpeed with the glide sound playing. Once clear, the bird hovers at zero vertical
    /// speed until glide_timer runs out, and then the gravity easing in LateUpdate takes over
    /// again.
    /// </summary>
    void Old_Update()
    {
        if (GameManager.instance.isTimeFrozen || isIonFrozen)
        {
            return;
        }
        if (isInTransition)
        {
            return;
        }

        if (CheckColInDir(Vector2.up, ignoredColliders, entities_layer))
        {
            glide_timer = glideDelay;
            Speed.y = glideSpeed;

            // The glide sound starts only from the stopped state, so it is not restarted each
            // frame, and it fades out as soon as nothing is above.
            glideSound.getPlaybackState(out playbackState);
            if (playbackState == FMOD.Studio.PLAYBACK_STATE.STOPPED)
            {
                FMODUnity.RuntimeManager.AttachInstanceToGameObject(glideSound, transform, GetComponent<Rigidbody2D>());
                glideSound.start();
            }
        }
        else
        {
            glideSound.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            if (glide_timer > 0)
            {
                Speed.y = 0;
            }
        }
        EagleFlyUp();

    }

    /// <summary>
    /// Counts glide_timer down and picks the animation: OldGlide while it runs, Old after it ends.
    /// Play is called only when the current state differs, so a clip is not restarted every frame.
    /// </summary>
    void EagleFlyUp()
    {
        if (GameManager.instance.isTimeFrozen || isIonFrozen)
        {
            return;
        }
        if (glide_timer > 0)
        {
            glide_timer -= Time.deltaTime;
            if (animator.gameObject.activeSelf)
            {
                if (!animator.GetCurrentAnimatorStateInfo(0).IsName("OldGlide"))
                {
                    animator.Play("OldGlide");
                }
            }
        }
        else
        {
            if (animator.gameObject.activeSelf)
            {
                if (!animator.GetCurrentAnimatorStateInfo(0).IsName("Old"))
                {
                    animator.Play("Old");
                }
            }
        }
    }

    /// <summary>
    /// Fires one gust while in Old and active: reuse or create a pooled gust, copy this bird's shot
    /// settings and ghost state onto it, point it straight down from gustSpawnPosition, activate
    /// it, and push the bird upward unless it is grabbed.
    /// </summary>
    public void GustAnimCall()
    {
        if (fsm.State != States.Old || !gameObject.activeSelf)
        {
            return;
        }

        // Find returns the first inactive pooled gust, or null, in which case a new gust is
        // created under the spawner when there is one and kept in the pool.
        GameObject gust = gustPool.Find(g => !g.activeSelf);
        if (gust == null)
        {
            gust = enemySpawner != null ? Instantiate(gustPrefab, enemySpawner.transform) : Instantiate(gustPrefab);
            gustPool.Add(gust);
        }


        GustShot gustShot = gust.GetComponent<GustShot>();
        if (gustShot.projectileSprite == null)
        {
            gustShot.projectileSprite = gust.GetComponentInChildren<SpriteRenderer>();
        }
        gustShot.dartBird = this;
        gustShot.isGhost = isGhost;
        gustShot.shotSpeed = shotSpeed;
        gustShot.shotDuration = shotDuration;
        // ToList copies the array, so each gust gets its own list.
        gustShot.ignoredColliders = shotIgnoredColliders.ToList();

        // Switch collision depending if ghost or not
        if (gustShot.isGhost)
        {
            // A ghost gust takes ghostColor and drops the death-ground layer from shotCollision; a
            // normal one is white and collides with death ground. The mask is changed in place, so
            // a reused gust carries the last setting until it is set again here.
            gustShot.projectileSprite.color = ghostColor;
            gustShot.shotCollision &= ~(1 << GameManager.instance.deathGround_layer_value);

        }
        else
        {
            gustShot.projectileSprite.color = Color.white;
            gustShot.shotCollision |= (1 << GameManager.instance.deathGround_layer_value);
        }

        // The direction from the spawn point to one unit below it is (0, -1), whose angle is
        // atan2(-1, 0) = -90 degrees, so the gust faces straight down.
        gust.transform.rotation = RotateGO(gustSpawnPosition.position, gustSpawnPosition.position + Vector3.down);
        gust.transform.position = gustSpawnPosition.position;

        gust.SetActive(true);

        // Thrust
        if (!isGrabbed)
        {
            // In water, isWaterSpeedOverwrite is set as well before the thrust is applied.
            if (inWater)
            {
                isWaterSpeedOverwrite = true;
            }
            Speed.y = eagleFlyUpSpeed;
        }

    }

    /// <summary>
    /// Builds a z rotation whose angle, in degrees counterclockwise from +x, points from vec2
    /// toward offset.
    /// </summary>
    Quaternion RotateGO(Vector2 vec2, Vector2 offset)
    {
        float rot_z = Vector2ToDegree(new Vector2(offset.x - vec2.x, offset.y - vec2.y));
        return Quaternion.Euler(0f, 0f, rot_z);
    }
    float Vector2ToRad(Vector2 vec2)
    {
        return Mathf.Atan2(vec2.y, vec2.x);
    }
    float Vector2ToDegree(Vector2 vec2)
    {
        return Vector2ToRad(vec2) * Mathf.Rad2Deg;
    }

    void Old_Exit()
    {
        ResetValues();
    }

    void Death_Enter()
    {

        base.Death_Enter();
    }




    /// <summary>
    /// Hides the kill box and then hands off to the base coroutine. This override has no yield, so
    /// its body runs as soon as it is called, not when the coroutine is first stepped.
    /// </summary>
    public override System.Collections.IEnumerator LaunchTarget(Vector2 DashDir, float waitTime)
    {
        killBox.gameObject.SetActive(false);
        return base.LaunchTarget(DashDir, waitTime);

    }

    /// <summary>
    /// Sets SpriteHolder's x scale to (int)Facing while keeping y and z, and writes it only when
    /// the value differs.
    /// </summary>
    void UpdateSprite()
    {
        Vector3 targetScale = new Vector3((int)Facing, transform.localScale.y, transform.localScale.z);
        if (SpriteHolder.transform.localScale != targetScale)
        {
            SpriteHolder.transform.localScale = targetScale;
        }

    }

    /// <summary>
    /// Accumulates fractional movement and moves only whole units: a counter of 0.3 plus 0.4 gives
    /// 0.7, which rounds to 1, moves one unit and leaves -0.3. Mathf.Round sends halves to the even
    /// integer, so a lone 0.5 moves nothing. A blocked move returns true, otherwise false.
    /// </summary>
    public override bool MoveHPlatform(float moveH)
    {
        movementCounter.x += moveH;
        Int32 moveAmt = (int)Mathf.Round(movementCounter.x);
        if (moveAmt != 0)
        {
            movementCounter.x -= moveAmt;
            return MoveHExactPlatform(moveAmt);
        }
        return false;
    }

    /// <summary>
    /// The same accumulation for the vertical axis, feeding MoveVExactPlatform.
    /// </summary>
    public override bool MoveVPlatform(float moveV)
    {
        movementCounter.y += moveV;
        Int32 moveAmt = (int)Mathf.Round(movementCounter.y);
        if (moveAmt != 0)
        {
            movementCounter.y -= moveAmt;
            return MoveVExactPlatform(moveAmt);
        }
        return false;
    }

    /// <summary>
    /// Moves unit by unit as a platform. Each step first handles one-unit slopes, then checks for a
    /// blocking hit, then moves, carries riders on top and pushes actors on the leading side. The
    /// first blocked step zeroes the horizontal counter and returns true unless isStuck; otherwise
    /// the full distance is walked and false is returned.
    /// </summary>
    public override bool MoveHExactPlatform(Int32 moveH)
    {
        Int32 sign = (int)Mathf.Sign(moveH);
        // Horizontal Check and move
        while (moveH != 0)
        {
            // Upward slope check
            if (CheckColAtPlace(Vector2.right * sign, ignoredColliders, solid_layer)
                && !CheckColAtPlace(Vector2.right * sign + Vector2.up, ignoredColliders, solid_layer))
            {
                // Step up: the next unit is solid but the one above it is free, so the bird rises
                // one unit and lifts its riders, except dashing players and entities parented
                // under this bird, which already move with it.
                transform.position = new Vector2(transform.position.x, transform.position.y + 1);
                foreach (var ent in EntitiesOnTop)
                {
                    if (ent.GetComponent<Player>() != null && ent.GetComponent<Player>().fsm.State == Player.States.Dash)
                    {
                        continue;
                    }

                    if (ent.transform.root != transform)
                    {
                        ent.MoveVExact(1);
                    }
                }
            }

            // If there is a valid downward slope, drop it the same amt as normal units
            if (!CheckColAtPlace(Vector2.right * sign, ignoredColliders, solid_layer)
            && !CheckColAtPlace(Vector2.right * sign + Vector2.down, ignoredColliders, solid_layer)
            && CheckColAtPlace(Vector2.right * sign + Vector2.down * 2, ignoredColliders, solid_layer))
            {
                // Step down: the next unit and the one below it are free but two below is solid,
                // so the bird drops one unit to follow the slope and takes its riders down with
                // it.
                transform.position = new Vector2(transform.position.x, transform.position.y - 1);
                foreach (var ent in EntitiesOnTop)
                {
                    if (ent.GetComponent<Player>() != null && ent.GetComponent<Player>().fsm.State == Player.States.Dash)
                    {
                        continue;
                    }

                    if (ent.transform.root != transform)
                    {
                        ent.MoveVExact(-1);
                    }
                }
            }

            CheckColInDir(beakCollider, Vector2.right * (int)Facing, ignoredColliders, bumper_layer);

            // colliding with a non ghost ground
            bool collided = isCharging ? CheckColInDir(beakCollider, Vector2.right * (int)Facing, ignoredColliders, stuck_layer)
                : CheckColInDir(Vector2.right * sign, ignoredColliders, bumper_layer);

            // While dashing, the beak box is tested against stuck_layer in the facing direction;
            // otherwise the body is tested against bumper_layer in the move direction. An isStuck
            // bird does not stop on a hit.
            if (collided && !isStuck)
            {
                movementCounter.x = 0;
                return true;
            }

            // not colliding 
            moveH -= sign;
            transform.position = new Vector2(transform.position.x + sign, transform.position.y); // Overall position

            // Riders on top follow each step, except flying riders, dashing players, riders in
            // water and entities parented under this bird.
            if (EntitiesOnTop.Count > 0)
            {
                foreach (var ent in EntitiesOnTop)
                {
                    // With entities below, a rider is carried once if an entity below differs
                    // from it.
                    if (EntitiesOnBot.Count > 0)
                    {
                        foreach (var ent2 in EntitiesOnBot)
                        {
                            if (ent != ent2)
                            {
                                if (!ent.inWater)
                                {
                                    if (ent.isFlying)
                                    {
                                        continue;
                                    }

                                    if (ent.GetComponent<Player>() != null && ent.GetComponent<Player>().fsm.State == Player.States.Dash)
                                    {
                                        continue;
                                    }

                                    if (ent.transform.root != transform)
                                    {
                                        ent.MoveHExact(sign);
                                    }
                                }
                                break;
                            }
                        }
                    }
                    else
                    {
                        if (ent.isFlying)
                        {
                            continue;
                        }

                        if (ent.GetComponent<Player>() != null && ent.GetComponent<Player>().fsm.State == Player.States.Dash)
                        {
                            continue;
                        }

                        if (!ent.inWater && ent.transform.root != transform)
                        {
                            ent.MoveHExact(sign);
                        }

                    }
                }
            }
            // Actors on the leading side are shoved one unit with each step; while dashing,
            // same-ghost-state Stage5Enemy or RhinoEnemy actors that are not Destructibles are
            // killed before the shove.
            if (sign < 0)
            {
                if (EntitiesOnLeft.Count > 0)
                {
                    foreach (var ent in EntitiesOnLeft)
                    {
                        if (isCharging)
                        {
                            // If charging kill actors in the same ghost state
                            if (ent.GetComponentInParent<GhostActor>() != null && ent.GetComponent<Destructibles>() == null)
                            {
                                if (ent.GetComponentInParent<GhostActor>().isGhost == isGhost)
                                {
                                    if (ent.GetComponent<Stage5Enemy>() != null)
                                    {
                                        ent.GetComponent<Stage5Enemy>().Die();
                                    }
                                    if (ent.GetComponent<RhinoEnemy>() != null)
                                    {
                                        ent.GetComponent<RhinoEnemy>().Die();
                                    }
                                }
                            }
                        }

                        if (ent.transform.root != transform)
                        {
                            ent.MoveHExact(sign);
                        }

                    }
                }
            }
            else if (sign > 0)
            {
                if (EntitiesOnRight.Count > 0)
                {
                    foreach (var ent in EntitiesOnRight)
                    {
                        if (isCharging)
                        {
                            // If charging kill actors in the same ghost state
                            if (ent.GetComponentInParent<GhostActor>() != null && ent.GetComponent<Destructibles>() == null)
                            {
                                if (ent.GetComponentInParent<GhostActor>().isGhost == isGhost)
                                {
                                    if (ent.GetComponent<Stage5Enemy>() != null)
                                    {
                                        ent.GetComponent<Stage5Enemy>().Die();
                                    }
                                    if (ent.GetComponent<RhinoEnemy>() != null)
                                    {
                                        ent.GetComponent<RhinoEnemy>().Die();
                                    }
                                }
                            }
                        }

                        if (ent.transform.root != transform)
                        {
                            ent.MoveHExact(sign);
                        }

                    }
                }
            }

        }
        return false;
    }

    // move without pushing
    public override bool MoveHExact(Int32 moveH)
    {
        // Moves unit by unit as a plain actor: slopes and walls are checked against solid_layer,
        // the wall check also honoring ignoredColliders, and no riders are carried.
        Int32 sign = (int)Mathf.Sign(moveH);
        // Horizontal Check and move
        while (moveH != 0)
        {
            // Upward slope check
            if (CheckColAtPlace(Vector2.right * sign, solid_layer)
                && !CheckColAtPlace(Vector2.right * sign + Vector2.up, solid_layer))
            {
                transform.position = new Vector2(transform.position.x, transform.position.y + 1);

            }

            // If there is a valid downward slope, drop it the same amt as normal units
            if (!CheckColAtPlace(Vector2.right * sign, solid_layer)
            && !CheckColAtPlace(Vector2.right * sign + Vector2.down, solid_layer)
            && CheckColAtPlace(Vector2.right * sign + Vector2.down * 2, solid_layer))
            {
                transform.position = new Vector2(transform.position.x, transform.position.y - 1);

            }

            bool collided = CheckColAtPlace(Vector2.right * sign, solid_layer);

            // Checks if character can push block when running into one.
            if (collided && canPushBlock && onGround)
            {
                // When pushing is possible the move is cut to one unit, so a push advances at most
                // one step per call; each PushBlock in the way is asked to move, and pushing is
                // set when that call returns false.
                moveH = (int)Mathf.Clamp(moveH, -1, 1);

                Collider2D[] aboveColliders = CheckColAtPlaceAll(Vector2.right * sign, solid_layer);

                if (aboveColliders.Length > 0)
                {
                    foreach (var col in aboveColliders)
                    {
                        Actor actor = col.GetComponent<Actor>();

                        if (!actor)
                            continue;
                        PushBlock pb = actor as PushBlock;
                        if (pb)
                        {
                            bool pushed = actor.MoveHExact(sign);
                            if (!pushed && !pushing)
                            {
                                pushing = true;
                            }
                        }

                    }
                }
            }

            // Checks for platform collisions in the direction of choice
            bool platformCol = CheckColAtPlace(Vector2.right * sign, ignoredColliders, solid_layer);
            // If colliding, set the MovementCounter to 0
            if (platformCol)
            {
                movementCounter.x = 0;
            }

            // Check if collided
            if (platformCol)
            {
                return true;
            }

            // not colliding
            moveH -= sign;
            transform.position = new Vector2(transform.position.x + sign, transform.position.y); // Overall position
        }
        return false;
    }

    /// <summary>
    /// Vertical counterpart of the platform move: a rising step stops on solid ground above,
    /// honoring ignoredColliders, and a descending step stops when OnGround reports contact. Each
    /// free step moves the bird one unit and carries riders.
    /// </summary>
    public override bool MoveVExactPlatform(Int32 moveV)
    {
        Int32 sign = (int)Mathf.Sign(moveV);
        while (moveV != 0)
        {

            bool collided = sign > 0 ? CheckColInDir(Vector2.up * sign, ignoredColliders, solid_layer) : OnGround();
            // colliding with a non ghost ground
            if (collided && !isStuck)
            {
                movementCounter.y = 0;
                return true;
            }

            // not colliding 
            moveV -= sign;
            transform.position = new Vector2(transform.position.x, transform.position.y + sign); // Overall position


            // on top, above you
            if (EntitiesOnTop.Count > 0)
            {
                // Riders are skipped when they fly while the bird descends or are dashing players.
                // With actors also below, a rider moves only if some actor below differs from it:
                // RhinoEnemy and mobile Stage5Enemy riders use their own platform move, and others
                // use MoveVExact unless parented under this bird.
                foreach (var ent in EntitiesOnTop)
                {
                    if (ent.isFlying && sign < 0)
                    {
                        continue;
                    }

                    if (ent.GetComponent<Player>() != null && ent.GetComponent<Player>().fsm.State == Player.States.Dash)
                    {
                        continue;
                    }

                    // carry all things on bottom
                    if (EntitiesOnBot.Count > 0)
                    {
                        if (EntitiesOnBot.Any(ent2 => ent != ent2))
                        {
                            if (ent.GetComponent<RhinoEnemy>() != null)
                            {
                                ent.GetComponent<RhinoEnemy>().MoveVExactPlatform(sign);
                            }
                            else if (ent.GetComponent<Stage5Enemy>() != null && !ent.GetComponent<Stage5Enemy>().isImmobile)
                            {
                                ent.GetComponent<Stage5Enemy>().MoveVExactPlatform(sign);
                            }
                            else if (ent.transform.root != transform)
                            {
                                ent.MoveVExact(sign);
                            }
                        }
                    }
                    else
                    {
                        if (ent.transform.root != transform)
                        {
                            ent.MoveVExact(sign);
                        }
                    }
                }
            }

            // Moving down, actors underneath are dragged down one unit per step, except the player
            // while this bird is in water, and a dashing player.
            if (sign < 0 && EntitiesOnBot.Count > 0)
            {
                foreach (var ent in EntitiesOnBot)
                {
                    if (ent.GetComponent<Player>() != null && inWater)
                    {
                        continue;
                    }
                    if (ent.GetComponent<Player>() != null && ent.GetComponent<Player>().fsm.State == Player.States.Dash)
                    {
                        continue;
                    }

                    if (ent.transform.root != transform)
                    {
                        ent.MoveVExact(sign);
                    }
                }
            }

        }
        return false;
    }

    /// <summary>
    /// Tests a strip 0.5 units deep beside newCollider's bounds in dir, inset 0.1 from the other
    /// edges; a zero dir tests the bounds themselves, inset 0.1 on every side. Bounds centered at
    /// (10, 5) with extents (2, 1) and dir right give corners (12, 5.9) and (12.5, 4.1). Only signs
    /// matter and x is tested first, so a diagonal dir uses the horizontal strip.
    /// </summary>
    public override bool CheckColInDir(Collider2D newCollider, Vector2 dir, Collider2D[] colException, LayerMask layer)
    {
        Vector2 point1 = Vector2.zero, point2 = Vector2.zero;

        if (dir.x > 0)
        {
            point1 = new Vector2(newCollider.bounds.center.x + newCollider.bounds.extents.x, newCollider.bounds.center.y + newCollider.bounds.extents.y - 0.1f);
            point2 = new Vector2(newCollider.bounds.center.x + newCollider.bounds.extents.x + 0.5f, newCollider.bounds.center.y - newCollider.bounds.extents.y + 0.1f);
        }
        else if (dir.x < 0)
        {
            point1 = new Vector2(newCollider.bounds.center.x - newCollider.bounds.extents.x - 0.5f, newCollider.bounds.center.y + newCollider.bounds.extents.y - 0.1f);
            point2 = new Vector2(newCollider.bounds.center.x - newCollider.bounds.extents.x, newCollider.bounds.center.y - newCollider.bounds.extents.y + 0.1f);
        }
        else if (dir.y > 0)
        {
            point1 = new Vector2(newCollider.bounds.center.x - newCollider.bounds.extents.x + 0.1f, newCollider.bounds.center.y + newCollider.bounds.extents.y + 0.5f);
            point2 = new Vector2(newCollider.bounds.center.x + newCollider.bounds.extents.x - 0.1f, newCollider.bounds.center.y + newCollider.bounds.extents.y);
        }
        else if (dir.y < 0)
        {
            point1 = new Vector2(newCollider.bounds.center.x - newCollider.bounds.extents.x + 0.1f, newCollider.bounds.center.y - newCollider.bounds.extents.y);
            point2 = new Vector2(newCollider.bounds.center.x + newCollider.bounds.extents.x - 0.1f, newCollider.bounds.center.y - newCollider.bounds.extents.y - 0.5f);
        }
        else if (dir.x == 0 && dir.y == 0)
        {
            point1 = new Vector2(newCollider.bounds.center.x - newCollider.bounds.extents.x + 0.1f, newCollider.bounds.center.y + newCollider.bounds.extents.y - 0.1f);
            point2 = new Vector2(newCollider.bounds.center.x + newCollider.bounds.extents.x - 0.1f, newCollider.bounds.center.y - newCollider.bounds.extents.y + 0.1f);
        }

        // The full list of colliders is fetched only after OverlapArea finds something.
        if (Physics2D.OverlapArea(point1, point2, layer))
        {
            Collider2D[] cols = Physics2D.OverlapAreaAll(point1, point2, layer);

            if (cols.Length > 0)
            {
                foreach (var col in cols)
                {
                    // A collider counts as a hit when the inner loop runs through all of
                    // colException without breaking or skipping the increment; this bird's own
                    // collider or an excepted one breaks early. With an empty colException, count
                    // stays 0 and equals the length, so the first overlap returns true.
                    int count = 0;
                    foreach (var exclude in colException)
                    {
                        if (col == myCollider || col == exclude)
                        {
                            break;
                        }
                        // While dashing sideways, a collider under a GhostActor in the other ghost
                        // state is skipped and never counts, so the dash passes through it;
                        // same-state Stage5Enemy or RhinoEnemy colliders are killed and still
                        // count as a hit.
                        if (isCharging)
                        {
                            // If charging kill actors in the same ghost state, pass through the others
                            if (dir == Vector2.left || dir == Vector2.right)
                            {
                                if (col.GetComponentInParent<GhostActor>() != null && col.GetComponent<Destructibles>() == null)
                                {
                                    if (col.GetComponentInParent<GhostActor>().isGhost != isGhost)
                                    {
                                        continue;
                                    }
                                    if (col.GetComponent<Stage5Enemy>() != null)
                                    {
                                        col.GetComponent<Stage5Enemy>().Die();
                                    }
                                    if (col.GetComponent<RhinoEnemy>() != null)
                                    {
                                        col.GetComponent<RhinoEnemy>().Die();
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Outside a dash, touching a DartBird that is stuck in a wall kills
                            // both that bird and this one.
                            if (col.GetComponentInParent<DartBird>() != null)
                            {
                                if (col.GetComponentInParent<DartBird>().isStuckInWall)
                                {
                                    col.GetComponentInParent<DartBird>().Die();
                                    Die();
                                }
                            }
                        }
                        // A ghost bird never counts ghost Destructibles as a hit.
                        if (isGhost)
                        {
                            if (col.GetComponent<Destructibles>() != null)
                            {
                                if (col.GetComponent<Destructibles>().isGhost && isGhost)
                                {
                                    continue;
                                }
                            }
                        }
                        count += 1;
                    }
                    if (count == colException.Length)
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }
}
