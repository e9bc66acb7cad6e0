using UnityEngine;
using Com.LuisPedroFonseca.ProCamera2D;
using System.Collections.Generic;
using System.Collections;
using System;
#region FMOD
using FMOD;
using FMOD.Studio;
#endregion
using FMODUnity;
using UnityEngine.Scripting;

/// <summary>
/// Needs a Player component on the same GameObject, because Awake fetches it and nearly every
/// method dereferences it without a null check.
/// </summary>
public class PlayerAgeShooter : MonoBehaviour {
	Player player;

	[Header("Controller InputManager")]

	[SerializeField]
	Vector2 stick_input;
	/// <summary>
	/// Last accepted aim vector. A new reading whose angle differs from it by less than one degree
	/// is replaced by it, so tiny stick jitter does not re-aim the bow.
	/// </summary>
	[SerializeField]
	Vector2 wobble_prevention;
	/// <summary>
	/// Counts down in Update; while it is positive, an idle aim stick does not fall back to the
	/// movement stick.
	/// </summary>
	[SerializeField]
	float rightAnalogStickGrace_timer;

	/// <summary>
	/// Last non-zero stick_input, recorded by either RotateGO overload. It is the centre direction
	/// for the aim-assist fan and the aim line. Zero means no direction has been given since the
	/// last reset.
	/// </summary>
	[SerializeField]
	Vector2 last_stick_input;
	/// <summary>
	/// Copy of last_stick_input taken at the end of each controller BowRotate and cleared by
	/// ResetBowRotation.
	/// </summary>
	[SerializeField]
	Vector2 prev_stick_input;
	
	[Header("Aim Assist Properties")]

	[SerializeField]
	Transform bowArmsArrowWidthParent;
	/// <summary>
	/// Origins of the two side rays. A target counts only when the centre ray and both side rays
	/// hit the same object, so the whole width of the arrow would reach it.
	/// </summary>
	[SerializeField]
	Transform bowArmsArrowWidthTop;
	[SerializeField]
	Transform bowArmsArrowWidthBot;

	/// <summary>
	/// Target picked by the current BowTrajectory pass; BowTrajectory sets it to null at the start
	/// of each pass, so only SetAimAssist can fill it again.
	/// </summary>
	[SerializeField]
	Transform aimAssistTarget;
	/// <summary>
	/// Target from the previous pass. Comparing it with aimAssistTarget tells SetAimAssist whether
	/// the lock is new, which decides the offset recalculation and the lock-on sound.
	/// </summary>
	[SerializeField]
	Transform currentAimAssistTarget;
	/// <summary>
	/// Renderer currently wearing outlineMaterial; it is swapped back to defaultMaterial when the
	/// lock moves or is cleared.
	/// </summary>
	[SerializeField]
	SpriteRenderer currentAimAssistTargetSpriteRenderer;
	/// <summary>
	/// Set when a pass finds a target, and cleared in BowRotate once the bow angle comes within
	/// exitAssistSnappingDistance of the stick angle. While it is set, the ease back uses
	/// rotationSmoothSpeedExitAssist and the aim line is raycast along the bow's actual angle.
	/// </summary>
	[SerializeField]
	bool wasAimAssisting;
	/// <summary>
	/// Hit point stored relative to the target's position, so the aim follows a moving target; the
	/// world aim point is this value plus the target's current position.
	/// </summary>
	[SerializeField]
	Vector2 aimAssistTargetPosition;
	[SerializeField]
	Transform prevAimAssistTarget;

	/// <summary>
	/// Reusable hit buffer for RaycastNonAlloc, allocated in Awake with maxAimTargets entries; hits
	/// beyond that capacity are not seen.
	/// </summary>
	[SerializeField]
	RaycastHit2D[] aimTargets;
	[SerializeField]
	int maxAimTargets = 5;

	[SerializeField]
	float rightAnalogStickGraceDuration = 0.02f;

	/// <summary>
	/// Controller angles are rounded to multiples of this. With 15, 37 degrees gives 37/15 = 2.47,
	/// which rounds to 2 and yields 30 degrees.
	/// </summary>
	[SerializeField]
	float rotationIncrements = 15f;

	/// <summary>
	/// Tolerance in degrees for ending the aim-assist exit ease; see the wrap-around check in
	/// BowRotate.
	/// </summary>
	[SerializeField]
	float exitAssistSnappingDistance = 5f;

	/// <summary>
	/// The fan tests aimAssistAngleAmount steps on each side, spaced by this increment. With 2 and
	/// 10, the offsets are 0, ±2, ±4 and so on up to ±18 degrees.
	/// </summary>
	[SerializeField]
	float aimAssistAngleIncrement = 2f;
	[SerializeField]
	int aimAssistAngleAmount = 10;

	/// <summary>
	/// Target Euler angles of the latest ControllerAimingTransition started outside a shoot
	/// animation; AgeShot uses it for the projectile when a controller is in use and no target is
	/// locked.
	/// </summary>
	[SerializeField]
	Vector3 endRotation;

	[SerializeField]
	float distanceSmoothSpeed = 0.1f;

	/// <summary>
	/// These three values are passed as timeToMove to ControllerAimingTransition; a larger value
	/// makes the ease take more steps.
	/// </summary>
	[SerializeField]
	float rotationSmoothSpeed = 0.2f;
	[SerializeField]
	float rotationSmoothSpeedNoAssist = 0.1f;
	[SerializeField]
	float rotationSmoothSpeedExitAssist = 0.5f;

    // Sprite Materials
    [Header("Sprite Materials")]
    public Material defaultMaterial;
    public Material outlineMaterial;
	
	[Header("Bow Properties")]

	[SerializeField]
	GameObject bowAndArmsGO;
	/// <summary>
	/// Every Play on this animator targets layers 0 and 1 together. Update sets the weight of layer
	/// 1 to 1 while a portal is pending and to 0 otherwise.
	/// </summary>
	public Animator bowAndArmsAnim;
	[SerializeField]
	bool isShooting;
	[SerializeField]
	bool isAgeShotReleased;
	[SerializeField]
	public bool isAgeTriggerHeld;
	[SerializeField]
	public bool isDeAgeTriggerHeld;
	[SerializeField]
	LayerMask glowbug_layer;
	[SerializeField]
	Vector2 glowbugSideWaysShotOffset = new Vector2(4f, 0f);
	[SerializeField]
	float slowMotionTime = 0.5f;
	[SerializeField]
	bool isSlowMo;
	[SerializeField]
	float storedTimeScale;
	/// <summary>
	/// Aim assist never locks onto an object whose CenterPointHandler is this one.
	/// </summary>
	public CenterPointHandler ignoreCenterPointHandler;
	public SpriteRenderer bowAndArmsAnimSR;
	IEnumerator controllerTransitionIEnum;
	IEnumerator updateLaserIEnum;
	/// <summary>
	/// Set by the first BowRotate of a draw, and cleared when no draw is active and the bow
	/// animator is back in None. While it is set, the aim line stays enabled and an idle aim stick
	/// can fall back to the movement stick.
	/// </summary>
	public bool isRotating;
	[SerializeField]
	Vector2 bowAndArmsOriginalPos;
	[SerializeField]
	Vector2 bowAndArmsDuckPos;

	[Header("Projectile Properties")]

	[SerializeField]
	GameObject projectileOrigin;
	/// <summary>
	/// World position of projectileOrigin, captured every active Update before the shot logic;
	/// AgeShot spawns from it while the player is riding.
	/// </summary>
	[SerializeField]
	Vector2 projectileOriginRidingPosition;
	[SerializeField]
	float projectileSpeed;
	[SerializeField]
	float projectileDuration;
	[SerializeField]
	float projectileFireRate;
	/// <summary>
	/// Counts down in Update. The draw and release logic runs only once it is at or below zero, and
	/// ResetBowRotation restarts it at projectileFireRate.
	/// </summary>
	public float projectileFireRateTimer;
	/// <summary>
	/// Set to projectileMaxPower on each draw frame and zeroed by AgeShot. Both release branches
	/// require a non-zero value, so a release without at least one draw frame fires nothing.
	/// </summary>
	[SerializeField]
	float projectilePower;
	[SerializeField]
	float projectilePowerIncrement;
	[SerializeField]
	float projectileMaxPower;
	[SerializeField]
	float projectilePowerTimer;
	[SerializeField]
	float projectilePowerDuration;
	[SerializeField]
	Sprite ageProjectileSprite;
	[SerializeField]
	Sprite deAgeProjectileSprite;
	[SerializeField]
	Sprite portalProjectileSprite;
	
	[SerializeField]
	GameObject ageProjectile;
	/// <summary>
	/// Inactive instances are reused. The pool grows by one instance when every pooled projectile
	/// is active, and nothing here removes entries.
	/// </summary>
	[SerializeField]
	List<GameObject> projectilePool;
	
	[SerializeField]
	float age_held_dur;
	[SerializeField]
	float deAge_held_dur;

	[SerializeField]
	public Portal portal;

	[Header("Particles")]

	[SerializeField]
	GameObject muzzleFlashPrefab;
	
	[SerializeField]
	LineRenderer lineRenderer;
	/// <summary>
	/// Length of every aim ray, and length of the aim line when nothing is hit.
	/// </summary>
	[SerializeField]
	float lineRendererDistance = 1000f;
	[Header("Line Renderer")]
	[SerializeField]
	Color defaultLineRendererStartColor = Color.white;
	[SerializeField]
	Color defaultLineRendererEndColor = Color.white;
	[SerializeField]
	Color aimAssistLineRendererStartColor = Color.white;
	[SerializeField]
	Color aimAssistLineRendererEndColor = Color.white;
	[SerializeField]
	LayerMask line_layer;
	
