/*
 * Runs an aging enemy through Infant, Young, Prime and Old forms: the young form hovers and flips
 * to bounce and deflect what touches its shield, the prime form bashes actors sideways and
 * reflects projectiles, and the old form throws one pooled shield at a nearby player. Methods
 * named State_Enter, State_Update and State_Exit hold each form's behavior. LateUpdate runs the
 * shared physics: it refreshes the actor lists around the body, sets speed, then moves one unit at
 * a time, carrying riders and pushed actors. Time freeze and ion freeze pause the idle sounds, the
 * animator and movement.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using DG.Tweening;
using FMODUnity;

/// <summary>
/// The Rigidbody2D is handed to FMOD whenever an idle sound is attached to this object, and the
/// body collider is fetched in Awake as originalCollider.
/// </summary>
[RequireComponent(typeof(Rigidbody2D))]
[RequireComponent(typeof(BoxCollider2D))]
public class Antibody : Stage5Enemy
{
    /// <summary>
    /// Mask for the Old form's overlap test that looks for a player inside the attack box before a
    /// throw.
    /// </summary>
    [Header("Antibody Properties")]
    [SerializeField]
    LayerMask playerLayer;
    /// <summary>
    /// Overwritten in Awake with this object's own Collider2D, so any inspector value is discarded;
    /// LateUpdate puts myCollider back to it in every state except Young.
    /// </summary>
    [SerializeField]
    Collider2D originalCollider;

    /// <summary>
    /// Collider that Young_Update makes current as myCollider; when left empty, Awake falls back to
    /// whatever myCollider holds at that point.
    /// </summary>
    [SerializeField]
    Collider2D youngCollider;

    /// <summary>
    /// Horizontal speed that ShieldBash gives a hit actor, positive when this enemy faces right and
    /// negative when it faces left; vertical speed is zeroed at the same time.
    /// </summary>
    [Header("Antibody Prime Properties")]
    [SerializeField]
    int bashForce = 300;
    /// <summary>
    /// Speed handed to the thrown shield only when LaunchShieldAnimCall releases it; until then the
    /// shield is held with speed 0.
    /// </summary>
    [SerializeField]
    float throwSpeed = 50f;

    /// <summary>
    /// Vertical speed given by both Bounce overloads, and by YoungShieldBash for a grounded
    /// EMPBomb; it is negated while upside down, so a bounced actor is sent away from the shield's
    /// open side.
    /// </summary>
    [Header("Antibody Young Properties")]
    [SerializeField]
    int bounceForce = 300;
    /// <summary>
    /// Vertical speed that YoungShieldBash gives most actors, negated while upside down in the same
    /// way as bounceForce.
    /// </summary>
    [SerializeField]
    int youngBashForce = 300;
    /// <summary>
    /// Duration of one RotateBody flip: each frame adds Time.deltaTime / secondsToRotate to the
    /// blend, so with 1 and a 0.02 s frame the turn needs about 50 frames.
    /// </summary>
    [SerializeField]
    float secondsToRotate = 1f;

    /// <summary>
    /// Shown and hidden together with youngShieldCol2D; it is active only while Young and time is
    /// running.
    /// </summary>
    [Header("Shield")]
    [SerializeField]
    public GameObject youngShieldRange;
    /// <summary>
    /// Enabled every running Prime frame and hidden under ion freeze; every use is null-checked, so
    /// it may be left empty.
    /// </summary>
    [SerializeField]
    public GameObject primeShieldRange;


    /// <summary>
    /// Orientation the body takes on enable and again on each Young_Enter.
    /// </summary>
    [SerializeField]
    bool isDefaultUpsideDown;
    /// <summary>
    /// Current orientation. Each bounce toggles it; it picks the sign of bounce and bash speeds,
    /// which side of the shield is tested, and the target angle of the next flip.
    /// </summary>
    [SerializeField]
    bool isUpsideDown;
    /// <summary>
    /// Handle of the running RotateBody coroutine. While it is set, new bounces and StuckFix are
    /// skipped; RotateBody clears it when done and each state Enter stops it.
    /// </summary>
    [SerializeField]
    IEnumerator rotateBodyIenum;

    /// <summary>
    /// Shield collider of the Young form; defaults to myCollider in Awake, is put on the one-way
    /// layer while active, and is the collider used for the top and upside-down bottom actor
    /// checks.
    /// </summary>
    [SerializeField]
    Collider2D youngShieldCol2D;
    /// <summary>
    /// Kept in step with this enemy's isGhost on enable and after entering or leaving ghost mode.
    /// </summary>
    [SerializeField]
    EnemyMovingPlatform primeShieldCol2D;

    /// <summary>
    /// Instantiated once, on the first throw; the same instance is then reused.
    /// </summary>
    [Header("Antibody Throw Shield Variable")]
    [SerializeField]
    GameObject throwShieldPrefab;
    /// <summary>
    /// Single reused shield instance. While it is active a shield is out: ThrowingShield holds
    /// throwTimer at throwCD and ThrowShieldAnimCall refuses a second throw.
    /// </summary>
    [SerializeField]
    GameObject throwShieldPool;
    /// <summary>
    /// Cached AntibodyShieldThrow of throwShieldPool, fetched on the first throw.
    /// </summary>
    [SerializeField]
    AntibodyShieldThrow antibodyShieldThrow;

    /// <summary>
    /// Point where the shield is placed while it is held before launch.
    /// </summary>
    [Header("Antibody Old Properties")]
    [SerializeField]
    Transform throwOrigin;
    /// <summary>
    /// Time a grounded Old enemy must keep a same-ghost player in range before its first throw; the
    /// timer is set back to this whenever the range test fails.
    /// </summary>
    [SerializeField]
    float throwDelay;
    /// <summary>
    /// Countdown reduced by Time.deltaTime in ThrowingShield; a throw starts once it is at or below
    /// zero.
    /// </summary>
    [SerializeField]
    float throwTimer;
    /// <summary>
    /// Wait set after each throw starts and held for as long as the shield object stays active, so
    /// the next throw comes throwCD of in-range time after the shield goes.
    /// </summary>
    [SerializeField]
    float throwCD;
    /// <summary>
    /// Copied to the shield's projectileDuration on each throw.
    /// </summary>
    [SerializeField]
    float throwDuration;

    /// <summary>
    /// Offset from this transform's position to the center of the Old attack box.
    /// </summary>
    [Header("Collider Range")]
    [SerializeField]
    Vector2 colliderOffset;
    /// <summary>
    /// Full width and height of the Old attack box. Example: position (100, 50), colliderOffset (0,
    /// 8) and range (64, 16) give corners (68, 50) and (132, 66).
    /// </summary>
    [SerializeField]
    Vector2 oldAttackRange;

    /// <summary>
    /// Optional; when set, each prime bash emits it at shieldBashParticleTransform, scaled like
    /// this body and tinted for ghost mode.
    /// </summary>
    [Header("Particles")]
    [SerializeField]
    GameObject shieldBashParticle;
    [SerializeField]
    Transform shieldBashParticleTransform;

    /// <summary>
    /// Each event path below becomes one FMOD instance in Awake; the matching state Update starts
    /// it whenever it reports STOPPED.
    /// </summary>
    [Header("Sound Properties")]
    [EventRef]
    public string infantIdleEventPath;
    [SerializeField]
    FMOD.Studio.EventInstance infantIdleSound;
    [EventRef]
    public string youngIdleEventPath;
    [SerializeField]
    FMOD.Studio.EventInstance youngIdleSound;
    [EventRef]
    public string primeShieldIdleEventPath;
    [SerializeField]
    FMOD.Studio.EventInstance primeShieldIdleIdleSound;
    /// <summary>
    /// Scratch value filled by getPlaybackState in the Infant, Young and Prime updates.
    /// </summary>
    FMOD.Studio.PLAYBACK_STATE playbackState;

    /// <summary>
    /// The four lists are refreshed in each unfrozen LateUpdate; while frozen they keep the last
    /// values.
    /// </summary>
    [Header("Entity Check")]
    [SerializeField]
    public List<Actor> EntitiesOnBot = new List<Actor>();
    [SerializeField]
    public List<Actor> EntitiesOnRight = new List<Actor>();
    [SerializeField]
    public List<Actor> EntitiesOnLeft = new List<Actor>();
    /// <summary>
    /// Actors overlapping the body itself, found with a zero direction.
    /// </summary>
    [SerializeField]
    public List<Actor> EntitiesInside = new List<Actor>();

    /// <summary>
    /// base.Awake runs first, so the fallbacks below read myCollider as it stands after the base
    /// setup.
    /// </summary>
    void Awake()
    {
        base.Awake();

        if (youngShieldCol2D == null)
        {
            youngShieldCol2D = myCollider;
        }
        if (youngCollider == null)
        {
            youngCollider = myCollider;
        }

        originalCollider = GetComponent<Collider2D>();

        // Instances are created once here and reused across enables; OnDisable stops them and
        // OnDestroy releases them.
        infantIdleSound = RuntimeManager.CreateInstance(infantIdleEventPath);
        youngIdleSound = RuntimeManager.CreateInstance(youngIdleEventPath);
        primeShieldIdleIdleSound = RuntimeManager.CreateInstance(primeShieldIdleEventPath);
    }

    void Start()
    {
        base.Start();
    }

    /// <summary>
    /// Waits one frame before checking the state, so the 180 degree turn only applies if the enemy
    /// is in Young by then.
    /// </summary>
    IEnumerator StartUpsideDown()
    {
        yield return null;

        if (fsm.State == States.Young)
        {
            transform.rotation = Quaternion.Euler(new Vector3(0, 0, 180));
        }
    }

    /// <summary>
    /// Unity stops an object's coroutines when it is disabled, so a stale rotateBodyIenum would
    /// otherwise block bouncing and StuckFix after re-enabling.
    /// </summary>
    new void OnEnable()
    {
        base.OnEnable();

        rotateBodyIenum = null;

        // Upside-down rotation is deferred to StartUpsideDown, while the upright case is applied
        // at once.
        if (isDefaultUpsideDown)
        {
            isUpsideDown = true;

            StartCoroutine(StartUpsideDown());
        }
        else
        {
            isUpsideDown = false;
            transform.rotation = Quaternion.Euler(Vector3.zero);
        }

        primeShieldCol2D.isGhost = isGhost;
    }

    /// <summary>
    /// When this enemy dies while Old and holds an unlaunched shield, the shield is disabled before
    /// the base teardown; a launched shield has been unparented and keeps flying.
    /// </summary>
    new void OnDisable()
    {
        if (isDead)
        {
            if (throwShieldPool != null && fsm.State == Stage5Enemy.States.Old &&
                !throwShieldPool.GetComponent<AntibodyShieldThrow>().isLaunched)
            {
                throwShieldPool.GetComponent<AntibodyShieldThrow>().DisableSelf();
            }
        }

        base.OnDisable();

        // Stopped at once rather than faded, since nothing plays from a disabled enemy; the state
        // Exit methods use a fade-out instead.
        infantIdleSound.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        youngIdleSound.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        primeShieldIdleIdleSound.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
    }

    /// <summary>
    /// Frees the three instances made in Awake.
    /// </summary>
    void OnDestroy()
    {
        infantIdleSound.release();
        youngIdleSound.release();
        primeShieldIdleIdleSound.release();
    }

    /// <summary>
    /// Pauses and resumes idle sounds only on the edge of a freeze, using wasTimeFrozen, so the
    /// setPaused calls run once per freeze rather than every frame.
    /// </summary>
    new void Update()
    {
        base.Update();

        if (GameManager.instance.isTimeFrozen || isIonFrozen)
        {
            if (!wasTimeFrozen)
            {
                wasTimeFrozen = true;

                infantIdleSound.setPaused(true);
                youngIdleSound.setPaused(true);
                primeShieldIdleIdleSound.setPaused(true);
            }
        }
        else
        {
            if (wasTimeFrozen)
            {
                wasTimeFrozen = false;

                // Only instances that report paused are resumed; out names a fresh isPaused here
                // and the later calls reuse it.
                infantIdleSound.getPaused(out bool isPaused);
                if (isPaused)
                {
                    infantIdleSound.setPaused(false);
                }

                youngIdleSound.getPaused(out isPaused);
                if (isPaused)
                {
                    youngIdleSound.setPaused(false);
                }

                primeShieldIdleIdleSound.getPaused(out isPaused);
                if (isPaused)
                {
                    primeShieldIdleIdleSound.setPaused(false);
                }
            }
        }
    }

    /// <summary>
    /// Holds the shared per-frame physics. After death it returns before any movement, so
    /// UpdateSprite is also skipped from then on.
    /// </summary>
    new void LateUpdate()
    {
        base.LateUpdate();

        if (ageStage == FiveStageAger.AgeStage.Death)
        {
            return;
        }

        // Young swaps myCollider to youngCollider in Young_Update, so every other state restores
        // the body collider here.
        if (fsm.State != States.Young)
        {
            if (myCollider != originalCollider)
            {
                myCollider = originalCollider;
            }
        }

        // Under time freeze or ion freeze none of the checks or movement below run, and the
        // animator speed is set to 0 instead.
        if (!GameManager.instance.isTimeFrozen && !isIonFrozen)
        {
            // Upright, the bottom is checked with the body collider; upside down the shield faces
            // downward, so its collider is used instead.
            if (!isUpsideDown)
            {
                EntitiesOnBot = GetEntitiesOnDir(Vector2.down, entities_layer);
            }
            else
            {
                EntitiesOnBot = GetEntitiesOnDir(youngShieldCol2D, Vector2.down, entities_layer);
            }


            // The top is always checked with the shield collider, whichever way the body faces.
            EntitiesOnTop = GetEntitiesOnDir(youngShieldCol2D, Vector2.up, entities_layer);

            EntitiesOnLeft = GetEntitiesOnDir(Vector2.left, entities_layer);
            EntitiesOnRight = GetEntitiesOnDir(Vector2.right, entities_layer);

            EntitiesInside = GetEntitiesOnDir(Vector2.zero, entities_layer);

            // Ends a Young launch: when vertical speed has reached 0 the position is snapped to
            // whole units, e.g. (10.4, 5.6, 0) becomes (10, 6, 0); when still moving vertically
            // outside a portal launch, both speeds are zeroed.
            if (!isGrabbed && !isWallRunning && fsm.State == States.Young)
            {
                if (Speed.y == 0 && !isInLaunch && isLaunching)
                {
                    isLaunching = false;
                    transform.position = new Vector3(Mathf.Round(transform.position.x), Mathf.Round(transform.position.y), Mathf.Round(transform.position.z));
                }

                if (!isInLaunch && isLaunching && Speed.y != 0 && !isPortalLaunch)
                {
                    isLaunching = false;
                    Speed.y = 0;
                    Speed.x = 0;
                }
            }


            // The check is on ageStage, not on fsm.State. Outside the Young stage, gravity pulls
            // toward MaxFall while airborne; in the Young stage vertical speed eases toward 0 by
            // the same step, which keeps it hovering.
            if (ageStage != FiveStageAger.AgeStage.Young)
            {
                if (!onGround)
                {
                    Speed.y = Calc.Approach(Speed.y, MaxFall, Gravity * Time.deltaTime);
                }
            }
            else
            {
                Speed.y = Calc.Approach(Speed.y, 0, Gravity * Time.deltaTime);
            }

            // Horizontal speed is set only when not grabbed. Wall running damps the axis across
            // the wall; launching decays speed; otherwise the stage's walk speed is kept.
            if (!isGrabbed)
            {
                if (!isWallRunning)
                {
                    if (!isLaunching)
                    {
                        // During a throw or bash animation a grounded enemy stands still, while an
                        // airborne one keeps its walk speed.
                        if (animator.GetCurrentAnimatorStateInfo(0).IsName("OldShieldThrow") ||
                            animator.GetCurrentAnimatorStateInfo(0).IsName("PrimeShieldBash"))
                        {
                            if (onGround)
                            {
                                Speed.x = 0;
                            }
                            else
                            {
                                // Walk speed comes from ageSpeed indexed by the stage's enum value
                                // and is signed by Facing. Example: walk 20, facing left, Speed.x
                                // -50 eases toward -20 by RunDecelerate per second; Speed.x 5 is
                                // set to -20 at once.
                                if (Mathf.Abs(Speed.x) > ageSpeed[((int)ageStage)].x)
                                {
                                    Speed.x = Calc.Approach(Speed.x, ((int)Facing) * ageSpeed[((int)ageStage)].x, RunDecelerate * Time.deltaTime);
                                }
                                else
                                {
                                    Speed.x = ((int)Facing) * ageSpeed[((int)ageStage)].x;
                                }
                            }
                        }
                        else
                        {
                            if (Mathf.Abs(Speed.x) > ageSpeed[((int)ageStage)].x)
                            {
                                Speed.x = Calc.Approach(Speed.x, ((int)Facing) * ageSpeed[((int)ageStage)].x, RunDecelerate * Time.deltaTime);
                            }
                            else
                            {
                                Speed.x = ((int)Facing) * ageSpeed[((int)ageStage)].x;
                            }
                        }
                    }
                    else if (!isInLaunch)
                    {
                        // After a launch ends, horizontal speed is zeroed on the first grounded
                        // frame while falling; once grounded or flying it decays by RunReduce, and
                        // the launch flag clears when it reaches 0.
                        if (onGround && !wasOnGround && Speed.y <= 0)
                        {
                            Speed.x = 0;
                        }

                        if (onGround || isFlying)
                        {
                            if (Speed.x == 0)
                            {
                                isLaunching = false;
                            }
                            else
                            {
                                Speed.x = Calc.Approach(Speed.x, 0, RunReduce * Time.deltaTime);
                            }
                        }
                    }
                }
                else
                {
                    // A vertical wall run damps horizontal speed and a horizontal one damps
                    // vertical speed, each by Gravity per second.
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

            // AirMult scales horizontal motion unless this is a grounded non-Young enemy or a
            // bounced one, so a Young enemy moves at AirMult even on the ground; a stuck enemy
            // gets a factor of 0 and does not move.
            var mult = (onGround && fsm.State != Stage5Enemy.States.Young) || isBounced ? 1 : AirMult;
            var autoMult = 1f;
            if (isStuck)
            {
                autoMult = 0;
            }

            // A horizontal hit ends a wall run, a launch while not rising, a throw, a portal
            // launch and a bounce, then turns a walking enemy around.
            bool hasHitH = MoveHPlatform(Speed.x * mult * autoMult * Time.deltaTime);
            if (hasHitH)
            {
                if (isWallRunning)
                {
                    SetWallRun(false);
                    Speed.x = 0;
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

                // Reverses only while the stage has a walk speed, no transition runs and speed is
                // still nonzero, so a launch just zeroed above does not turn the enemy.
                if (ageSpeed[((int)ageStage)].x != 0 && !isInTransition && Speed.x != 0)
                {
                    Speed.x *= -1;
                }

                // A player riding on top, and not in water, has its Facing flipped along with the
                // turn.
                if (EntitiesOnTop.Count > 0)
                {
                    foreach (var actor in EntitiesOnTop)
                    {
                        if (!actor.inWater)
                        {
                            if (actor == GameManager.instance.player)
                            {
                                GameManager.instance.player.Facing = (Facings)(((int)GameManager.instance.player.Facing) * -1);
                            }
                        }
                    }
                }
            }

            // Vertical motion is not scaled by AirMult, only by the stuck factor.
            bool hasHitV = MoveVPlatform(Speed.y * autoMult * Time.deltaTime);
            if (hasHitV)
            {
                // Landing from a launch on this frame, while not rising, stops horizontal drift.
                if (isLaunching && !isInLaunch && onGround && !wasOnGround && Speed.y <= 0)
                {
                    Speed.x = 0;
                }

                if (isWallRunning)
                {
                    SetWallRun(false);
                    Speed.y = 0;
                }

                if (isBounced)
                {
                    isBounced = false;
                }

                // Any vertical hit ends vertical speed, whether against floor or ceiling.
                Speed.y = 0;
            }

            // Resets the animator speed that the frozen branch set to 0.
            if (animator != null)
            {
                if (animator.speed != 1)
                {
                    animator.speed = 1;
                }
            }
        }
        else
        {
            if (animator != null)
            {
                if (animator.speed != 0)
                {
                    animator.speed = 0;
                }
            }
        }

        UpdateSprite();
    }

    /// <summary>
    /// A flip in progress skips the base unstick logic.
    /// </summary>
    protected override void StuckFix()
    {
        if (rotateBodyIenum != null)
        {
            return;
        }

        base.StuckFix();
    }

    #region Infant State

    /// <summary>
    /// Cancels a flip left from Young and clears its handle before the rotation is reset, so the
    /// coroutine cannot keep turning the body.
    /// </summary>
    void Infant_Enter()
    {
        if (rotateBodyIenum != null)
        {
            StopCoroutine(rotateBodyIenum);
            rotateBodyIenum = null;
        }

        //Body
        transform.rotation = Quaternion.Euler(Vector3.zero);

        //BodyChecker
        if (killBox != null)
        {
            // The Infant form has no kill box, no shield and no target box.
            killBox.gameObject.SetActive(false);
        }
        youngShieldCol2D.gameObject.SetActive(false);
        youngShieldRange.gameObject.SetActive(false);

        targetBox.gameObject.SetActive(false);
    }

    /// <summary>
    /// Does nothing while frozen; the idle sound is attached to this object and started whenever it
    /// has stopped, which also restarts it after a freeze-free stop.
    /// </summary>
    void Infant_Update()
    {
        if (GameManager.instance.isTimeFrozen || isIonFrozen)
        {
            return;
        }

        infantIdleSound.getPlaybackState(out playbackState);
        if (playbackState == FMOD.Studio.PLAYBACK_STATE.STOPPED)
        {
            RuntimeManager.AttachInstanceToGameObject(infantIdleSound, transform, GetComponent<Rigidbody2D>());
            infantIdleSound.start();
        }
    }

    /// <summary>
    /// Fades out so the next form's idle sound can take over.
    /// </summary>
    void Infant_Exit()
    {
        infantIdleSound.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
    }

    #endregion

    #region Young State wADULT

    /// <summary>
    /// Cancels any earlier flip, then applies the default orientation directly rather than through
    /// StartUpsideDown.
    /// </summary>
    void Young_Enter()
    {
        if (rotateBodyIenum != null)
        {
            StopCoroutine(rotateBodyIenum);
            rotateBodyIenum = null;
        }

        isUpsideDown = false;

        targetBox.gameObject.SetActive(false);
        if (isDefaultUpsideDown)
        {
            isUpsideDown = true;
            transform.rotation = Quaternion.Euler(new Vector3(0, 0, 180));
        }
        else
        {
            isUpsideDown = false;
            transform.rotation = Quaternion.Euler(Vector3.zero);
        }

        // Turns the kill box on when entering Young.
        if (killBox != null && !killBox.gameObject.activeSelf)
        {
            killBox.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Young uses youngCollider as myCollider, and the body collider is disabled for as long as ion
    /// freeze lasts.
    /// </summary>
    void Young_Update()
    {
        if (myCollider != youngCollider)
        {
            myCollider = youngCollider;
        }
        if (originalCollider.enabled != !isIonFrozen)
        {
            originalCollider.enabled = !isIonFrozen;
        }

        // During a transition nothing below runs, including the flying flag and the shield setup.
        if (isInTransition)
        { ///////// TRANSITION TO NEXT STATE

            return;
        }

        // Set every running Young frame and cleared in Young_Exit; LateUpdate uses it to let
        // launch speed decay while airborne, and riders with this flag are skipped by platform
        // carrying.
        isFlying = true;

        if (!GameManager.instance.isTimeFrozen && !isIonFrozen)
        {

            // Shield and range are put back on whenever time is running, because ion freeze turns
            // them off.
            if (!youngShieldCol2D.gameObject.activeSelf)
            {///// PUT THE SHIELD ON WHILE TIME IS RUNNING
                youngShieldCol2D.gameObject.SetActive(true);
            }
            if (!youngShieldRange.gameObject.activeSelf)
            {
                youngShieldRange.gameObject.SetActive(true);
            }

            // Keeps the shield on the one-way layer from GameManager each running frame.
            if (youngShieldCol2D.gameObject.layer != GameManager.instance.oneway_layer_value)
            {
                youngShieldCol2D.gameObject.layer = GameManager.instance.oneway_layer_value;
            }

            if (killBox != null && !killBox.gameObject.activeSelf)////// CAN KILL HERO
            {
                killBox.gameObject.SetActive(true);
            }

            // Young idle sound restarts whenever it has stopped, attached to this object.
            youngIdleSound.getPlaybackState(out playbackState);
            if (playbackState == FMOD.Studio.PLAYBACK_STATE.STOPPED)
            {
                RuntimeManager.AttachInstanceToGameObject(youngIdleSound, transform, GetComponent<Rigidbody2D>());
                youngIdleSound.start();
            }

            // Bounces wait for the current flip to finish. The first test is on the shield's open
            // side (up when upright, down when upside down); actors there are bounced except those
            // also touching the opposite side.
            if (rotateBodyIenum == null)
            {///////////////////  ENEMY GET BOUNCED - CHECKING COLLISION TO BOUNCE ACTOR 
                if (CheckColAtPlace(youngShieldCol2D, isUpsideDown ? Vector2.down : Vector2.up, ignoredColliders, entities_layer))
                {
                    if (!isUpsideDown)
                    {
                        Bounce(EntitiesOnTop, EntitiesOnBot);
                    }
                    else
                    {
                        Bounce(EntitiesOnBot, EntitiesOnTop);
                    }
                }
                else
                {
                    // With nothing on the open side, actors overlapping the shield in place are
                    // bounced instead, excluding those also found on the closed side.
                    if (!isUpsideDown)
                    {
                        if (CheckColAtPlace(youngShieldCol2D, Vector2.zero, ignoredColliders, entities_layer))
                        {
                            Bounce(GetEntitiesOnDir(youngShieldCol2D, Vector2.zero, entities_layer), GetEntitiesOnDir(youngShieldCol2D, Vector2.down, entities_layer));
                        }
                    }
                    else
                    {
                        if (CheckColAtPlace(youngShieldCol2D, Vector2.zero, ignoredColliders, entities_layer))
                        {
                            Bounce(GetEntitiesOnDir(youngShieldCol2D, Vector2.zero, entities_layer), GetEntitiesOnDir(youngShieldCol2D, Vector2.up, entities_layer));
                        }
                    }
                }
            }

            // Switches between Young and YoungMove by whether Speed is nonzero, but not while a
            // flip, reflect or transition animation plays; the early returns sit at the method's
            // end and skip nothing.
            if (animator.gameObject.activeSelf)
            {
                if (!animator.GetCurrentAnimatorStateInfo(0).IsName("YoungFlip") &&
                    !animator.GetCurrentAnimatorStateInfo(0).IsName("YoungReflect") &&
                    !animator.GetCurrentAnimatorStateInfo(0).IsName("InfantToYoung") &&
                    !animator.GetCurrentAnimatorStateInfo(0).IsName("PrimeToYoung"))
                {
                    if (Speed != Vector2.zero)
                    {///////////// ANIMATIONS
                        if (!animator.GetCurrentAnimatorStateInfo(0).IsName("YoungMove"))
                        {
                            if (animator.GetCurrentAnimatorStateInfo(0).IsName("Young"))
                            {
                                animator.Play("YoungMove");
                            }
                            else
                            {
                                return;
                            }
                        }
                    }
                    else
                    {
                        if (animator.GetCurrentAnimatorStateInfo(0).IsName("YoungMove"))
                        {
                            if (!animator.GetCurrentAnimatorStateInfo(0).IsName("Young"))
                            {
                                animator.Play("Young");
                            }
                            else
                            {
                                return;
                            }
                        }
                    }
                }
            }
            else
            {
                print("Antibody Animator not active");
            }
        }
        else if (isIonFrozen)
        {

            // Under ion freeze the shield, its range and the kill box are hidden; a time freeze
            // alone leaves them as they are.
            if (youngShieldCol2D.gameObject.activeSelf)
            {
                youngShieldCol2D.gameObject.SetActive(false);
            }
            if (youngShieldRange.gameObject.activeSelf)
            {
                youngShieldRange.gameObject.SetActive(false);
            }
            if (killBox.gameObject.activeSelf)
            {
                killBox.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Bounces each actor in actorList that is not this enemy and does not also appear in
    /// actorList2. Gravity objects are skipped, as are a player who is parented, riding, dashing or
    /// wall running, and wall-running, immobile or equivalent actors.
    /// </summary>
    void Bounce(List<Actor> actorList, List<Actor> actorList2)
    {
        foreach (var actor in actorList)
        {
            if (actor.GetComponent<Antibody>() != null && actor.GetComponent<Antibody>() == this)
            {
                continue;
            }

            // The inner search stops at the first match; a matched actor is then skipped by the
            // continue below.
            bool breakLoop = false;
            if (actorList2.Count > 0)
            {
                foreach (var actorInList2 in actorList2)
                {
                    if (actor == actorInList2)
                    {
                        breakLoop = true;
                        break;
                    }
                }
            }

            if (breakLoop) { continue; }

            print("Young AB Bounce s " + actor.gameObject.name);

            ///////////// BOUNDS TO GRAVITY OBJECTS
            if (actor.GetComponent<GravityObjects>() != null)
            {
                continue;
            }

            if (actor == GameManager.instance.player)
            {
                if (GameManager.instance.player.transform.parent != null)
                {
                    continue;
                }
                if (GameManager.instance.player.fsm.State == Player.States.Riding)
                {
                    continue;
                }
                if (GameManager.instance.player.fsm.State == Player.States.Dash)
                {
                    continue;
                }
                if (GameManager.instance.player.fsm.State == Player.States.WallRun)
                {
                    continue;
                }
            }
            if (actor.GetComponent<Stage5Enemy>() != null)
            {
                if (actor.GetComponent<Stage5Enemy>().isWallRunning)
                {
                    continue;
                }
                else
                {
                    if (actor.GetComponent<Stage5Enemy>().isImmobile)
                    {
                        continue;
                    }
                }
            }

            if (actor.GetComponent<RhinoEnemy>() != null)
            {
                if (actor.GetComponent<RhinoEnemy>().isWallRunning)
                {
                    continue;
                }
            }

            if (actor.GetComponent<EMPBomb>() != null)
            {
                if (actor.GetComponent<EMPBomb>().isWallRunning)
                {
                    continue;
                }
            }

            if (actor.GetComponent<DartBirdYolk>() != null)
            {
                if (actor.GetComponent<DartBirdYolk>().isWallRunning)
                {
                    continue;
                }
            }

            // Actors in water get isWaterSpeedOverwrite set before their vertical speed is
            // replaced.
            if (actor.inWater)
            {
                actor.isWaterSpeedOverwrite = true;
            }
            // Example: bounceForce 300 gives +300 when upright and -300 when upside down.
            actor.Speed.y = isUpsideDown ? -bounceForce : bounceForce;

            print("Young AB Bounce s " + actor.gameObject.name + " Speed " + Speed.y);

            // Upright, the target is 180 degrees; upside down, the target is 360 rather than 0, so
            // the Lerp from about 180 keeps turning the same way. The flag toggles once per
            // bounced actor, and each start replaces the stored handle.
            rotateBodyIenum = RotateBody(isUpsideDown ? new Vector3(0, 0, 360) : new Vector3(0, 0, 180), secondsToRotate);
            StartCoroutine(rotateBodyIenum);

            isUpsideDown = !isUpsideDown;
        }
    }

    /// <summary>
    /// Single-actor bounce with only the player checks; unlike the list form it does not skip this
    /// enemy, gravity objects or wall-running actors.
    /// </summary>
    public void Bounce(Actor actor)
    {
        print("Young AB Bounce actor " + actor.gameObject.name);

        if (actor == GameManager.instance.player)
        {
            if (GameManager.instance.player.transform.parent != null)
            {
                return;
            }
            if (GameManager.instance.player.fsm.State == Player.States.Riding)
            {
                return;
            }
            if (GameManager.instance.player.fsm.State == Player.States.Dash)
            {
                return;
            }
            if (GameManager.instance.player.fsm.State == Player.States.WallRun)
            {
                return;
            }
        }

        if (actor.inWater)
        {
            actor.isWaterSpeedOverwrite = true;
        }
        actor.Speed.y = isUpsideDown ? -bounceForce : bounceForce;

        print("Young AB Bounce s " + actor.gameObject.name + " Speed " + Speed.y);

        rotateBodyIenum = RotateBody(isUpsideDown ? new Vector3(0, 0, 360) : new Vector3(0, 0, 180), secondsToRotate);
        StartCoroutine(rotateBodyIenum);

        isUpsideDown = !isUpsideDown;
    }

    /// <summary>
    /// Plays YoungFlip unless already playing, then blends eulerAngles from their current value to
    /// b. Vector3.Lerp clamps t to 1, so the last step lands exactly on b.
    /// </summary>
    IEnumerator RotateBody(Vector3 b, float timeToMove)
    {
        print("RotateBody");
        if (!animator.GetCurrentAnimatorStateInfo(0).IsName("YoungFlip"))
        {
            animator.Play("YoungFlip");
        }

        // Unity reports eulerAngles in 0 to 360, so upside down the start is about 180 and the 360
        // target gives a 180 degree turn.
        Vector3 a = transform.eulerAngles;
        float t = 0f;
        while (t < 1f)
        {
            t += Time.deltaTime / timeToMove;
            transform.eulerAngles = Vector3.Lerp(a, b, t);
            // While the player is in launch mode the flip waits until that mode ends; t does not
            // advance meanwhile.
            if (!GameManager.instance.playerIsInLaunchMode)
            {
                yield return null;
            }
            else
            {
                yield return new WaitUntil(() => !GameManager.instance.playerIsInLaunchMode);
            }
        }

        // Clearing the handle re-enables bouncing and StuckFix.
        rotateBodyIenum = null;
    }

    /// <summary>
    /// Handles whatever touches the Young shield, with projOrigPt as the place to put it. The
    /// checks run in order: freeze, ignored colliders, actor or projectile, gravity objects.
    /// Projectiles are reflected; players and enemies are judged by wall-run state; actors that get
    /// through are pushed off the shield.
    /// </summary>
    public void YoungShieldBash(Collider2D collision, Vector2 projOrigPt)
    {

        if (GameManager.instance.isTimeFrozen || isIonFrozen)
        {
            return;
        }

        // Colliders listed in ignoredColliders are left alone.
        foreach (var item in ignoredColliders)
        {
            if (collision.GetComponent<Collider2D>() == item)
            {
                return;
            }
        }

        var projectile = collision.GetComponent<ProjectileShot>();
        if (projectile == null && collision.GetComponent<Actor>() == null)
        {
            return;
        }

        if (collision.GetComponent<GravityObjects>() != null)
        {
            return;
        }

        print("YoungShieldBash: " + collision.gameObject.name);

        // A projectile with a different ghost state, one already owned by this enemy, or a gust
        // shot passes by. Otherwise it is reflected, moved to projOrigPt and put on the layer
        // enemies ignore.
        if (projectile != null)
        {
            if (projectile.isGhost != isGhost)
            {
                return;
            }

            if (projectile.antibody == this)
            {
                return;
            }

            if (projectile.GetComponent<GustShot>() != null)
            {
                return;
            }

            Com.LuisPedroFonseca.ProCamera2D.ProCamera2DShake.Instance.Shake("LowImpact");

            animator.Play("YoungReflect", -1, 0f);
            projectile.YoungReflectProjectile(this, isUpsideDown);
            projectile.gameObject.layer = GameManager.instance.enemyIgnoreDefaults_layer_value;

            collision.transform.position = projOrigPt;
            return;
        }


        #region Hero

        // The collider may belong to the player or to vi; vi wins when both match, since it is
        // checked second.
        Player player = null;

        if (collision.gameObject == GameManager.instance.player.gameObject)
        {
            player = GameManager.instance.player;
        }
        if (GameManager.instance.vi != null)
        {
            if (collision.gameObject == GameManager.instance.vi.gameObject)
            {
                player = GameManager.instance.vi;
            }
        }

        // A parented, riding or dashing player, or one already owned by this enemy, is ignored. A
        // player not wall running is only killed if it overlaps ground and is never pushed, since
        // the branch returns.
        if (player != null)
        {
            if (player.transform.parent != null)
            {
                return;
            }

            if (player.antibody == this)
            {
                return;
            }

            if (player.fsm.State == Player.States.Riding)
            {
                return;
            }

            if (player.fsm.State == Player.States.Dash)
            {
                return;
            }

            // A wall-running player has its wall run set again with this enemy and falls through
            // to the push below; it also dies if it now overlaps ground.
            if (player.fsm.State == Player.States.WallRun)
            {
                player.isSticking = false;
                player.SetStateWallRun(true, this);

                if (player.CollisionSelf(player.ground_layer))
                {
                    player.Die();
                }
            }
            else
            {
                if (player.CollisionSelf(player.ground_layer))
                {
                    player.Die();
                }

                return;
            }
        }

        #endregion

        #region Enemies

        // Immobile enemies, and those whose antibodyList already holds this enemy, are ignored. A
        // wall-running one has its wall run set again and continues to the push; any other dies if
        // inside ground and returns.
        Stage5Enemy stage5Enemy = collision.GetComponent<Stage5Enemy>();
        if (stage5Enemy != null)
        {
            if (stage5Enemy.isImmobile)
            {
                return;
            }

            for (int i = 0; i < stage5Enemy.antibodyList.Count; i++)
            {
                if (stage5Enemy.antibodyList[i] == this)
                {
                    return;
                }
            }

            if (stage5Enemy.isWallRunning)
            {
                stage5Enemy.SetWallRun(true, true, this);

                if (stage5Enemy.CollisionSelf(stage5Enemy.ground_layer))
                {
                    stage5Enemy.Die();
                }
            }
            else
            {
                if (stage5Enemy.CollisionSelf(stage5Enemy.ground_layer))
                {
                    stage5Enemy.Die();
                }

                return;
            }
        }

        // Rhinos follow the same rule as the Stage5 enemies above, without the immobile check.
        RhinoEnemy rhino = collision.GetComponent<RhinoEnemy>();
        if (rhino != null)
        {
            for (int i = 0; i < rhino.antibodyList.Count; i++)
            {
                if (rhino.antibodyList[i] == this)
                {
                    return;
                }
            }

            if (rhino.isWallRunning)
            {
                rhino.SetWallRun(true, true, this);

                if (rhino.CollisionSelf(rhino.ground_layer))
                {
                    rhino.Die();
                }
            }
            else
            {
                if (rhino.CollisionSelf(rhino.ground_layer))
                {
                    rhino.Die();
                }

                return;
            }
        }

        // DartBirdYolk follows the same rule, but is disabled instead of killed when it ends up
        // inside ground.
        DartBirdYolk dartBirdYolk = collision.GetComponent<DartBirdYolk>();
        if (dartBirdYolk != null)
        {
            for (int i = 0; i < dartBirdYolk.antibodyList.Count; i++)
            {
                if (dartBirdYolk.antibodyList[i] == this)
                {
                    return;
                }
            }

            if (dartBirdYolk.isWallRunning)
            {
                dartBirdYolk.SetWallRun(true, true, this);

                if (dartBirdYolk.CollisionSelf(dartBirdYolk.ground_layer))
                {
                    dartBirdYolk.DisableSelf();
                }
            }
            else
            {
                if (dartBirdYolk.CollisionSelf(dartBirdYolk.ground_layer))
                {
                    dartBirdYolk.DisableSelf();
                }

                return;
            }
        }

        // An EMPBomb not owned by this enemy is never returned from here: a wall-running one gets
        // its wall run set again; a grounded one is moved to projOrigPt and started on one with
        // false.
        if (collision.GetComponent<EMPBomb>() != null)
        {
            if (collision.GetComponent<EMPBomb>().antibody == this)
            {
                return;
            }

            if (collision.GetComponent<EMPBomb>().isWallRunning)
            {
                collision.GetComponent<EMPBomb>().SetWallRun(true, true, this);
            }
            else
            {
                collision.transform.position = projOrigPt;
                collision.GetComponent<EMPBomb>().SetWallRun(false, true, this);
            }
        }

        // Only actors that passed the checks above get here. Horizontal speed is zeroed unless the
        // player or vi is wall running, and vertical speed is set away from the shield.
        Actor actor = collision.GetComponent<Actor>();
        if (actor != null)
        {
            if (actor.inWater)
            {
                actor.isWaterSpeedOverwrite = true;
            }
            if (actor == GameManager.instance.player)
            {
                if (GameManager.instance.player.fsm.State != Player.States.WallRun)
                {
                    actor.Speed.x = 0;
                }
            }
            else if (actor == GameManager.instance.vi)
            {
                if (GameManager.instance.vi.fsm.State != Player.States.WallRun)
                {
                    actor.Speed.x = 0;
                }
            }
            else
            {
                actor.Speed.x = 0;
            }

            // A grounded EMPBomb gets bounceForce while every other actor gets youngBashForce,
            // both negated when upside down.
            if (collision.GetComponent<EMPBomb>() == null)
            {
                actor.Speed.y = isUpsideDown ? -youngBashForce : youngBashForce;
            }
            else if (collision.GetComponent<EMPBomb>().isWallRunning)
            {
                actor.Speed.y = isUpsideDown ? -youngBashForce : youngBashForce;
            }
            else
            {
                actor.Speed.y = isUpsideDown ? -bounceForce : bounceForce;
            }

            // Places the actor so its center point lands on projOrigPt. Example: position (10,
            // 20), center (10, 28), projOrigPt (50, 60) give position (50, 52).
            collision.transform.position = projOrigPt + ((Vector2)collision.transform.position - (Vector2)actor.currCenterPoint.position);

            // After moving, a player, rhino or Stage5 enemy that now overlaps ground dies.
            if (player != null && player.CollisionSelf(player.ground_layer))
            {
                player.Die();
            }

            if (rhino != null && rhino.CollisionSelf(rhino.ground_layer))
            {
                rhino.Die();
            }

            if (stage5Enemy != null && stage5Enemy.CollisionSelf(stage5Enemy.ground_layer))
            {
                stage5Enemy.Die();
            }
        }

        #endregion

        // Reached for actors and also for colliders the checks above let through, such as a
        // wall-running EMPBomb.
        animator.Play("YoungReflect", -1, 0f);
        Com.LuisPedroFonseca.ProCamera2D.ProCamera2DShake.Instance.Shake("MediumImpact");
    }

    /// <summary>
    /// Clears the flip rotation and the flying flag that Young_Update keeps setting.
    /// </summary>
    void Young_Exit()
    {
        transform.eulerAngles = Vector3.zero;

        youngIdleSound.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        isFlying = false;
    }

    #endregion

    #region Prime State wADULT

    /// <summary>
    /// Cancels a Young flip, stands the body upright and hides the Young shield parts and kill box.
    /// </summary>
    void Prime_Enter()
    {
        if (rotateBodyIenum != null)
        {
            StopCoroutine(rotateBodyIenum);
            rotateBodyIenum = null;
        }

        transform.rotation = Quaternion.Euler(Vector3.zero);

        youngShieldCol2D.gameObject.SetActive(false);
        youngShieldRange.gameObject.SetActive(false);

        //BodyChecker
        if (killBox != null)
        {
            killBox.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Ion freeze hides the bash range and target box; a time freeze alone leaves them shown.
    /// Neither runs the rest.
    /// </summary>
    void Prime_Update()
    {
        if (GameManager.instance.isTimeFrozen || isIonFrozen)
        {
            if (isIonFrozen)
            {
                if (primeShieldRange != null)
                {
                    if (primeShieldRange.activeSelf)
                    {
                        primeShieldRange.SetActive(false);
                    }
                }

                if (targetBox.gameObject.activeSelf)
                {
                    targetBox.gameObject.SetActive(false);
                }
            }

            return;
        }

        // While transitioning, the range, target box, sound and animation are left as they are.
        if (isInTransition)
        { ///////// TRANSITION TO NEXT STATE

            return;
        }

        if (primeShieldRange != null)
        {
            if (!primeShieldRange.activeSelf)
            {
                primeShieldRange.SetActive(true);
            }
        }

        if (!targetBox.gameObject.activeSelf)
        {
            targetBox.gameObject.SetActive(true);
        }

        // Prime idle sound restarts whenever it has stopped.
        primeShieldIdleIdleSound.getPlaybackState(out playbackState);
        if (playbackState == FMOD.Studio.PLAYBACK_STATE.STOPPED)
        {
            RuntimeManager.AttachInstanceToGameObject(primeShieldIdleIdleSound, transform, GetComponent<Rigidbody2D>());
            primeShieldIdleIdleSound.start();
        }

        // Switches between Prime and PrimeMove by horizontal speed alone, except during the bash
        // and the two transitions into Prime.
        if (animator.gameObject.activeSelf)
        {
            if (!animator.GetCurrentAnimatorStateInfo(0).IsName("PrimeShieldBash") &&
            !animator.GetCurrentAnimatorStateInfo(0).IsName("YoungToPrime") &&
            !animator.GetCurrentAnimatorStateInfo(0).IsName("OldToPrime"))
            {
                if (Speed.x != 0)
                {///////////// ANIMATIONS
                    if (!animator.GetCurrentAnimatorStateInfo(0).IsName("PrimeMove"))
                    {
                        if (animator.GetCurrentAnimatorStateInfo(0).IsName("Prime"))
                        {
                            animator.Play("PrimeMove");
                        }
                        else
                        {
                            return;
                        }
                    }
                }
                else
                {
                    if (animator.GetCurrentAnimatorStateInfo(0).IsName("PrimeMove"))
                    {
                        if (!animator.GetCurrentAnimatorStateInfo(0).IsName("Prime"))
                        {
                            animator.Play("Prime");
                        }
                        else
                        {
                            return;
                        }
                    }
                }
            }
        }
        else
        {
            print("Antibody Animator not active");
        }
    }

    /// <summary>
    /// Handles whatever touches the Prime shield: projectiles are reflected, and actors get a
    /// sideways bash, are set wall running with this enemy, and are moved next to the shield. At
    /// the end this enemy's own wall run and launches stop.
    /// </summary>
    public void ShieldBash(Collider2D collision, Vector2 projOrigPt)
    {
        if (isInTransition)
        { ///////// TRANSITION TO NEXT STATE

            return;
        }

        if (GameManager.instance.isTimeFrozen || isIonFrozen)
        {
            return;
        }

        // Colliders in ignoredColliders are ignored, as in YoungShieldBash.
        foreach (var item in ignoredColliders)
        {
            if (collision.GetComponent<Collider2D>() == item)
            {
                return;
            }
        }

        var actor = collision.GetComponent<Actor>();
        var projectile = collision.GetComponent<ProjectileShot>();
        // Anything with neither component is ignored; past this check at least one is set, so
        // actor is non-null in the else below.
        if (actor == null && projectile == null)
        {
            return;
        }

        if (collision.GetComponent<GravityObjects>() != null)
        {
            return;
        }

        print("ShieldBash: " + collision.gameObject.name);

        // A projectile of another ghost state, one owned by this enemy, or a gust shot passes. An
        // age shot already marked hit is disabled with its particle instead of being reflected.
        if (projectile != null)
        {
            if (projectile.isGhost != isGhost)
            {
                return;
            }

            if (projectile.antibody == this)
            {
                return;
            }

            if (projectile.GetComponent<GustShot>() != null)
            {
                return;
            }

            if (projectile.GetComponent<AgeShot>() != null)
            {
                if (projectile.GetComponent<AgeShot>().isHit)
                {
                    projectile.GetComponent<AgeShot>().DisableWithParticle();
                    return;
                }
            }

            // Reflected projectiles are moved to projOrigPt; the particle here tints only its root
            // Particle, unlike the actor bash below, which tints every child.
            Com.LuisPedroFonseca.ProCamera2D.ProCamera2DShake.Instance.Shake("LowImpact");
            projectile.ReflectProjectile(this);

            collision.transform.position = projOrigPt;
            animator.Play("PrimeShieldBash", -1, 0f);

            if (shieldBashParticle != null)
            {
                Color newColor = isGhost ? ghostColor : Color.white;
                var par = GameManager.instance.Emit(shieldBashParticle, shieldBashParticleTransform.position, transform.localScale);
                par.GetComponent<Particle>().startingColor = newColor;
                par.GetComponent<Particle>().finalColor = new Color(newColor.r, newColor.g, newColor.b, 0);
                par.SetActive(true);
            }

            return;
        }
        else
        {
            // Actors of the other ghost state pass through the shield.
            if (actor.isGhost != isGhost)
            {
                return;
            }
        }

        // Anything immobile through ShiftProperties is not bashed.
        if (collision.GetComponent<ShiftProperties>() != null)
        {
            if (collision.GetComponent<ShiftProperties>().isImmobile)
            {
                return;
            }
        }

        // Stage5 enemies, rhinos and yolks not already tied to this enemy are set wall running
        // with false and this enemy; one left inside ground dies, or for the yolk is disabled.
        // Unlike the Young bash none of them return here.
        Stage5Enemy stage5Enemy = collision.GetComponent<Stage5Enemy>();
        if (stage5Enemy != null)
        {
            if (stage5Enemy.isImmobile)
            {
                return;
            }

            for (int i = 0; i < stage5Enemy.antibodyList.Count; i++)
            {
                if (stage5Enemy.antibodyList[i] == this)
                {
                    return;
                }
            }

            stage5Enemy.SetWallRun(true, false, this);

            if (stage5Enemy.CollisionSelf(stage5Enemy.ground_layer))
            {
                stage5Enemy.Die();
            }
        }

        RhinoEnemy rhino = collision.GetComponent<RhinoEnemy>();
        if (rhino != null)
        {
            for (int i = 0; i < rhino.antibodyList.Count; i++)
            {
                if (rhino.antibodyList[i] == this)
                {
                    return;
                }
            }

            rhino.SetWallRun(true, false, this);

            if (rhino.CollisionSelf(rhino.ground_layer))
            {
                rhino.Die();
            }
        }

        DartBirdYolk dartBirdYolk = collision.GetComponent<DartBirdYolk>();
        if (dartBirdYolk != null)
        {
            for (int i = 0; i < dartBirdYolk.antibodyList.Count; i++)
            {
                if (dartBirdYolk.antibodyList[i] == this)
                {
                    return;
                }
            }

            dartBirdYolk.SetWallRun(true, false, this);

            if (dartBirdYolk.CollisionSelf(dartBirdYolk.ground_layer))
            {
                dartBirdYolk.DisableSelf();
            }
        }

        // An EMPBomb not owned by this enemy is set wall running the same way.
        if (collision.GetComponent<EMPBomb>() != null)
        {
            if (collision.GetComponent<EMPBomb>().antibody == this)
            {
                return;
            }

            collision.GetComponent<EMPBomb>().SetWallRun(true, false, this);
        }

        if (actor != null)
        {
            // A parented player, a dead one, or one already owned by this enemy is not bashed;
            // otherwise it is unstuck from any wall first.
            Player player = collision.GetComponent<Player>();
            if (player != null)
            {
                if (player.transform.parent != null)
                {
                    return;
                }
                if (player.antibody == this || player.isDead)
                {
                    return;
                }

                player.isSticking = false;
            }

            // Example: bashForce 300 facing right gives Speed (300, 0); facing left gives (-300,
            // 0).
            actor.Speed.x = Facing == Facings.Right ? bashForce : -bashForce;
            actor.Speed.y = 0;
            // A player left inside ground is forced to die; otherwise its wall-run state is set
            // with false and this enemy.
            if (player != null)
            {
                if (player.CollisionSelf(player.ground_layer))
                {
                    print("Player shield bash to death");
                    player.ForceDeath();
                }
                else
                {
                    player.SetStateWallRun(false, this);
                }
            }

            // The hit actor is only moved when this enemy is on the ground; airborne bashes leave
            // it where it is.
            if (onGround)
            {
                if (rhino != null)
                {
                    // Prime and Old rhinos sit 5 units further along the facing direction than the
                    // centered spot, e.g. 5 to the right when facing right.
                    if (rhino.ageStage == FiveStageAger.AgeStage.Prime || rhino.ageStage == FiveStageAger.AgeStage.Old)
                    {
                        collision.transform.position = projOrigPt + ((Vector2)collision.transform.position - (Vector2)actor.currCenterPoint.position) + new Vector2((int)Facing * 5, 0);
                    }
                    else
                    {
                        collision.transform.position = projOrigPt + ((Vector2)collision.transform.position - (Vector2)actor.currCenterPoint.position);
                    }
                }
                else if (stage5Enemy != null)
                {
                    // Whales and dart birds get the same 5-unit shift in Prime and Old, but in
                    // younger stages they are not moved at all, since that inner branch has no
                    // else.
                    if ((stage5Enemy as WhaleEnemy) != null || (stage5Enemy as DartBird) != null)
                    {
                        if (stage5Enemy.ageStage == FiveStageAger.AgeStage.Prime || stage5Enemy.ageStage == FiveStageAger.AgeStage.Old)
                        {
                            collision.transform.position = projOrigPt + ((Vector2)collision.transform.position - (Vector2)actor.currCenterPoint.position) + new Vector2((int)Facing * 5, 0);
                        }
                    }
                    else
                    {
                        // Other Stage5 enemies and all other actors have their center placed on
                        // projOrigPt.
                        collision.transform.position = projOrigPt + ((Vector2)collision.transform.position - (Vector2)actor.currCenterPoint.position);
                    }
                }
                else
                {
                    collision.transform.position = projOrigPt + ((Vector2)collision.transform.position - (Vector2)actor.currCenterPoint.position);
                }
            }
        }

        Com.LuisPedroFonseca.ProCamera2D.ProCamera2DShake.Instance.Shake("HighImpact");
        animator.Play("PrimeShieldBash", -1, 0f);

        // The color fades from white, or ghostColor in ghost mode, to the same color at zero
        // alpha.
        if (shieldBashParticle != null)
        {
            Color newColor = isGhost ? ghostColor : Color.white;
            var par = GameManager.instance.Emit(shieldBashParticle, shieldBashParticleTransform.position, transform.localScale);

            foreach (var item in par.GetComponentsInChildren<Particle>())
            {
                item.startingColor = newColor;
                item.finalColor = new Color(newColor.r, newColor.g, newColor.b, 0);
            }
            par.SetActive(true);
        }

        /////// STOP THIS ANTIBODY FROM ROLLING/JUMPING
        print("ShieldBash End");
        // Bashing cancels this enemy's own wall run, launch and portal launch so it stops in
        // place.
        if (isWallRunning)
        {
            SetWallRun(false);
            Speed.x = 0;
        }
        if (isLaunching || isInLaunch)
        {
            Speed.x = 0;
            isLaunching = isInLaunch = false;
        }
        if (isPortalLaunch)
        {
            isPortalLaunch = false;
        }
    }

    /// <summary>
    /// Fades out the Prime idle sound.
    /// </summary>
    void Prime_Exit()
    {
        primeShieldIdleIdleSound.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
    }

    #endregion

    #region Old State wADULT

    /// <summary>
    /// Arms the first throw with throwDelay and hides the target box, Young shield parts and kill
    /// box.
    /// </summary>
    void Old_Enter()
    {
        throwTimer = throwDelay;

        targetBox.gameObject.SetActive(false);
        youngShieldCol2D.gameObject.SetActive(false);
        youngShieldRange.gameObject.SetActive(false);

        //BodyChecker
        if (killBox != null)
        {
            killBox.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Throws only while time is running, no transition is under way and the enemy is on the
    /// ground.
    /// </summary>
    void Old_Update()
    {
        if (GameManager.instance.isTimeFrozen || isIonFrozen)
        {
            return;
        }

        if (isInTransition)
        { ///////// TRANSITION TO NEXT STATE

            return;
        }

        /////////// CHECKING COLLIDER TO THROW HERO
        var point1 = (Vector2)transform.position + colliderOffset + new Vector2(-oldAttackRange.x / 2, -oldAttackRange.y / 2);
        // Corners of the attack box, half the range either side of position plus colliderOffset,
        // matching the box OnDrawGizmosSelected draws.
        var point2 = (Vector2)transform.position + colliderOffset + new Vector2(oldAttackRange.x / 2, oldAttackRange.y / 2);

        if (onGround)
        {
            // Only the first collider returned is examined; it must carry Player and share this
            // enemy's ghost state, or the throw timer is reset to throwDelay.
            Collider2D[] col2D = Physics2D.OverlapAreaAll(point1, point2, (int)playerLayer);

            if (col2D.Length > 0)
            {
                if (col2D[0].GetComponent<Player>() != null)
                {
                    if (col2D[0].GetComponent<Player>().isGhost == isGhost)
                    {
                        ThrowingShield();
                    }
                    else
                    {
                        throwTimer = throwDelay;
                    }
                }
                else
                {
                    throwTimer = throwDelay;
                }
            }
            else
            {
                throwTimer = throwDelay;
            }
        }

        // Switches between Old and OldMove by horizontal speed, except during the throw and the
        // transition into Old.
        if (animator.gameObject.activeSelf)
        {
            if (!animator.GetCurrentAnimatorStateInfo(0).IsName("OldShieldThrow") &&
            !animator.GetCurrentAnimatorStateInfo(0).IsName("PrimeToOld"))
            {
                if (Speed.x != 0)
                {///////////// ANIMATIONS
                    if (!animator.GetCurrentAnimatorStateInfo(0).IsName("OldMove"))
                    {
                        if (animator.GetCurrentAnimatorStateInfo(0).IsName("Old"))
                        {
                            animator.Play("OldMove");
                        }
                        else
                        {
                            return;
                        }
                    }
                }
                else
                {
                    if (animator.GetCurrentAnimatorStateInfo(0).IsName("OldMove"))
                    {
                        if (!animator.GetCurrentAnimatorStateInfo(0).IsName("Old"))
                        {
                            animator.Play("Old");
                        }
                        else
                        {
                            return;
                        }
                    }
                }
            }
        }
        else
        {
            print("Antibody Animator not active");
        }
    }

    /// <summary>
    /// Called each grounded frame while a player is in range. An active shield holds throwTimer at
    /// throwCD; otherwise the timer counts down, and at zero the throw animation starts and the
    /// timer is reset.
    /// </summary>
    void ThrowingShield()
    {
        if (GameManager.instance.isTimeFrozen || isIonFrozen)
        {
            return;
        }

        if (throwShieldPool != null)
        {
            if (throwShieldPool.activeSelf)
            {
                throwTimer = throwCD;
            }
        }

        // Example: throwDelay 0.5 and throwCD 2 give a first throw after about 0.5 s in range,
        // then the next about 2 s after the shield object goes inactive.
        if (throwTimer > 0)
        {///// CHECKING THROW DELAY (ONGROUND + SPAMMER PROTECTION)
            throwTimer -= Time.deltaTime;
        }
        else
        {
            if (animator.gameObject.activeSelf)
            {////// ANIMATION THROWING SHIELD (KEEP APART THROW DELAY)

                // The animation starts only when not already playing and while grounded and not
                // wall running; its events then call ThrowShieldAnimCall and LaunchShieldAnimCall.
                if (!animator.GetCurrentAnimatorStateInfo(0).IsName("OldShieldThrow") && onGround && !isWallRunning)
                {
                    animator.Play("OldShieldThrow");
                    throwTimer = throwCD;
                }
            }
        }
    }
    /// <summary> Called by an animation event. </summary>
    public void ThrowShieldAnimCall()
    {
        // Ignored outside Old, while inactive, or while the shield is already out, so a repeated
        // event cannot bring a second shield.
        if (fsm.State != Stage5Enemy.States.Old || !gameObject.activeSelf)
        {
            return;
        }

        if (throwShieldPool != null && throwShieldPool.activeSelf)
        {
            return;
        }

        print("ThrowShieldAnimCall");

        // The shield is created once, under the enemy spawner when there is one, then parented to
        // this body so it follows until launch.
        if (throwShieldPool == null)
        {
            throwShieldPool = enemySpawner != null ? Instantiate(throwShieldPrefab, enemySpawner.transform) : Instantiate(throwShieldPrefab);
        }

        throwShieldPool.transform.parent = transform;
        // The component and ghost color are cached on the first throw only.
        if (antibodyShieldThrow == null)
        {
            antibodyShieldThrow = throwShieldPool.GetComponent<AntibodyShieldThrow>();
            antibodyShieldThrow.ghostColor = ghostColor;
        }

        // Each throw sets the owner, ghost state, zero speed and duration again, so the held
        // shield stays at throwOrigin until launch.
        antibodyShieldThrow.antibody = this;
        antibodyShieldThrow.isGhost = isGhost;
        antibodyShieldThrow.SetSpeed(0);
        antibodyShieldThrow.projectileDuration = throwDuration;

        if (antibodyShieldThrow.sprite == null)
        {
            antibodyShieldThrow.sprite = antibodyShieldThrow.GetComponentInChildren<SpriteRenderer>();
        }

        // A ghost shield drops the deathGround layer from its solid mask and a normal one adds it
        // back. Example: layer 9 is bit 1 << 9, mask value 512.
        if (antibodyShieldThrow.isGhost)
        {
            antibodyShieldThrow.sprite.color = ghostColor;
            antibodyShieldThrow.solid_layer &= ~(1 << GameManager.instance.deathGround_layer_value);
        }
        else
        {
            antibodyShieldThrow.sprite.color = Color.white;
            antibodyShieldThrow.solid_layer |= 1 << GameManager.instance.deathGround_layer_value;
        }

        // Placed at throwOrigin and activated, which also starts holding throwTimer at throwCD.
        throwShieldPool.transform.position = throwOrigin.position;
        throwShieldPool.SetActive(true);
    }

    /// <summary> Called by an animation event. </summary>
    public void LaunchShieldAnimCall()
    {
        // Runs only when the shield is active. Detaching it stops it following this body, and
        // isLaunched keeps Old_Exit, OnDisable and EnterGhostMode from touching it afterwards.
        if (antibodyShieldThrow.gameObject.activeSelf)
        {////// ANIMATION THROWING SHIELD (KEEP APART THROW DELAY)
            antibodyShieldThrow.transform.parent = null;
            antibodyShieldThrow.SetSpeed(throwSpeed);
            antibodyShieldThrow.isLaunched = true;
            Com.LuisPedroFonseca.ProCamera2D.ProCamera2DShake.Instance.Shake("LowImpact");
        }
    }

    /// <summary>
    /// Leaving Old while the shield is held and not launched disables it.
    /// </summary>
    void Old_Exit()
    {
        if (throwShieldPool != null && antibodyShieldThrow != null)
        {
            if (!antibodyShieldThrow.isLaunched && throwShieldPool.activeSelf)
            {
                antibodyShieldThrow.DisableSelf();
            }
        }
    }

    #endregion

    /// <summary>
    /// After the base death setup, every shield part, the target box and the kill box are hidden.
    /// </summary>
    new void Death_Enter()
    {
        base.Death_Enter();

        targetBox.gameObject.SetActive(false);
        youngShieldRange.gameObject.SetActive(false);

        //BodyChecker
        if (killBox != null)
        {
            killBox.gameObject.SetActive(false);
        }

        youngShieldCol2D.gameObject.SetActive(false);
    }

    /// <summary>
    /// This method has no yield, so the kill box is turned off as soon as it is called, before the
    /// base coroutine is enumerated.
    /// </summary>
    public override IEnumerator LaunchTarget(Vector2 DashDir, float waitTime)
    {
        killBox.gameObject.SetActive(false);
        return base.LaunchTarget(DashDir, waitTime);
    }


    /// <summary>
    /// Flips the sprite holder's x scale to the signed Facing value while keeping this transform's
    /// y and z scale; it writes only when the scale differs.
    /// </summary>
    void UpdateSprite()
    {
        Vector3 objScale = new Vector3((int)Facing, transform.localScale.y, transform.localScale.z);
        if (SpriteHolder.transform.localScale != objScale)
        {
            SpriteHolder.transform.localScale = objScale;
        }
    }

    /// <summary>
    /// Adds the move to a sub-unit counter and steps the rounded whole part, keeping the rest.
    /// Example: counter 0.3 plus 0.4 gives 0.7, which rounds to 1, so one unit is stepped and -0.3
    /// is kept.
    /// </summary>
    public override bool MoveHPlatform(float moveH)
    {
        movementCounter.x += moveH;
        int num = (int)Mathf.Round(movementCounter.x);
        if (num != 0)
        {
            movementCounter.x -= num;
            return MoveHExactPlatform(num);
        }
        return false;
    }

    /// <summary>
    /// Same accumulation on the y axis, handing whole units to MoveVExactPlatform.
    /// </summary>
    public override bool MoveVPlatform(float moveV)
    {
        movementCounter.y += moveV;
        int num = (int)Mathf.Round(movementCounter.y);
        if (num != 0)
        {
            movementCounter.y -= num;
            return MoveVExactPlatform(num);
        }
        return false;
    }

    /// <summary>
    /// Moves one unit per loop pass and returns true when a bumper is ahead, clearing the counter.
    /// Each pass can step up or down one unit, then carries riders on top and pushes actors on the
    /// leading side.
    /// </summary>
    public override bool MoveHExactPlatform(int moveH)
    {
        int dir = (int)Mathf.Sign(moveH);
        while (moveH != 0)
        {
            // Blocked ahead but free one unit higher: the body rises 1, like climbing a step, and
            // riders rise with it unless they are dashing players or children of this body.
            if (CheckColAtPlace((Vector2.right * dir), ignoredColliders, solid_layer))
            {
                if (!CheckColAtPlace((Vector2.right * dir) + Vector2.up, ignoredColliders, solid_layer))
                {
                    transform.position = new Vector2(transform.position.x, transform.position.y + 1);

                    foreach (var item in EntitiesOnTop)
                    {
                        if (item.GetComponent<Player>() != null)
                        {
                            if (item.GetComponent<Player>().fsm.State == Player.States.Dash)
                            {
                                continue;
                            }
                        }

                        if (item.transform.root != transform)
                        {
                            item.MoveVExact(1);
                        }
                    }
                }
            }

            // Free ahead and one below, but solid two below: the body drops 1 to follow a
            // descending step, and riders drop with it.
            if (!CheckColAtPlace((Vector2.right * dir), ignoredColliders, solid_layer))
            {
                if (!CheckColAtPlace((Vector2.right * dir) + Vector2.down, ignoredColliders, solid_layer))
                {
                    if (CheckColAtPlace((Vector2.right * dir) + Vector2.down * 2, ignoredColliders, solid_layer))
                    {
                        transform.position = new Vector2(transform.position.x, transform.position.y - 1);

                        foreach (var item in EntitiesOnTop)
                        {
                            if (item.GetComponent<Player>() != null)
                            {
                                if (item.GetComponent<Player>().fsm.State == Player.States.Dash)
                                {
                                    continue;
                                }
                            }
                            if (item.transform.root != transform)
                            {
                                item.MoveVExact(-1);
                            }
                        }
                    }
                }
            }

            // Only the bumper layer stops horizontal travel; while stuck the bumper is ignored and
            // the step goes ahead.
            bool flag = CheckColInDir((Vector2.right * dir), ignoredColliders, bumper_layer);
            if (flag && !isStuck)
            {
                movementCounter.x = 0f;
                return true;
            }
            moveH -= dir;
            transform.position = new Vector2(transform.position.x + dir, transform.position.y);

            // Riders on top are carried sideways unless they are flying, dashing, in water or
            // parented under this body. When something is also below, a rider is skipped only when
            // it is the same actor as that one, and it is moved once.
            if (EntitiesOnTop.Count > 0)
            {
                foreach (var actor in EntitiesOnTop)
                {
                    if (EntitiesOnBot.Count > 0)
                    {
                        foreach (var actor2 in EntitiesOnBot)
                        {
                            if (actor != actor2)
                            {
                                if (!actor.inWater)
                                {
                                    if (actor.isFlying)
                                    {
                                        continue;
                                    }
                                    if (actor.GetComponent<Player>() != null)
                                    {
                                        if (actor.GetComponent<Player>().fsm.State == Player.States.Dash)
                                        {
                                            continue;
                                        }
                                    }

                                    if (actor.transform.root != transform)
                                    {
                                        actor.MoveHExact(dir);
                                    }
                                }
                                break;
                            }
                        }
                    }
                    else
                    {
                        if (actor.isFlying)
                        {
                            continue;
                        }
                        if (actor.GetComponent<Player>() != null)
                        {
                            if (actor.GetComponent<Player>().fsm.State == Player.States.Dash)
                            {
                                continue;
                            }
                        }
                        if (!actor.inWater)
                        {
                            if (actor.transform.root != transform)
                            {
                                actor.MoveHExact(dir);
                            }
                        }
                    }
                }
            }

            // Actors on the side the body moves toward are pushed one unit with it, except
            // children of this body.
            if (dir < 0)
            {
                if (EntitiesOnLeft.Count > 0)
                {
                    foreach (var actor in EntitiesOnLeft)
                    {
                        if (actor.transform.root != transform)
                        {
                            actor.MoveHExact(dir);
                        }
                    }
                }
            }
            else if (dir > 0)
            {
                if (EntitiesOnRight.Count > 0)
                {
                    foreach (var actor in EntitiesOnRight)
                    {
                        if (actor.transform.root != transform)
                        {
                            actor.MoveHExact(dir);
                        }
                    }
                }
            }
        }
        return false;
    }///// END bool MoveHExactPlatform(int moveH)

    /// <summary>
    /// Plain horizontal move used when this enemy is carried or pushed. It has the same step up and
    /// down, skips ignoredColliders in those tests, and can push blocks.
    /// </summary>
    public override bool MoveHExact(int moveH)
    {
        int dir = (int)Mathf.Sign(moveH);
        while (moveH != 0)
        {
            if (CheckColAtPlace((Vector2.right * dir), solid_layer))
            {
                if (!CheckColAtPlace((Vector2.right * dir) + Vector2.up, solid_layer))
                {
                    transform.position = new Vector2(transform.position.x, transform.position.y + 1);
                }
            }

            if (!CheckColAtPlace((Vector2.right * dir), solid_layer))
            {
                if (!CheckColAtPlace((Vector2.right * dir) + Vector2.down, solid_layer))
                {
                    if (CheckColAtPlace((Vector2.right * dir) + Vector2.down * 2, solid_layer))
                    {
                        transform.position = new Vector2(transform.position.x, transform.position.y - 1);
                    }
                }
            }

            // While grounded and blocked with canPushBlock, the remaining move is clamped to one
            // unit and each PushBlock ahead is moved one unit.
            bool flag = CheckColAtPlace((Vector2.right * dir), solid_layer);
            //Pushbox
            if (flag && canPushBlock)
            {
                if (onGround)
                {
                    moveH = Mathf.Clamp(moveH, -1, 1);
                    var col = CheckColAtPlaceAll((Vector2.right * dir), solid_layer);
                    if (col.Length > 0)
                    {
                        foreach (var item in col)
                        {
                            Actor a = item.GetComponent<Actor>();
                            if (!a) continue;

                            PushBlock b = a as PushBlock;
                            if (b)
                            {
                                // MoveHExact returns false when nothing blocked the block, so
                                // pushing is set once a block has really moved.
                                bool flag2 = a.MoveHExact(dir);
                                if (!flag2 && !pushing)
                                {
                                    pushing = true;
                                }
                            }
                        }
                    }
                }
            }

            // The final blocked test respects ignoredColliders; a hit clears the counter and
            // returns true.
            flag = CheckColAtPlace((Vector2.right * dir), ignoredColliders, solid_layer);
            if (flag)
            {
                movementCounter.x = 0f;
                return true;
            }
            moveH -= dir;
            transform.position = new Vector2(transform.position.x + dir, transform.position.y);
        }
        return false;
    }

    /// <summary>
    /// Moves vertically one unit per pass. Going up, the stop test is ground ahead; going down, it
    /// is OnGround. A hit clears the counter and returns true unless stuck.
    /// </summary>
    public override bool MoveVExactPlatform(int moveV)
    {
        int dir = (int)Mathf.Sign(moveV);

        while (moveV != 0)
        {
            bool flag = dir > 0 ? CheckColInDir((Vector2.up * dir), ignoredColliders, ground_layer) : OnGround();
            if (flag && !isStuck)
            {
                movementCounter.y = 0f;
                return true;
            }
            moveV -= dir;
            transform.position = new Vector2(transform.position.x, transform.position.y + dir);

            // Riders on top move with each unit; flying ones are skipped only when going down, and
            // dashing players always.
            if (EntitiesOnTop.Count > 0)
            {
                foreach (var actor in EntitiesOnTop)
                {
                    if (actor.isFlying && dir < 0)
                    {
                        continue;
                    }
                    if (actor.GetComponent<Player>() != null)
                    {
                        if (actor.GetComponent<Player>().fsm.State == Player.States.Dash)
                        {
                            continue;
                        }
                    }

                    // Rhino and Stage5 riders take their own platform step instead, so that
                    // anything standing on them is carried too; immobile Stage5 riders take a plain
                    // step.
                    if (EntitiesOnBot.Count > 0)
                    {
                        foreach (var actor2 in EntitiesOnBot)
                        {
                            if (actor != actor2)
                            {
                                if (actor.GetComponent<RhinoEnemy>() != null)
                                {
                                    actor.GetComponent<RhinoEnemy>().MoveVExactPlatform(dir);
                                }
                                else if (actor.GetComponent<Stage5Enemy>() != null && !actor.GetComponent<Stage5Enemy>().isImmobile)
                                {
                                    actor.GetComponent<Stage5Enemy>().MoveVExactPlatform(dir);
                                }
                                else if (actor.transform.root != transform)
                                {
                                    actor.MoveVExact(dir);
                                }
                                break;
                            }
                        }
                    }
                    else
                    {
                        // With nothing below, any rider not under this body takes a plain vertical
                        // step.
                        if (actor.transform.root != transform)
                        {
                            actor.MoveVExact(dir);
                        }
                    }
                }
            }

            // Going down also drags actors below one unit; a player below is skipped while inWater
            // is set on this enemy, and dashing players are skipped.
            if (dir < 0)
            {
                if (EntitiesOnBot.Count > 0)
                {
                    foreach (var actor in EntitiesOnBot)
                    {
                        if (actor.GetComponent<Player>() != null)
                        {
                            if (inWater)
                            {
                                continue;
                            }
                        }

                        if (actor.GetComponent<Player>() != null)
                        {
                            if (actor.GetComponent<Player>().fsm.State == Player.States.Dash)
                            {
                                continue;
                            }
                        }
                        if (actor.transform.root != transform)
                        {
                            actor.MoveVExact(dir);
                        }
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// A shield held but not launched takes the ghost tint and drops the deathGround layer before
    /// the base switch; the platform's ghost flag is synced after the base has updated isGhost.
    /// </summary>
    protected override void EnterGhostMode()
    {
        if (antibodyShieldThrow != null && antibodyShieldThrow.gameObject.activeSelf)
        {
            if (!antibodyShieldThrow.isLaunched)
            {
                antibodyShieldThrow.sprite.color = ghostColor;
                antibodyShieldThrow.solid_layer &= ~(1 << GameManager.instance.deathGround_layer_value);
            }
        }

        base.EnterGhostMode();

        primeShieldCol2D.isGhost = isGhost;
    }

    /// <summary>
    /// The moving platform's ghost flag is synced after the base has cleared ghost mode.
    /// </summary>
    public override void ExitGhostMode()
    {
        base.ExitGhostMode();

        primeShieldCol2D.isGhost = isGhost;
    }

    /// <summary>
    /// Draws the Old attack box: red during play only while the stage is Old, and yellow in the
    /// editor at all times.
    /// </summary>
    void OnDrawGizmosSelected()
    {
        if (Application.isPlaying)
        {
            if (ageStage == FiveStageAger.AgeStage.Old)
            {
                Gizmos.color = Color.red;
                var point1 = (Vector2)transform.position + colliderOffset + new Vector2(-oldAttackRange.x / 2, -oldAttackRange.y / 2);
                var point2 = (Vector2)transform.position + colliderOffset + new Vector2(oldAttackRange.x / 2, oldAttackRange.y / 2);
                Gizmos.DrawLine(point1, new Vector3(point1.x, point2.y));
                Gizmos.DrawLine(new Vector3(point1.x, point2.y), point2);
                Gizmos.DrawLine(point2, new Vector3(point2.x, point1.y));
                Gizmos.DrawLine(new Vector3(point2.x, point1.y), point1);
            }
        }
        else
        {
            Gizmos.color = Color.yellow;
            var point1 = (Vector2)transform.position + colliderOffset + new Vector2(-oldAttackRange.x / 2, -oldAttackRange.y / 2);
            var point2 = (Vector2)transform.position + colliderOffset + new Vector2(oldAttackRange.x / 2, oldAttackRange.y / 2);
            Gizmos.DrawLine(point1, new Vector3(point1.x, point2.y));
            Gizmos.DrawLine(new Vector3(point1.x, point2.y), point2);
            Gizmos.DrawLine(point2, new Vector3(point2.x, point1.y));
            Gizmos.DrawLine(new Vector3(point2.x, point1.y), point1);
        }
    }
}
