/*
 * Drives the player's bow. Each Update reads aim input and the Age and DeAge triggers, tracks
 * which trigger is held and for how long, and while one stays down plays draw animations and aims
 * the bow. On release, AgeShot launches a pooled projectile along the bow's rotation, the
 * aim-assist point or endRotation, and ResetBowRotation restarts the cooldown. BowRotate turns the
 * bow and sets facing; with a controller it calls BowTrajectory, which fans raycasts around the
 * stick direction, picks a target through SetAimAssist and draws the aim line.
 * ControllerAimingTransition eases the bow toward an angle and records that angle in endRotation.
 */
using System.Collections;
using System.Collections.Generic;
using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;
using Rewired;

/// <summary>
/// Expects a Player component on the same GameObject. bowAndArmsAnim, lineRenderer,
/// projectileOrigin and the arrow-width transforms must be assigned in the Inspector, because Awake
/// and BowTrajectory dereference them directly.
/// </summary>
public class PlayerAgeShooterRiding : MonoBehaviour
{
    /// <summary>
    /// Fetched in Awake with GetComponent. It supplies the facing, state machine, animators and
    /// shooting permissions that the rest of this class reads.
    /// </summary>
    Player player;

    /// <summary>
    /// True while an Age or DeAge input is down, but it is updated only at the end of Update. The
    /// firing checks therefore see the previous frame's value, and drawing starts one frame after
    /// the press.
    /// </summary>
    [SerializeField] bool isShooting;
    /// <summary>
    /// Cleared at the top of each Update and set by AgeShot, so at most one projectile leaves per
    /// frame even when both release conditions hold.
    /// </summary>
    [SerializeField] bool isAgeShotReleased;
    /// <summary>
    /// Latched true on press and cleared at the end of Update once the input is up. The release
    /// frame therefore still sees it true, and that is exactly what the fire conditions test.
    /// </summary>
    [SerializeField] public bool isAgeTriggerHeld;
    [SerializeField] public bool isDeAgeTriggerHeld;
    [SerializeField] LayerMask glowbug_layer;

    [Header("Controller InputManager")]
    [SerializeField] Vector2 stick_input;

    /// <summary>
    /// Counts down with scaled time. When the aim stick is released while the movement stick is
    /// held, the movement stick is ignored until this reaches zero. At 60 fps, 0.02 drops to 0.0033
    /// (still ignored) and then to -0.013, so one frame is skipped. At timeScale 0.5 each step is
    /// about 0.0083, so two frames are skipped.
    /// </summary>
    [SerializeField] private float rightAnalogStickGrace_timer;
    [SerializeField] private float rightAnalogStickGraceDuration = 0.02f;

    /// <summary>
    /// Last non-zero stick direction, written by RotateGO and seeded from facing in BowTrajectory.
    /// Aim rays and the bow angle use it, so the aim holds when the stick returns to centre.
    /// </summary>
    [SerializeField] Vector2 last_stick_input;
    [SerializeField] Vector2 prev_stick_input;
    /// <summary>
    /// Controller angles are rounded to multiples of this value: 37° gives round(2.47) = 2, which
    /// is 30°.
    /// </summary>
    [SerializeField] float rotationIncrements = 15f;

    [Header("Aim Assist Properties")]
    [SerializeField] Transform bowArmsArrowWidthParent;
    /// <summary>
    /// Top and bottom edge points of the arrow. BowTrajectory casts parallel rays from them beside
    /// the main ray to decide whether a hit counts as an aim-assist target.
    /// </summary>
    [SerializeField] Transform bowArmsArrowWidthTop;
    [SerializeField] Transform bowArmsArrowWidthBot;

    /// <summary>
    /// Current assist target, cleared at the start of each controller BowTrajectory and by
    /// ResetBowRotation. When it is set, the aim line uses the assist colours and a controller shot
    /// heads to aimAssistTargetPosition.
    /// </summary>
    [SerializeField] Transform aimAssistTarget;
    /// <summary>
    /// Set when assist locks on. BowRotate clears it only once the bow is back within
    /// exitAssistSnappingDistance degrees of the stick. While it is set, the exit transition uses
    /// rotationSmoothSpeedExitAssist and the aim line follows the bow's own angle.
    /// </summary>
    [SerializeField] bool wasAimAssisting;
    [SerializeField] Vector2 aimAssistTargetPosition;
    [SerializeField] float exitAssistSnappingDistance = 5f;
    [SerializeField] Transform prevAimAssistTarget;
    /// <summary>
    /// Allocated in Awake with maxAimTargets entries.
    /// </summary>
    [SerializeField] RaycastHit2D[] aimTargets;
    [SerializeField] int maxAimTargets = 5;
    /// <summary>
    /// The fan in BowTrajectory tests offsets of i times this value, for i from 0 to
    /// aimAssistAngleAmount - 1, on each side of the stick. With the defaults it reaches 18° either
    /// way.
    /// </summary>
    [SerializeField] float aimAssistAngleIncrement = 2f;
    [SerializeField] int aimAssistAngleAmount = 10;

    [SerializeField] float distanceSmoothSpeed = 0.1f;
    /// <summary>
    /// Durations passed as timeToMove to ControllerAimingTransition: toward an assist target,
    /// toward the stick with no assist, and toward the stick when leaving assist. The coroutine
    /// advances t by fixedUnscaledDeltaTime / timeToMove per frame. With a 0.02 fixed step, 0.2
    /// therefore takes 10 frames whatever the time scale.
    /// </summary>
    [SerializeField] float rotationSmoothSpeed = 0.2f;
    [SerializeField] float rotationSmoothSpeedNoAssist = 0.1f;
    [SerializeField] float rotationSmoothSpeedExitAssist = 0.5f;
    /// <summary>
    /// Target angles last recorded by ControllerAimingTransition. AgeShot uses them for controller
    /// shots that have no assist target.
    /// </summary>
    [SerializeField] Vector3 endRotation;
    
    /// <summary>
    /// Time.timeScale applied while a controller player holds a draw animation.
    /// </summary>
    [SerializeField] float slowMotionTime = 0.5f;
    /// <summary>
    /// Marks that Update lowered the time scale, so Update restores timeScale to 1 only when it was
    /// the one that changed it.
    /// </summary>
    [SerializeField] bool isSlowMo;    
    
    /// <summary>
    /// SetAimAssist skips any target whose CenterPointHandler is this one.
    /// </summary>
    public CenterPointHandler ignoreCenterPointHandler;

    /// <summary>
    /// Handle to the running ControllerAimingTransition. It is stopped before a new one starts, so
    /// only one coroutine rotates the bow.
    /// </summary>
    private IEnumerator controllerTransitionIEnum;
    private IEnumerator updateLaserIEnum;

    [Header("Bow Properties")]
    [SerializeField] GameObject bowAndArmsGO;
    public Animator bowAndArmsAnim;
    public SpriteRenderer bowAndArmsAnimSR;
    /// <summary>
    /// Local positions of the bow arms while standing and while ducking. Update picks one from the
    /// player's animation state, and picks again from the state machine while drawing.
    /// </summary>
    [SerializeField] Vector2 bowAndArmsOriginalPos;
    [SerializeField] Vector2 bowAndArmsDuckPos;
    public bool isRotating;
    
    [Header("Projectile Properties")]
    [SerializeField] GameObject projectileOrigin;
    /// <summary>
    /// World position of projectileOrigin, captured each Update before any shot. AgeShot spawns the
    /// projectile here while riding.
    /// </summary>
    [SerializeField] Vector2 projectileOriginRidingPosition;

    [SerializeField] float projectileSpeed;
    [SerializeField] float projectileDuration;
    [SerializeField] float projectileFireRate;
    /// <summary>
    /// Cooldown counted down with scaled time while positive. Drawing and firing run only once it
    /// is at or below zero, and ResetBowRotation sets it back to projectileFireRate.
    /// </summary>
    public float projectileFireRateTimer;
    /// <summary>
    /// Set to projectileMaxPower on every drawing frame and handed to the shot. AgeShot and the
    /// blocked-shooting path set it to 0, and both release checks need it non-zero, so a release
    /// with no drawing frame fires nothing.
    /// </summary>
    [SerializeField] float projectilePower;
    [SerializeField] float projectilePowerIncrement;
    [SerializeField] float projectileMaxPower;
    [SerializeField] float projectilePowerTimer;
    [SerializeField] float projectilePowerDuration;
    [SerializeField] Sprite ageProjectileSprite;
    [SerializeField] Sprite deAgeProjectileSprite;
    [SerializeField] Sprite portalProjectileSprite;
    [SerializeField] GameObject ageProjectile;

    /// <summary>
    /// Grows on demand: AgeShot reuses the first inactive projectile and instantiates a new one
    /// only when all are active.
    /// </summary>
    [SerializeField] List<GameObject> projectilePool;

    /// <summary>
    /// Seconds each trigger has been latched, in scaled time, reset to 0 when its input is
    /// released. When both triggers are held, the unfrozen drawing code compares them so the
    /// trigger pressed first picks the animation.
    /// </summary>
    [SerializeField] float age_held_dur;
    [SerializeField] float deAge_held_dur;

    /// <summary>
    /// While this is non-null, Update gives animator layer 1 full weight. AgeShot copies it into
    /// the next shot and then clears it, so it applies to a single projectile.
    /// </summary>
    [SerializeField] public Portal portal;
    
    [Header("Particles")]
    [SerializeField] GameObject muzzleFlashPrefab;
    