	[Header("Sound Properties")]

	[EventRef]
	public string lockOnEventPath;
	[SerializeField]
	FMOD.Studio.EventInstance lockOnSound;
	FMOD.Studio.PLAYBACK_STATE playbackState;

	private void Awake() {
		player = GetComponent<Player>();

		// Zero local position plus local-space points make each SetPosition relative to the
		// renderer's own transform.
		lineRenderer.transform.localPosition = Vector3.zero;
		lineRenderer.useWorldSpace = false;

		// Allocated here so the inspector value of maxAimTargets is already applied.
		aimTargets = new RaycastHit2D[maxAimTargets];

		bowAndArmsAnimSR = bowAndArmsAnim.GetComponentInChildren<SpriteRenderer>();
		slowMotionTime += 0.0001f;
		
		// Guard so that an empty event path creates no FMOD instance.
		if (!string.IsNullOrEmpty(lockOnEventPath)) {
			lockOnSound = RuntimeManager.CreateInstance(lockOnEventPath);
		}
	}

	void Start() {
		// The pool starts empty each time the component starts; AgeShot fills it on demand.
		projectilePool = new List<GameObject>();
		glowbug_layer = GameManager.instance.glowbug_layer_value;
	}

	/// <summary>
	/// Runs the whole shooting state machine. It first applies gates that skip everything, then
	/// does per-frame bookkeeping for stick, triggers and slow motion, then a block that halts
	/// shooting when the player can't shoot. Below the fire-rate gate come the draw branch and the
	/// age and de-age release branches. The trigger latches and isShooting are updated last, so
	/// they lag the branches by one frame.
	/// </summary>
	void Update() {
		// Each early return skips the trigger bookkeeping too, so the held flags and durations
		// keep their values through paused, portal-mode and shift-cursor frames.
		if (Time.timeScale == 0 || GameManager.instance.isExitingLevel)
		{
			return;
		}
		if (GameManager.instance.playerIsInPortalMode)
		{
			return;
		}
		if (GameManager.instance.isUsingController && player.isExitPortalMode) {
			return;
		}
		if (GameManager.instance.player.playerShift.shiftCursor.gameObject.activeSelf) {
			return;
		}

		// Per-frame reset that lets AgeShot fire again this frame.
		isAgeShotReleased = false;

		if (player.isDead) {
			isShooting = false;
			projectilePower = 0f;
		}

		if (rightAnalogStickGrace_timer > 0f) {
			rightAnalogStickGrace_timer -= Time.deltaTime;
		}

		// Layer 1 of the player's two animators and the bow animator is weighted fully in only
		// while a portal shot is pending.
		if (portal != null) {
			if (player.animator.isActiveAndEnabled) {
				player.animator.SetLayerWeight(1, 1f);
			}
			if (player.animator2.isActiveAndEnabled) {
				player.animator2.SetLayerWeight(1, 1f);
			}
			bowAndArmsAnim.SetLayerWeight(1, 1f);
		}
		else {
			if (player.animator.isActiveAndEnabled) {
				player.animator.SetLayerWeight(1, 0f);
			}
			if (player.animator2.isActiveAndEnabled) {
				player.animator2.SetLayerWeight(1, 0f);
			}
			bowAndArmsAnim.SetLayerWeight(1, 0f);
		}

		// The aim line is only visible during a draw.
		if (!isRotating && lineRenderer.enabled) {
			lineRenderer.enabled = false;
		}
		
		stick_input = ControllerStickHandler.CheckDeadZone(GameManager.RwGetAxis("Aim X"), GameManager.RwGetAxis("Aim Y"), GameManager.instance.deadZone);

		// The angle difference is taken as raw atan2 degrees. With wobble_prevention at 0 degrees,
		// a reading at 0.5 degrees is replaced by the old vector, while a reading at 3 degrees
		// becomes the new reference.
		if (wobble_prevention != Vector2.zero && stick_input != Vector2.zero) {
			if (Mathf.Abs(Vector2ToDegree(wobble_prevention) - Vector2ToDegree(stick_input)) < 1f) {
				print("No Difference: " + Mathf.Abs(Vector2ToDegree(wobble_prevention) - Vector2ToDegree(stick_input)));
				stick_input = wobble_prevention;
			}
			else {
				print("Change: " + Mathf.Abs(Vector2ToDegree(wobble_prevention) - Vector2ToDegree(stick_input)));
				wobble_prevention = stick_input;
			}
		}

		// Whenever either vector is zero, the reference simply takes this frame's reading, so it
		// restarts from the next real input.
		if (wobble_prevention == Vector2.zero || stick_input == Vector2.zero) {
			wobble_prevention = stick_input;
		}

		// During a controller draw with the aim stick idle, the movement stick aims instead, but
		// only after the grace timer has expired.
		if (stick_input == Vector2.zero && isRotating && GameManager.instance.isUsingController) {
			if (rightAnalogStickGrace_timer <= 0f){
				stick_input = ControllerStickHandler.CheckDeadZone(GameManager.RwGetAxis("Horizontal"), GameManager.RwGetAxis("Vertical"), GameManager.instance.deadZone);
			}
		}
		else if (GameManager.instance.isUsingController && isRotating && ControllerStickHandler.CheckDeadZone(GameManager.RwGetAxis("Horizontal"), GameManager.RwGetAxis("Vertical"), GameManager.instance.deadZone) != Vector2.zero) {
			rightAnalogStickGrace_timer = rightAnalogStickGraceDuration;
		}
		
		// Controller triggers are analog axes, so they count as pressed when the value rounds to
		// 1, roughly above one half; keyboard and mouse use button state.
		if (GameManager.instance.isUsingController) {
			if (Mathf.Round(GameManager.RwGetAxis("Age")) == 1f && !isAgeTriggerHeld) {
				isAgeTriggerHeld = true;
			}
			if (Mathf.Round(GameManager.RwGetAxis("DeAge")) == 1f && !isDeAgeTriggerHeld) {
				isDeAgeTriggerHeld = true;
			}
		}
		else {
			if (GameManager.RwGetButton("Age") && !isAgeTriggerHeld) {
				isAgeTriggerHeld = true;
			}
			if (GameManager.RwGetButton("DeAge") && !isDeAgeTriggerHeld) {
				isDeAgeTriggerHeld = true;
			}
		}
		
		if (isAgeTriggerHeld) {
			age_held_dur += Time.deltaTime;
		}
		if (isDeAgeTriggerHeld) {
			deAge_held_dur += Time.deltaTime;
		}

		// Slow motion applies only with a controller and only while the bow is in one of the four
		// draw states.
		if (isShooting && (bowAndArmsAnim.GetCurrentAnimatorStateInfo(0).IsName("Draw") || bowAndArmsAnim.GetCurrentAnimatorStateInfo(0).IsName("ShiftDraw") || bowAndArmsAnim.GetCurrentAnimatorStateInfo(0).IsName("DrawDeAge") || bowAndArmsAnim.GetCurrentAnimatorStateInfo(0).IsName("ShiftDrawDeAge")) && GameManager.instance.isUsingController) {
			isSlowMo = true;
			Time.timeScale = slowMotionTime;
		}
		else if (isSlowMo) {
			isSlowMo = false;
			Time.timeScale = 1f;
		}

		if (!isSlowMo && Time.timeScale == slowMotionTime) {
			Time.timeScale = 1f;
		}



		// While shooting is blocked, the bow animation is forced to None and all trigger, duration
		// and power state is cleared before returning, so nothing carries over into the next
		// allowed frame.
		if (!player.canShoot || player.isDead || player.isWebbed || player.animator.GetCurrentAnimatorStateInfo(0).IsName("Spin")) {
			if (player.gameObject.activeSelf) {
				if (!bowAndArmsAnim.GetCurrentAnimatorStateInfo(0).IsName("None")) {
					bowAndArmsAnim.Play("None", 0);
					bowAndArmsAnim.Play("None", 1);
				}
			}
			if (GameManager.RwGetButton("Age") || Mathf.Round(GameManager.RwGetAxis("Age")) == 1f || GameManager.RwGetButton("DeAge") || GameManager.RwGetAxis("DeAge") == 1f) {
				isShooting = false;
			}
			isAgeTriggerHeld = false;
			isDeAgeTriggerHeld = false;
			age_held_dur = deAge_held_dur = 0f;
			projectilePower = 0f;
			return;
		}

		// The bow is lowered to its duck position while either player animator is in a ducking
		// state.
		bowAndArmsGO.transform.localPosition = (player.animator.GetCurrentAnimatorStateInfo(0).IsName("Ducking") || player.animator.GetCurrentAnimatorStateInfo(0).IsName("DuckShoot") || player.animator2.GetCurrentAnimatorStateInfo(0).IsName("Ducking") || player.animator2.GetCurrentAnimatorStateInfo(0).IsName("DuckShoot")) ? bowAndArmsDuckPos : bowAndArmsOriginalPos;
		projectileOriginRidingPosition = projectileOrigin.transform.position;

        // Drawing and releasing run only once the fire-rate cooldown has expired; otherwise the
        // cooldown ticks down in the else branch.
        if (projectileFireRateTimer <= 0f) {
			// In launch mode the shot logic is skipped, but the trigger latches further down are
			// still cleared.
			if (player.fsm.State != Player.States.LaunchMode) {
                if (!player.canShoot || player.isWebbed) {
					return;
				}

				// Draw branch: the input must be held now and isShooting must have been set in an
				// earlier frame.
				if (isShooting && (GameManager.RwGetButton("Age") || Mathf.Round(GameManager.RwGetAxis("Age")) == 1f || GameManager.RwGetButton("DeAge") || Mathf.Round(GameManager.RwGetAxis("DeAge")) == 1f)) {
					projectilePower = projectileMaxPower;
					
					if (player.fsm.State != Player.States.WallRun) {
						player.sr.flipX = false;
						player.sr2.flipX = false;
					}

					bowAndArmsGO.transform.localPosition = player.fsm.State == Player.States.Ducking ? bowAndArmsDuckPos : bowAndArmsOriginalPos;

					// Aim is frozen while a shoot animation plays. BowRotate may itself run
					// BowTrajectory(isInit); the call below then starts from the target that first
					// pass found, so currentAimAssistTarget already matches it and the lock-on
					// sound is not repeated.
					if (!bowAndArmsAnim.GetCurrentAnimatorStateInfo(0).IsName("Shoot") && !bowAndArmsAnim.GetCurrentAnimatorStateInfo(0).IsName("ShiftShoot")) {
						BowRotate();
					}
					if (!bowAndArmsAnim.GetCurrentAnimatorStateInfo(0).IsName("Shoot") && !bowAndArmsAnim.GetCurrentAnimatorStateInfo(0).IsName("ShiftShoot")) {
						BowTrajectory();
					}
					
					if (!GameManager.instance.isTimeFrozen) {
						// When both triggers are held, the one held longer wins. With age held for
						// 0.5 s and de-age for 0.2 s, both blocks end up playing Draw; with the
						// durations reversed, both play DrawDeAge.
						if (isAgeTriggerHeld) {
							if (isDeAgeTriggerHeld && age_held_dur < deAge_held_dur) {
								if (bowAndArmsAnim.gameObject.activeSelf) {
									if (!bowAndArmsAnim.GetCurrentAnimatorStateInfo(0).IsName("Draw")) {
										bowAndArmsAnim.Play("DrawDeAge", 0);
										bowAndArmsAnim.Play("DrawDeAge", 1);
									}
								}
							}
							else if (bowAndArmsAnim.gameObject.activeSelf) {
								if (!bowAndArmsAnim.GetCurrentAnimatorStateInfo(0).IsName("Draw")) {
									bowAndArmsAnim.Play("Draw", 0);
									bowAndArmsAnim.Play("Draw", 1);
								}
							}
						}
						if (isDeAgeTriggerHeld) {
							if (isAgeTriggerHeld && age_held_dur > deAge_held_dur) {
								if (bowAndArmsAnim.gameObject.activeSelf) {
									if (!bowAndArmsAnim.GetCurrentAnimatorStateInfo(0).IsName("DrawDeAge")) {
										bowAndArmsAnim.Play("Draw", 0);
										bowAndArmsAnim.Play("Draw", 1);
									}
								}
							}
							else if (bowAndArmsAnim.gameObject.activeSelf) {
								if (!bowAndArmsAnim.GetCurrentAnimatorStateInfo(0).IsName("DrawDeAge"))
								{
									bowAndArmsAnim.Play("DrawDeAge", 0);
									bowAndArmsAnim.Play("DrawDeAge", 1);
								}
							}
						}

						// The body draw animation depends on the player's state: Draw on land or
						// in shallow water, SwimDraw in deep water, DuckShoot when ducking, and
						// nothing during a wall run.
						if (player.fsm.State != Player.States.Ducking)
						{
							if (player.fsm.State != Player.States.WallRun)
							{
								if (!player.inWater || player.inShallowWater)
								{
									if (player.gameObject.activeSelf)
									{
										if (!player.animator.GetCurrentAnimatorStateInfo(0).IsName("Draw") && player.canAnimate)
										{
											player.animator.Play("Draw", 0);
											player.animator.Play("Draw", 1);
										}
									}
								}
								else if (player.gameObject.activeSelf)
								{
									if (!player.animator.GetCurrentAnimatorStateInfo(0).IsName("SwimDraw") && player.canAnimate)
									{
										player.animator.Play("SwimDraw", 0);
										player.animator.Play("SwimDraw", 1);
									}
								}
							}
						}
						else if (player.gameObject.activeSelf) {
							if (!player.animator.GetCurrentAnimatorStateInfo(0).IsName("DuckShoot") && player.canAnimate) {
								player.animator.Play("DuckShoot", 0);
								player.animator.Play("DuckShoot", 1);
							}
						}
					}
					
					else {
						// With time frozen, de-age is checked first and both of its branches play
						// ShiftDrawDeAge, so ShiftDraw plays only when de-age is not held.
						if (isDeAgeTriggerHeld) {
							if (isAgeTriggerHeld && age_held_dur > deAge_held_dur) {
								if (bowAndArmsAnim.gameObject.activeSelf) {
									if (!bowAndArmsAnim.GetCurrentAnimatorStateInfo(0).IsName("ShiftDrawDeAge")) {
										bowAndArmsAnim.Play("ShiftDrawDeAge", 0);
										bowAndArmsAnim.Play("ShiftDrawDeAge", 1);
									}
								}
							}
							else if (bowAndArmsAnim.gameObject.activeSelf) {
								if (!bowAndArmsAnim.GetCurrentAnimatorStateInfo(0).IsName("ShiftDrawDeAge")) {
									bowAndArmsAnim.Play("ShiftDrawDeAge", 0);
									bowAndArmsAnim.Play("ShiftDrawDeAge", 1);
								}
							}
						}
						else if (isAgeTriggerHeld) {
							if (isDeAgeTriggerHeld && age_held_dur < deAge_held_dur) {
								if (bowAndArmsAnim.gameObject.activeSelf) {
									if (!bowAndArmsAnim.GetCurrentAnimatorStateInfo(0).IsName("ShiftDraw")) {
										bowAndArmsAnim.Play("ShiftDraw", 0);
										bowAndArmsAnim.Play("ShiftDraw", 1);
									}
								}
							}
							else if (bowAndArmsAnim.gameObject.activeSelf) {
								if (!bowAndArmsAnim.GetCurrentAnimatorStateInfo(0).IsName("ShiftDraw")) {
									bowAndArmsAnim.Play("ShiftDraw", 0);
									bowAndArmsAnim.Play("ShiftDraw", 1);
								}
							}
						}

						// With time frozen, the draw animations go to the second animator instead
						// of the first.
						if (!player.animator.GetCurrentAnimatorStateInfo(0).IsName("WallRun")) {
							if (player.fsm.State != Player.States.Ducking) {
								if (!player.inWater || player.inShallowWater) {
									if (player.animator2.gameObject.activeSelf) {
										if (!player.animator2.GetCurrentAnimatorStateInfo(0).IsName("Draw") && player.canAnimate) {
											player.animator2.Play("Draw", 0);
											player.animator2.Play("Draw", 1);
										}
									}
								}
								else if (player.animator2.gameObject.activeSelf) {
									if (!player.animator2.GetCurrentAnimatorStateInfo(0).IsName("SwimDraw") && player.canAnimate) {
										player.animator2.Play("SwimDraw", 0);
										player.animator2.Play("SwimDraw", 1);
									}
								}
							}

							else if (player.animator2.gameObject.activeSelf) {
								if (!player.animator2.GetCurrentAnimatorStateInfo(0).IsName("DuckShoot") && player.canAnimate) {
									player.animator2.Play("DuckShoot", 0);
									player.animator2.Play("DuckShoot", 1);
								}
							}
						}
					}
				}

				else {
					// With no draw active, isRotating is released only after the bow animation has
					// returned to None, so a shoot animation can finish with the aim still held.
					if (bowAndArmsAnim.GetCurrentAnimatorStateInfo(0).IsName("None")) {
						isRotating = false;
					}
					if (lineRenderer.enabled) {
						lineRenderer.enabled = false;
					}
				}

				// Held durations are zeroed as soon as a trigger is released, while its latch
				// stays set until the end of this frame.
				if (GameManager.instance.isUsingController) {
					if (Mathf.Round(GameManager.RwGetAxis("Age")) == 0f && isAgeTriggerHeld) {
						age_held_dur = 0f;
					}
					if (Mathf.Round(GameManager.RwGetAxis("DeAge")) == 0f && isDeAgeTriggerHeld) {
						deAge_held_dur = 0f;
					}
				}
				else {
					if (!GameManager.RwGetButton("Age") && isAgeTriggerHeld) {
						age_held_dur = 0f;
					}
					if (!GameManager.RwGetButton("DeAge") && isDeAgeTriggerHeld) {
						deAge_held_dur = 0f;
					}
				}

				// Age release: the latch is still set but the input is up, and de-age is not held.
				// Because the latch clears at the end of this frame, this can match only on the
				// first frame after release, and it also needs the power left over from a draw.
				if ((!GameManager.instance.isUsingController ? !GameManager.RwGetButton("Age") && isAgeTriggerHeld && !GameManager.RwGetButton("DeAge") : Mathf.Round(GameManager.RwGetAxis("Age")) == 0f && isAgeTriggerHeld && GameManager.RwGetAxis("DeAge") != 1f) && projectilePower != 0f) {

					// One last aim update before the shot, unless a shoot animation is already
					// playing.
					if (!bowAndArmsAnim.GetCurrentAnimatorStateInfo(0).IsName("Shoot") && !bowAndArmsAnim.GetCurrentAnimatorStateInfo(0).IsName("ShiftShoot")) {
						BowRotate();
					}
					
					if (!GameManager.instance.isTimeFrozen) {
						if (bowAndArmsAnim.gameObject.activeSelf) {
							if (!bowAndArmsAnim.GetCurrentAnimatorStateInfo(0).IsName("Shoot")) {
								bowAndArmsAnim.Play("Shoot", 0);
								bowAndArmsAnim.Play("Shoot", 1);
							}
						}
					}
					else if (bowAndArmsAnim.gameObject.activeSelf) {
						if (!bowAndArmsAnim.GetCurrentAnimatorStateInfo(0).IsName("ShiftShoot"))
						{
							bowAndArmsAnim.Play("ShiftShoot", 0);
							bowAndArmsAnim.Play("ShiftShoot", 1);
						}
					}

					
					// The body shoot animation is chosen by water and ducking state; nothing plays
					// while the first animator is in WallRun.
					if (!player.animator.GetCurrentAnimatorStateInfo(0).IsName("WallRun")) {
						if (player.fsm.State != Player.States.Ducking) {
							if (!player.inWater) {
								if (player.gameObject.activeSelf) {
									if (!player.animator.GetCurrentAnimatorStateInfo(0).IsName("Shoot") && player.canAnimate) {
										player.animator.Play("Shoot", 0);
										player.animator.Play("Shoot", 1);
									}
								}
								if (player.animator2.gameObject.activeSelf) {
									if (!player.animator2.GetCurrentAnimatorStateInfo(0).IsName("Shoot") && player.canAnimate) {
										player.animator2.Play("Shoot", 0);
										player.animator2.Play("Shoot", 1);
									}
								}
							}
							else if (player.gameObject.activeSelf) {
								if (!player.animator.GetCurrentAnimatorStateInfo(0).IsName("SwimShoot") && player.canAnimate) {
									player.animator.Play("SwimShoot", 0);
									player.animator.Play("SwimShoot", 1);
								}
							}
						}
						else {
							if (player.gameObject.activeSelf) {
								if (!player.animator.GetCurrentAnimatorStateInfo(0).IsName("DuckShoot") && player.canAnimate) {
									player.animator.Play("DuckShoot", 0);
									player.animator.Play("DuckShoot", 1);
								}
							}
							if (player.animator2.gameObject.activeSelf) {
								if (!player.animator2.GetCurrentAnimatorStateInfo(0).IsName("DuckShoot") && player.canAnimate) {
									player.animator2.Play("DuckShoot", 0);
									player.animator2.Play("DuckShoot", 1);
								}
							}
						}
					}
					// AgeShot fires at most once per frame. The reset runs only once the player's
					// shot animation timer has run out; otherwise power stays at zero until the
					// next draw frame.
					AgeShot(true);
					if (player.ageShotAnimTimer <= 0f) {
						ResetBowRotation();
					}
				}
				// De-age release mirrors the age release and is skipped if an age shot already
				// left this frame.
				if ((!GameManager.instance.isUsingController ? !GameManager.RwGetButton("DeAge") && isDeAgeTriggerHeld && !GameManager.RwGetButton("Age") : Mathf.Round(GameManager.RwGetAxis("DeAge")) == 0f && isDeAgeTriggerHeld && GameManager.RwGetAxis("Age") != 1f) && projectilePower != 0f && !isAgeShotReleased) {

					if (!bowAndArmsAnim.GetCurrentAnimatorStateInfo(0).IsName("Shoot") && !bowAndArmsAnim.GetCurrentAnimatorStateInfo(0).IsName("ShiftShoot")) {
						BowRotate();
					}
					
					if (!GameManager.instance.isTimeFrozen) {
						if (bowAndArmsAnim.gameObject.activeSelf) {
							if (!bowAndArmsAnim.GetCurrentAnimatorStateInfo(0).IsName("ShootDeAge")) {
								bowAndArmsAnim.Play("ShootDeAge", 0);
								bowAndArmsAnim.Play("ShootDeAge", 1);
							}
						}
					}
					else if (bowAndArmsAnim.gameObject.activeSelf) {
						if (!bowAndArmsAnim.GetCurrentAnimatorStateInfo(0).IsName("ShiftShootDeAge")) {
							bowAndArmsAnim.Play("ShiftShootDeAge", 0);
							bowAndArmsAnim.Play("ShiftShootDeAge", 1);
						}
					}

					if (!player.animator.GetCurrentAnimatorStateInfo(0).IsName("WallRun")) {
						if (player.fsm.State != Player.States.Ducking) {
							if (player.gameObject.activeSelf) {
								if (!player.animator.GetCurrentAnimatorStateInfo(0).IsName("Shoot") && player.canAnimate) {
									player.animator.Play("Shoot", 0);
									player.animator.Play("Shoot", 1);
								}
							}
							if (player.animator2.gameObject.activeSelf) {
								if (!player.animator2.GetCurrentAnimatorStateInfo(0).IsName("Shoot") && player.canAnimate) {
									player.animator2.Play("Shoot", 0);
									player.animator2.Play("Shoot", 1);
								}
							}
						}
						else {
							if (player.gameObject.activeSelf) {
								if (!player.animator.GetCurrentAnimatorStateInfo(0).IsName("DuckShoot") && player.canAnimate) {
									player.animator.Play("DuckShoot", 0);
									player.animator.Play("DuckShoot", 1);
								}
							}
							if (player.animator2.gameObject.activeSelf) {
								if (!player.animator2.GetCurrentAnimatorStateInfo(0).IsName("DuckShoot") && player.canAnimate) {
									player.animator2.Play("DuckShoot", 0);
									player.animator2.Play("DuckShoot", 1);
								}
							}
						}
					}
					AgeShot(false);
					if (player.ageShotAnimTimer <= 0f) {
						ResetBowRotation();
					}
				}
			}
		}
		else {
			projectileFireRateTimer -= Time.deltaTime;
		}

		// Latches clear here, after both release branches have seen them, which produces the
		// one-frame release window.
		if (GameManager.instance.isUsingController) {
			if (Mathf.Round(GameManager.RwGetAxis("Age")) == 0f && isAgeTriggerHeld) {
				isAgeTriggerHeld = false;
			}
			if (Mathf.Round(GameManager.RwGetAxis("DeAge")) == 0f && isDeAgeTriggerHeld) {
				isDeAgeTriggerHeld = false;
			}
		}
		else {
			if (!GameManager.RwGetButton("Age") && isAgeTriggerHeld) {
				isAgeTriggerHeld = false;
			}
			if (!GameManager.RwGetButton("DeAge") && isDeAgeTriggerHeld) {
				isDeAgeTriggerHeld = false;
			}
		}

		// Updated last, so the draw branch sees the new value only on the next frame.
		if (!isShooting) {
			if (GameManager.RwGetButton("Age") || Mathf.Round(GameManager.RwGetAxis("Age")) == 1f || GameManager.RwGetButton("DeAge") || GameManager.RwGetAxis("DeAge") == 1f) {
				isShooting = true;
			}
		}
		else {
			if (!GameManager.RwGetButton("Age") && Mathf.Round(GameManager.RwGetAxis("Age")) != 1f && !GameManager.RwGetButton("DeAge") && GameManager.RwGetAxis("DeAge") != 1f) {
				isShooting = false;
			}
		}
	}

