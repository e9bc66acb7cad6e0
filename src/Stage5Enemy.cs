/*
 * An enemy actor whose behaviour follows a five-stage age cycle. A FiveStageAger supplies the
 * current stage, and AgeChecker copies it into ageStage, the state machine, the top collider
 * target and the center point. Each frame, Update refreshes the ground and water flags and ticks
 * the shield-bash, ghost-death and bounce timers unless time is frozen. It also re-runs AgeChecker
 * when the ager's stage has moved, then calls StuckFix. Ghost mode toggles the death-ground bit in
 * every collision mask. Enabling resets flags and defers InitState by one frame, while disabling
 * runs it at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MonsterLove.StateMachine;
using UnityEngine.UI;

/// <summary>
/// Fields used here but not declared, such as Speed, isGhost, solid_layer and movementCounter, are
/// inherited from Actor.
/// </summary>
public class Stage5Enemy : Actor, ILaunchable, ITeleportable, IPlatform, ICenterPoint, IKillable {

	/// <summary>
	/// Values carry the same names as FiveStageAger.AgeStage, and ChangeState maps one to the other
	/// by name.
	/// </summary>
	public enum States {
		Infant,
		Young,
		Prime,
		Old,
		Death
	}

	[Header("Stage5Enemy Properties")]
	public bool debug;

	public EnemySpawner enemySpawner;
	protected bool wasTimeFrozen;

	[SerializeField] public SpriteRenderer sr;

	#region Variables

	[Header("Movement Variables")]
	public Vector2[] ageSpeed = new Vector2[4];

	//Movement
	public float Gravity = 900f;
	/// <summary>
	/// InitState restores MaxFall from this after OnEnable has set MaxFall to zero.
	/// </summary>
	public float OriginalMaxFall = -160f;
	public float MaxFall = -160f;
	public float RunReduce = 400f;
	public float RunDecelerate = 400f;
	public float MaxRun = 90f;
	public float RunAccel = 1000f;
	public float AirMult = 0.65f;
	//SquashStretch
	public Vector2 SpriteScale = Vector2.one;
	/// <summary>
	/// AgeChecker copies this into topCollider.colliderSpeed each time the age stage changes.
	/// </summary>
	public float colliderPlatformSpeed;
	/// <summary>
	/// This is in units per second, because StuckFix multiplies it by Time.deltaTime. For example,
	/// 10 at 60 frames per second pushes about 0.17 units per frame.
	/// </summary>
	public float stuckPushValue = 10f;

	//Flocking
	[SerializeField] public bool isStuck;
	[SerializeField] public int moveX;
	[SerializeField] public int moveY;

	[Header("Dash Properties")]
	public float[] DashSpeedX;
	public float[] DashSpeedY;
	public bool isLaunching;
	public bool isInLaunch;
	public bool isThrown;
	public bool isPortalLaunch;

	[Header("Facing Direction")]
	public Facings Facing;

	[Header("Squash & Stretch")]
	public Transform SpriteHolder;

	[Header("Animator")]
	public Animator animator;
	[SerializeField] protected bool isInTransition;

	[Header("Entity Check")]
	[SerializeField] public List<Actor> EntitiesOnTop = new List<Actor>();

	[Header("LayerMasks")]
	public LayerMask ground_layer;
	public LayerMask bumper_layer;
	public LayerMask entities_layer;
	public LayerMask stuckfix_layer;

	[Header("Colliders")]
	[SerializeField] protected EnemyMovingPlatform[] enemyMovingPlatforms;
	/// <summary>
	/// This is cached in Awake and used by the ghost-mode loops in place of reading Length each
	/// time.
	/// </summary>
	protected int enemyMovingPlatforms_length;

	[Header("Optional Colliders")]
	[SerializeField] public Collider2D[] ignoredColliders;
	[SerializeField] public EnemyMovingPlatform topCollider;

	[Header("Optional Colliders Position")]
	[SerializeField] protected Vector2[] topColliderPosition;

	[Header("Sound")]
	[SerializeField] private AudioManagerActor audioManagerActor;

	[Header("Wall Run Properties")]
	public bool isWallRunning;
	public bool isVerticalRun;
	/// <summary>
	/// This is the number of SetWallRun(true) calls, counted before the counter expires, that makes
	/// the enemy Die.
	/// </summary>
	public int shieldbashMaxBash = 3;
	/// <summary>
	/// Update counts shieldbash_timer up to this value while the counter is above zero, then zeroes
	/// both.
	/// </summary>
	public float shieldbash_ctr_resetTimer = 0.5f;
	/// <summary>
	/// ShieldBashReset waits this long before clearing antibodyList, after which the same antibody
	/// counts as new again.
	/// </summary>
	public float shieldbash_forgetAntibody_resetTimer = 0.5f;
	public List<Antibody> antibodyList;
	public int shieldbash_ctr;
	public float shieldbash_timer;
	/// <summary>
	/// This holds the running ShieldBashReset, so that a new bash can stop it and restart the wait.
	/// </summary>
	private IEnumerator shieldBashResetIenum;

	#region Particles
	[Header("Particles")]
	[SerializeField] private bool isSpawningDisableParticle;
	[SerializeField] private GameObject disableParticle;
	[SerializeField] private GameObject ageDeathParticle;

	#region Center Point
	[Header("Center Point")]
	[SerializeField] protected Transform[] centerPoints;
	#endregion
	#endregion

	#endregion
	#region StateMachines

	[Header("TreeEnemy Properties")]
	public bool isBouncedBuffer;
	public float bounced_timer;
	public float bouncedDuration;

	public StateMachine<States> fsm;
	#endregion

	#region Collider Properties
	[Header("Other Colliders")]
	[SerializeField] protected Collider2D targetBox;
	[SerializeField] protected Collider2D killBox;

	[Header("StuckFix Properties")]
	[SerializeField] protected float stuckfixCheckDist = 0.1f;

	#region FiveStageAger Variables
	[Header("FiveStageAger Properties")]
	[SerializeField] public FiveStageAger fiveStageAger;
	public FiveStageAger.AgeStage ageStage;
	#endregion

	[SerializeField] protected RaycastHit2D[] stuckfixRaycast_array;
	protected Vector2 topLeft, topRight, botLeft, botRight;
	#endregion

	/// <summary>
	/// Unity runs Awake before OnEnable, so fsm, sr and enemyMovingPlatforms_length exist by the
	/// time OnEnable uses them.
	/// </summary>
	protected void Awake() {
		base.Awake();

		fsm = StateMachine<States>.Initialize(this);
		audioManagerActor = GetComponent<AudioManagerActor>();

		antibodyList = new List<Antibody>();

		// This overrides any serialized sr with the renderer on SpriteHolder.
		sr = SpriteHolder.GetComponent<SpriteRenderer>();

		enemyMovingPlatforms_length = enemyMovingPlatforms.Length;

		if (bouncedDuration == 0)
			bouncedDuration = 0.2f;

		// This combines ground and solid. The ghost-mode methods later clear or set the
		// death-ground bit in it.
		stuckfix_layer = ground_layer | solid_layer;
		stuckfixRaycast_array = new RaycastHit2D[5];
	}

	protected void Start() {
		// This runs after the first OnEnable and seeds ageStage before the deferred InitState
		// reruns the age setup.
		ageStage = fiveStageAger.startStage;
		myCollider = GetComponent<BoxCollider2D>();
	}

	/// <summary>
	/// This resets per-life flags so that a re-enabled object starts unstunned, alive, out of any
	/// wall run and without a pending particle.
	/// </summary>
	protected void OnEnable() {
		sr.enabled = true;

		isBounced = false;
		isIonFrozen = false;
		isDead = false;
		isSpawningDisableParticle = false;

		isPortalLaunch = false;

		SetWallRun(false, false, null);

		// Both branches copy isStartGhost into isGhost and isInDeathZone, then apply the matching
		// ghost mode to masks, colour and platforms.
		if (!isStartGhost) {
			isGhost = isInDeathZone = isStartGhost;

			if (topCollider != null)
				topCollider.isGhost = isGhost;

			ExitGhostMode();

		} else {
			isGhost = isInDeathZone = isStartGhost;

			EnterGhostMode();
		}
		// MaxFall stays at zero so the enemy does not fall until InitState restores
		// OriginalMaxFall one frame later.
		MaxFall = 0;
		StartCoroutine(InitStateIenum());
		Speed = Vector2.zero;

		for (int i = 0; i < enemyMovingPlatforms_length; i++)
			enemyMovingPlatforms[i].isGhost = isGhost;
	}

	/// <summary>
	/// The state machine is only reset when fsm exists, so the next enable starts again from the
	/// ager's start stage.
	/// </summary>
	protected override void OnDisable() {
		base.OnDisable();

		SetWallRun(false, false, null);
		Speed = Vector2.zero;
		isPortalLaunch = false;

		if (fsm != null)
			InitState();

		DisableGameObject();
	}

	private void DisableGameObject() {
		gameObject.SetActive(false);
	}

	/// <summary>
	/// This kills the enemy only when all of these hold: it is in a death zone, it is not a ghost,
	/// and the machine is in Old. If a TreeEnemy is attached, the age slider plus shotPower must
	/// also reach 95% of the slider maximum.
	/// </summary>
	public virtual void OldDieDeathZone(float shotPower) {
		if (!isInDeathZone)
			return;

		if (isGhost || fsm.State != States.Old)
			return;

		TreeEnemy treeEnemy = GetComponent<TreeEnemy>();
		// For example, with a maximum of 100 and a value of 80, a shotPower of 10 gives 90 < 95
		// and returns, while 20 gives 100 and proceeds.
		if (treeEnemy != null && treeEnemy.fiveStageAger.ageMeterSlider.value + shotPower < treeEnemy.fiveStageAger.ageMeterSlider.maxValue * 0.95f)
			return;
	
		if (ageDeathParticle != null)
			GameManager.instance.Emit(ageDeathParticle, transform.position).transform.localScale = transform.localScale;

        Die();
	}

	/// <summary>
	/// isGrabbed and isDead are set before the ghost check, so a ghost is still marked dead.
	/// </summary>
	public virtual void Die() {
		isGrabbed = false;
		isDead = true;

		if (isGhost)
			return;

		// The disable particle is emitted at the current center point, but not in the Death stage.
		if (ageStage != FiveStageAger.AgeStage.Death && disableParticle != null && !isGhost && !isSpawningDisableParticle) {
			isSpawningDisableParticle = true;
			GameManager.instance.Emit(disableParticle, currCenterPoint.position);
		}

		// Inside a death zone, the enemy turns into a ghost instead of being disabled, unless it
		// is both wall running and stuck.
		if (isInDeathZone) {
			if (!isWallRunning || !isStuck) {
				EnterGhostMode();
				// Clearing the flag lets a later Die call emit the particle again.
				isSpawningDisableParticle = false;
				return;
			}
		}

		ExitGhostMode();

		if (ageStage != FiveStageAger.AgeStage.Death && disableParticle != null && !isGhost && !isSpawningDisableParticle) {
			isSpawningDisableParticle = true;
			GameManager.instance.Emit(disableParticle, currCenterPoint.position);
		}

		DisableGameObject();
	}

	/// <summary>
	/// Clearing the death-ground bit from every mask makes a ghost ignore death-ground colliders.
	/// For example, a layer value of 9 clears bit 512.
	/// </summary>
	protected virtual void EnterGhostMode() {
		print("EnterGhostMode " + gameObject.name);
		isGhost = true;
		solid_layer &= ~(1 << GameManager.instance.deathGround_layer_value);
		ground_layer &= ~(1 << GameManager.instance.deathGround_layer_value);
		bumper_layer &= ~(1 << GameManager.instance.deathGround_layer_value);
		stuckfix_layer &= ~(1 << GameManager.instance.deathGround_layer_value);

		sr.color = ghostColor;

		if (topCollider != null)
			topCollider.isGhost = isGhost;

		for (int i = 0; i < enemyMovingPlatforms_length; i++)
			enemyMovingPlatforms[i].isGhost = isGhost;
	}

	/// <summary>
	/// Setting the death-ground bit again restores collision with death ground, and the tint
	/// returns to white.
	/// </summary>
	public virtual void ExitGhostMode() {
		print("ExitGhostMode " + gameObject.name);
		isGhost = false;
		solid_layer |= 1 << GameManager.instance.deathGround_layer_value;
		ground_layer |= 1 << GameManager.instance.deathGround_layer_value;
		bumper_layer |= 1 << GameManager.instance.deathGround_layer_value;
		stuckfix_layer |= 1 << GameManager.instance.deathGround_layer_value;

		sr.color = Color.white;

		if (topCollider != null)
            topCollider.isGhost = isGhost;

		for (int i = 0; i < enemyMovingPlatforms_length; i++)
			enemyMovingPlatforms[i].isGhost = isGhost;
	}

	/// <summary>
	/// This resets ageStage to the ager's start stage and switches the machine to match. AgeChecker
	/// then copies in the ager's current stage and plays the start stage's animation if it is not
	/// already playing.
	/// </summary>
	private void InitState() {
		if (debug)
			print("InitState");
		ageStage = fiveStageAger.startStage;
		fsm.ChangeState(ChangeState());

		AgeChecker();

		switch (fiveStageAger.startStage) {
			case FiveStageAger.AgeStage.Infant:
				if (!animator.GetCurrentAnimatorStateInfo(0).IsName("Infant"))
					animator.Play("Infant");
				break;
			case FiveStageAger.AgeStage.Young:
				if (!animator.GetCurrentAnimatorStateInfo(0).IsName("Young"))
					animator.Play("Young");
				break;
			case FiveStageAger.AgeStage.Prime:
				if (!animator.GetCurrentAnimatorStateInfo(0).IsName("Prime"))
					animator.Play("Prime");
				break;
			case FiveStageAger.AgeStage.Old:
				if (!animator.GetCurrentAnimatorStateInfo(0).IsName("Old"))
					animator.Play("Old");
				break;
			case FiveStageAger.AgeStage.Death:
				if (!animator.GetCurrentAnimatorStateInfo(0).IsName("Death"))
					animator.Play("Death");
				break;
		}

		// This clears the grab, launch and transition flags so the enemy starts free of any
		// earlier action.
		isGrabbed = isInLaunch = isLaunching = isInTransition = false;
		MaxFall = OriginalMaxFall;
	}

	private IEnumerator InitStateIenum() {
		yield return null;

		// This records whether a global or ion freeze was active when the deferred init ran.
		wasTimeFrozen = GameManager.instance.isTimeFrozen || isIonFrozen;
		InitState();
	}

	/// <summary>
	/// This maps the age stage to the machine state by name. Any value not listed falls back to
	/// Infant.
	/// </summary>
	private States ChangeState() {
		switch (ageStage) {
			case FiveStageAger.AgeStage.Infant:
				return States.Infant;
			case FiveStageAger.AgeStage.Young:
				return States.Young;
			case FiveStageAger.AgeStage.Prime:
				return States.Prime;
			case FiveStageAger.AgeStage.Old:
				return States.Old;
			case FiveStageAger.AgeStage.Death:
				return States.Death;
		}

		return States.Infant;
	}
	#region Virtual Update Related Functions

	protected void Update() {
		// A zero timeScale skips the whole frame, including ground checks and StuckFix.
		if (Time.timeScale == 0.0f)
			return;

		base.Update();
		wasOnGround = onGround;
		onGround = OnGround();
		inWater = InWater();

		// While time is frozen, the position snaps to whole units and none of the timers below
		// advance.
		if (GameManager.instance.isTimeFrozen) {
			transform.position = new Vector3(Mathf.Round(transform.position.x), Mathf.Round(transform.position.y), Mathf.Round(transform.position.z));
		} else {
			// The timer is only reset when it expires, so the window is measured from the first
			// bash after the last reset. With a 0.5 s window, the counter returns to zero 0.5 s
			// after counting starts.
			if (shieldbash_ctr > 0) {
				if (shieldbash_timer < shieldbash_ctr_resetTimer)
					shieldbash_timer += Time.deltaTime;
				else {
					shieldbash_ctr = 0;
					shieldbash_timer = 0;
				}
			}

			// A ghost outside a death zone counts ghostDeath_timer down. At zero, isGhost is
			// cleared first so that Die gets past its ghost check and disables the object.
			if (isGhost && !isInDeathZone) {
				if (ghostDeath_timer > 0)
					ghostDeath_timer -= Time.deltaTime;
				else {
					isGhost = false;
					Die();
				}
			}

			if (isBouncedBuffer) {
				if (bounced_timer > 0)
					bounced_timer -= Time.deltaTime;
				else {
					bounced_timer = bouncedDuration;
					isBouncedBuffer = false;
				}
			}
		}
		
		// This re-runs only when the ager's stage differs from the copy here and the enemy is not
		// in the Death stage. Because AgeChecker ends by copying the stage, it runs once per
		// change.
		if (ageStage != fiveStageAger.ageStage && ageStage != FiveStageAger.AgeStage.Death)
			AgeChecker();

		StuckFix();
	}

	/// <summary>
	/// This clears the flag that AgeChecker and LaunchTarget set.
	/// </summary>
	public void AgeTransitionEndAnimCall() {
		isInTransition = false;
	}

	protected void LateUpdate() {

		// Facing follows the sign of horizontal speed unless a launch is under way. A zero speed
		// keeps the previous facing.
		if (!isLaunching) {
			if (Speed.x < 0) {
				Facing = Facings.Left;
			} else if (Speed.x > 0) {
				Facing = Facings.Right;
			}
		}

		// A portal launch keeps its horizontal speed only until the enemy lands.
		if (onGround && isPortalLaunch) {
			Speed.x = 0;
			isPortalLaunch = false;
		}
	}

	#endregion

	/// <summary>
	/// The MonsterLove state machine calls this on entering Death. It moves the body and top
	/// collider to the ignore layer and counts a kill each time Death is entered.
	/// </summary>
	protected void Death_Enter() {
		isDead = true;
		gameObject.layer = GameManager.instance.ignoreDefaults_layer_value;

		if (topCollider != null)
			topCollider.gameObject.layer = GameManager.instance.ignoreDefaults_layer_value;

		GameManager.instance.creaturesKilled++;
	}

	/// <summary>
	/// This keeps the enemy from sliding horizontally while it is in the Death state.
	/// </summary>
	protected void Death_Update() {
		Speed.x = 0;
	}

	#region Check Functions
	/// <summary>
	/// The enemy is grounded on solid ground below it, or on a one-way platform below it that it is
	/// not already overlapping, so rising through a one-way platform does not count.
	/// </summary>
	public override bool OnGround() {
		if (ignoredColliders.Length > 0)
			return CheckColInDir(Vector2.down, ignoredColliders, solid_layer) || 
				(CheckColInDir(Vector2.down, ignoredColliders, oneway_layer) && !CollisionSelf(oneway_layer, ignoredColliders));
		else
			return CheckColInDir(Vector2.down, ignoredColliders, solid_layer) || 
				(CheckColInDir(Vector2.down, ignoredColliders, oneway_layer) && !CollisionSelf(oneway_layer, ignoredColliders));
	}
	#endregion

	#region Move Functions

	/// <summary>
	/// This is skipped while frozen, immobile or grabbed. The pushes go through MoveHPlatform and
	/// MoveVPlatform, which do nothing in this class unless a subclass overrides them.
	/// </summary>
	protected virtual void StuckFix() {
		if (GameManager.instance.isTimeFrozen || isIonFrozen || isImmobile || isGrabbed)
			return;

		// When the enemy overlaps ground, it is pushed toward the first free side, checked in the
		// order left, right, down, up. If all four are blocked, it dies.
		if (CheckColInDir(Vector2.zero, ignoredColliders, ground_layer)) {
			isStuck = true;

			if (!CheckColInDir(Vector2.left, ignoredColliders, ground_layer)) {
				if (debug)
					print("StuckFix ground empty left");
				MoveHPlatform(-stuckPushValue * Time.deltaTime);
			} else if (!CheckColInDir(Vector2.right, ignoredColliders, ground_layer)) {
				if (debug)
					print("StuckFix ground empty right");
				MoveHPlatform(stuckPushValue * Time.deltaTime);
			} else if (!CheckColInDir(Vector2.down, ignoredColliders, ground_layer)) {
				if (debug)
					print("StuckFix ground empty down");
				MoveVPlatform(-stuckPushValue * Time.deltaTime);
			} else if (!CheckColInDir(Vector2.up, ignoredColliders, ground_layer)) {
				if (debug)
					print("StuckFix ground empty up");
				MoveVPlatform(stuckPushValue * Time.deltaTime);
			} else {
				if (debug)
					print("StuckFix ground Die");
				Die();
			}

		} else if (CheckColInDir(Vector2.zero, ignoredColliders, solid_layer)) {
			// When the enemy overlaps solid, it is pushed away from the first side found in
			// contact, checked in the order left, right, down, up.
			isStuck = true;

			if (CheckColInDir(Vector2.left, ignoredColliders, solid_layer)) {
				if (debug)
					print("StuckFix solid left");
				MoveHPlatform(stuckPushValue * Time.deltaTime);
			} else if (CheckColInDir(Vector2.right, ignoredColliders, solid_layer)) {
				if (debug)
					print("StuckFix solid right");
				MoveHPlatform(-stuckPushValue * Time.deltaTime);
			} else if (CheckColInDir(Vector2.down, ignoredColliders, solid_layer)) {
				if (debug)
					print("StuckFix solid down");
				MoveVPlatform(stuckPushValue * Time.deltaTime);
			} else if (CheckColInDir(Vector2.up, ignoredColliders, solid_layer)) {
				if (debug)
					print("StuckFix solid up");
				MoveVPlatform(-stuckPushValue * Time.deltaTime);
			}

		} else {
			// MoveHExactActor and MoveVExactActor read isStuck, and a stuck enemy moves through
			// hits instead of stopping.
			isStuck = false;
			return;
		}
	}

	/// <summary>
	/// With false, this ends the wall run, forgets antibodies and removes the player bit from
	/// bumper_layer. With true, it adds that bit and counts one shield bash per call. An antibody
	/// not already in the list restarts the forget timer and is recorded.
	/// </summary>
	public void SetWallRun(bool val, bool _isVerticalRun = false, Antibody _antibody = null) {
		bool hasAntibody = false;

		if (!val) {
			isWallRunning = val;
			antibodyList.Clear();
			bumper_layer &= ~(1 << GameManager.instance.player_layer_value);

			return;
		} else
			bumper_layer |= 1 << GameManager.instance.player_layer_value;

		for (int i = 0; i < antibodyList.Count; i++) {
			if (antibodyList[i] == _antibody) {
				hasAntibody = true;
				break;
			}
		}

		if (!hasAntibody) {
			if (shieldBashResetIenum != null)
				StopCoroutine(shieldBashResetIenum);

			shieldBashResetIenum = ShieldBashReset();
			StartCoroutine(shieldBashResetIenum);
		}

		shieldbash_ctr++;

		// For example, with shieldbashMaxBash at 3, the third call before the counter expires
		// zeroes the counter and calls Die.
		if (shieldbash_ctr >= shieldbashMaxBash) {
			shieldbash_ctr = 0;
			Die();
		}

		isWallRunning = val;

		if (isWallRunning)
			isVerticalRun = _isVerticalRun;

		if (isLaunching || isLaunching)
			isLaunching = isLaunching = false;

		if (!hasAntibody)
			antibodyList.Add(_antibody);

	}

	/// <summary>
	/// After shieldbash_forgetAntibody_resetTimer seconds, this clears the list so any antibody
	/// counts as new on its next bash.
	/// </summary>
	private IEnumerator ShieldBashReset() {
		yield return new WaitForSeconds(shieldbash_forgetAntibody_resetTimer);
		antibodyList.Clear();
	}

	/// <summary>
	/// This applies the ager's current stage. It hides the kill and target boxes, recolours the
	/// fade renderers, and adds the destructible bit to bumper_layer. It also puts the body on
	/// solid and the top collider on one-way, then picks the center point and switches the state
	/// machine.
	/// </summary>
	protected virtual void AgeChecker() {
		if (debug)
			print(gameObject.name + " AgeChecker");

		if (killBox != null) {
			killBox.gameObject.SetActive(false);
		}
		if (targetBox != null) {
			targetBox.gameObject.SetActive(false);
		}

		ResetProperties();

		bumper_layer |= 1 << GameManager.instance.destructible_layer_value;
		gameObject.layer = GameManager.instance.solid_layer_value;

		if (topCollider != null) {
			topCollider.gameObject.layer = GameManager.instance.oneway_layer_value;

			if (topColliderPosition.Length > (int)fiveStageAger.ageStage) {
				topCollider.targetPosition = topColliderPosition[(int)fiveStageAger.ageStage];
				topCollider.colliderSpeed = colliderPlatformSpeed;
			}
		}

		// With no center points, the enemy's own transform is used. A stage past the end of the
		// array keeps the previous center point.
		if (centerPoints.Length == 0)
			currCenterPoint = transform;
		else if (((int)fiveStageAger.ageStage) < centerPoints.Length)
			currCenterPoint = centerPoints[(int)fiveStageAger.ageStage];

		// Each case only requests a change when the machine is not already in that state.
		switch ((int)fiveStageAger.ageStage) {
			case (int)FiveStageAger.AgeStage.Infant:
				if ((int)fsm.State != (int)States.Infant)
					fsm.ChangeState(States.Infant);
				break;
			case (int)FiveStageAger.AgeStage.Young:
				if (fsm.State != States.Young)
					fsm.ChangeState(States.Young);
				break;
			case (int)FiveStageAger.AgeStage.Prime:
				if (fsm.State != States.Prime) {
					fsm.ChangeState(States.Prime);
				}
				break;
			case (int)FiveStageAger.AgeStage.Old:
				if (fsm.State != States.Old)
					fsm.ChangeState(States.Old);
				break;
			case (int)FiveStageAger.AgeStage.Death:
				if (fsm.State != States.Death)
					fsm.ChangeState(States.Death);
				break;
		}

		// This marks a transition. Copying the stage last makes Update's comparison equal again.
		isInTransition = true;
		ageStage = fiveStageAger.ageStage;
	}

	/// <summary>
	/// This tints every fade renderer and image white, or ghostColor when the enemy is a ghost.
	/// Null entries are skipped.
	/// </summary>
	protected void ResetProperties() {
		for (int i = 0; i < fiveStageAger.fadeSpriteRenderers_length; i++) {
			if (!isGhost) {
				if (fiveStageAger.fadeSpriteRenderers[i] != null)
					fiveStageAger.fadeSpriteRenderers[i].color = Color.white;
			} else {
				if (fiveStageAger.fadeSpriteRenderers[i] != null)
					fiveStageAger.fadeSpriteRenderers[i].color = ghostColor;
			}
		}

		for (int i = 0; i < fiveStageAger.fadeImages_length; i++) {
			if (!isGhost) {
				if (fiveStageAger.fadeImages[i] != null)
					fiveStageAger.fadeImages[i].color = Color.white;
			} else {
				if (fiveStageAger.fadeImages[i] != null)
					fiveStageAger.fadeImages[i].color = ghostColor;
			}
		}
	}

	#endregion

	/// <summary>
	/// This runs as a coroutine. The direction is reversed, and speed comes from the per-stage dash
	/// arrays. For example, (1, 0.5) becomes (-1, -0.5), giving Speed.x = -DashSpeedX[stage] and
	/// Speed.y = -0.5 * DashSpeedY[stage].
	/// </summary>
	public virtual IEnumerator LaunchTarget(Vector2 DashDir, float waitTime) {
		if (debug)
			print("LaunchTarget");
		SetWallRun(false, false, null);
		isInTransition = true;

		if (gameObject.layer != GameManager.instance.oneway_layer_value)
			gameObject.layer = GameManager.instance.oneway_layer_value;

		Speed = Vector2.zero;

		DashDir *= -1;

		isLaunching = isInLaunch = true;

		if (inWater)
			isWaterSpeedOverwrite = true;

		if (DashDir.x != 0)
			Speed.x = DashDir.x * DashSpeedX[(int)ageStage];
		else
			Speed.x = 0;

		// An upward launch adds 1 before scaling. For example, (0, -1) reversed gives y = 1, so
		// Speed.y = 2 * DashSpeedY[stage]. A zero y leaves Speed.y at zero.
		if (DashDir.y > 0)
			Speed.y = (DashDir.y + 1) * DashSpeedY[(int)ageStage];

		if (DashDir.y < 0)
			Speed.y = (DashDir.y) * DashSpeedY[(int)ageStage];

		print("SPeed " + Speed);

		// The waits before and after the timed wait keep an ion freeze from using up launch time.
		while (isIonFrozen)
			yield return null;

		yield return new WaitForSeconds(waitTime);

		while (isIonFrozen)
			yield return null;

		isInLaunch = false;

		// This steps the age slider by -1 through a ShiftProperties found on this object or a
		// parent (Unity's GetComponentInParent includes the object itself), otherwise on a child.
		if (GetComponentInParent<ShiftProperties>() != null) {
			if (GetComponentInParent<ShiftProperties>().fiveStageAger != null) {
				GetComponentInParent<ShiftProperties>().fiveStageAger.UpdateSlider(-1);
			}
		} else {
			if (GetComponentInChildren<ShiftProperties>().fiveStageAger != null) {
				GetComponentInChildren<ShiftProperties>().fiveStageAger.UpdateSlider(-1);
			}
		}

		// Only an Infant clears the transition flag here. Other stages leave it to
		// AgeTransitionEndAnimCall.
		if (fsm.State == States.Infant) {
			isInTransition = false;
		}
	}

	#region MoveH
	/// <summary>
	/// The fractional move accumulates in movementCounter, and only whole units are applied. For
	/// example, 0.3 + 0.4 = 0.7 rounds to 1, moves one unit and leaves -0.3. The method returns
	/// true when movement was blocked.
	/// </summary>
	public bool MoveHActor(float moveH) {
		movementCounter.x += moveH;
		int moveAmt = (int)Mathf.Round(movementCounter.x);

		if (moveAmt != 0) {
			movementCounter.x -= moveAmt;
			return MoveHExactActor(moveAmt);
		}

		return false;
	}
	#endregion
	#region MoveV
	/// <summary>
	/// This has the same rounding as MoveHActor, on the vertical counter.
	/// </summary>
	public bool MoveVActor(float moveV) {
		movementCounter.y += moveV;
		int moveAmt = (int)Mathf.Round(movementCounter.y);
		if (moveAmt != 0) {
			movementCounter.y -= moveAmt;
			return MoveVExactActor(moveAmt);
		}

		return false;
	}
	#endregion

	#region MoveExact
	/// <summary>
	/// This steps one unit at a time, checking bumper_layer ahead. A hit zeroes the counter and
	/// stops, unless the enemy is stuck.
	/// </summary>
	private bool MoveHExactActor(int moveH) {
		int moveHSign = (int)Mathf.Sign(moveH);

		while (moveH != 0) {
			bool hit = CheckColInDir(Vector2.right * moveHSign, ignoredColliders, bumper_layer);

			if (hit && !isStuck) {
				movementCounter.x = 0;

				return true;
			}

			moveH -= moveHSign;

			transform.position = new Vector2(transform.position.x + moveHSign, transform.position.y);
		}

		return false;
	}

	/// <summary>
	/// Upward steps check for solid above. Downward steps stop when OnGround reports ground.
	/// </summary>
	public bool MoveVExactActor(int moveV) {
		int moveVSign = (int)Mathf.Sign(moveV);

		while (moveV != 0) {
			bool hit = moveVSign > 0 ? CheckColAtPlace(Vector2.up * moveVSign, ignoredColliders, solid_layer) : OnGround();

			if (hit && !isStuck) {
				movementCounter.y = 0;
				return true;
			}

			moveV -= moveVSign;
			transform.position = new Vector2(transform.position.x, transform.position.y + moveVSign);
		}
		return false;
	}

	/// <summary>
	/// These hooks do nothing and return false here, so StuckFix moves nothing unless a subclass
	/// overrides them.
	/// </summary>
	public virtual bool MoveVPlatform(float moveV) { return false; }
	public virtual bool MoveVExactPlatform(int moveV) { return false; }

	public virtual bool MoveHPlatform(float moveH) { return false; }
	public virtual bool MoveHExactPlatform(int moveH) { return false; }
	#endregion

	/// <summary>
	/// A topDistance of zero selects the check overload without a distance.
	/// </summary>
	protected virtual List<Actor> GetEntitiesOnDir(Vector2 dir, LayerMask layer) {
		return GetEntitiesOnDir(dir, layer, 0f);
	}

	/// <summary>
	/// This returns each distinct Actor hit in the direction, skipping immobile ones and those
	/// whose ghost state differs from this enemy. If nothing is hit, the list is empty.
	/// </summary>
	protected virtual List<Actor> GetEntitiesOnDir(Vector2 dir, LayerMask layer, float topDistance) {
		List<Actor> entities = new List<Actor>();

		Collider2D[] hit;
		if (topDistance > 0)
			hit = CheckColsInDirAll(dir, ignoredColliders, layer, topDistance);
		else
			hit = CheckColsInDirAll(dir, ignoredColliders, layer);

		if (hit.Length > 0) {
			foreach (Collider2D col in hit) {
				Actor entity = col.GetComponent<Actor>();
				if (entity && !entities.Contains(entity)) {
					if (entity.isImmobile)
						continue;
					if (entity.isGhost != isGhost)
						continue;

					entities.Add(entity);
				}
			}
		}

		return entities;
	}

	/// <summary>
	/// This works the same way, but the cast starts from the given collider instead of the enemy's
	/// own.
	/// </summary>
	protected virtual List<Actor> GetEntitiesOnDir(Collider2D col2d, Vector2 dir, LayerMask layer) {
		List<Actor> entities = new List<Actor>();

		Collider2D[] hit;
		hit = CheckColsInDirAll(col2d, dir, ignoredColliders, layer);
		if (hit.Length > 0) {
			foreach (Collider2D col in hit) {
				Actor entity = col.GetComponent<Actor>();
				if (entity && !entities.Contains(entity)) {
					if (entity.isImmobile)
						continue;
					if (entity.isGhost != isGhost)
						continue;

					entities.Add(entity);
				}
			}
		}

		return entities;
	}

	/// <summary>
	/// This moves the enemy so its current center point lands on newPos, and moves riders by the
	/// same offset. For example, with the center at (10,5) and newPos at (20,5), every rider shifts
	/// by +10 in x. isLaunching is then set, which stops LateUpdate from changing facing.
	/// </summary>
	public void Teleport(Vector2 newPos) {
		Vector2 centerPointPos = currCenterPoint.position;

		if (EntitiesOnTop.Count > 0) {
			for (int i = 0; i < EntitiesOnTop.Count; i++) {
				EntitiesOnTop[i].transform.position = new Vector2(EntitiesOnTop[i].transform.position.x + (newPos.x - centerPointPos.x), EntitiesOnTop[i].transform.position.y + (newPos.y - centerPointPos.y));
				print(EntitiesOnTop[i].gameObject.name + " gets teleported to " + EntitiesOnTop[i].transform.position);
			}
		}

		transform.position = newPos - new Vector2(currCenterPoint.position.x - transform.position.x, currCenterPoint.position.y - transform.position.y);
		isLaunching = true;
	}

	#region Interface Functions
	/// <summary>
	/// Riders read the enemy's current Speed as the platform's speed.
	/// </summary>
	public Vector2 GetPlatformSpeed() {
		return Speed;
	}

	/// <summary>
	/// Indexes by ageStage; stages without an entry in centerPoints use the current center point.
	/// </summary>
	public Transform GetCenterPoint() {
		if ((int)ageStage < centerPoints.Length)
			return centerPoints[(int)ageStage];
		return currCenterPoint;
	}
	#endregion
}