    /// <summary>
    /// Drawn in its own local space (set in Awake), so every point fed to it goes through
    /// InverseTransformPoint.
    /// </summary>
    [SerializeField] LineRenderer lineRenderer;
    [Header("Line Renderer")]
    [SerializeField] Color defaultLineRendererStartColor = Color.white;
    [SerializeField] Color defaultLineRendererEndColor = Color.white;
    [SerializeField] Color aimAssistLineRendererStartColor = Color.white;
    [SerializeField] Color aimAssistLineRendererEndColor = Color.white;
    [SerializeField] LayerMask line_layer;
    /// <summary>
    /// Maximum length of every aim and assist raycast, and the length of the aim line when nothing
    /// is hit.
    /// </summary>
    [SerializeField] float lineRendererDistance = 1000f;

    /// <summary>
    /// Awake runs before Start, so the Player reference, the line renderer setup and the assist
    /// buffer exist before the first Update.
    /// </summary>
    void Awake()
    {
        player = GetComponent<Player>();

        lineRenderer.transform.localPosition = Vector3.zero;

        // Local space keeps the line attached to the bow as it moves. Positions set later must
        // therefore be local to the line renderer.
        lineRenderer.useWorldSpace = false;

        aimTargets = new RaycastHit2D[maxAimTargets];

        // Replaces any Inspector value with the first SpriteRenderer on the bow animator or its
        // children.
        bowAndArmsAnimSR = bowAndArmsAnim.GetComponentInChildren<SpriteRenderer>();
    }


    // Use this for initialization
    void Start()
    {
        // The pool starts empty, and AgeShot fills it as shots are needed.
        projectilePool = new List<GameObject>();

        // Casts the GameManager value to a LayerMask, which treats it as mask bits. SetAimAssist
        // passes it to player.CheckColInDir.
        glowbug_layer = (LayerMask)GameManager.instance.glowbug_layer_value;

    }