	/// <summary>
	/// Ends a shot cycle. It restarts the power and fire-rate timers and the player's shot
	/// animation timer, hides the aim line, clears every stick and aim-assist field, and returns
	/// the outlined target to its default material, so the next draw starts with no remembered
	/// direction or lock.
	/// </summary>
	void ResetBowRotation() {
		projectilePower = projectilePowerIncrement;
		projectilePowerTimer = projectilePowerDuration;
		projectileFireRateTimer = projectileFireRate;

		player.ageShotAnimTimer = player.ageShotAnimTime;

		if (lineRenderer.enabled || !player.canShoot)
		{
			lineRenderer.enabled = false;
		}

		// Clearing last_stick_input makes the next BowRotate snap directly instead of easing, and
		// makes BowTrajectory use the facing-based default direction.
		stick_input = Vector2.zero;
		prev_stick_input = last_stick_input = Vector2.zero;

		aimAssistTarget = prevAimAssistTarget = null;

		currentAimAssistTarget = null;
		if (currentAimAssistTargetSpriteRenderer != null)
        {
			currentAimAssistTargetSpriteRenderer.material = defaultMaterial;
			currentAimAssistTargetSpriteRenderer = null;
		}
	}

	/// <summary>
	/// While dead, the bow is forced back to None on both layers every frame, except in portal
	/// mode.
	/// </summary>
	void LateUpdate() {
        if (GameManager.instance.playerIsInPortalMode)
        {
			return;
        }

		if (player.isDead) {
			bowAndArmsAnim.Play("None", 0);
			bowAndArmsAnim.Play("None", 1);
		}
	}
	
	/// <summary>
	/// Spawns one shot per frame, guarded by isAgeShotReleased. It takes an inactive pooled
	/// projectile or instantiates a new one, configures its AgeShot component for ghost state,
	/// rotation, position, power, portal and sprite, and activates it last. It then consumes the
	/// pending portal and the stored power.
	/// </summary>
	void AgeShot(bool isAge) {
		if (isAgeShotReleased) {
			return;
		}

		isAgeShotReleased = true;
		ProCamera2DShake.Instance.Shake("AgeShot");

		if (muzzleFlashPrefab != null) {
			// The muzzle flash is created unparented, so it stays where it was fired.
			EmitWithoutParent(muzzleFlashPrefab, projectileOrigin.transform.position, projectileOrigin.transform.parent.rotation);
		}

		GameObject projectile = projectilePool.Find(g => !g.activeSelf);

        if (projectile == null) {
			projectile = Instantiate(ageProjectile);
			projectilePool.Add(projectile);
		}

		AgeShot ageScript;
		// Without an AgeShot component the method returns early; the released flag is already set
		// and power is not zeroed.
		if (projectile.GetComponent<AgeShot>() != null) {
			ageScript = projectile.GetComponent<AgeShot>();
		}
        else {
			print("AgeShot doesnt exist");
			return;
        }

		ageScript.isGhost = player.isGhost;

        if (ageScript.projectileSprite == null) {
			ageScript.projectileSprite = ageScript.GetComponent<SpriteRenderer>();
        }

        // Ghost shots clear the death-ground layer's bit in shotCollision; normal shots set it.
        if (ageScript.isGhost) {
			ageScript.projectileSprite.color = player.ghostColor;
			ageScript.shotCollision &= ~(1 << GameManager.instance.deathGround_layer_value);
        }
        else {
			ageScript.projectileSprite.color = Color.white;
			ageScript.shotCollision |= (1 << GameManager.instance.deathGround_layer_value);
		}
		
		// If the bow points left (z between 90 and 270) while scaled for facing right, or points
		// right while scaled for facing left, the projectile rotation is turned by 180 degrees and
		// the player's sprites are flipped, except when riding or wall running.
		Quaternion bowArmsRotation = bowAndArmsGO.transform.rotation;
		if (bowAndArmsGO.transform.eulerAngles.z > 90 && bowAndArmsGO.transform.eulerAngles.z < 270) {
			if (bowAndArmsGO.transform.localScale == new Vector3(1f, 1f, 1f)) {
				bowArmsRotation = Quaternion.Euler(bowArmsRotation.eulerAngles.x, bowArmsRotation.eulerAngles.y, bowArmsRotation.eulerAngles.z + 180f);
				if (player.fsm.State != Player.States.Riding && player.fsm.State != Player.States.WallRun) {
					player.sr.flipX = true;
					player.sr2.flipX = true;
				}
			}
		}
		else {
			if (bowAndArmsGO.transform.localScale == new Vector3(-1f, -1f, 1f)) {
				bowArmsRotation = Quaternion.Euler(bowArmsRotation.eulerAngles.x, bowArmsRotation.eulerAngles.y, bowArmsRotation.eulerAngles.z + 180f);
				if (player.fsm.State != Player.States.Riding && player.fsm.State != Player.States.WallRun) {
					player.sr.flipX = true;
					player.sr2.flipX = true;
				}
			}
		}

		// With a controller, a locked target overrides every other rotation, aiming from the bow
		// pivot at the stored target point; without a target, the last eased angle in endRotation
		// is used.
		if (GameManager.instance.isUsingController) {
			if (bowAndArmsGO.transform.localScale == new Vector3(-1f, -1f, 1f) && player.Facing != Facings.Right) {
				projectile.transform.rotation = bowAndArmsGO.transform.rotation;
			}
			else if (bowAndArmsGO.transform.localScale == new Vector3(1f, 1f, 1f) && player.Facing != Facings.Left) {
				projectile.transform.rotation = bowAndArmsGO.transform.rotation;
			}
			else {
				projectile.transform.rotation = bowArmsRotation;
			}

			if (aimAssistTarget != null) {
				Vector2 newPos = bowAndArmsGO.transform.position;
				// With a localPosition.x of 0.2 and a scale.x of 1, this pivot is 0.2 to the left
				// of the bow's world x; with a scale.x of -1, it is 0.2 to the right.
				newPos.x += bowAndArmsGO.transform.localPosition.x * -bowAndArmsGO.transform.localScale.x;
				projectile.transform.rotation = RotateGO(newPos, aimAssistTargetPosition + (Vector2)aimAssistTarget.transform.position);
			}
			else {
				projectile.transform.eulerAngles = endRotation;
			}
		}
		else {
			projectile.transform.rotation = bowArmsRotation;
		}

		if (player.fsm.State != Player.States.Riding) {
			if (player.stuckToGlowbug != null) {
				// Only when the glowbug's z angle is exactly 90 or 270 is the spawn point moved:
				// the offset is added in projectileOrigin's local space and converted back to
				// world space.
				if (player.stuckToGlowbug.transform.eulerAngles.z == 90 || player.stuckToGlowbug.transform.eulerAngles.z == 270) {
					Vector3 glowbugOffset = new Vector3(projectileOrigin.transform.localPosition.x + glowbugSideWaysShotOffset.x, projectileOrigin.transform.localPosition.y + glowbugSideWaysShotOffset.x, projectileOrigin.transform.localPosition.z);
					projectile.transform.position = projectileOrigin.transform.TransformPoint(glowbugOffset);
				}
				else {
					projectile.transform.position = projectileOrigin.transform.position;
				}
			}
			else {
				projectile.transform.position = projectileOrigin.transform.position;
			}
		}
		else {
			// While riding, the spawn point is the position captured earlier in Update.
			projectile.transform.position = projectileOriginRidingPosition;
		}
		
		ageScript.isAgeShot = isAge;
		ageScript.shotTimer = projectileDuration;
		ageScript.shotSpeed = projectileSpeed;
		ageScript.shotPower = projectilePower;
		ageScript.portal = portal;
        if (portalProjectileSprite != null && portal != null) {
			ageScript.projectileSprite.sprite = portalProjectileSprite;
        }
        else {
			ageScript.projectileSprite.sprite = isAge ? ageProjectileSprite : deAgeProjectileSprite;
		}
		projectile.layer = GameManager.instance.ignoreDefaults_layer_value;

		// Activated only after every field is set, so the projectile starts with this shot's
		// values.
		projectile.SetActive(true);

		// The portal applies to one shot only, and the zeroed power blocks another release until
		// the next draw frame.
		portal = null;
		projectilePower = 0f;
	}
	