    // Update is called once per frame
    void Update()
    {

        // Nothing runs while paused. Slow motion sets timeScale to slowMotionTime rather than 0,
        // so drawing continues under it.
        if (Time.timeScale == 0)
            return;


        // Portal mode, and exit-portal mode with a controller, suspend all bow input and leave
        // latches and timers as they are.
        if (GameManager.instance.playerIsInPortalMode)
        {
            return;
        }

        if (GameManager.instance.isUsingController && player.isExitPortalMode)
        {
            return;
        }

        // Allows one AgeShot this frame.
        isAgeShotReleased = false;

        // Death clears shooting and power, so a draw in progress cannot fire on release.
        if (player.isDead)
        {
            isShooting = false;
            projectilePower = 0;
        }

        if (rightAnalogStickGrace_timer > 0)
        {
            rightAnalogStickGrace_timer -= Time.deltaTime;
        }

        // Animator layer 1 gets full weight while a portal is loaded and zero weight otherwise.
        // The player's animators are touched only while they are active and enabled.
        if (portal != null)
        {
            if (player.animator.isActiveAndEnabled)
            {
                player.animator.SetLayerWeight(1, 1);
            }

            if (player.animator2.isActiveAndEnabled)
            {
                player.animator2.SetLayerWeight(1, 1);
            }

            bowAndArmsAnim.SetLayerWeight(1, 1);
        }
        else
        {
            if (player.animator.isActiveAndEnabled)
            {
                player.animator.SetLayerWeight(1, 0);
            }

            if (player.animator2.isActiveAndEnabled)
            {
                player.animator2.SetLayerWeight(1, 0);
            }

            bowAndArmsAnim.SetLayerWeight(1, 0);
        }

        // The aim line is visible only while the bow is rotating.
        if (!isRotating && lineRenderer.enabled)
        {
            lineRenderer.enabled = false;
        }

   
        // Reads the aim stick; a zero result is treated as no input. With a controller, while
        // rotating with the aim stick centred, the movement stick aims instead once the grace
        // timer has run out. While the aim stick is in use and the movement stick is also active,
        // the timer restarts, so a quick release of the aim stick does not snap to the movement
        // direction.
        stick_input = ControllerStickHandler.CheckDeadZone(GameManager.RwGetAxis("Aim X"), GameManager.RwGetAxis("Aim Y"), GameManager.instance.deadZone);
        if (stick_input == Vector2.zero && isRotating && GameManager.instance.isUsingController)
        {
            if (rightAnalogStickGrace_timer <= 0)
                stick_input = ControllerStickHandler.CheckDeadZone(GameManager.RwGetAxis("Horizontal"), GameManager.RwGetAxis("Vertical"), GameManager.instance.deadZone);
        }
        else
        {
            if (GameManager.instance.isUsingController && isRotating)
            {
                if (ControllerStickHandler.CheckDeadZone(GameManager.RwGetAxis("Horizontal"), GameManager.RwGetAxis("Vertical"), GameManager.instance.deadZone) != Vector2.zero)
                {
                    rightAnalogStickGrace_timer = rightAnalogStickGraceDuration;
                }
            }
        }

        // Latches each trigger on press. Controller triggers are axes rounded to the nearest whole
        // number, so 0.6 counts as pressed and 0.4 does not. Keyboard and mouse use buttons.
        if (GameManager.instance.isUsingController)
        {
            if (Mathf.Round(GameManager.RwGetAxis("Age")) == 1 && !isAgeTriggerHeld)
            {
                isAgeTriggerHeld = true;

            }
            if (Mathf.Round(GameManager.RwGetAxis("DeAge")) == 1 && !isDeAgeTriggerHeld)
            {
                isDeAgeTriggerHeld = true;
            }
        }
        else
        {
            if (GameManager.RwGetButton("Age") && !isAgeTriggerHeld)
            {
                isAgeTriggerHeld = true;
            }
            if (GameManager.RwGetButton("DeAge") && !isDeAgeTriggerHeld)
            {
                isDeAgeTriggerHeld = true;
            }
        }

        // Held times grow with scaled time, so at the default slow-motion scale of 0.5 they rise
        // at half real speed.
        if (isAgeTriggerHeld)
        {
            age_held_dur += Time.deltaTime;
        }
        if (isDeAgeTriggerHeld)
        {
            deAge_held_dur += Time.deltaTime;
        }

        // Slow motion applies only with a controller, while isShooting is set and the bow is in
        // any of the four draw states.
        if (isShooting && (bowAndArmsAnim.GetCurrentAnimatorStateInfo(0).IsName("Draw") || bowAndArmsAnim.GetCurrentAnimatorStateInfo(0).IsName("ShiftDraw") || bowAndArmsAnim.GetCurrentAnimatorStateInfo(0).IsName("DrawDeAge") || bowAndArmsAnim.GetCurrentAnimatorStateInfo(0).IsName("ShiftDrawDeAge")) && GameManager.instance.isUsingController)
        {
            isSlowMo = true;
            Time.timeScale = slowMotionTime;
        }
        else if (isSlowMo)
        {
            isSlowMo = false;
            Time.timeScale = 1.0f;
        }

        // When shooting is blocked (no permission, dead, webbed or spinning), the bow animation
        // drops to None on both layers and every latch, held time and the power are cleared before
        // returning. The later latch and isShooting updates are skipped, so a held trigger needs
        // one unblocked frame to set isShooting before drawing resumes.
        if (!player.canShoot || player.isDead || player.isWebbed || player.animator.GetCurrentAnimatorStateInfo(0).IsName("Spin"))
        {
            if (gameObject.activeSelf)
            {
                if (!bowAndArmsAnim.GetCurrentAnimatorStateInfo(0).IsName("None"))
                {
                    bowAndArmsAnim.Play("None", 0);
                    bowAndArmsAnim.Play("None", 1);
                }
            }

            // In this check and the other isShooting checks, the Age axis is rounded while the
            // DeAge axis must read exactly 1.
            if (GameManager.RwGetButton("Age") || Mathf.Round(GameManager.RwGetAxis("Age")) == 1 || GameManager.RwGetButton("DeAge") || GameManager.RwGetAxis("DeAge") == 1)
            {
                isShooting = false;
            }
            isAgeTriggerHeld = false;
            isDeAgeTriggerHeld = false;
            age_held_dur = deAge_held_dur = 0f;
            projectilePower = 0f;
            return;
        }

        // Ducking or DuckShoot on either player animator lowers the bow arms.
        bowAndArmsGO.transform.localPosition = (player.animator.GetCurrentAnimatorStateInfo(0).IsName("Ducking") || player.animator.GetCurrentAnimatorStateInfo(0).IsName("DuckShoot") || player.animator2.GetCurrentAnimatorStateInfo(0).IsName("Ducking") || player.animator2.GetCurrentAnimatorStateInfo(0).IsName("DuckShoot")) ? bowAndArmsDuckPos : bowAndArmsOriginalPos;

        // Refreshed before AgeShot can run this frame.
        projectileOriginRidingPosition = projectileOrigin.transform.position;

        if (projectileFireRateTimer <= 0)
        {
            // In LaunchMode nothing is drawn or fired, but trigger latches and isShooting are
            // still updated below.
            if(player.fsm.State != Player.States.LaunchMode)
            {
                if (!player.canShoot || player.isWebbed)
                    return;

                // Drawing requires isShooting from an earlier frame plus an input that is still
                // down. Power jumps straight to projectileMaxPower, with no charge-up.
                if (isShooting && (GameManager.RwGetButton("Age") || Mathf.Round(GameManager.RwGetAxis("Age")) == 1 || GameManager.RwGetButton("DeAge") || GameManager.RwGetAxis("DeAge") == 1))
                {
                    projectilePower = projectileMaxPower;

                    // Sprites are unflipped while drawing, except during a wall run. AgeShot may
                    // flip them again when it fires.
                    if (player.fsm.State != Player.States.WallRun)
                    {
                        player.sr.flipX = false;
                        player.sr2.flipX = false;
                    }

                    bowAndArmsGO.transform.localPosition = (player.fsm.State == Player.States.Ducking) ? bowAndArmsDuckPos : bowAndArmsOriginalPos;

                    print("bowAndArmsGO.transform.eulerAngles " + bowAndArmsGO.transform.eulerAngles);
                    // The aim follows input only while the bow is not in its Shoot or ShiftShoot
                    // state, which freezes the aim for the shot animation.
                    if (!bowAndArmsAnim.GetCurrentAnimatorStateInfo(0).IsName("Shoot") && !bowAndArmsAnim.GetCurrentAnimatorStateInfo(0).IsName("ShiftShoot"))
                    {
                        BowRotate();
                    }

                    print("bowAndArmsGO.transform.eulerAngles " + bowAndArmsGO.transform.eulerAngles);
                    if (!bowAndArmsAnim.GetCurrentAnimatorStateInfo(0).IsName("Shoot") && !bowAndArmsAnim.GetCurrentAnimatorStateInfo(0).IsName("ShiftShoot"))
                    {
                        // BowRotate may already have run BowTrajectory this frame. This call runs
                        // it again with initRot false, so an assist target found here is eased
                        // toward rather than snapped to.
                        BowTrajectory();
                    }

                    print("bowAndArmsGO.transform.eulerAngles " + bowAndArmsGO.transform.eulerAngles);
                    // With time frozen, the Shift variants of the bow animations are used.
                    if (!GameManager.instance.isTimeFrozen)
                    {
                        // Unfrozen order: when both triggers are latched, the one with the longer
                        // held time, meaning the one pressed first, decides. For example, age held
                        // 0.3 s and de-age held 0.5 s gives 0.3 < 0.5, so DrawDeAge plays. When
                        // only de-age is latched, DrawDeAge plays.
                        if (isAgeTriggerHeld)
                        {
                            if (isDeAgeTriggerHeld && age_held_dur < deAge_held_dur)
                            {
                                if (bowAndArmsAnim.gameObject.activeSelf)
                                {
                                    if (!bowAndArmsAnim.GetCurrentAnimatorStateInfo(0).IsName("Draw"))
                                    {
                                        bowAndArmsAnim.Play("DrawDeAge", 0);
                                        bowAndArmsAnim.Play("DrawDeAge", 1);
                                    }
                                }
                            }
                            else
                            {
                                if (bowAndArmsAnim.gameObject.activeSelf)
                                {
                                    if (!bowAndArmsAnim.GetCurrentAnimatorStateInfo(0).IsName("Draw"))
                                    {
                                        bowAndArmsAnim.Play("Draw", 0);
                                        bowAndArmsAnim.Play("Draw", 1);
                                    }
                                }
                            }
                        }
                        else if (isDeAgeTriggerHeld)
                        {
                            if (isAgeTriggerHeld && age_held_dur > deAge_held_dur)
                            {
                                if (bowAndArmsAnim.gameObject.activeSelf)
                                {
                                    if (!bowAndArmsAnim.GetCurrentAnimatorStateInfo(0).IsName("DrawDeAge"))
                                    {
                                        bowAndArmsAnim.Play("Draw", 0);
                                        bowAndArmsAnim.Play("Draw", 1);
                                    }
                                }
                            }
                            else
                            {
                                if (bowAndArmsAnim.gameObject.activeSelf)
                                {
                                    if (!bowAndArmsAnim.GetCurrentAnimatorStateInfo(0).IsName("DrawDeAge"))
                                    {
                                        bowAndArmsAnim.Play("DrawDeAge", 0);
                                        bowAndArmsAnim.Play("DrawDeAge", 1);
                                    }
                                }
                            }
                        }

                        // The player body follows. Ducking uses DuckShoot, a wall run plays
                        // nothing here, deep water (in water but not shallow) uses SwimDraw, and
                        // anything else uses Draw. Each plays only when canAnimate is set.
                        if (player.fsm.State != Player.States.Ducking)
                        {
                            if (player.fsm.State != Player.States.WallRun)
                            {
                                if (!player.inWater || player.inShallowWater)
                                {
                                    if (gameObject.activeSelf)
                                    {
                                        if (!player.animator.GetCurrentAnimatorStateInfo(0).IsName("Draw") && player.canAnimate)
                                        {
                                            player.animator.Play("Draw", 0);
                                            player.animator.Play("Draw", 1);
                                        }
                                    }
                                }
                                else
                                {
                                    if (gameObject.activeSelf)
                                    {
                                        if (!player.animator.GetCurrentAnimatorStateInfo(0).IsName("SwimDraw") && player.canAnimate)
                                        {
                                            player.animator.Play("SwimDraw", 0);
                                            player.animator.Play("SwimDraw", 1);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (gameObject.activeSelf)
                            {
                                if (!player.animator.GetCurrentAnimatorStateInfo(0).IsName("DuckShoot") && player.canAnimate)
                                {
                                    player.animator.Play("DuckShoot", 0);
                                    player.animator.Play("DuckShoot", 1);
                                }
                            }
                        }
                    }
                    else
                    {

                        // The frozen order differs: the de-age latch is tested first, so with both
                        // triggers held ShiftDrawDeAge plays whichever was pressed first.
                        if (isDeAgeTriggerHeld)
                        {
                            if (isAgeTriggerHeld && age_held_dur > deAge_held_dur)
                            {
                                if (bowAndArmsAnim.gameObject.activeSelf)
                                {
                                    if (!bowAndArmsAnim.GetCurrentAnimatorStateInfo(0).IsName("ShiftDrawDeAge"))
                                    {

                                        bowAndArmsAnim.Play("ShiftDrawDeAge", 0);
                                        bowAndArmsAnim.Play("ShiftDrawDeAge", 1);
                                    }
                                }
                            }
                            else
                            {
                                if (bowAndArmsAnim.gameObject.activeSelf)
                                {
                                    if (!bowAndArmsAnim.GetCurrentAnimatorStateInfo(0).IsName("ShiftDrawDeAge"))
                                    {
                                        bowAndArmsAnim.Play("ShiftDrawDeAge", 0);
                                        bowAndArmsAnim.Play("ShiftDrawDeAge", 1);
                                    }
                                }
                            }
                        }
                        else if (isAgeTriggerHeld)
                        {
                            if (isDeAgeTriggerHeld && age_held_dur < deAge_held_dur)
                            {
                                if (bowAndArmsAnim.gameObject.activeSelf)
                                {
                                    if (!bowAndArmsAnim.GetCurrentAnimatorStateInfo(0).IsName("ShiftDraw"))
                                    {
                                        bowAndArmsAnim.Play("ShiftDraw", 0);
                                        bowAndArmsAnim.Play("ShiftDraw", 1);
                                    }
                                }
                            }
                            else
                            {
                                if (bowAndArmsAnim.gameObject.activeSelf)
                                {
                                    if (!bowAndArmsAnim.GetCurrentAnimatorStateInfo(0).IsName("ShiftDraw"))
                                    {
                                        bowAndArmsAnim.Play("ShiftDraw", 0);
                                        bowAndArmsAnim.Play("ShiftDraw", 1);
                                    }
                                }
                            }
                        }
                        // While time is frozen, the second animator carries the body animation,
                        // and it is skipped while the first animator is in WallRun.
                        if (!player.animator.GetCurrentAnimatorStateInfo(0).IsName("WallRun"))
                        {
                            if (player.fsm.State != Player.States.Ducking)
                            {
                                if (!player.inWater || player.inShallowWater)
                                {
                                    if (player.animator2.gameObject.activeSelf)
                                    {
                                        if (!player.animator2.GetCurrentAnimatorStateInfo(0).IsName("Draw") && player.canAnimate)
                                        {
                                            player.animator2.Play("Draw", 0);
                                            player.animator2.Play("Draw", 1);
                                        }
                                    }
                                }
                                else
                                {
                                    if (player.animator2.gameObject.activeSelf)
                                    {
                                        if (!player.animator2.GetCurrentAnimatorStateInfo(0).IsName("SwimDraw") && player.canAnimate)
                                        {
                                            player.animator2.Play("SwimDraw", 0);
                                            player.animator2.Play("SwimDraw", 1);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                if (player.animator2.gameObject.activeSelf)
                                {
                                    if (!player.animator2.GetCurrentAnimatorStateInfo(0).IsName("DuckShoot") && player.canAnimate)
                                    {
                                        player.animator2.Play("DuckShoot", 0);
                                        player.animator2.Play("DuckShoot", 1);
                                    }
                                }
                            }
                        }
                    }                     
                }
                else
                {
                    // Not drawing: isRotating drops only once the bow animation has reached None,
                    // so the rotating state lasts through the shot animation.
                    if (bowAndArmsAnim.GetCurrentAnimatorStateInfo(0).IsName("None"))
                    {
                        isRotating = false;
                    }

                    if (lineRenderer.enabled)
                    {
                        lineRenderer.enabled = false;
                    }
                }

                // A released trigger restarts its held time from zero before its latch is cleared
                // at the end of Update.
                if (GameManager.instance.isUsingController)
                {
                    if (Mathf.Round(GameManager.RwGetAxis("Age")) == 0 && isAgeTriggerHeld)
                    {
                        age_held_dur = 0;
                    }
                    if (Mathf.Round(GameManager.RwGetAxis("DeAge")) == 0 && isDeAgeTriggerHeld)
                    {
                        deAge_held_dur = 0;
                    }
                }
                else
                {
                    if (!GameManager.RwGetButton("Age") && isAgeTriggerHeld)
                    {
                        age_held_dur = 0;
                    }
                    if (!GameManager.RwGetButton("DeAge") && isDeAgeTriggerHeld)
                    {
                        deAge_held_dur = 0;
                    }
                }

                // The age shot fires only when no de-age input is down. With mouse and keyboard,
                // the Age button must be up, the age latch still set and DeAge up. With a
                // controller, the rounded Age axis must be 0, the latch set and DeAge not at 1.
                // Releasing Age while still holding DeAge therefore fires nothing, and the age
                // latch clears at the end of this frame.
                if  ( ((!GameManager.instance.isUsingController && !GameManager.RwGetButton("Age") && isAgeTriggerHeld && !GameManager.RwGetButton("DeAge")) || (GameManager.instance.isUsingController && Mathf.Round(GameManager.RwGetAxis("Age")) == 0 && isAgeTriggerHeld && GameManager.RwGetAxis("DeAge") != 1)) && projectilePower != 0)
                {


                    // Makes one last aim update before firing, unless the shot animation is
                    // already playing.
                    if (!bowAndArmsAnim.GetCurrentAnimatorStateInfo(0).IsName("Shoot") && !bowAndArmsAnim.GetCurrentAnimatorStateInfo(0).IsName("ShiftShoot"))
                    {
                        BowRotate();
                    }

                    if (!GameManager.instance.isTimeFrozen)
                    {

                        if (bowAndArmsAnim.gameObject.activeSelf)
                        {
                            if (!bowAndArmsAnim.GetCurrentAnimatorStateInfo(0).IsName("Shoot"))
                            {
                                bowAndArmsAnim.Play("Shoot", 0);
                                bowAndArmsAnim.Play("Shoot", 1);
                            }
                        }
        
                    }
                    else
                    {
                        if (bowAndArmsAnim.gameObject.activeSelf)
                        {
                            if (!bowAndArmsAnim.GetCurrentAnimatorStateInfo(0).IsName("ShiftShoot"))
                            {
                                bowAndArmsAnim.Play("ShiftShoot", 0);
                                bowAndArmsAnim.Play("ShiftShoot", 1);
                            }
                        }

                    }
                    // Body shoot animation, skipped during WallRun. Unlike drawing, any inWater
                    // state, shallow or not, selects SwimShoot, which plays only on the first
                    // animator.
                    if (!player.animator.GetCurrentAnimatorStateInfo(0).IsName("WallRun"))
                    {
                        if (player.fsm.State != Player.States.Ducking)
                        {
                            if (!player.inWater)
                            {
                                if (gameObject.activeSelf)
                                {
                                    if (!player.animator.GetCurrentAnimatorStateInfo(0).IsName("Shoot") && player.canAnimate)
                                    {
                                        player.animator.Play("Shoot", 0);
                                        player.animator.Play("Shoot", 1);
                                    }
                                }
                                if (player.animator2.gameObject.activeSelf)
                                {
                                    if (!player.animator2.GetCurrentAnimatorStateInfo(0).IsName("Shoot") && player.canAnimate)
                                    {
                                        player.animator2.Play("Shoot", 0);
                                        player.animator2.Play("Shoot", 1);
                                    }
                                }
                            }
                            else
                            {
                                if (gameObject.activeSelf)
                                {
                                    if (!player.animator.GetCurrentAnimatorStateInfo(0).IsName("SwimShoot") && player.canAnimate)
                                    {
                                        player.animator.Play("SwimShoot", 0);
                                        player.animator.Play("SwimShoot", 1);
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (gameObject.activeSelf)
                            {
                                if (!player.animator.GetCurrentAnimatorStateInfo(0).IsName("DuckShoot") && player.canAnimate)
                                {
                                    player.animator.Play("DuckShoot", 0);
                                    player.animator.Play("DuckShoot", 1);
                                }
                            }
                            if (player.animator2.gameObject.activeSelf)
                            {
                                if (!player.animator2.GetCurrentAnimatorStateInfo(0).IsName("DuckShoot") && player.canAnimate)
                                {
                                    player.animator2.Play("DuckShoot", 0);
                                    player.animator2.Play("DuckShoot", 1);
                                }
                            }
                        }
                    }
                    // Fires the age projectile. The cooldown reset follows only if
                    // player.ageShotAnimTimer has run out; ResetBowRotation sets that timer back
                    // to player.ageShotAnimTime.
                    AgeShot(true);
                    if (player.ageShotAnimTimer <= 0)
                        ResetBowRotation();

                }

                // Mirrors the age release check, with an extra isAgeShotReleased test so a de-age
                // shot cannot follow an age shot in the same frame.
                if ( ((!GameManager.instance.isUsingController && !GameManager.RwGetButton("Age") && isDeAgeTriggerHeld && !GameManager.RwGetButton("DeAge")) || (GameManager.instance.isUsingController && Mathf.Round(GameManager.RwGetAxis("DeAge")) == 0 && isDeAgeTriggerHeld && GameManager.RwGetAxis("Age") != 1)) && projectilePower != 0 && !isAgeShotReleased)
                { 
                    if (!bowAndArmsAnim.GetCurrentAnimatorStateInfo(0).IsName("Shoot") && !bowAndArmsAnim.GetCurrentAnimatorStateInfo(0).IsName("ShiftShoot"))
                    {
                        BowRotate();
                    }

                    if (!GameManager.instance.isTimeFrozen)
                    {
                        if (bowAndArmsAnim.gameObject.activeSelf)
                        {
                            if (!bowAndArmsAnim.GetCurrentAnimatorStateInfo(0).IsName("ShootDeAge"))
                            {
                                bowAndArmsAnim.Play("ShootDeAge", 0);
                                bowAndArmsAnim.Play("ShootDeAge", 1);
                            }
                        }
                    }
                    else
                    {
                        if (bowAndArmsAnim.gameObject.activeSelf)
                        {
                            if (!bowAndArmsAnim.GetCurrentAnimatorStateInfo(0).IsName("ShiftShootDeAge"))
                            {
                                bowAndArmsAnim.Play("ShiftShootDeAge", 0);
                                bowAndArmsAnim.Play("ShiftShootDeAge", 1);
                            }
                        }
                    }

                    // Unlike the age branch, there is no swim variant here.
                    if (!player.animator.GetCurrentAnimatorStateInfo(0).IsName("WallRun"))
                    {
                        if (player.fsm.State != Player.States.Ducking)
                        {
                            if (gameObject.activeSelf)
                            {
                                if (!player.animator.GetCurrentAnimatorStateInfo(0).IsName("Shoot") && player.canAnimate)
                                {
                                    player.animator.Play("Shoot", 0);
                                    player.animator.Play("Shoot", 1);
                                }
                            }
                            if (player.animator2.gameObject.activeSelf)
                            {
                                if (!player.animator2.GetCurrentAnimatorStateInfo(0).IsName("Shoot") && player.canAnimate)
                                {
                                    player.animator2.Play("Shoot", 0);
                                    player.animator2.Play("Shoot", 1);
                                }
                            }
                        }
                        else
                        {
                            if (gameObject.activeSelf)
                            {
                                if (!player.animator.GetCurrentAnimatorStateInfo(0).IsName("DuckShoot") && player.canAnimate)
                                {
                                    player.animator.Play("DuckShoot", 0);
                                    player.animator.Play("DuckShoot", 1);
                                }
                            }
                            if (player.animator2.gameObject.activeSelf)
                            {
                                if (!player.animator2.GetCurrentAnimatorStateInfo(0).IsName("DuckShoot") && player.canAnimate)
                                {
                                    player.animator2.Play("DuckShoot", 0);
                                    player.animator2.Play("DuckShoot", 1);
                                }
                            }
                        }
                    }
                    // Fires the de-age projectile, with the same conditional reset as the age
                    // shot.
                    AgeShot(false);
                    if (player.ageShotAnimTimer <= 0)
                        ResetBowRotation();

                }

            }
        }
        else
        {
            // The cooldown uses scaled time, so slow motion stretches it in real time.
            projectileFireRateTimer -= Time.deltaTime;
        }


        // Latches clear only now, after the firing checks. Clearing them earlier would hide the
        // release frame on which a shot is fired.
        if (GameManager.instance.isUsingController)
        {
            if (Mathf.Round(GameManager.RwGetAxis("Age")) == 0 && isAgeTriggerHeld)
            {
                isAgeTriggerHeld = false;
            }
            if (Mathf.Round(GameManager.RwGetAxis("DeAge")) == 0 && isDeAgeTriggerHeld)
            {
                isDeAgeTriggerHeld = false;
            }
        }
        else
        {
            if (!GameManager.RwGetButton("Age") && isAgeTriggerHeld)
            {
                isAgeTriggerHeld = false;
            }
            if (!GameManager.RwGetButton("DeAge") && isDeAgeTriggerHeld)
            {
                isDeAgeTriggerHeld = false;
            }
        }

        // isShooting follows the inputs last, so it runs one frame behind the presses read above.
        if (!isShooting)
        {
            if (GameManager.RwGetButton("Age") || Mathf.Round(GameManager.RwGetAxis("Age")) == 1 || GameManager.RwGetButton("DeAge") || GameManager.RwGetAxis("DeAge") == 1)
            {
                isShooting = true;
            }
        }
        else
        {
            if (!(GameManager.RwGetButton("Age") || Mathf.Round(GameManager.RwGetAxis("Age")) == 1 || GameManager.RwGetButton("DeAge") || GameManager.RwGetAxis("DeAge") == 1))
            {
                isShooting = false;
            }
        }

    }

    /// <summary>
    /// Called after a shot. It restores power and timers, restarts the cooldown, hides the aim line
    /// and forgets the stick and assist history. The next draw then starts from the current stick
    /// or facing rather than the previous aim.
    /// </summary>
    void ResetBowRotation()
    {
        projectilePower = projectilePowerIncrement;
        projectilePowerTimer = projectilePowerDuration;
        projectileFireRateTimer = projectileFireRate;
        player.ageShotAnimTimer = player.ageShotAnimTime;

        if (lineRenderer.enabled || !player.canShoot)
            lineRenderer.enabled = false;

        stick_input = Vector3.zero;
        prev_stick_input = last_stick_input = Vector3.zero;
        aimAssistTarget = prevAimAssistTarget = null;
    }

    /// <summary>
    /// While the player is dead, the bow animations are forced to None after Update each frame.
    /// Like Update, this is skipped in portal mode.
    /// </summary>
    private void LateUpdate()
    {
        if (GameManager.instance.playerIsInPortalMode)
        {
            return;
        }

        if (player.isDead)
        {
            bowAndArmsAnim.Play("None", 0);
            bowAndArmsAnim.Play("None", 1);
        }
    }


    /// <summary>
    /// Launches one projectile. Once the isAgeShotReleased flag is set, a second call in the same
    /// frame returns at once.
    /// </summary>
    void AgeShot(bool isAge)
    {

        if (isAgeShotReleased)
        {
            return;
        }

        isAgeShotReleased = true;

        // Plays the camera shake preset named AgeShot through ProCamera2D.
        ProCamera2DShake.Instance.Shake("AgeShot");

        if (muzzleFlashPrefab != null)
        {
            // The flash is spawned without a parent, so it stays where the shot left instead of
            // following the bow.
            EmitWithoutParent(muzzleFlashPrefab, projectileOrigin.transform.position, projectileOrigin.transform.parent.rotation);
        }

        // Reuses the first inactive pooled object. Only when all are active is a new one
        // instantiated and added.
        GameObject ageshot = projectilePool.Find(g => !g.activeSelf);

        if (ageshot == null)
        {
            ageshot = Instantiate(ageProjectile);
            projectilePool.Add(ageshot);
        }

        AgeShot ageShotScript;

        // A pooled object without an AgeShot component ends the call here and stays inactive in
        // the pool. isAgeShotReleased stays set, so no other shot leaves this frame.
        if (ageshot.GetComponent<AgeShot>() != null)
        {
            ageShotScript = ageshot.GetComponent<AgeShot>();
        }
        else
        {
            print("AgeShot doesnt exist");
            return;
        }

        ageShotScript.isGhost = player.isGhost;

        if (ageShotScript.projectileSprite == null)
        {
            ageShotScript.projectileSprite = ageShotScript.GetComponent<SpriteRenderer>();
        }

        // Ghost shots take the ghost tint and drop the death-ground layer from their collision
        // mask; normal shots are white and include it. For a layer value of 9, the bit is 1 << 9 =
        // 512.
        if (ageShotScript.isGhost)
        {
            ageShotScript.projectileSprite.color = player.ghostColor;
            ageShotScript.shotCollision &= ~(1 << GameManager.instance.deathGround_layer_value);
        }
        else
        {
            ageShotScript.projectileSprite.color = Color.white;
            ageShotScript.shotCollision |= (1 << GameManager.instance.deathGround_layer_value);
        }

        // Starts from the bow's rotation. Scaling x and y by -1 equals a 180° turn in 2D, so a
        // projectile that copies only the rotation may need 180° added to match where the mirrored
        // bow points. The two checks below add it for specific angle and scale pairs and flip the
        // player sprites unless riding or wall running.
        Quaternion ageShotRot = bowAndArmsGO.transform.rotation;

        if (bowAndArmsGO.transform.eulerAngles.z > 90 && bowAndArmsGO.transform.eulerAngles.z < 270)
        {
            if ((bowAndArmsGO.transform.localScale == new Vector3(1, 1, 1)))
            {
                ageShotRot = Quaternion.Euler(ageShotRot.eulerAngles.x, ageShotRot.eulerAngles.y, ageShotRot.eulerAngles.z + 180);

                if (player.fsm.State != Player.States.Riding && player.fsm.State != Player.States.WallRun)
                {
                    player.sr.flipX = true;
                    player.sr2.flipX = true;
                }
            }
        }
        else
        {
            if ((bowAndArmsGO.transform.localScale == new Vector3(-1, -1, 1)))
            {
                ageShotRot = Quaternion.Euler(ageShotRot.eulerAngles.x, ageShotRot.eulerAngles.y, ageShotRot.eulerAngles.z + 180);

                if (player.fsm.State != Player.States.Riding && player.fsm.State != Player.States.WallRun)
                {
                    player.sr.flipX = true;
                    player.sr2.flipX = true;
                }
            }
        }

        if (GameManager.instance.isUsingController)
        {
            if ((bowAndArmsGO.transform.localScale == new Vector3(-1, -1, 1) && player.Facing != Facings.Right) || (bowAndArmsGO.transform.localScale == new Vector3(1, 1, 1) && player.Facing != Facings.Left))
            {
                ageshot.transform.rotation = bowAndArmsGO.transform.rotation;
            }
            else
            {
                ageshot.transform.rotation = ageShotRot;
            }

            // Controller shots are finally aimed at the assist point from the bow's pivot, or at
            // endRotation when there is no target. These assignments replace the one just made.
            if (aimAssistTarget != null)
            {
                Vector2 bowAndArmsGOPos = bowAndArmsGO.transform.position;
                bowAndArmsGOPos.x += bowAndArmsGO.transform.localPosition.x * -bowAndArmsGO.transform.localScale.x;
                print("aimAssistTargetPosition " + aimAssistTargetPosition);
                // RotateGO measures the angle in screen space and snaps it to rotationIncrements,
                // so with the default 15 a target 40° up gives round(2.67) = 3, and the shot
                // leaves at 45°.
                ageshot.transform.rotation = RotateGO(bowAndArmsGOPos, aimAssistTargetPosition);
            }
            else
            {
                ageshot.transform.eulerAngles = endRotation;
            }
        }
        else
        {
            // Mouse aiming while riding: with the bow pointing left (z between 90 and 270), the
            // angle is negated.
            if (player.fsm.State == Player.States.Riding)
            {
                if (bowAndArmsGO.transform.eulerAngles.z > 90 && bowAndArmsGO.transform.eulerAngles.z < 270)
                {
                    ageShotRot.eulerAngles = new Vector3(ageShotRot.eulerAngles.x, ageShotRot.eulerAngles.y, -ageShotRot.eulerAngles.z);
                }
            }

            ageshot.transform.rotation = ageShotRot;
        }

        // While riding, the shot spawns at the position captured earlier in Update instead of the
        // live origin.
        if(player.fsm.State != Player.States.Riding)
        {
            ageshot.transform.position = projectileOrigin.transform.position;
        }

        else
        {
            ageshot.transform.position = projectileOriginRidingPosition;
        }

        // Every shot field is set before SetActive, so the reused object starts with this shot's
        // values.
        ageShotScript.isAgeShot = isAge;
        ageShotScript.shotTimer = projectileDuration;
        ageShotScript.shotSpeed = projectileSpeed;
        ageShotScript.shotPower = projectilePower;

        ageShotScript.portal = portal;

        // A loaded portal with a portal sprite overrides the age and de-age sprites.
        if (portalProjectileSprite != null && portal != null)
        {
            ageShotScript.projectileSprite.sprite = portalProjectileSprite;
        }
        else
        {
            ageShotScript.projectileSprite.sprite = isAge ? ageProjectileSprite : deAgeProjectileSprite;
        }

        ageshot.layer = GameManager.instance.ignoreDefaults_layer_value;

        ageshot.SetActive(true);

        // Clearing portal and power makes both single-use: the next shot needs a new portal, and a
        // release without a fresh drawing frame will not fire.
        portal = null;

        projectilePower = 0;
    }

    /// <summary>
    /// Turns the bow toward the mouse or stick and derives facing from the result. The first call
    /// after rotation has stopped sets isCalledByFireRateTimer, which makes the later steps snap at
    /// once instead of easing.
    /// </summary>
    void BowRotate()
    {
        bool isCalledByFireRateTimer = false;

        if (!isRotating)
        {
            isCalledByFireRateTimer = true;

            // On that first call, with a controller and no aim stick, the movement stick aims, and
            // the bow snaps straight to it.
            if (stick_input == Vector2.zero && GameManager.instance.isUsingController)
                stick_input = ControllerStickHandler.CheckDeadZone(GameManager.RwGetAxis("Horizontal"), GameManager.RwGetAxis("Vertical"), GameManager.instance.deadZone);

            if(GameManager.instance.isUsingController)
                bowAndArmsGO.transform.rotation = RotateGO(stick_input);
        }

        isRotating = true;

        // Outside riding, the bow's mirror scale follows the current facing before the angle is
        // measured.
        if (player.fsm.State != Player.States.Riding)
        {
            if (player.Facing == Facings.Right)
            {
                bowAndArmsGO.transform.localScale = new Vector3(1, 1, 1);
            }
            else
            {
                bowAndArmsGO.transform.localScale = new Vector3(-1, -1, 1);
            }
        }

        bool wasFacingRight = player.Facing == Facings.Right;
        // Pivot used for aiming: the bow's world position shifted by its local x offset against
        // its scale. For example, local x 0.2 with scale 1 puts the pivot 0.2 to the left.
        Vector2 bowAndArmsGoPos = bowAndArmsGO.transform.position;
        bowAndArmsGoPos.x += bowAndArmsGO.transform.localPosition.x * -bowAndArmsGO.transform.localScale.x;

        // Facing comes from the aim angle in the 0 to 360 range. Up-left (-1,1) is 135° and
        // down-left gives 225°, both Left. Straight up at exactly 90° and down-right at 315° give
        // Right.
        float rotationInBowZ = RotateGO(bowAndArmsGoPos).eulerAngles.z;
        if(rotationInBowZ > 90 && rotationInBowZ < 270)
        {
            player.Facing = Facings.Left;

            // During a wall run, the sprite flip follows horizontal speed rather than aim.
            if (player.fsm.State == Player.States.WallRun)
            {
                player.spriteRenderer.flipX = player.Speed.x > 0;
            }
        }
        else
        {
            player.Facing = Facings.Right;

            if (player.fsm.State == Player.States.WallRun)
            {
                player.spriteRenderer.flipX = player.Speed.x < 0;
            }
        }

        // The player's own x scale is mirrored to match facing, and the bow gets the matching
        // (1,1) or (-1,-1) scale.
        if (player.Facing == Facings.Right)
        {
            bowAndArmsGO.transform.localScale = new Vector3(1, 1, 1);
            bowAndArmsGoPos = new Vector2(1, 1);
            player.transform.localScale = new Vector2(1, 1);
        }
        else
        {
            bowAndArmsGO.transform.localScale = new Vector3(-1, -1, 1);
            bowAndArmsGoPos = new Vector2(-1, -1);
            player.transform.localScale = new Vector2(-1, 1);
        }

        // The pivot is recomputed because the scale may have just changed.
        bowAndArmsGoPos = bowAndArmsGO.transform.position;
        bowAndArmsGoPos.x += bowAndArmsGO.transform.localPosition.x * -bowAndArmsGO.transform.localScale.x;

        // While riding, the mount's facing follows the bow angle.
        if (player.fsm.State == Player.States.Riding)
        {
            player.whaleEnemy.Facing = (bowAndArmsGO.transform.eulerAngles.z > 90 && bowAndArmsGO.transform.eulerAngles.z < 270) ? Facings.Left : Facings.Right;
        }

        // Mouse: the bow snaps to the cursor on every call, without easing or assist.
        if (!GameManager.instance.isUsingController)
        {
            bowAndArmsGO.transform.rotation = RotateGO(bowAndArmsGoPos);
        }
        else
        {
            // With no stick history yet, the bow takes the facing-based angle directly.
            if (last_stick_input == Vector2.zero)
            {
                bowAndArmsGO.transform.rotation = RotateGO(bowAndArmsGoPos);
            }
            
            // Searches for an assist target only when none is held, so an existing lock skips the
            // search on this call.
            if(aimAssistTarget == null)
            {
                BowTrajectory(isCalledByFireRateTimer);
            }

            prev_stick_input = last_stick_input;

            // No target: the line uses the default colours, and the bow turns toward the stick. It
            // snaps on the first call and otherwise eases at the no-assist or exit-assist speed.
            if (aimAssistTarget == null)
            {
                lineRenderer.startColor = defaultLineRendererStartColor;
                lineRenderer.endColor = defaultLineRendererEndColor;

                aimAssistTarget = prevAimAssistTarget;

                if (controllerTransitionIEnum != null)
                    StopCoroutine(controllerTransitionIEnum);

                if (isCalledByFireRateTimer)
                {
                    bowAndArmsGO.transform.eulerAngles = RotateGO(stick_input).eulerAngles;
                }
                else
                {
                    controllerTransitionIEnum = ControllerAimingTransition(bowAndArmsGO.transform, wasFacingRight, bowAndArmsGO.transform.eulerAngles, RotateGO(bowAndArmsGoPos).eulerAngles, wasAimAssisting == false ? rotationSmoothSpeedNoAssist : rotationSmoothSpeedExitAssist);
                    StartCoroutine(controllerTransitionIEnum);
                }

                if (wasAimAssisting)
                {
                    // Signed difference between the bow and stick angles, in the range -180 to
                    // 180. Bow 350° with stick 5° gives 885 % 360 - 180 = -15, outside the default
                    // 5°. Bow 2° with stick -2° gives 544 % 360 - 180 = 4, inside, so assist is
                    // left.
                    var angle = (bowAndArmsGO.transform.eulerAngles.z - Vector2ToDegree(last_stick_input) + 540) % 360 - 180;
                    if (angle <= exitAssistSnappingDistance && angle >= -exitAssistSnappingDistance)
                    {
                        wasAimAssisting = false;
                    }
                }
            }
            else
            {
                // A locked target switches the line to the assist colours; BowTrajectory has
                // already started the turn toward it.
                lineRenderer.startColor = aimAssistLineRendererStartColor;
                lineRenderer.endColor = aimAssistLineRendererEndColor;
            }
        }

        if (player.fsm.State == Player.States.Riding)
        {
            // While riding, the bow angle takes the sign of the mount's x scale: with a scale of
            // -1, 30° becomes -30° (330°).
            bowAndArmsGO.transform.eulerAngles = new Vector3(bowAndArmsGO.transform.eulerAngles.x, bowAndArmsGO.transform.eulerAngles.y, (player.transform.parent.localScale.x * Mathf.Abs(bowAndArmsGO.transform.eulerAngles.z)));
        }
    }

    /// <summary>
    /// Angle from one world point to another, measured in screen space, used for aiming at an
    /// assist point. With a controller it also stores any non-zero stick as last_stick_input and
    /// snaps the result to rotationIncrements.
    /// </summary>
    private Quaternion RotateGO(Vector2 vec2, Vector2 offset)
    {
        Vector2 ageShotOrigin = Camera.main.WorldToScreenPoint(vec2);

        if (GameManager.instance.isUsingController)
        {
            if (stick_input != Vector2.zero)
                last_stick_input = stick_input;

            offset = new Vector2(Camera.main.WorldToScreenPoint(offset).x - ageShotOrigin.x, Camera.main.WorldToScreenPoint(offset).y - ageShotOrigin.y);
            // Facing left with no stick history mirrors the offset horizontally.
            if (player.Facing == Facings.Left && last_stick_input == Vector2.zero)
            {
                offset = new Vector2(-offset.x, offset.y);
            }
        }

        float angle = Vector2ToDegree(offset);

        if (GameManager.instance.isUsingController)
        {
            float snappedAngle = Mathf.Round(angle / rotationIncrements) * rotationIncrements;
            angle = snappedAngle;
        }
        return Quaternion.Euler(0f, 0f, angle);
    }

    /// <summary>
    /// Aim angle from a world point. With a controller it is the last stick direction, and the
    /// point matters only for the mouse case. Otherwise it is the vector from the point's screen
    /// position to the mouse position reported by Rewired. Controller angles snap to
    /// rotationIncrements, so a stick at (0.9, 0.3), about 18.4°, becomes 15°.
    /// </summary>
    private Quaternion RotateGO(Vector2 vec2)
    {
        Vector2 ageShotOrigin = Camera.main.WorldToScreenPoint(vec2);
        Vector2 offset = Vector2.zero;

        if (GameManager.instance.isUsingController)
        {
            if (stick_input != Vector2.zero)
                last_stick_input = stick_input;

            offset = new Vector2(last_stick_input.x, last_stick_input.y);

            if (player.Facing == Facings.Left && last_stick_input == Vector2.zero)
            {
                offset = new Vector2(-last_stick_input.x, last_stick_input.y);
            }
        }
        else
        {
            offset = new Vector2(ReInput.controllers.Mouse.screenPosition.x - ageShotOrigin.x, ReInput.controllers.Mouse.screenPosition.y - ageShotOrigin.y);
        }

        float angle = Vector2ToDegree(offset);

        if (GameManager.instance.isUsingController)
        {
            float snappedAngle = Mathf.Round(angle / rotationIncrements) * rotationIncrements;
            angle = snappedAngle;
        }
        
        return Quaternion.Euler(0f, 0f, angle);
    }

    /// <summary>
    /// Overload used by Update. It never snaps, so an assist target found through it is eased
    /// toward.
    /// </summary>
    void BowTrajectory()
    {
        BowTrajectory(false);
    }

    /// <summary>
    /// Controller-only aim line and assist search. With initRot true, a found target snaps the bow
    /// to the stick angle at once instead of starting a transition toward the target.
    /// </summary>
    void BowTrajectory(bool initRot)
    {
        if (GameManager.instance.isUsingController)
        {
            if (!lineRenderer.enabled)
                lineRenderer.enabled = true;

            // The line starts at the bow, converted into the line renderer's local space.
            lineRenderer.SetPosition(0, lineRenderer.transform.InverseTransformPoint(bowAndArmsGO.transform.position));

            // With no stick history the rays still need a direction, so one is seeded from the
            // integer value of player.Facing times 0.3.
            if (last_stick_input == Vector2.zero)
            {
                last_stick_input = new Vector2((int)player.Facing * .3f, 0f);
            }

            // The search starts afresh on each call, and SetAimAssist keeps only the first
            // candidate it accepts.
            aimAssistTarget = null;

            RaycastHit2D mainRaycast, arrowTopWidthRaycast, arrowBotWidthRaycast, mainRaycastNobGreen, arrowTopWidthRaycastGreen, arrowBotWidthRaycastGreen;

            // Widens the fan one step at a time, testing the counter-clockwise (blue) offset
            // before the clockwise (green) one. It stops at the first accepted hit, so the
            // candidate closest to the stick wins. At i = 0, both directions equal the stick.
            for (int i = 0; i < aimAssistAngleAmount; i++)
            {
                Vector2 aimAssistAngleBlue = DegreeToVector2((Vector2ToDegree(last_stick_input) + (i * aimAssistAngleIncrement)));
                Vector2 aimAssistAngleGreen = DegreeToVector2((Vector2ToDegree(last_stick_input) + (i * -aimAssistAngleIncrement)));

                mainRaycast = Physics2D.Raycast(projectileOrigin.transform.position, new Vector2(aimAssistAngleBlue.x, aimAssistAngleBlue.y), lineRendererDistance, line_layer);
                mainRaycastNobGreen = Physics2D.Raycast(projectileOrigin.transform.position, new Vector2(aimAssistAngleGreen.x, aimAssistAngleGreen.y), lineRendererDistance, line_layer);
                arrowTopWidthRaycast = Physics2D.Raycast(bowArmsArrowWidthTop.transform.position, new Vector2(aimAssistAngleBlue.x, aimAssistAngleBlue.y), lineRendererDistance, line_layer);
                arrowBotWidthRaycast = Physics2D.Raycast(bowArmsArrowWidthBot.transform.position, new Vector2(aimAssistAngleBlue.x, aimAssistAngleBlue.y), lineRendererDistance, line_layer);
                arrowTopWidthRaycastGreen = Physics2D.Raycast(bowArmsArrowWidthTop.transform.position, new Vector2(aimAssistAngleGreen.x, aimAssistAngleGreen.y), lineRendererDistance, line_layer);
                arrowBotWidthRaycastGreen = Physics2D.Raycast(bowArmsArrowWidthBot.transform.position, new Vector2(aimAssistAngleGreen.x, aimAssistAngleGreen.y), lineRendererDistance, line_layer);

                Debug.DrawRay(bowAndArmsGO.transform.position, aimAssistAngleBlue * lineRendererDistance, Color.blue);
                Debug.DrawRay(bowArmsArrowWidthTop.transform.position, aimAssistAngleBlue * lineRendererDistance, Color.blue);
                Debug.DrawRay(bowArmsArrowWidthBot.transform.position, aimAssistAngleBlue * lineRendererDistance, Color.blue);

                Debug.DrawRay(bowAndArmsGO.transform.position, aimAssistAngleGreen * lineRendererDistance, Color.green);
                Debug.DrawRay(bowArmsArrowWidthTop.transform.position, aimAssistAngleGreen * lineRendererDistance, Color.green);
                Debug.DrawRay(bowArmsArrowWidthBot.transform.position, aimAssistAngleGreen * lineRendererDistance, Color.green);
         
                // A candidate needs the main ray to hit a collider that the bottom edge ray also
                // hits, while the top edge ray hits something else or nothing.
                if (mainRaycast.collider != null && arrowTopWidthRaycast.collider != mainRaycast.collider && arrowBotWidthRaycast.collider == mainRaycast.collider)
                {
                    SetAimAssist(mainRaycast, mainRaycast.collider.transform);
                }

                if (mainRaycastNobGreen.collider != null && arrowTopWidthRaycastGreen.collider != mainRaycastNobGreen.collider && arrowBotWidthRaycastGreen.collider == mainRaycastNobGreen.collider)
                {
                    SetAimAssist(mainRaycastNobGreen, mainRaycastNobGreen.collider.transform);
                }

                if (aimAssistTarget != null)
                {
                    break;
                }
            }

            // A lock stores the target for BowRotate and marks assist as active. It also replaces
            // any running transition with one toward the assist point at rotationSmoothSpeed,
            // using the mount's facing while riding.
            if (aimAssistTarget != null)
            {
                prevAimAssistTarget = aimAssistTarget;

                if (!wasAimAssisting)
                    wasAimAssisting = true;

                if (controllerTransitionIEnum != null)
                    StopCoroutine(controllerTransitionIEnum);

                Vector2 bowAndArmsGoPos = bowAndArmsGO.transform.position;
                bowAndArmsGoPos.x += bowAndArmsGO.transform.localPosition.x * -bowAndArmsGO.transform.localScale.x;

                if (initRot)
                {
                    bowAndArmsGO.transform.eulerAngles = RotateGO(stick_input).eulerAngles;
                }
                else
                {
                    controllerTransitionIEnum = ControllerAimingTransition(bowAndArmsGO.transform, player.whaleEnemy == null ? player.Facing == Facings.Right : player.whaleEnemy.Facing == Facings.Right, bowAndArmsGO.transform.eulerAngles, RotateGO(bowAndArmsGoPos, aimAssistTargetPosition).eulerAngles, rotationSmoothSpeed);
                    StartCoroutine(controllerTransitionIEnum);
                }
            }
            else
            {
                // No lock on this call.
                prevAimAssistTarget = null;
            }

            // The line end comes from a ray along the last stick direction.
            RaycastHit2D raycast = Physics2D.Raycast(bowAndArmsGO.transform.position, DegreeToVector2(Vector2ToDegree(last_stick_input)), lineRendererDistance, line_layer);
            RaycastHit2D raycastWidthTop = Physics2D.Raycast(bowArmsArrowWidthTop.transform.position, DegreeToVector2(Vector2ToDegree(last_stick_input)), lineRendererDistance, line_layer);
            RaycastHit2D raycastWidthBot = Physics2D.Raycast(bowArmsArrowWidthBot.transform.position, DegreeToVector2(Vector2ToDegree(last_stick_input)), lineRendererDistance, line_layer);

            Debug.DrawRay(bowAndArmsGO.transform.position, DegreeToVector2(Vector2ToDegree(last_stick_input)) * lineRendererDistance, Color.red);
            Debug.DrawRay(bowArmsArrowWidthTop.position, DegreeToVector2(Vector2ToDegree(last_stick_input)) * lineRendererDistance, Color.red);
            Debug.DrawRay(bowArmsArrowWidthBot.position, DegreeToVector2(Vector2ToDegree(last_stick_input)) * lineRendererDistance, Color.red);

            // While leaving assist, the ray follows the bow's current angle instead, so the line
            // tracks the easing bow.
            if (wasAimAssisting && aimAssistTarget == null)
            {
                raycast = Physics2D.Raycast(bowAndArmsGO.transform.position, DegreeToVector2(bowAndArmsGO.transform.eulerAngles.z), lineRendererDistance, line_layer);
                raycastWidthTop = Physics2D.Raycast(bowArmsArrowWidthTop.transform.position, DegreeToVector2(bowAndArmsGO.transform.eulerAngles.z), lineRendererDistance, line_layer);
                raycastWidthBot = Physics2D.Raycast(bowArmsArrowWidthBot.transform.position, DegreeToVector2(bowAndArmsGO.transform.eulerAngles.z), lineRendererDistance, line_layer);

                Debug.DrawRay(bowAndArmsGO.transform.position, DegreeToVector2(bowAndArmsGO.transform.eulerAngles.z) * lineRendererDistance, Color.red);
                Debug.DrawRay(bowArmsArrowWidthTop.position, DegreeToVector2(bowAndArmsGO.transform.eulerAngles.z) * lineRendererDistance, Color.red);
                Debug.DrawRay(bowArmsArrowWidthBot.position, DegreeToVector2(bowAndArmsGO.transform.eulerAngles.z) * lineRendererDistance, Color.red);
            }

            if (raycast.collider != null)
            {
                // With the mount facing left, this object's x scale is flipped only for the
                // conversion and restored straight after. The line point is thus computed in
                // mirrored space without leaving the object mirrored.
                if (player.whaleEnemy != null)
                {
                    if (player.whaleEnemy.Facing == Facings.Left)
                    {
                        Vector2 whaleTransformScale = transform.localScale;

                        transform.localScale = new Vector2(-whaleTransformScale.x, whaleTransformScale.y);

                        // A locked target ends the line on the assist point; otherwise the line
                        // ends on the ray hit.
                        if (aimAssistTarget != null)
                        {
                            lineRenderer.SetPosition(1, lineRenderer.transform.InverseTransformPoint(aimAssistTargetPosition));
                        }
                        else
                        {
                            lineRenderer.SetPosition(1, lineRenderer.transform.InverseTransformPoint(raycast.point));
                        }

                        transform.localScale = whaleTransformScale;
                    }
                    else
                    {
                        if (aimAssistTarget != null)
                        {
                            lineRenderer.SetPosition(1, lineRenderer.transform.InverseTransformPoint(aimAssistTargetPosition));
                        }
                        else
                        {
                            lineRenderer.SetPosition(1, lineRenderer.transform.InverseTransformPoint(raycast.point));
                        }
                    }

                }
                else
                {
                    if (aimAssistTarget != null)
                    {
                        print("TEST1");
                            lineRenderer.SetPosition(1, lineRenderer.transform.InverseTransformPoint(aimAssistTargetPosition));
                    }
                    else
                    {
                        print("TEST2");
                        lineRenderer.SetPosition(1, lineRenderer.transform.InverseTransformPoint(raycast.point));
                    }
                }
            }
            else
            {
                print("TEST3");
                // Nothing hit: the line runs lineRendererDistance along the bow's negative x axis.
                lineRenderer.SetPosition(1, lineRenderer.transform.InverseTransformPoint(-bowAndArmsGO.transform.right * lineRendererDistance + bowAndArmsGO.transform.position));
            }
        }
    }

    /// <summary>
    /// Filters a raycast hit into an assist target. The first accepted hit is kept, and later calls
    /// return early until BowTrajectory clears the target. Hits on the player layer are skipped.
    /// </summary>
    private void SetAimAssist(RaycastHit2D raycast, Transform tf)
    {
        if (aimAssistTarget != null)
            return;

        if (tf.gameObject.layer == GameManager.instance.player_layer_value)
            return;

        // Enemy moving platforms count only if they are targetable through solids. Aim then
        // redirects to the rhino or stage 5 enemy they carry, and when both are set the stage 5
        // enemy wins.
        EnemyMovingPlatform emp = tf.GetComponent<EnemyMovingPlatform>();

        if (emp != null)
        {
            if(!emp.isTargetableThroughSolids)
                return;

            if (emp.rhinoEnemy != null)
                tf = emp.rhinoEnemy.transform;

            if (emp.stage5Enemy != null)
                tf = emp.stage5Enemy.transform;
        }

        // Objects with an ICenterPoint lock onto the exact ray hit point, after passing the
        // glowbug, ignored-handler and teleport checks.
        if (tf.GetComponent<ICenterPoint>() != null)
        {
            if (tf.transform.tag == "Enemy" || tf.transform.tag == "Interactable")
            {
                Glowbug gb = tf.GetComponent<Glowbug>();
                if(gb != null)
                {
                    // A glowbug moved away from its original parent, or the one the player is
                    // stuck to, is not targeted.
                    if (gb.transform.parent != gb.originalParentTF || player.stuckToGlowbug == gb)
                    {
                        return;
                    }
                }
            }

            CenterPointHandler cph = tf.GetComponent<CenterPointHandler>();
            if (cph != null)
            {
                if (cph == ignoreCenterPointHandler)
                {
                    return;
                }
            }

            if (tf.GetComponent<ViTeleportCollider>() != null)
            {
                // A ViTeleportCollider target is refused when player.CheckColInDir, called with no
                // offset and the glowbug mask, reports a hit.
                if (player.CheckColInDir(Vector2.zero, glowbug_layer))
                {
                    return;
                }
            }

            aimAssistTarget = tf;

            aimAssistTargetPosition = raycast.point;
        }
        else if (tf.transform.tag == "Enemy" || tf.transform.tag == "Interactable")
        {
            Glowbug gb = tf.GetComponent<Glowbug>();
            if (gb != null)
            {
                if (gb.transform.parent != gb.originalParentTF || player.stuckToGlowbug == gb)
                {
                    return;
                }
            }

            // Enemy or Interactable objects without an ICenterPoint use the point where a line
            // from the bow to the object's position first meets line_layer, rather than the
            // original hit point.
            RaycastHit2D new_raycast = Physics2D.Linecast(bowAndArmsGO.transform.position, tf.transform.position, line_layer);

            aimAssistTarget = tf.transform;

            aimAssistTargetPosition = new_raycast.point;
        }
    }

    /// <summary>
    /// Animates the line end along the bow's local x axis from a toward the hit point over
    /// timeToMove, but only when the hit lies further out than a, then sets the end exactly to the
    /// hit point. With no hit it ends at once; a GustShot hit ends it without touching the line.
    /// </summary>
    IEnumerator UpdateLaserCoroutine(LineRenderer lr, RaycastHit2D hit2d, Vector3 a, float timeToMove)
    {
        print("UpdateLaserCoroutine Target" + a + "Time: " + timeToMove);
        if (hit2d.collider == null)
        {
            updateLaserIEnum = null;
            yield break;
        }

        if (hit2d.collider.GetComponent<GustShot>() != null)
        {
            yield break;
        }

        if (bowAndArmsGO.transform.InverseTransformPoint(hit2d.point).x - bowAndArmsGO.transform.InverseTransformPoint(a).x > 0)
        {
            var t = 0f;
            while (t < 1.0f)
            {
                // Steps by fixed unscaled time per frame, so slow motion does not slow the
                // animation. Launch mode pauses it until launch mode ends.
                t += Time.fixedUnscaledDeltaTime / timeToMove;
                var newPos = Vector2.Lerp(new Vector2(bowAndArmsGO.transform.InverseTransformPoint(a).x, 0), new Vector2(bowAndArmsGO.transform.InverseTransformPoint(hit2d.point).x, 0), t);
                lr.SetPosition(1, newPos);

                if (!GameManager.instance.playerIsInLaunchMode)
                {
                    yield return null;
                }
                else
                {
                    yield return new WaitUntil(() => !GameManager.instance.playerIsInLaunchMode);
                }
 
            }
        }

        lr.SetPosition(1, bowAndArmsGO.transform.InverseTransformPoint(hit2d.point));
        updateLaserIEnum = null;
    }

    /// <summary>
    /// Eases objectToMove's z angle from a to b. Unless the bow is in Shoot or ShiftShoot, b is
    /// first recorded as endRotation, so AgeShot fires toward where the transition ends rather than
    /// its current midpoint.
    /// </summary>
    IEnumerator ControllerAimingTransition(Transform objectToMove, bool isOriginalFacingRight, Vector3 a, Vector3 b, float timeToMove)
    {
        print("ControllerAimingTransition | From: " + a + " | To: " + b + " | with timeToMove" + timeToMove);
        if(player.whaleEnemy != null)
        {
            print("ControllerAimingTransition isOriginalFacingRight " + isOriginalFacingRight + " player.whaleEnemy.Facing " + player.whaleEnemy.Facing);
        }
        
        if (!bowAndArmsAnim.GetCurrentAnimatorStateInfo(0).IsName("Shoot") && !bowAndArmsAnim.GetCurrentAnimatorStateInfo(0).IsName("ShiftShoot"))
        {
            endRotation = b;
        }  

        bool isFixed = false;
        // A non-positive duration is raised to 0.01 to keep the division below finite. With a 0.02
        // fixed step, the transition then finishes in one frame.
        if (timeToMove <= 0)
        {
            timeToMove = 0.01f;
        }

        var t = 0f;

        while (t < 1f)
        {
            t += Time.fixedUnscaledDeltaTime / timeToMove;

            // If facing flips mid-transition (the mount's facing while riding), the start angle is
            // negated once so the ease continues from the mirrored side.
            if (player.whaleEnemy == null)
            {
                if (isOriginalFacingRight && player.Facing != Facings.Right && !isFixed)
                {
                    isFixed = true;
                    a = new Vector3(a.x, a.y, -a.z);
                }

                if (!isOriginalFacingRight && player.Facing == Facings.Right && !isFixed)
                {
                    isFixed = true;
                    a = new Vector3(a.x, a.y, -a.z);
                }
            }
            else
            {
                if (isOriginalFacingRight && player.whaleEnemy.Facing != Facings.Right && !isFixed)
                {
                    print("Fix position");
                    isFixed = true;
                    a = new Vector3(a.x, a.y, -a.z);
                }

                if (!isOriginalFacingRight && player.whaleEnemy.Facing == Facings.Right && !isFixed)
                {
                    print("Fix position");
                    isFixed = true;
                    a = new Vector3(a.x, a.y, -a.z);
                }
            }

            print("b4 objectToMove.eulerAngles: " + objectToMove.eulerAngles);
            // LerpAngle takes the short way round: from 350° to 10° at t = 0.5 it gives 0°, not
            // 180°.
            float newAngle = Mathf.LerpAngle(a.z, b.z, t);
            objectToMove.eulerAngles = new Vector3(objectToMove.eulerAngles.x, objectToMove.eulerAngles.y, newAngle);
            print("aftr objectToMove.eulerAngles: " + objectToMove.eulerAngles);

            if (objectToMove.localPosition != b)
            {
                yield return null;
            }
            else
            {
                t = 1f;
            }
        }
        // Lands exactly on b once t reaches 1.
        objectToMove.eulerAngles = b;
        print("end objectToMove.eulerAngles: " + objectToMove.eulerAngles);
    }

    /// <summary>
    /// Parented to projectileOrigin, so the effect moves with the bow.
    /// </summary>
    public void Emit(GameObject particlePrefab, Vector2 position, Quaternion quaternion)
    {
        GameObject emission = Instantiate(particlePrefab, position, quaternion, projectileOrigin.transform);
    }

    public void EmitWithoutParent(GameObject particlePrefab, Vector2 position, Quaternion quaternion)
    {
        GameObject emission = Instantiate(particlePrefab, position, quaternion);
    }

    /// <summary>
    /// Spawns amount copies uniformly inside position ± positionRange. Position (0,0) with range
    /// (1, 0.5) spreads x over -1 to 1 and y over -0.5 to 0.5. An amount of zero or less spawns
    /// none.
    /// </summary>
    public void Emit(GameObject particlePrefab, int amount, Vector2 position, Vector2 positionRange)
    {
        for (int i = 0; i < amount; i++)
            Emit(particlePrefab, new Vector2(Random.Range(position.x - positionRange.x, position.x + positionRange.x), Random.Range(position.y - positionRange.y, position.y + positionRange.y)), Quaternion.identity);
    }

    /// <summary>
    /// Picks a random prefab for each copy. The integer Random.Range excludes its maximum, so every
    /// index is valid, but an empty array throws once amount is positive.
    /// </summary>
    public void Emit(GameObject[] particlePrefab, int amount, Vector2 position, Vector2 positionRange)
    {
        for (int i = 0; i < amount; i++)
            Emit(particlePrefab[Random.Range(0, particlePrefab.Length)], new Vector2(Random.Range(position.x - positionRange.x, position.x + positionRange.x), Random.Range(position.y - positionRange.y, position.y + positionRange.y)), Quaternion.identity);
    }

    /// <summary>
    /// Unit vector for an angle in radians.
    /// </summary>
    private Vector2 RadianToVector2(float radian)
    {
        return new Vector2(Mathf.Cos(radian), Mathf.Sin(radian));
    }
    
    private Vector2 DegreeToVector2(float degree)
    {
        return RadianToVector2(degree * Mathf.Deg2Rad);
    }

    /// <summary>
    /// Atan2 returns -π to π, so Vector2ToDegree returns -180 to 180, and (0,1) maps to 90. A zero
    /// vector gives 0.
    /// </summary>
    private float Vector2ToRad(Vector2 vec2)
    {
        return Mathf.Atan2(vec2.y, vec2.x);
    }

    private float Vector2ToDegree(Vector2 vec2)
    {
        return Vector2ToRad(vec2) * Mathf.Rad2Deg;
    }
}