	/// <summary>
	/// Orients the bow and the player's facing for this frame. The first call of a draw snaps a
	/// controller aim to the stick. Facing and scales are then derived from the pointer angle
	/// around the bow pivot. A mouse rotates the bow directly, while a controller runs aim assist
	/// and eases toward the new angle, clearing wasAimAssisting once the bow is close to the stick
	/// angle.
	/// </summary>
	void BowRotate() {
		// The player is detached from the whale's transform while facing and scales are written,
		// and reattached at the end.
		if (player.whaleEnemy != null) {
			player.transform.parent = null;
		}
		bool isInit = false;

		// First call of a draw: with a controller and an idle aim stick, the movement stick
		// supplies the direction, and the bow snaps to it with no easing.
		if (!isRotating) {
			isInit = true;
			if (stick_input == Vector2.zero && GameManager.instance.isUsingController) {
				stick_input = ControllerStickHandler.CheckDeadZone(GameManager.RwGetAxis("Horizontal"), GameManager.RwGetAxis("Vertical"), GameManager.instance.deadZone);
			}
			if (GameManager.instance.isUsingController) {
				bowAndArmsGO.transform.rotation = RotateGO(stick_input);
			}
		}
		isRotating = true;
		
		if (player.fsm.State != Player.States.Riding) {
			if (player.Facing == Facings.Right) {
				bowAndArmsGO.transform.localScale = new Vector3(1f, 1f, 1f);
			}
			else {
				bowAndArmsGO.transform.localScale = new Vector3(-1f, -1f, 1f);
			}
		}
		
		// Captured before facing may change, so ControllerAimingTransition can mirror its start
		// angle if the player turns during the ease.
		bool isOriginalFacingRight = player.Facing == Facings.Right;
		Vector2 newPos = bowAndArmsGO.transform.position;
		newPos.x += bowAndArmsGO.transform.localPosition.x * -bowAndArmsGO.transform.localScale.x;
		// The player faces left when the pointer angle lies strictly between 90 and 270 degrees;
		// during a wall run, the sprite flip is set from the direction of horizontal speed
		// instead.
		Vector3 newEuler = RotateGO(newPos).eulerAngles;
		if (newEuler.z > 90 && newEuler.z < 270) {
			player.Facing = Facings.Left;
            if (player.fsm.State == Player.States.WallRun) {
				player.spriteRenderer.flipX = player.Speed.x > 0 ? true : false;
            }
        }
        else {
			player.Facing = Facings.Right;
			if (player.fsm.State == Player.States.WallRun) {
				player.spriteRenderer.flipX = player.Speed.x < 0 ? true : false;
			}
		}

		if (player.Facing == Facings.Right) {
			bowAndArmsGO.transform.localScale = new Vector3(1f, 1f, 1f);
			newPos = new Vector2(1f, 1f);
			player.transform.localScale = new Vector2(1f, 1f);
		}
		else {
			bowAndArmsGO.transform.localScale = new Vector3(-1f, -1f, 1f);
			newPos = new Vector2(-1f, -1f);
			player.transform.localScale = new Vector2(-1f, 1f);
		}

		newPos = bowAndArmsGO.transform.position;
		newPos.x += bowAndArmsGO.transform.localPosition.x * -bowAndArmsGO.transform.localScale.x;

		// While riding, the whale's facing follows the bow's current angle.
		if (player.fsm.State == Player.States.Riding) {
			if (bowAndArmsGO.transform.eulerAngles.z > 90 && bowAndArmsGO.transform.eulerAngles.z < 270) {
				player.whaleEnemy.Facing = Facings.Left;
			}
			else {
				player.whaleEnemy.Facing = Facings.Right;
			}
		}
		
		if (!GameManager.instance.isUsingController) {
			bowAndArmsGO.transform.rotation = RotateGO(newPos);
		}
		else {
			// Snaps directly only when no stick direction has been recorded yet.
			if (last_stick_input == Vector2.zero) {
				bowAndArmsGO.transform.rotation = RotateGO(newPos);
			}

			// If the previous pass left a target, the refresh is left to the BowTrajectory call
			// that Update makes right after this method.
			if (aimAssistTarget == null) {
				BowTrajectory(isInit);
			}

			prev_stick_input = last_stick_input;

			if (aimAssistTarget == null) {
				lineRenderer.startColor = defaultLineRendererStartColor;
				lineRenderer.endColor = defaultLineRendererEndColor;
				aimAssistTarget = prevAimAssistTarget;
				// At most one ease runs at a time; the previous one is stopped before another
				// starts.
				if (controllerTransitionIEnum != null) {
					StopCoroutine(controllerTransitionIEnum);
				}
				if (isInit) {
					bowAndArmsGO.transform.eulerAngles = RotateGO(stick_input).eulerAngles;
				} else {
					controllerTransitionIEnum = ControllerAimingTransition(bowAndArmsGO.transform, isOriginalFacingRight, bowAndArmsGO.transform.eulerAngles, RotateGO(newPos).eulerAngles, wasAimAssisting == false ? rotationSmoothSpeedNoAssist : rotationSmoothSpeedExitAssist);
					StartCoroutine(controllerTransitionIEnum);
				}

				if (wasAimAssisting) {
					// Wraps the difference into the range -180 to 180. With the bow at 350 and the
					// stick at 352: (350 - 352 + 540) % 360 = 178, minus 180 gives -2, which is
					// within 5, so the exit ends. With the stick at 5, the result is -15 and the
					// exit continues.
					float angDiff = (((bowAndArmsGO.transform.eulerAngles.z - Vector2ToDegree(last_stick_input) + 540f) % 360f) - 180f);
					if (angDiff <= exitAssistSnappingDistance && angDiff >= -exitAssistSnappingDistance) {
						wasAimAssisting = false;
					}
				}
			}
			else {
				lineRenderer.startColor = aimAssistLineRendererStartColor;
				lineRenderer.endColor = aimAssistLineRendererEndColor;
			}
		}

		if (player.whaleEnemy != null) {
			player.transform.parent = player.whaleEnemy.transform;
		}
	}

	/// <summary>
	/// Aims from the pivot vec2 at the world point offset, measured in screen pixels; both callers
	/// run only with a controller. It also records the stick into last_stick_input and snaps the
	/// result to rotationIncrements.
	/// </summary>
	Quaternion RotateGO(Vector2 vec2, Vector2 offset) {
		Vector2 dir = Camera.main.WorldToScreenPoint(vec2);
		if (GameManager.instance.isUsingController) {
			if (stick_input != Vector2.zero) {
				last_stick_input = stick_input;
			}
			offset = new Vector2(Camera.main.WorldToScreenPoint(offset).x - dir.x, Camera.main.WorldToScreenPoint(offset).y - dir.y);
			if (player.Facing == Facings.Left && last_stick_input == Vector2.zero) {
				offset = new Vector2(-offset.x, offset.y);
			}
		}

		float degree = Vector2ToDegree(offset);

		if (GameManager.instance.isUsingController) {
			float deg = Mathf.Round(degree / rotationIncrements) * rotationIncrements;
			degree = deg;
		}

		return Quaternion.Euler(0f, 0f, degree);
		
	}

	/// <summary>
	/// A controller uses the last stick direction. A mouse uses the mouse screen position minus the
	/// pivot's screen point: with the mouse at (500, 300) and the pivot at (400, 300), the offset
	/// is (100, 0), giving 0 degrees. A zero offset also gives 0 degrees.
	/// </summary>
	Quaternion RotateGO(Vector2 vec2) {
		Vector2 dir = Camera.main.WorldToScreenPoint(vec2);
		Vector2 offset = Vector2.zero;

		if (GameManager.instance.isUsingController) {
			if (stick_input != Vector2.zero) {
				last_stick_input = stick_input;
			}
			offset = new Vector2(last_stick_input.x, last_stick_input.y);
			if (player.Facing == Facings.Left && last_stick_input == Vector2.zero) {
				offset = new Vector2(-last_stick_input.x, last_stick_input.y);
			}
		}
		else {
			offset = new Vector2(Rewired.ReInput.controllers.Mouse.screenPosition.x - dir.x, Rewired.ReInput.controllers.Mouse.screenPosition.y - dir.y);
		}

		float degree = Vector2ToDegree(offset);

		if (GameManager.instance.isUsingController) {
			// For example, 97 degrees with an increment of 15 gives round(6.47) = 6, which snaps
			// to 90.
			float deg = Mathf.Round(degree / rotationIncrements) * rotationIncrements;
			degree = deg;
		}

		return Quaternion.Euler(0f, 0f, degree);

	}

    #region BowTrajectory()
	void BowTrajectory() {
		BowTrajectory(false);
	}

	/// <summary>
	/// Controller only. It finds an aim-assist target by testing directions fanned out from
	/// last_stick_input, starts the rotation toward the locked target or clears the lock, and sets
	/// the aim line's end to the locked point, the first hit along the stick, or full length.
	/// </summary>
	void BowTrajectory(bool initRot) {
		if (GameManager.instance.isUsingController) {
			if (player.whaleEnemy != null) {
				player.transform.parent = null;
			}
			if (!lineRenderer.enabled) {
				lineRenderer.enabled = true;
			}
			lineRenderer.SetPosition(0, lineRenderer.transform.InverseTransformPoint(bowAndArmsGO.transform.position));

			// With no direction yet, the fan starts from a horizontal vector built from the
			// integer value of player.Facing.
			if (last_stick_input == Vector2.zero) {
				last_stick_input = new Vector2((int)player.Facing * 0.3f, 0f);
			}

			// Removes a leftover outline when the previous pass ended without a target.
			if (currentAimAssistTarget == null && currentAimAssistTargetSpriteRenderer != null) {
				currentAimAssistTargetSpriteRenderer.material = defaultMaterial;
			}

			// The last pass's result becomes currentAimAssistTarget, and the target must be found
			// again by SetAimAssist this pass.
			currentAimAssistTarget = aimAssistTarget;
			aimAssistTarget = null;

			// Step i tests both +i and -i times the increment, so step 0 tests the stick direction
			// twice.
			for (int i = 0; i < aimAssistAngleAmount; i++) {
				Vector2 vec2 = DegreeToVector2(Vector2ToDegree(last_stick_input) + (i * aimAssistAngleIncrement));
				Vector2 vec2Neg = DegreeToVector2(Vector2ToDegree(last_stick_input) + (i * -aimAssistAngleIncrement));

				// Plain single-hit casts serve as the fallback; the buffered loops below replace
				// them with the first hit that isn't the glowbug the player is stuck to.
				RaycastHit2D raycast = Physics2D.Raycast(projectileOrigin.transform.position, new Vector2(vec2.x, vec2.y), lineRendererDistance, line_layer);
				RaycastHit2D raycastNeg = Physics2D.Raycast(projectileOrigin.transform.position, vec2Neg, lineRendererDistance, line_layer);

				RaycastHit2D leftCheckPos = Physics2D.Raycast(bowArmsArrowWidthTop.transform.position, new Vector2(vec2.x, vec2.y), lineRendererDistance, line_layer);
				RaycastHit2D rightCheckPos = Physics2D.Raycast(bowArmsArrowWidthBot.transform.position, new Vector2(vec2.x, vec2.y), lineRendererDistance, line_layer);
				RaycastHit2D leftCheckNeg = Physics2D.Raycast(bowArmsArrowWidthTop.transform.position, vec2Neg, lineRendererDistance, line_layer);
				RaycastHit2D rightCheckNeg = Physics2D.Raycast(bowArmsArrowWidthBot.transform.position, vec2Neg, lineRendererDistance, line_layer);

				Debug.DrawRay(bowAndArmsGO.transform.position, vec2 * lineRendererDistance, Color.blue); //BLUE ORIGIN
				Debug.DrawRay(bowArmsArrowWidthTop.transform.position, vec2 * lineRendererDistance, Color.blue);
				Debug.DrawRay(bowArmsArrowWidthBot.transform.position, vec2 * lineRendererDistance, Color.blue);
				Debug.DrawRay(bowAndArmsGO.transform.position, vec2Neg * lineRendererDistance, Color.green); //GREEN ORIGIN
				Debug.DrawRay(bowArmsArrowWidthTop.transform.position, vec2Neg * lineRendererDistance, Color.green);
				Debug.DrawRay(bowArmsArrowWidthBot.transform.position, vec2Neg * lineRendererDistance, Color.green);

				Array.Clear(aimTargets, 0, maxAimTargets);
				for (int j = 0; j < Physics2D.RaycastNonAlloc(projectileOrigin.transform.position, vec2, aimTargets, lineRendererDistance, line_layer); j++) {
					if (aimTargets[j].collider) {
						if (player.stuckToGlowbug != null && aimTargets[j].collider.gameObject == player.stuckToGlowbug.myCollider.gameObject) {
							continue;
						}
						else {
							raycast = aimTargets[j];
							break;
						}
					}
				}

				Array.Clear(aimTargets, 0, maxAimTargets);
				for (int j = 0; j < Physics2D.RaycastNonAlloc(projectileOrigin.transform.position, vec2Neg, aimTargets, lineRendererDistance, line_layer); j++) {
					if (aimTargets[j].collider) {
						if (player.stuckToGlowbug != null && aimTargets[j].collider.gameObject == player.stuckToGlowbug.myCollider.gameObject) {
							continue;
						}
						else {
							raycastNeg = aimTargets[j];
							break;
						}
					}
				}

				// The side rays are recast through the buffer only when the centre ray hit
				// something.
				if (raycast.collider) {
					Array.Clear(aimTargets, 0, maxAimTargets);
					for (int j = 0; j < Physics2D.RaycastNonAlloc(bowArmsArrowWidthTop.transform.position, vec2, aimTargets, lineRendererDistance, line_layer); j++) {
						if (aimTargets[j].collider) {
							if (player.stuckToGlowbug != null && aimTargets[j].collider == player.stuckToGlowbug.myCollider) {
								continue;
							}
							else {
								leftCheckPos = aimTargets[j];
								break;
							}
						}
					}

					Array.Clear(aimTargets, 0, maxAimTargets);
					for (int j = 0; j < Physics2D.RaycastNonAlloc(bowArmsArrowWidthBot.transform.position, vec2, aimTargets, lineRendererDistance, line_layer); j++) {
						if (aimTargets[j].collider) {
							if (player.stuckToGlowbug != null && aimTargets[j].collider == player.stuckToGlowbug.myCollider) {
								continue;
							}
							else {
								rightCheckPos = aimTargets[j];
								break;
							}
						}
					}
				}

				if (raycastNeg.collider) {
					Array.Clear(aimTargets, 0, maxAimTargets);
					for (int j = 0; j < Physics2D.RaycastNonAlloc(bowArmsArrowWidthTop.transform.position, vec2Neg, aimTargets, lineRendererDistance, line_layer); j++) {
						if (aimTargets[j].collider) {
							if (player.stuckToGlowbug != null && aimTargets[j].collider == player.stuckToGlowbug.myCollider) {
								continue;
							}
							else {
								leftCheckNeg = aimTargets[j];
								break;
							}
						}
					}
					
					Array.Clear(aimTargets, 0, maxAimTargets);
					for (int j = 0; j < Physics2D.RaycastNonAlloc(bowArmsArrowWidthBot.transform.position, vec2Neg, aimTargets, lineRendererDistance, line_layer); j++) {
						if (aimTargets[j].collider) {
							if (player.stuckToGlowbug != null && aimTargets[j].collider == player.stuckToGlowbug.myCollider) {
								continue;
							}
							else {
								rightCheckNeg = aimTargets[j];
								break;
							}
						}
					}
				}
				
				// A direction qualifies only if all three rays hit the same object. When both
				// sides qualify in the same step, the negative side is set last and wins.
				if (raycast.collider && leftCheckPos.collider && rightCheckPos.collider) {
					if (i == 0) {
						print("SetAimAssist 1");
					}
					if (leftCheckPos.collider.gameObject == raycast.collider.gameObject && rightCheckPos.collider.gameObject == raycast.collider.gameObject) {
						SetAimAssist(raycast, raycast.collider.transform);
						if (i == 0) {
							print("SetAimAssist 2");
						}
					}
				}
				if (raycastNeg.collider && leftCheckNeg.collider && rightCheckNeg.collider) {
					if (i == 0) {
						print("SetAimAssist 3");
					}
					if (leftCheckNeg.collider.gameObject == raycastNeg.collider.gameObject && rightCheckNeg.collider.gameObject == raycastNeg.collider.gameObject) {

						SetAimAssist(raycastNeg, raycastNeg.collider.transform);
						if (i == 0) {
							print("SetAimAssist 4");
						}
					}
				}

				// Stops at the first step that locks a target, so the smallest angular offset from
				// the stick wins.
				if (aimAssistTarget != null) {
					break;
				}
			}

			// A lock stops any running ease and either snaps, on the first call of a draw, or
			// eases toward the stored hit point at rotationSmoothSpeed.
			if (aimAssistTarget != null) {
				prevAimAssistTarget = aimAssistTarget;
				if (!wasAimAssisting) {
					wasAimAssisting = true;
				}
				if (controllerTransitionIEnum != null) {
					StopCoroutine(controllerTransitionIEnum);
				}

				Vector2 newPos = bowAndArmsGO.transform.position;
				newPos.x += bowAndArmsGO.transform.localPosition.x * -bowAndArmsGO.transform.localScale.x;

				if (initRot) {
					bowAndArmsGO.transform.eulerAngles = RotateGO(stick_input).eulerAngles;
				}
				else {
					controllerTransitionIEnum = ControllerAimingTransition(bowAndArmsGO.transform, player.Facing == Facings.Right, bowAndArmsGO.transform.eulerAngles, RotateGO(newPos, aimAssistTargetPosition + (Vector2)aimAssistTarget.transform.position).eulerAngles, rotationSmoothSpeed);
					StartCoroutine(controllerTransitionIEnum);
				}
			}
			else {
				prevAimAssistTarget = null;
			}

			// A separate cast along the stick direction finds the aim line's end point when
			// nothing is locked.
			RaycastHit2D currentRaycast = new RaycastHit2D();
			RaycastHit2D currentLeftCheck = new RaycastHit2D();
			RaycastHit2D currentRightCheck = new RaycastHit2D();

			for (int j = 0; j < Physics2D.RaycastNonAlloc(bowAndArmsGO.transform.position, DegreeToVector2(Vector2ToDegree(last_stick_input)), aimTargets, lineRendererDistance, line_layer); j++) {
				if (aimTargets[j].collider) {
					if (player.stuckToGlowbug != null && aimTargets[j].collider.gameObject == player.stuckToGlowbug.myCollider.gameObject) {
						continue;
					}
					else {
						currentRaycast = aimTargets[j];
						break;
					}
				}
			}

			if (currentRaycast.collider) {
				for (int j = 0; j < Physics2D.RaycastNonAlloc(bowArmsArrowWidthTop.transform.position, DegreeToVector2(Vector2ToDegree(last_stick_input)), aimTargets, lineRendererDistance, line_layer); j++) {
					if (aimTargets[j].collider) {
						if (player.stuckToGlowbug != null && aimTargets[j].collider == player.stuckToGlowbug.myCollider) {
							continue;
						}
						else {
							currentLeftCheck = aimTargets[j];
							break;
						}
					}
				}
				for (int j = 0; j < Physics2D.RaycastNonAlloc(bowArmsArrowWidthBot.transform.position, DegreeToVector2(Vector2ToDegree(last_stick_input)), aimTargets, lineRendererDistance, line_layer); j++) {
					if (aimTargets[j].collider) {
						if (player.stuckToGlowbug != null && aimTargets[j].collider == player.stuckToGlowbug.myCollider) {
							continue;
						}
						else {
							currentRightCheck = aimTargets[j];
							break;
						}
					}
				}
			}
			
			Debug.DrawRay(bowAndArmsGO.transform.position, DegreeToVector2(Vector2ToDegree(last_stick_input)) * lineRendererDistance, Color.red);
			Debug.DrawRay(bowArmsArrowWidthTop.position, DegreeToVector2(Vector2ToDegree(last_stick_input)) * lineRendererDistance, Color.red);
			Debug.DrawRay(bowArmsArrowWidthBot.position, DegreeToVector2(Vector2ToDegree(last_stick_input)) * lineRendererDistance, Color.red);

			// While leaving aim assist, the line follows the bow's actual angle, not the stick, so
			// it tracks the ease back.
			if (wasAimAssisting && aimAssistTarget == null) {
				currentRaycast = Physics2D.Raycast(bowAndArmsGO.transform.position, DegreeToVector2(bowAndArmsGO.transform.eulerAngles.z), lineRendererDistance, line_layer);
				currentLeftCheck = Physics2D.Raycast(bowArmsArrowWidthTop.position, DegreeToVector2(bowAndArmsGO.transform.eulerAngles.z), lineRendererDistance, line_layer);
				currentRightCheck = Physics2D.Raycast(bowArmsArrowWidthBot.position, DegreeToVector2(bowAndArmsGO.transform.eulerAngles.z), lineRendererDistance, line_layer);
				Debug.DrawRay(bowAndArmsGO.transform.position, DegreeToVector2(bowAndArmsGO.transform.eulerAngles.z) * lineRendererDistance, Color.red);
				Debug.DrawRay(bowArmsArrowWidthTop.position, DegreeToVector2(bowAndArmsGO.transform.eulerAngles.z) * lineRendererDistance, Color.red);
				Debug.DrawRay(bowArmsArrowWidthBot.position, DegreeToVector2(bowAndArmsGO.transform.eulerAngles.z) * lineRendererDistance, Color.red);
			}

			// Line end: the locked point if there is a target, otherwise the first hit, otherwise
			// full length along the bow's right axis.
			if (currentRaycast.collider) {
				if (aimAssistTarget != null) {
					lineRenderer.SetPosition(1, lineRenderer.transform.InverseTransformPoint(aimAssistTargetPosition + (Vector2)aimAssistTarget.transform.position));
				}
				else {
					lineRenderer.SetPosition(1, lineRenderer.transform.InverseTransformPoint(currentRaycast.point));
				}
			}
			else {
				lineRenderer.SetPosition(1, lineRenderer.transform.InverseTransformPoint((bowAndArmsGO.transform.right * lineRendererDistance) + bowAndArmsGO.transform.position));
			}

			if (player.whaleEnemy != null) {
				player.transform.parent = player.whaleEnemy.transform;
			}
		}
	}
    #endregion

	/// <summary>
	/// Filters a candidate hit, then records it as aimAssistTarget. It rejects the player layer,
	/// platforms not targetable through solids, moved or ridden glowbugs, the ignored centre point,
	/// and teleport colliders while the player overlaps a glowbug. The stored offset is
	/// recalculated only for a new target, the outline moves to the target's sprite, and the
	/// lock-on sound plays.
	/// </summary>
	void SetAimAssist(RaycastHit2D raycast, Transform tf) {

        if (tf.gameObject.layer == GameManager.instance.player_layer_value)
        {
			return;
        }

		EnemyMovingPlatform enemyMovingPlatform = tf.GetComponent<EnemyMovingPlatform>();

        if (enemyMovingPlatform != null)
        {
            if (!enemyMovingPlatform.isTargetableThroughSolids)
            {
				return;
            }
            // A platform tied to an enemy redirects the lock to that enemy; when both links are
            // set, the stage 5 enemy wins.
            if (enemyMovingPlatform.rhinoEnemy != null)
            {
				tf = enemyMovingPlatform.rhinoEnemy.transform;
			}
			if (enemyMovingPlatform.stage5Enemy != null)
			{
				tf = enemyMovingPlatform.stage5Enemy.transform;
			}
		}
		
		// Objects with an ICenterPoint keep the exact ray hit point as the aim point.
		if (tf.GetComponent<ICenterPoint>() != null) {
			if (tf.transform.tag == "Enemy" || tf.transform.tag == "Interactable") {
				Glowbug g = tf.GetComponent<Glowbug>();
				if (g != null) {
					// A glowbug is not targetable once it has left its original parent, or while
					// the player is stuck to it.
					if (g.transform.parent != g.originalParentTF || player.stuckToGlowbug == g) {
						return;
					}
				}
			}
			
			CenterPointHandler centerPointHandler = tf.GetComponent<CenterPointHandler>();
			if (centerPointHandler != null && centerPointHandler == ignoreCenterPointHandler) {
				return;
			}

			if (tf.GetComponent<ViTeleportCollider>() != null) {
				if (player.CheckColInDir(Vector2.zero, glowbug_layer)) {
					return;
				}
			}

			aimAssistTarget = tf;
			// Keeping the offset for an unchanged target holds the aim point steady across passes.
			if (aimAssistTarget != currentAimAssistTarget) {
				aimAssistTargetPosition = raycast.point - (Vector2)aimAssistTarget.transform.position;
			}
		}
		else if (tf.transform.tag == "Enemy" || tf.transform.tag == "Interactable") {
			Glowbug g = tf.GetComponent<Glowbug>();
			if (g != null) {
				if (g.transform.parent != g.originalParentTF || player.stuckToGlowbug == g) {
					return;
				}
			}
			RaycastHit2D r = Physics2D.Linecast(bowAndArmsGO.transform.position, tf.transform.position, line_layer);
			aimAssistTarget = tf.transform;
			if (aimAssistTarget != currentAimAssistTarget) {
				aimAssistTargetPosition = r.point - (Vector2)aimAssistTarget.transform.position;
			}
		}

		if (aimAssistTarget != null) {
			if (currentAimAssistTargetSpriteRenderer != null) {
				currentAimAssistTargetSpriteRenderer.material = defaultMaterial;
			}
			// The outline goes on the first SpriteRenderer found on the target or its parents,
			// after the previous one is restored.
			currentAimAssistTargetSpriteRenderer = aimAssistTarget.GetComponentInParent<SpriteRenderer>();
			if (currentAimAssistTargetSpriteRenderer != null) {
				currentAimAssistTargetSpriteRenderer.material = outlineMaterial;
			}
			if (aimAssistTarget != currentAimAssistTarget) {
				RuntimeManager.PlayOneShot(lockOnEventPath, transform.position);
			}
		}
	}

    #region UpdateLaserCoroutine
	/// <summary>
	/// Moves the aim line's end along the bow's local x axis from a out to the hit point when the
	/// hit lies farther out, then settles exactly on the hit point. A GustShot hit stops at once,
	/// and progress pauses while the player is in launch mode.
	/// </summary>
	private IEnumerator UpdateLaserCoroutine(LineRenderer lr, RaycastHit2D hit2d, Vector3 a, float timeToMove) {
		print("UpdateLaserCoroutine Target" + a + "Time: " + timeToMove);
		if (hit2d.collider == null) {
			updateLaserIEnum = null;
		}
		else {
			if (hit2d.collider.GetComponent<GustShot>() != null) {
				yield break;
			}
			if (bowAndArmsGO.transform.InverseTransformPoint(hit2d.point).x - bowAndArmsGO.transform.InverseTransformPoint(a).x > 0f) {
				float t = 0f;
				while (t < 1f) {
					// Advances on unscaled fixed time, so slow motion does not slow it: with 0.02
					// per step and a timeToMove of 0.1, t grows by 0.2 per step and finishes in
					// five.
					t += Time.fixedUnscaledDeltaTime / timeToMove;
					lr.SetPosition(1, Vector2.Lerp(new Vector2(bowAndArmsGO.transform.InverseTransformPoint(a).x, 0f), new Vector2(bowAndArmsGO.transform.InverseTransformPoint(hit2d.point).x, 0f), t));
					if (!GameManager.instance.playerIsInLaunchMode) {
						yield return null;
					} else {
						yield return new WaitUntil(() => !GameManager.instance.playerIsInLaunchMode);
					}
				}
			}

			lr.SetPosition(1, bowAndArmsGO.transform.InverseTransformPoint(hit2d.point));
			updateLaserIEnum = null;
		}
	}
    #endregion

    /// <summary>
    /// Eases the z angle from a to b with LerpAngle, which takes the short way round: from 350 to
    /// 10 at t = 0.5 it gives 0. If facing changes during the ease, the start angle is mirrored
    /// once, turning 30 into -30. The first line records b as endRotation unless a shoot animation
    /// is playing. A non-positive timeToMove is raised to 0.01, and the final line snaps exactly to
    /// b.
    /// </summary>
    private IEnumerator ControllerAimingTransition(Transform objectToMove, bool isOriginalFacingRight, Vector3 a, Vector3 b, float timeToMove) {
        if (!bowAndArmsAnim.GetCurrentAnimatorStateInfo(0).IsName("Shoot") && !bowAndArmsAnim.GetCurrentAnimatorStateInfo(0).IsName("ShiftShoot")) {
			endRotation = b;
		}

		bool isFixed = false;

		if (timeToMove <= 0) {
			timeToMove = 0.01f;
		}

		float t = 0f;
        while (t < 1f) {
			t += Time.fixedUnscaledDeltaTime / timeToMove;
			
			if (isOriginalFacingRight && player.Facing != Facings.Right && !isFixed) {
				isFixed = true;
				a = new Vector3(a.x, a.y, -a.z);
            }
			if (!isOriginalFacingRight && player.Facing == Facings.Right && !isFixed) {
				isFixed = true;
				a = new Vector3(a.x, a.y, -a.z);
			}
			float newAngle = Mathf.LerpAngle(a.z, b.z, t);
			objectToMove.eulerAngles = new Vector3(objectToMove.eulerAngles.x, objectToMove.eulerAngles.y, newAngle);
            if (objectToMove.localPosition != b) {
				yield return null;
            }
            else {
				t = 1f;
            }
		}

		objectToMove.eulerAngles = b;
	}

	/// <summary>
	/// Spawns the particle as a child of projectileOrigin, so it moves with the bow.
	/// </summary>
	public void Emit(GameObject particlePrefab, Vector2 position, Quaternion quaternion) {
		GameObject particle = Instantiate(particlePrefab, position, quaternion, projectileOrigin.transform);
	}

	/// <summary>
	/// Spawns the particle with no parent, so it stays in place in the world.
	/// </summary>
	public void EmitWithoutParent(GameObject particlePrefab, Vector2 position, Quaternion quaternion) {
		GameObject particle = Instantiate(particlePrefab, position, quaternion);
	}

	/// <summary>
	/// Each particle is placed uniformly at random within ±positionRange of position on each axis.
	/// </summary>
	public void Emit(GameObject particlePrefab, int amount, Vector2 position, Vector2 positionRange) {
		for (int i = 0; i < amount; i++) {
			Emit(particlePrefab, new Vector2(UnityEngine.Random.Range(position.x - positionRange.x, position.x + positionRange.x), UnityEngine.Random.Range(position.y - positionRange.y, position.y + positionRange.y)), Quaternion.identity);
		}
	}

	/// <summary>
	/// Picks a random prefab for each particle; the integer Range excludes its upper bound, and the
	/// array needs at least one entry when amount is positive.
	/// </summary>
	public void Emit(GameObject[] particlePrefab, int amount, Vector2 position, Vector2 positionRange) {
		for (int i = 0; i < amount; i++) {
			Emit(particlePrefab[UnityEngine.Random.Range(0, particlePrefab.Length)], new Vector2(UnityEngine.Random.Range(position.x - positionRange.x, position.x + positionRange.x), UnityEngine.Random.Range(position.y - positionRange.y, position.y + positionRange.y)), Quaternion.identity);
		}
	}

    #region Utillities
	Vector2 RadianToVector2(float radian) {
		return new Vector2(Mathf.Cos(radian), Mathf.Sin(radian));
	}

	Vector2 DegreeToVector2(float degree) {
		return RadianToVector2(degree * Mathf.Deg2Rad);
	}

	/// <summary>
	/// The result lies in the range -pi to pi; for example, (0, 1) gives pi/2, which
	/// Vector2ToDegree turns into 90.
	/// </summary>
	float Vector2ToRad(Vector2 vec2) {
		return Mathf.Atan2(vec2.y, vec2.x);
	}

	float Vector2ToDegree(Vector2 vec2) {
		return Vector2ToRad(vec2) * Mathf.Rad2Deg;
	}
    #endregion
}
