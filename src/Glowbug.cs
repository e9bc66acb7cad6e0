/*
 * Runs one enemy whose behaviour depends on the age state machine. Infant idles with timed sounds,
 * Young crawls along surfaces and can carry a player, Prime chases the player and, once a player
 * is stuck to it, counts down to an explosion, and Old fires one pooled bomb at the player's last
 * position. Each frame, Update handles freeze-driven sound pausing, ghost timers, age changes,
 * stuck recovery and layer swaps. LateUpdate rebuilds the neighbour lists, applies speed and
 * gravity, moves pixel by pixel through the platform move overrides and settles sticking to the
 * player and to walls. The link to a player lives in stickPlayer and is dropped through
 * PlayerUnStick, whose coroutine holds isPlayerExiting so the player is not grabbed again at once.
 * Every state's enter or exit calls ResetValues, and LaunchTarget is the coroutine that throws the
 * glowbug in reverse of a dash.
 */
using System.Collections;
using System.Collections.Generic;
using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;
using FMODUnity;
using System.Linq;
using MonsterLove.StateMachine;

/// <summary>
/// Handles Variety_05 Enemy Behaviour
/// </summary>
[RequireComponent(typeof(Rigidbody2D))]
[RequireComponent(typeof(BoxCollider2D))]
public class Glowbug : Stage5Enemy
{
	#region Glowbug Properties
	/// <summary>
	/// Overlap buffer for the player check in LateUpdate; Awake sizes it to two slots.
	/// </summary>
	[Header("Glowbug Properties")]
	[SerializeField] private Collider2D[] playerArray;
	/// <summary>
	/// Loop bound for playerArray, fixed at 2 in Awake to match the buffer, so the stick loop walks
	/// both slots whatever the overlap count was and skips null slots.
	/// </summary>
	[SerializeField] private int playerArray_length;
	[SerializeField] private LayerMask playerLayer;
	/// <summary>
	/// Scene parent captured in Awake; every release path reparents here so the glowbug leaves a
	/// player's neck or back anchor.
	/// </summary>
	[SerializeField] public Transform originalParentTF;
	/// <summary>
	/// Player currently carried (Young) or latched on (Prime); while set, Update keeps the glowbug
	/// layer, Prime_Update runs the explosion countdown, and LateUpdate pins one of the two to the
	/// other.
	/// </summary>
	[SerializeField] public Player stickPlayer;
	/// <summary>
	/// True while lying on a floor or ceiling (rotation 0 or 180), false on a wall (90 or 270); in
	/// Young while sticking, LateUpdate swaps the speed axes when this is false.
	/// </summary>
	[SerializeField] private bool isHorizontal = true;
	/// <summary>
	/// While true the overlap box cannot pick up a new stickPlayer; set during the unstick window
	/// and cleared when the window ends or when no player is left in the box.
	/// </summary>
	[SerializeField] private bool isPlayerExiting = true;
	/// <summary>
	/// Seconds the PlayerUnStick coroutine keeps isPlayerExiting and the player's wasSticking set.
	/// </summary>
	[SerializeField] private float playerUnStickDuration = 0.2f;

	/// <summary>
	/// Wait in DelayUnstickCoroutine before the exit velocity is applied to the carried player.
	/// </summary>
	[SerializeField] private float delayUnstick = 0.005f;
	/// <summary>
	/// Length of the up and down raycasts that pick which side anchor a player is placed at when
	/// the glowbug is on a wall.
	/// </summary>
	[SerializeField] private float stickWallCheckDist = 10f;
	/// <summary>
	/// Seconds a Prime carries a player before FollowflyExplosion kills both; explosion_timer is
	/// put back to this whenever no player is attached.
	/// </summary>
	[SerializeField] private float explosionDuration = 5f;
	/// <summary>
	/// After an explosion, chaseBuffer_timer is set to this, and Prime neither chases nor lets a
	/// player stick until it has counted down to zero.
	/// </summary>
	[SerializeField] private float chaseBufferDuration = 0.5f;
	/// <summary>
	/// Overlap buffer for the Prime and Old range boxes; those loops only read up to the returned
	/// hit count.
	/// </summary>
	[SerializeField] private Collider2D[] targetColliders;
	[SerializeField] private int targetColliders_length;
	/// <summary>
	/// Transform of the player being chased or shot at; null when nobody is in range.
	/// </summary>
	[SerializeField] private Transform targetPlayer;
	/// <summary>
	/// Aim point for SpawnBomb, refreshed each Old frame while the player is in range.
	/// </summary>
	[SerializeField] private Vector2 lastPlayerPos;
	/// <summary>
	/// Entity layer used in Infant, Young and Old; Prime switches entities_layer to
	/// specialEntities_layer on enter and in Awake.
	/// </summary>
	[SerializeField] private LayerMask defaultEntities_layer;
	[SerializeField] private LayerMask specialEntities_layer;

	/// <summary>
	/// Neighbour lists rebuilt each LateUpdate before movement; the move overrides walk them to
	/// carry riders, push side neighbours and drag anything inside.
	/// </summary>
	[Header("Entity Check")]
	[SerializeField]
	public List<Actor> EntitiesOnBot = new List<Actor>();
	[SerializeField] public List<Actor> EntitiesOnRight = new List<Actor>();
	[SerializeField] public List<Actor> EntitiesOnLeft = new List<Actor>();
	[SerializeField] public List<Actor> EntitiesInside = new List<Actor>();

	/// <summary>
	/// Set by outside code; while true LateUpdate skips speed shaping and FollowflyChasing returns
	/// at once.
	/// </summary>
	public bool isSucked;
	/// <summary>
	/// Set in OnDisable and cleared in OnEnable; while set, PlayerUnStick only clears flags and
	/// starts no coroutine, since Unity cannot start coroutines on an inactive object.
	/// </summary>
	public bool isDisabling;
	#endregion

	#region BioWorm Properties

	/// <summary>
	/// Set by LaunchTarget when a Young is launched; while true Young_Update, IsSticking and the
	/// Young-only gravity rule are bypassed until the launch coroutine ends.
	/// </summary>
	[Header("BioWorm Properties")]
	[SerializeField] private bool isInTransitionYoungToInfant;
	/// <summary>
	/// Solid body toggled in LateUpdate's Young branch; ResetValues and Start hide it.
	/// </summary>
	[SerializeField] private GameObject wormSolidGO;
	/// <summary>
	/// Hit box that Update enables only in Young and disables in every other living state.
	/// </summary>
	[SerializeField] private EnemyHitBox wormHitBox;
	//used to calculate stick stuff
	[SerializeField] private float startingRotation;
	/// <summary>
	/// isSticking as set in the inspector, restored in OnEnable and OnDisable so a reused glowbug
	/// starts clinging or not as placed.
	/// </summary>
	bool isStickingOnStart;
	[SerializeField] public bool isSticking;
	/// <summary>
	/// Kept at the same local scale as the glowbug by IsSticking.
	/// </summary>
	[SerializeField] private Transform parentStickGO;
	/// <summary>
	/// Player anchors by glowbug rotation: N at 0, S at 180, W, NW or SW at 90, and E, NE or SE at
	/// 270.
	/// </summary>
	[SerializeField] private Transform playerStickN;
	[SerializeField] private Transform playerStickW;
	[SerializeField] private Transform playerStickE;
	[SerializeField] private Transform playerStickS;
	[SerializeField] private Transform playerStickNE;
	[SerializeField] private Transform playerStickNW;
	[SerializeField] private Transform playerStickSE;
	[SerializeField] private Transform playerStickSW;

	/// <summary>
	/// Running coroutine handles; null means none is running, which is how LateUpdate avoids
	/// starting a second delayed unstick and PlayerUnStick stops the old exit window.
	/// </summary>
	IEnumerator DelayUnStickIEnum;
	IEnumerator PlayerUnStickIEnum;

	#endregion

	#region Followfly Properties

	[Header("Followfly Properties")]
	[SerializeField] private bool isChasing;
	[SerializeField] private Vector2 chaseSpeed;
	/// <summary>
	/// Per-axis dead zone around the target; inside it FollowflyChasing slows that axis to zero
	/// instead of chasing.
	/// </summary>
	[SerializeField] private Vector2 followflyChaseBuffer;
	/// <summary>
	/// Counts down from explosionDuration only while a player is attached in Prime.
	/// </summary>
	[SerializeField] private float explosion_timer;
	/// <summary>
	/// The blast prefab is instantiated once into explosionParticle and reused; a blast still
	/// active is not restarted.
	/// </summary>
	[SerializeField] private GameObject explosionParticlePrefab;
	[SerializeField] private GameObject explosionParticle;
	[SerializeField] private float chaseBuffer_timer;

	#endregion

	#region Glowfly Properties

	[Header("Firefly Properties")]
	[SerializeField] private bool isShooting;
	[SerializeField] private Transform bombSpawnPos;
	[SerializeField] private GameObject bombPrefab;
	/// <summary>
	/// Single bomb instance created on the first shot and reused; while it is active BombShooting
	/// neither counts down nor fires.
	/// </summary>
	[SerializeField] private GameObject bombPool;
	[SerializeField] private GlowbugBomb glowbugBomb;
	/// <summary>
	/// Counts down from shotCD while the player is in Old range; at zero the shoot animation starts
	/// and the timer is refilled.
	/// </summary>
	[SerializeField] private float shot_timer;
	[SerializeField] private float shotCD;
	[SerializeField] private float shotSpeed;
	[SerializeField] private float shotDuration;
	/// <summary>
	/// Copied into the bomb's ignored list on every shot.
	/// </summary>
	[SerializeField] private Collider2D[] shotIgnoredColliders;


	#endregion

	#region Collider Properties


	[Header("Collider Range")]
	#endregion

	#region Everything

	[SerializeField] private Vector2 colliderOffset;
	/// <summary>
	/// Centre of the Prime and Old range boxes; Start falls back to the glowbug's own transform
	/// when unset.
	/// </summary>
	[SerializeField] private Transform attackRangeTransform;
	/// <summary>
	/// Full width and height of the centred Prime box; with range (10, 6), no offset and centre (0,
	/// 0) the corners are (-5, -3) and (5, 3).
	/// </summary>
	[SerializeField] private Vector2 primeAttackRange;
	[SerializeField] private Vector2 oldAttackRange;

	#endregion

	#region Sound Properties

	[Header("Sound Properties")]
	[SerializeField] private float infantIdleSound_timer;
	[SerializeField] private float infantIdleSoundMinDuration;
	[SerializeField] private float infantIdleSoundMaxDuration = 1;

	[EventRef] public string infantIdleEventPath;
	/// <summary>
	/// FMOD instances are created once in Awake, stopped in ResetValues and the state exits, paused
	/// by Update during a freeze and released in OnDestroy.
	/// </summary>
	[SerializeField] private FMOD.Studio.EventInstance infantIdleSound;

	[EventRef] public string youngIdleEventPath;
	[SerializeField] private FMOD.Studio.EventInstance youngIdleSound;
	[EventRef] public string youngAirEventPath;
	[SerializeField] private FMOD.Studio.EventInstance youngAirSound;

	/// <summary>
	/// Scratch value filled by getPlaybackState in the Infant and Young updates.
	/// </summary>
	FMOD.Studio.PLAYBACK_STATE playbackState;

	#endregion

	#region Monobehavior
	/// <summary>
	/// Allocates the two-slot overlap buffers, puts the glowbug on its own layer, captures parent
	/// and starting stick flag, picks the entity layer for the current state and creates the three
	/// sound instances.
	/// </summary>
	new void Awake()
	{
		base.Awake();
		playerArray = new Collider2D[2];
		targetColliders = new Collider2D[2];

		targetColliders_length = 2;
		playerArray_length = 2;

		// Start on the glowbug layer; Update later swaps to the solid layer in Infant, Prime and
		// Old once no player overlaps.
		gameObject.layer = GameManager.instance.glowbug_layer_value;

		startingRotation = transform.eulerAngles.z;
		originalParentTF = transform.parent;
		// Captured before any state logic so OnEnable and OnDisable can restore the inspector
		// value.
		isStickingOnStart = isSticking;

		//To ensure respawn still works with this (Ion Flower)
		if (fsm.State == States.Prime)
		{
			// Prime uses the special entity layer; doing it here covers an object that is already
			// Prime when it first wakes.
			entities_layer = specialEntities_layer;
		}
		else
		{
			entities_layer = defaultEntities_layer;
		}

		// Instances are only created here, so the event paths must be set before Awake.
		infantIdleSound = RuntimeManager.CreateInstance(infantIdleEventPath);
		youngIdleSound = RuntimeManager.CreateInstance(youngIdleEventPath);
		youngAirSound = RuntimeManager.CreateInstance(youngAirEventPath);
	}

	/// <summary>
	/// Starts the first shot with a full cooldown, arms the explosion timer and hides the solid
	/// body until LateUpdate decides.
	/// </summary>
	new void Start()
	{
		base.Start();
		shot_timer = shotCD;
		explosion_timer = explosionDuration;

		// Lets the range boxes work without a separate centre object.
		if (attackRangeTransform == null)
		{
			attackRangeTransform = this.transform;
		}

		wormSolidGO.SetActive(false);
	}

	/// <summary>
	/// Undoes any player parenting left from before the object was disabled, then restores stick
	/// flags before the base enable runs.
	/// </summary>
	new void OnEnable()
	{
		//Unparents self
		if (transform.parent != originalParentTF)
		{
			// Dropping stickPlayer here means the re-enabled glowbug starts with no carried
			// player.
			transform.parent = originalParentTF;
			stickPlayer = null;
		}

		isSticking = isStickingOnStart;
		isDisabling = false;

		base.OnEnable();

		// A re-enabled Young starts upright on the glowbug layer, whatever rotation it had when
		// disabled.
		if (fsm.State == States.Young)
		{
			transform.eulerAngles = new Vector3(0, 0, 0);
			gameObject.layer = GameManager.instance.glowbug_layer_value;
		}

	}
	/// <summary>
	/// Clears all behaviour state through ResetValues, stops any camera rumble from an explosion in
	/// progress, and marks the object as disabling.
	/// </summary>
	new void OnDisable()
	{
		base.OnDisable();
		// Also releases stickPlayer's isSticking flag and stops the sounds.
		ResetValues();

		// An object that started Young returns to the glowbug layer, undoing a solid-layer swap
		// from a later age.
		if (fiveStageAger.startStage == FiveStageAger.AgeStage.Young)
		{
			gameObject.layer = GameManager.instance.glowbug_layer_value;
		}

		//if prime is dying while he's exploding
		if (ProCamera2DShake.Instance != null)
		{
			ProCamera2DShake.Instance.StopConstantShaking();
		}

		// Set after ResetValues so that later PlayerUnStick calls only clear flags.
		isDisabling = true;
		isSticking = isStickingOnStart;
		isInTransitionYoungToInfant = false;
	}

	/// <summary>
	/// Runs every unpaused frame: pauses or resumes sounds on freeze edges, counts down shield bash
	/// and ghost timers, refreshes ground flags, applies age changes, unsticks from walls and picks
	/// the collision layer.
	/// </summary>
	new void Update()
	{
		// A zero time scale is a full pause; nothing here runs, not even the sound handling.
		if (Time.timeScale == 0)
		{

			return;
		}

		#region Parts of Update Methods that continue despite anything else

		// wasTimeFrozen detects the edges, so the three sounds are paused once when a freeze
		// starts and resumed once when it ends, rather than every frame.
		if (!GameManager.instance.isTimeFrozen && !isIonFrozen)
		{
			if (wasTimeFrozen == true)
			{
				wasTimeFrozen = false;

				infantIdleSound.getPaused(out bool isPaused);
				if (isPaused == true)
				{
					infantIdleSound.setPaused(false);
				}

				youngIdleSound.getPaused(out isPaused);
				if (isPaused == true)
				{
					youngIdleSound.setPaused(false);
				}

				youngAirSound.getPaused(out isPaused);
				if (isPaused == true)
				{
					youngAirSound.setPaused(false);
				}
			}
		}
		else
		{
			if (wasTimeFrozen == false)
			{
				wasTimeFrozen = true;
				infantIdleSound.setPaused(true);
				youngIdleSound.setPaused(true);
				youngAirSound.setPaused(true);
			}
		}
		#endregion

		// pushing is recomputed during this frame's movement by MoveHExact.
		pushing = false;

		if (GameManager.instance.isTimeFrozen)
		{
			// While frozen the position is snapped to whole units, matching the integer steps the
			// move methods take.
			transform.position = new Vector3(Mathf.Round(transform.position.x), Mathf.Round(transform.position.y), Mathf.Round(transform.position.z));
		}
		else
		{
			//Reset Ground Shockwave counter
			if (shieldbash_ctr > 0)
			{
				// After shieldbash_ctr_resetTimer seconds with at least one hit counted, the
				// counter and its timer go back to zero.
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

			// Outside a death zone a ghost glowbug lives only until ghostDeath_timer runs out.
			if (isGhost == true && isInDeathZone == false)
			{
				if (ghostDeath_timer > 0)
				{
					ghostDeath_timer -= Time.deltaTime;
				}
				else
				{
					isGhost = false;

					Die();
				}
			}
		}

		// wasOnGround keeps last frame's value so LateUpdate can spot a landing.
		wasOnGround = onGround;
		onGround = OnGround();
		inWater = InWater();


		if (GameManager.instance.isTimeFrozen || isIonFrozen)
		{
			transform.position = new Vector3(Mathf.Round(transform.position.x), Mathf.Round(transform.position.y), Mathf.Round(transform.position.z));
		}
		else
		{
			if (isGhost == true && isInDeathZone == false)
			{
				if (ghostDeath_timer > 0)
				{
					ghostDeath_timer -= Time.deltaTime;
				}
				else
				{
					// A Prime ghost that times out shows its blast; Die(true) skips the
					// already-dead early return so the Prime cleanup in Die runs.
					if (fsm.State == States.Prime)
					{
						SpawnExplosionParticle();
					}

					isGhost = false;
					Die(true);
				}
			}

		}


		//If AgeStage changes, immediately go to previous state
		if (ageStage != fiveStageAger.ageStage)
		{
			// AgeChecker is not called while the recorded stage is Death, so a dead glowbug stays
			// in Death even if the ager changes.
			if (ageStage != FiveStageAger.AgeStage.Death)
			{
				AgeChecker();
			}
		}

		// An attached Prime is parented to the player's back, so the stuck check only runs for it
		// when no player is attached; every other state runs it each frame.
		if (fsm.State == States.Prime)
		{
			//check if player is missing
			if (stickPlayer == null)
			{
				StuckFix();
			}
		}
		else
		{
			StuckFix();
		}

		// StuckFix may have moved the glowbug, so ground is checked again.
		onGround = OnGround();

		// Layer selection: Young, or any state carrying a player, stays on the glowbug layer with
		// the hit box only in Young; other states become solid ground once nobody overlaps.
		if (!isInTransition)
		{
			if (ageStage != FiveStageAger.AgeStage.Death)
			{
				// Checking the layer before setting it avoids reassigning the same value every
				// frame.
				if (ageStage == FiveStageAger.AgeStage.Young || stickPlayer != null)
				{
					//Manually change layer to avoid enemy layer cascade
					if (gameObject.layer != GameManager.instance.glowbug_layer_value)
					{
						gameObject.layer = GameManager.instance.glowbug_layer_value;
					}

					if (topCollider != null)
					{
						if (topCollider.gameObject.layer != GameManager.instance.glowbug_layer_value)
						{
							topCollider.gameObject.layer = GameManager.instance.glowbug_layer_value;
						}
					}

					if (ageStage == FiveStageAger.AgeStage.Young)
					{
						wormHitBox.gameObject.SetActive(true);
					}
					else
					{
						wormHitBox.gameObject.SetActive(false);
					}
				}
				else
				{
					wormHitBox.gameObject.SetActive(false);

					//Manually detaches self to avoid player layer cascade


					if (!CollisionSelf(playerLayer) && isInLaunch == false)
					{
						// Only reached when no player overlaps the glowbug and it is not
						// launching, so turning solid cannot trap a player inside it.
						if (gameObject.layer != GameManager.instance.solid_layer_value)
						{
							gameObject.layer = GameManager.instance.solid_layer_value;
						}

						if (topCollider != null)
						{
							if (topCollider.gameObject.layer != GameManager.instance.solid_layer_value)
							{
								topCollider.gameObject.layer = GameManager.instance.solid_layer_value;
							}
						}
					}
				}
			}
		}

	}
	#endregion

	/// <summary>
	/// Releases the current stickPlayer's flags, which may be a different player from the argument,
	/// then restarts the exit window for the argument; a null argument only skips the wasSticking
	/// updates in the coroutine.
	/// </summary>
	public void PlayerUnStick(Player player)
	{

		if (stickPlayer != null)
		{
			stickPlayer.isSticking = false;
			stickPlayer.playerShift.isTouchingAgedObject = false;
		}

		if (debug)
		{
			print("PlayerUnStick");
		}

		// Stopping the old coroutine keeps a single exit window whose end resets isPlayerExiting.
		if (PlayerUnStickIEnum != null)
		{
			StopCoroutine(PlayerUnStickIEnum);
		}

		// While disabling no coroutine is started, so isPlayerExiting stays as ResetValues left
		// it.
		if (isDisabling == false)
		{
			PlayerUnStickIEnum = PlayerUnStickCoroutine(player);
			StartCoroutine(PlayerUnStickIEnum);
		}

	}

	/// <summary>
	/// Opens an exit window of playerUnStickDuration seconds: isPlayerExiting blocks re-sticking,
	/// player.wasSticking is set for the same span, and stickPlayer is dropped at once.
	/// </summary>
	IEnumerator PlayerUnStickCoroutine(Player player)
    {
		// An inactive object gets no exit window, and its fields are left untouched.
		if (gameObject.activeSelf == false)
		{
			yield break;
		}

		// Set before the wait so the overlap box in LateUpdate skips this player during the
		// window.
		isPlayerExiting = true;

		if (player != null)
		{
			player.wasSticking = true;
		}

		if (stickPlayer != null)
		{
			stickPlayer = null;
		}

		// Uses scaled time, so a slowed game lengthens the window.
		yield return new WaitForSeconds(playerUnStickDuration);

		if (player != null)
		{
			player.wasSticking = false;
		}

		// The player's flag has already been cleared above; the glowbug's own fields are only
		// reset if it is still active.
		if (gameObject.activeSelf == false)
		{
			yield break;
		}

		isPlayerExiting = false;
		PlayerUnStickIEnum = null;
	}

	/// <summary>
	/// Sets facing from velocity, then, when not frozen, rebuilds neighbour lists, shapes Speed,
	/// moves, resolves collisions, links to or releases the player, and checks wall sticking; the
	/// sprite scale is refreshed at the end in every case.
	/// </summary>
	new void LateUpdate()
	{
		base.LateUpdate();

		// On rotations 0 and 90 facing follows the sign of Speed.x; on 180 and 270 the body is
		// upside down or mirrored, so it is inverted: z 180 with Speed.x -3 gives Right.
		if (Speed.x < 0)
		{
			Facing = ((transform.eulerAngles.z == 0 || transform.eulerAngles.z == 90) ? Facings.Left : Facings.Right);
		}
		else if (Speed.x > 0)
		{
			Facing = ((transform.eulerAngles.z == 0 || transform.eulerAngles.z == 90) ? Facings.Right : Facings.Left);
		}

		// A dead glowbug keeps its facing but skips all movement and sticking.
		if (ageStage == FiveStageAger.AgeStage.Death)
		{
			return;
		}

		// Ion or global freeze skips movement entirely; the else branch only stops animation and
		// releases a carried player.
		if (!GameManager.instance.isTimeFrozen && !isIonFrozen)
		{
			// Here we calculate our One-Way collision information
			EntitiesOnTop = GetEntitiesOnDir(Vector2.up, entities_layer, 0.5f);
			// Lists are rebuilt here, before any move call, so the move overrides carry whatever
			// touches the glowbug now.
			EntitiesOnBot = GetEntitiesOnDir(Vector2.down, entities_layer);
			EntitiesOnLeft = GetEntitiesOnDir(Vector2.left, entities_layer);
			EntitiesOnRight = GetEntitiesOnDir(Vector2.right, entities_layer);
			EntitiesInside = GetEntitiesOnDir(Vector2.zero, entities_layer);
			// A launch on the ground, or in any Prime or Old frame, ends only once vertical speed
			// is zero and the launch coroutine has cleared isInLaunch.
			if (!isGrabbed
			&& !isWallRunning
#pragma warning disable CS0618 // Type or member is obsolete
			&& !isThrown
#pragma warning restore CS0618 // Type or member is obsolete
			&& isSucked == false
			) //dont enter when happ getting launched or grabbed
			{
				// If we are on the ground, no longer launching.
				if (onGround || fsm.State == States.Prime || fsm.State == States.Old)
				{
					if (isLaunching)
					{
						//Should never happen
						if (Speed.y == 0 && isInLaunch == false)
						{
							isLaunching = false;
						}
					}
				}
			}

			// Young carrying a player: either it rides the player's neck or the player rides it on
			// a surface.
			if (stickPlayer != null && ageStage == FiveStageAger.AgeStage.Young)
			{
				bool isSpawnLeft = false;
				bool isSpawnRight = false;
				// Not clinging and not stuck: the glowbug hangs from the player; if the ghost
				// states differ it lets go instead.
				if (isSticking == false && isStuck == false)
				{
					// Ghost and normal worlds must match for the carry to continue.
					if (stickPlayer.isGhost == isGhost)
					{
						//Immediately stops sticking once player dashes
						if (stickPlayer.fsm.State == Player.States.Riding)
						{
							// Riding cancels the carry at once.
							stickPlayer.isSticking = false;
							stickPlayer = null;
						}
						else
						{
							//Overwrite parent
							transform.parent = stickPlayer.stickNeckTF;
							// When the player was on the glowbug, it takes over the glowbug's
							// speed as it is picked up.
							if (stickPlayer.isSticking)
							{
								stickPlayer.isSticking = false;
								MonoBehaviour.print("Released player. Curre SPeed: " + Speed);
								stickPlayer.Speed = Speed;
							}
							// The player is forced back to Normal unless respawning, grabbed, wall
							// running or swimming.
							if (stickPlayer.fsm.State != Player.States.Respawn
								&& !stickPlayer.isGrabbed
								&& stickPlayer.fsm.State != Player.States.WallRun
								&& stickPlayer.fsm.State != Player.States.Swimming
							)
							{
								stickPlayer.fsm.ChangeState(Player.States.Normal);
							}

							//Overwrite Position
							transform.localPosition = Vector2.zero;
							Speed = Vector2.zero;

							// Letting a grounded, dry player jump allows them to jump while
							// wearing the glowbug.
							if (stickPlayer.onGround && stickPlayer.inWater == false)
							{
								stickPlayer.canJump = true;
							}

						}


					}
					else
					{
						// Ghost mismatch: the glowbug drops off and the player is moved to the
						// anchor matching the glowbug's rotation.
						transform.parent = originalParentTF;
						stickPlayer.isSticking = false;

						if (!stickPlayer.isDead)
						{
							// Anchor choice on walls: rays go up and down from points 1.5
							// half-heights above and below the centre; wall only above gives SW,
							// only below gives NW, neither or both gives W, and 270 uses SE, NE
							// and E the same way.
							if (transform.eulerAngles.z == 0)
							{
								stickPlayer.transform.position = playerStickN.position;
							}

							if (transform.eulerAngles.z == 90)
							{
								isSpawnLeft = Physics2D.Raycast(transform.position + new Vector3(0, myCollider.bounds.extents.y * 1.5f, 0), Vector2.up, stickWallCheckDist, solid_layer);
								isSpawnRight = Physics2D.Raycast(transform.position - new Vector3(0, myCollider.bounds.extents.y * 1.5f, 0), Vector2.down, stickWallCheckDist, solid_layer);

								if (isSpawnLeft && !isSpawnRight)
								{
									stickPlayer.transform.position = playerStickSW.position;
								}
								else if (!isSpawnLeft && isSpawnRight)
								{
									stickPlayer.transform.position = playerStickNW.position;
								}
								else
								{
									stickPlayer.transform.position = playerStickW.position;
								}
							}

							if (transform.eulerAngles.z == 180)
							{
								stickPlayer.transform.position = playerStickS.position;
							}

							if (transform.eulerAngles.z == 270)
							{
								isSpawnLeft = Physics2D.Raycast(transform.position + new Vector3(0, myCollider.bounds.extents.y * 1.5f, 0), Vector2.up, stickWallCheckDist, solid_layer);
								isSpawnRight = Physics2D.Raycast(transform.position - new Vector3(0, myCollider.bounds.extents.y * 1.5f, 0), Vector2.down, stickWallCheckDist, solid_layer);

								if (isSpawnLeft && !isSpawnRight)
								{
									stickPlayer.transform.position = playerStickSE.position;
								}
								else if (!isSpawnLeft && isSpawnRight)
								{
									stickPlayer.transform.position = playerStickNE.position;
								}
								else
								{
									stickPlayer.transform.position = playerStickE.position;
								}
							}
						}


					}
				}
				else
				{
					// Clinging to a surface with a player on it: the glowbug stays in the scene
					// and the player is pinned to the anchor for the current rotation each frame.
					transform.parent = originalParentTF;
					if (!stickPlayer.isDead)
					{
						if (transform.eulerAngles.z == 0)
						{
							stickPlayer.transform.position = playerStickN.position;
						}

						if (transform.eulerAngles.z == 90)
						{
							isSpawnLeft = Physics2D.Raycast(transform.position + new Vector3(0, myCollider.bounds.extents.y * 1.5f, 0), Vector2.up, stickWallCheckDist, solid_layer);
							isSpawnRight = Physics2D.Raycast(transform.position - new Vector3(0, myCollider.bounds.extents.y * 1.5f, 0), Vector2.down, stickWallCheckDist, solid_layer);

							if (isSpawnLeft && !isSpawnRight)
							{
								stickPlayer.transform.position = playerStickSW.position;
							}
							else if (!isSpawnLeft && isSpawnRight)
							{
								stickPlayer.transform.position = playerStickNW.position;
							}
							else
							{
								stickPlayer.transform.position = playerStickW.position;
							}
						}

						if (transform.eulerAngles.z == 180)
						{
							stickPlayer.transform.position = playerStickS.position;
						}

						if (transform.eulerAngles.z == 270)
						{
							isSpawnLeft = Physics2D.Raycast(transform.position + new Vector3(0, myCollider.bounds.extents.y * 1.5f, 0), Vector2.up, stickWallCheckDist, solid_layer);
							isSpawnRight = Physics2D.Raycast(transform.position - new Vector3(0, myCollider.bounds.extents.y * 1.5f, 0), Vector2.down, stickWallCheckDist, solid_layer);

							if (isSpawnLeft && !isSpawnRight)
							{
								stickPlayer.transform.position = playerStickSE.position;
							}
							else if (!isSpawnLeft && isSpawnRight)
							{
								stickPlayer.transform.position = playerStickNE.position;
							}
							else
							{
								stickPlayer.transform.position = playerStickE.position;
							}
						}
					}

					// Outside the exit window the player is held still and marked sticking, unless
					// ghost states differ, which drops them.
					if (isPlayerExiting == false)
					{
						stickPlayer.Speed = Vector2.zero;

						//Force Unstick if not same state
						if (isGhost != stickPlayer.isGhost)
						{
							stickPlayer.isSticking = false;
							stickPlayer = null;
						}

						//In case it gets nulled
						if (stickPlayer != null)
						{
							stickPlayer.isSticking = true;

							// stuckToGlowbug is only set for the main player, and only while this
							// glowbug is clinging in Young.
							if (stickPlayer == GameManager.instance.player)
							{
								if (isSticking == true && fsm.State == States.Young)
								{
									stickPlayer.stuckToGlowbug = this;
								}
							}
						}

					}

					// Jump from the main player starts a single delayed unstick; the null handle
					// prevents stacking.
					if (stickPlayer == GameManager.instance.player)
					{
						if (GameManager.RwGetButtonDown("Jump"))
						{

							if (DelayUnStickIEnum == null)
							{
								DelayUnStickIEnum = DelayUnstickCoroutine();
								StartCoroutine(DelayUnStickIEnum);
							}
						}
					}

				}
			}


			#region Wallrun
			// Speed shaping for the free case: not grabbed, not wall running, not thrown or
			// sucked, not launching.
			if (!isGrabbed)
			{
				if (isWallRunning == false)
				{
					if (
#pragma warning disable CS0618 // Type or member is obsolete
					isThrown == false
#pragma warning restore CS0618 // Type or member is obsolete
					&& isSucked == false
					)
					{
						if (isLaunching == false)
						{
							//dont chase when the glowbug is looping
							if (!animator.GetCurrentAnimatorStateInfo(0).IsName("Chase") && !animator.GetCurrentAnimatorStateInfo(0).IsName("Shooting") && isChasing == false)
							{
								// Both branches hold horizontal speed at the age's walk speed.
								if (onGround || isSticking)
								{
									// Faster than the walk speed it decays toward it at
									// RunDecelerate per second, otherwise it snaps to it; the
									// direction is the integer value of Facing, negated on 180 and
									// 270, so with walk speed 4 and Speed.x 10 it eases down to 4.
									if (Mathf.Abs(Speed.x) > ageSpeed[(int)ageStage].x)
									{

										Speed.x = Calc.Approach(Speed.x, (int)((transform.eulerAngles.z == 0 || transform.eulerAngles.z == 90) ? Facing : (Facings)(-(int)Facing)) * ageSpeed[(int)ageStage].x, RunDecelerate * Time.deltaTime);
									}
									else
									{
										Speed.x = (int)((transform.eulerAngles.z == 0 || transform.eulerAngles.z == 90) ? Facing : (Facings)(-(int)Facing)) * ageSpeed[(int)ageStage].x;
									}

								}
								else
								{
									if (Mathf.Abs(Speed.x) > ageSpeed[(int)ageStage].x)
									{
										Speed.x = Calc.Approach(Speed.x, (int)((transform.eulerAngles.z == 0 || transform.eulerAngles.z == 90) ? Facing : (Facings)(-(int)Facing)) * ageSpeed[(int)ageStage].x, RunDecelerate * Time.deltaTime);
									}
									else
									{
										Speed.x = (int)((transform.eulerAngles.z == 0 || transform.eulerAngles.z == 90) ? Facing : (Facings)(-(int)Facing)) * ageSpeed[(int)ageStage].x;
									}
								}

								// Prime and Old also hold a constant vertical speed from the age
								// table, easing down from anything faster.
								if (fsm.State == States.Prime || fsm.State == States.Old)
								{
									if (Mathf.Abs(Speed.y) > ageSpeed[(int)ageStage].y)
									{
										Speed.y = Calc.Approach(Speed.y, ageSpeed[(int)ageStage].y, RunDecelerate * Time.deltaTime);
									}
									else
									{
										Speed.y = ageSpeed[(int)ageStage].y;
									}
								}

							}

							// If we aren't in Oldvation, apply gravity
							if (fsm.State != States.Prime && fsm.State != States.Old)
							{
								// Gravity for Infant and Young; a Young only falls when it is
								// airborne, not clinging and not carried, and during the Young to
								// Infant launch it always falls.
								if (fsm.State == States.Young && isInTransitionYoungToInfant == false)
								{
									if (!onGround && !isSticking && stickPlayer == null)
									{
										Speed.y = Calc.Approach(Speed.y, MaxFall, Gravity * Time.deltaTime);
									}
								}
								else
								{
									Speed.y = Calc.Approach(Speed.y, MaxFall, Gravity * Time.deltaTime);
								}
							}
						}
						else
						{
							//Dun execute code if currently in launch
							if (isInLaunch == false)
							{
								//This line is to make sure, the enemy doesnt move back when it lands on the ground
								if (onGround && wasOnGround == false)
								{
									// Landing while not rising clears horizontal speed so the
									// launched body does not slide back.
									if (Speed.y <= 0)
									{
										Speed.x = 0;
									}
								}

								//Reset raising mechanic
								if (Speed.x == 0)
								{
									// A launch with no horizontal speed left counts as over.
									isLaunching = false;
								}

								// Prime and Old float, so their launch ends here and vertical
								// speed eases to zero.
								if (fsm.State == States.Prime || fsm.State == States.Old)
								{
									isLaunching = false;
								}

								if (fsm.State != States.Prime && fsm.State != States.Old)
								{

									if (fsm.State == States.Young)
									{
										if (!onGround && !isSticking && stickPlayer == null)
										{
											Speed.y = Calc.Approach(Speed.y, MaxFall, Gravity * Time.deltaTime);
										}
									}
									else
									{
										Speed.y = Calc.Approach(Speed.y, MaxFall, Gravity * Time.deltaTime);
									}
								}
								else
								{
									Speed.y = Calc.Approach(Speed.y, 0, Gravity * Time.deltaTime);
								}

							}
							else
							{
								//Allow bomb even while launching
								if (fsm.State != States.Prime && fsm.State != States.Old)
								{

									// During the launch coroutine gravity still applies to Infant
									// and Young unless thrown or sucked.
									if (isThrown == false && isSucked == false)
									{
										if (fsm.State == States.Young)
										{
											if (!onGround && !isSticking && stickPlayer == null)
											{
												Speed.y = Calc.Approach(Speed.y, MaxFall, Gravity * Time.deltaTime);
											}
										}
										else
										{
											Speed.y = Calc.Approach(Speed.y, MaxFall, Gravity * Time.deltaTime);
										}
									}
								}
								else
								{
									Speed.y = Calc.Approach(Speed.y, 0, Gravity * Time.deltaTime);
								}
							}
						}
					}
				}
				else
				{
					// Wall running eases the speed across the wall to zero: horizontal on a
					// vertical run, vertical otherwise.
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
			#endregion

			// Movement normally follows Speed directly.
			float moveH;
			float moveV;

			moveH = Speed.x;
			moveV = Speed.y;

			if (fsm.State == States.Young)
			{
				// A Young clinging to a wall swaps axes, so walk speed becomes vertical travel: on
				// a wall with Speed (3, 0) it moves 0 across and 3 up.
				if (isSticking && isLaunching == false)
				{
					moveH = isHorizontal ? Speed.x : Speed.y;
					moveV = isHorizontal ? Speed.y : Speed.x;
				}

				// Being grabbed drops the carried player; while hanging from the neck anchor the
				// glowbug moves only with its parent.
				if (stickPlayer != null)
				{
					if (stickPlayer.isGrabbed)
					{
						PlayerUnStick(stickPlayer);
					}

					// stickPlayer is checked again because PlayerUnStick clears it.
					if (stickPlayer != null && transform.parent == stickPlayer.stickNeckTF)
					{
						moveH = moveV = 0;
					}
				}

				if (isGrabbed)
				{
					Speed = Vector2.zero;
					moveH = moveV = 0;
				}
			}

			// Full horizontal factor on the ground (for Infant and Young) or when bounced,
			// otherwise AirMult.
			float mulH = ((onGround && fsm.State != States.Prime && fsm.State != States.Old) || isBounced ? 1f : AirMult);

			// Thrown bodies keep full horizontal speed in the air.
			if (isThrown)
			{
				mulH = 1f;
			}

			float mulV = 1f;
			// While stuck both axes are multiplied by zero, leaving StuckFix to push the glowbug
			// out.
			if (isStuck)
			{
				mulV = 0f;
			}

			// On a horizontal hit, wall running ends, launches may end, and walkers reverse so
			// they turn around at walls.
			bool collidedH = MoveHPlatform(moveH * mulH * mulV * Time.deltaTime);
			if (collidedH)
			{
				if (isWallRunning)
				{
					SetWallRun(false);
					if (fsm.State != States.Young)
					{
						Speed.x = 0;
					}
				}

				// Non-Young launches end only when not rising, and they bounce back if they still
				// have speed and a non-zero walk speed.
				if (isLaunching || isInLaunch)
				{
					if (fsm.State != States.Young)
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

						// The age walk speed must be non-zero for a reversal, so an age with zero
						// walk speed simply stops.
						if (Speed.x != 0 && (ageSpeed[(int)ageStage].x > 0 || ageSpeed[(int)ageStage].x < 0))
						{
							Speed.x *= -1;
						}
					}
					else
					{
						// A launched Young reverses only while clinging; its launch flags stay set
						// during the Young to Infant transition.
						if (ageSpeed[(int)ageStage].x != 0 && isInTransition == false && Speed.x != 0 && isSticking)
						{
							Speed.x *= -1;
						}

						if (isInTransitionYoungToInfant == false)
						{
							isLaunching = isInLaunch = false;
						}
					}
				}
				else
				{
					// Outside a launch, non-Young walkers reverse, while a Young reverses only
					// when clinging.
					if (fsm.State != States.Young)
					{
						if (Speed.x != 0 && (ageSpeed[(int)ageStage].x > 0 || ageSpeed[(int)ageStage].x < 0))
						{
							Speed.x *= -1;
						}
					}
					else
					{
						if (Speed.x != 0 && ageSpeed[(int)ageStage].x != 0 && isSticking)
						{
							Speed.x *= -1;
						}
					}

				}

				if (isThrown)
				{
					isThrown = false;
				}

				// Portal launches end at the first wall with horizontal speed cleared.
				if (isPortalLaunch)
				{
					isPortalLaunch = false;
					Speed.x = 0;
				}

				if (isBounced)
				{
					isBounced = false;
				}

				//Launch anything on top
				if (EntitiesOnTop.Count > 0)
				{
					// Players standing on the glowbug are turned around when it hits a wall; a
					// Young only does this while lying flat.
					if (fsm.State == States.Young)
					{
						if (isHorizontal)
						{
							foreach (Actor entity in EntitiesOnTop)
							{
								if (entity.inWater == false && entity.GetComponent<Player>() != null)
								{
									entity.GetComponent<Player>().Facing = (Facings)((int)entity.GetComponent<Player>().Facing * -1);
								}
							}
						}
					}
					else
					{
						foreach (Actor entity in EntitiesOnTop)
						{
							if (entity.inWater == false && entity.GetComponent<Player>() != null)
							{
								entity.GetComponent<Player>().Facing = (Facings)((int)entity.GetComponent<Player>().Facing * -1);
							}
						}
					}
				}
			}

			// Vertical hits stop vertical speed for non-Young states, except a Prime in
			// transition.
			bool collidedV = MoveVPlatform(moveV * mulV * Time.deltaTime);
			if (collidedV)
			{
				if (isWallRunning)
				{
					SetWallRun(false);
					if (fsm.State != States.Young)
					{
						Speed.y = 0;
					}
				}

				// A Prime in transition keeps its vertical speed through hits.
				if (fsm.State != States.Young)
				{
					if (!isInTransition || fsm.State != States.Prime)
					{
						Speed.y = 0;
					}
				}
				else
				{
					// A Young on a wall travels vertically with Speed.x, so reversing Speed.x
					// turns it around at a ceiling or floor.
					if (isSticking && isLaunching == false && !isHorizontal && !isInTransition)
					{
						Speed.x *= -1;
					}
				}

				if (isThrown)
				{
					isPortalLaunch = isThrown = isLaunching = isInLaunch = false;
				}

				if (isBounced)
				{
					isBounced = false;
				}
			}

			// Player linking: a box built from the collider decides whether a player is inside and
			// may be picked up or kept.
			if (isStuck == false)
			{
				//Calc if stick to player
				//Changes sticking from player to Wall
				if (fsm.State == States.Young || fsm.State == States.Prime)
				{
					// Both offsets are 1 in Prime, widening the box one unit on every side; Young
					// uses the bare inset box.
					int primeOffset = 0;
					int youngOffset = 0;

					if (fsm.State == States.Prime)
					{
						primeOffset = youngOffset = 1;
					}

					// Corners inset 0.1 from the bounds: centre (0, 0) and extents (2, 1) give
					// (-1.9, 0.9) and (1.9, -0.9) in Young, and (-2.9, 1.9) and (2.9, -1.9) in
					// Prime.
					Vector2 playerCheckCorner_TL = new Vector2(
						myCollider.bounds.center.x - myCollider.bounds.extents.x + 0.1f - primeOffset,
						myCollider.bounds.center.y + myCollider.bounds.extents.y - 0.1f + youngOffset
					);
					Vector2 playerCheckCorner_BR = new Vector2(
						myCollider.bounds.center.x + myCollider.bounds.extents.x - 0.1f + primeOffset,
						myCollider.bounds.center.y - myCollider.bounds.extents.y + 0.1f - youngOffset
					);

					if (fsm.State == States.Young)
					{

						// The solid body is off when not ion frozen and nothing is carried.
						if (isIonFrozen == false && stickPlayer == null)
						{
							wormSolidGO.SetActive(false);
						}
						else
						{
							// Otherwise it is on only when no player overlaps, no exit window is
							// open and nothing is carried, so in practice only for an ion-frozen
							// glowbug with the player elsewhere.
							wormSolidGO.SetActive(Physics2D.OverlapAreaNonAlloc(playerCheckCorner_TL, playerCheckCorner_BR, playerArray, playerLayer) > 0 ? false : (isPlayerExiting == false && stickPlayer == null ? true : false));
						}
					}

					if (fsm.State == States.Prime || fsm.State == States.Young)
					{
						// A player inside the box either becomes stickPlayer or, if one is held,
						// may be forced off.
						if (Physics2D.OverlapAreaNonAlloc(playerCheckCorner_TL, playerCheckCorner_BR, playerArray, playerLayer) > 0)
						{
							if (isPlayerExiting == false)
							{
								// Picking up needs a matching ghost state, a live, ungrabbed
								// player who is not riding, and in Prime an expired chase buffer.
								if (stickPlayer == null)
								{
									//Check if player should be able to stick
									bool checkCanStick = true;
									if (GameManager.instance.player.isGhost != isGhost || GameManager.instance.player.isDead || GameManager.instance.player.isGrabbed || GameManager.instance.player.fsm.State == Player.States.Riding)
									{
										checkCanStick = false;
									}

									//if prime, only check chasebuffer
									if (fsm.State == States.Prime)
									{
										if (chaseBuffer_timer > 0)
										{
											checkCanStick = false;
										}
									}

									if (debug)
									{
										print("fsm.State: " + fsm.State);
										print("chaseBuffer_timer : " + chaseBuffer_timer);
										print("check : " + checkCanStick);
									}

									if (checkCanStick)
									{
										// Queried again so playerArray holds this check's hits
										// before the loop reads it.
										if (Physics2D.OverlapAreaNonAlloc(playerCheckCorner_TL, playerCheckCorner_BR, playerArray, playerLayer) > 0)
										{


											// The main player is taken whenever present; the other
											// player object is accepted only by a clinging Young.
											for (int i = 0; i < playerArray_length; i++)
											{
												if (playerArray[i] == null)
													continue;

												if (playerArray[i].gameObject == GameManager.instance.player.gameObject)
												{
													stickPlayer = GameManager.instance.player;
												}

												//Allow Young only for vi
												if (GameManager.instance.vi != null && isSticking && fsm.State == States.Young)
												{
													if (playerArray[i].gameObject == GameManager.instance.vi.gameObject)
													{
														stickPlayer = GameManager.instance.vi;
													}
												}
											}

											// Overwrite changes the player's state immediately,
											// without waiting for any transition in progress.
											if (stickPlayer != null && fsm.State == States.Young)
											{
												//Overwrite State
												stickPlayer.fsm.ChangeState(Player.States.Normal, StateTransition.Overwrite);
											}
										}

										if (stickPlayer != null)
										{
											// When not clinging, the glowbug snaps to the player's
											// neck anchor, upright and facing right, lying flat.
											if (isSticking == false)
											{
												transform.position = stickPlayer.stickNeckTF.position;

												if (transform.eulerAngles.z != 0)
												{
													transform.eulerAngles = new Vector3(0, 0, 0);
													Facing = Facings.Right;
												}


												isHorizontal = true;
											}

											// When clinging, the player is placed on the anchor
											// for the current rotation; on walls the upward ray is
											// tested first, so a wall above gives SW or SE even
											// when there is also one below.
											if (fsm.State == States.Young && isSticking == true && stickPlayer.isDead == false)
											{
												if (transform.eulerAngles.z == 0)
												{
													stickPlayer.transform.position = playerStickN.position;
												}

												if (transform.eulerAngles.z == 90)
												{
													if (Physics2D.Raycast(transform.position + new Vector3(0, myCollider.bounds.extents.y * 1.5f, 0), Vector2.up, stickWallCheckDist, solid_layer))
													{
														stickPlayer.transform.position = playerStickSW.position;
													}
													else if (Physics2D.Raycast(transform.position - new Vector3(0, myCollider.bounds.extents.y * 1.5f, 0), Vector2.down, stickWallCheckDist, solid_layer))
													{
														stickPlayer.transform.position = playerStickNW.position;
													}
													else
													{
														stickPlayer.transform.position = playerStickW.position;
													}
												}

												if (transform.eulerAngles.z == 180)
												{
													stickPlayer.transform.position = playerStickS.position;
												}

												if (transform.eulerAngles.z == 270)
												{
													if (Physics2D.Raycast(transform.position + new Vector3(0, myCollider.bounds.extents.y * 1.5f, 0), Vector2.up, stickWallCheckDist, solid_layer))
													{
														stickPlayer.transform.position = playerStickSE.position;
													}
													else if (Physics2D.Raycast(transform.position - new Vector3(0, myCollider.bounds.extents.y * 1.5f, 0), Vector2.down, stickWallCheckDist, solid_layer))
													{
														stickPlayer.transform.position = playerStickNE.position;
													}
													else
													{
														stickPlayer.transform.position = playerStickE.position;
													}
												}
											}

											// Picking up a player cancels any wall run.
											isWallRunning = false;
										}
									}
								}
								else
								{
									//Force Unstick if not same state
									if (GameManager.instance.player.isGhost != isGhost || GameManager.instance.player.fsm.State == Player.States.Riding)
									{

										// Ghost mismatch or riding drops the held player while
										// they are still in the box.
										if (stickPlayer != null)
										{
											stickPlayer.isSticking = false;
										}
										stickPlayer = null;
									}
								}

							}
						}
						else
						{
							// Nobody in the box: any held player is released and the exit window
							// ends, so isPlayerExiting never outlasts the player leaving.
							if (stickPlayer != null)
							{
								stickPlayer.isSticking = false;
							}
							stickPlayer = null;
							isPlayerExiting = false;
						}
					}

				}
			}

			//Check if stuck to walls (for young state)
			if (fsm.State == States.Young && isInTransitionYoungToInfant == false)
			{
				// Wall clinging is only decided for a Young that is not mid launch.
				IsSticking();
			}

			// Restores normal animation speed after a freeze.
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
			// An ion freeze makes a carrying glowbug drop back into the scene and let the player
			// go through the delayed unstick.
			if (isIonFrozen == true)
			{
				if (stickPlayer != null)
				{
					transform.parent = originalParentTF;
					if (DelayUnStickIEnum == null)
					{
						DelayUnStickIEnum = DelayUnstickCoroutine();
						StartCoroutine(DelayUnStickIEnum);
					}
				}
			}


			// Freezes stop the animation in place.
			if (animator != null)
			{
				if (animator.speed != 0)
				{
					animator.speed = 0;
				}
			}

			// Camera rumble stops while frozen; Prime_Update starts it again on the next countdown
			// frame.
			ProCamera2DShake.Instance.StopConstantShaking();
		}

		// Runs in both branches so the sprite matches facing even while frozen.
		UpdateSprite();
	}

	void ResetProperties()
	{
		base.ResetProperties();
	}

	/// <summary>
	/// Clears behaviour flags, the stick link, timers and parenting, hides the solid body and cuts
	/// the sounds; a Young keeps isSticking and its rotation so it stays on its surface.
	/// </summary>
	void ResetValues()
	{
		if (debug)
		{
			print("ResetValues");
		}

		isHorizontal = true;
		isChasing = false;
		isShooting = false;
		isSucked = false;

		isFlying = false;
		isImmobile = false;
		// isSticking and the later rotation reset both skip Young, so a Young reset mid-climb
		// stays oriented to its wall.
		if (fsm.State != States.Young)
		{
			isSticking = false;
		}

		if (stickPlayer != null)
		{
			stickPlayer.isSticking = false;
		}

		targetPlayer = null;
		stickPlayer = null;
		isPlayerExiting = false;

		if (fsm.State != States.Young)
		{
			transform.eulerAngles = new Vector3(0, 0, 0);
		}

		// Only Prime and Old clear a throw here; Young clears it when it clings.
		if (fsm.State == States.Prime || fsm.State == States.Old)
		{
			if (isThrown)
			{
				isPortalLaunch = isThrown = isLaunching = isInLaunch = false;
			}
		}

		// Shot cooldown, chase buffer and explosion countdown all restart from their full values.
		shot_timer = shotCD;
		chaseBuffer_timer = 0;
		explosion_timer = explosionDuration;

		// Random delay between the min and max durations; with 2 and 5 the first idle sound waits
		// 2 to 5 seconds.
		infantIdleSound_timer = Random.Range(infantIdleSoundMinDuration, infantIdleSoundMaxDuration);

		// Reparenting is only done while active, so the OnDisable call leaves the parent alone.
		if (gameObject.activeSelf)
		{
			transform.parent = originalParentTF;
		}

		wormSolidGO.SetActive(false);

		// Immediate stop, unlike the fade-outs in the state exits.
		infantIdleSound.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
		youngIdleSound.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
		youngAirSound.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
	}

	/// <summary>
	/// Frees the FMOD instances created in Awake.
	/// </summary>
	void OnDestroy()
	{
		infantIdleSound.release();
		youngIdleSound.release();
		youngAirSound.release();
	}

	#region Infant State

	/// <summary>
	/// Called by the state machine on entering Infant: reset, open an exit window for any held
	/// player and switch to the default entity layer.
	/// </summary>
	void Infant_Enter()
	{
		ResetValues();
		PlayerUnStick(stickPlayer);
		entities_layer = defaultEntities_layer;
	}

	/// <summary>
	/// Plays the idle sound in a loop with random gaps: once the last play has stopped, the timer
	/// counts down and the sound restarts, so with durations 2 and 5 each play is followed by 2 to
	/// 5 seconds of silence.
	/// </summary>
	void Infant_Update()
	{
		if (GameManager.instance.isTimeFrozen || isIonFrozen)
		{
			return;
		}

		if (isInTransition)
		{
			return;
		}

		// Counting only while stopped makes the gap start after the sound ends, not when it
		// starts.
		infantIdleSound.getPlaybackState(out playbackState);
		if (playbackState == FMOD.Studio.PLAYBACK_STATE.STOPPED)
		{
			if (infantIdleSound_timer > 0)
			{
				infantIdleSound_timer -= Time.deltaTime;
			}
			else
			{
				// Attaching each time makes the sound follow the glowbug's current position.
				FMODUnity.RuntimeManager.AttachInstanceToGameObject(infantIdleSound, transform, GetComponent<Rigidbody2D>());
				infantIdleSound.start();
				infantIdleSound_timer = Random.Range(infantIdleSoundMinDuration, infantIdleSoundMaxDuration);
			}
		}
	}

	/// <summary>
	/// Lets the idle sound fade instead of cutting it.
	/// </summary>
	void Infant_Exit()
	{
		infantIdleSound.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
	}

	#endregion

	#region Young State

	/// <summary>
	/// Reset on entering Young; a dead glowbug clears the link directly and opens no exit window.
	/// </summary>
	void Young_Enter()
	{
		ResetValues();
		if (isDead == false)
		{
			PlayerUnStick(stickPlayer);
		}
		else
		{
			// The main player's wasSticking flag is cleared directly because no coroutine will
			// clear it.
			isPlayerExiting = false;
			GameManager.instance.player.wasSticking = false;
			stickPlayer = null;
		}

		entities_layer = defaultEntities_layer;
	}

	/// <summary>
	/// Keeps the move animation playing while clinging and walking, and drives the idle and air
	/// sounds from the current animator state.
	/// </summary>
	void Young_Update()
	{
		if (GameManager.instance.isTimeFrozen || isIonFrozen)
		{
			return;
		}

		if (isInTransitionYoungToInfant)
		{
			return;
		}

		#region AnimationBugFix

		// A clinging Young with any horizontal speed is forced into the move animation.
		if (isSticking == true)
		{
			if (Mathf.Abs(Speed.x) > 0)
			{
				if (!animator.GetCurrentAnimatorStateInfo(0).IsName("YoungMove"))
				{
					animator.Play("YoungMove");
				}
			}
		}

		#endregion

		#region Play AIr Sound

		// The idle sound plays only in the rest animations and is cut immediately in any other.
		if (animator.GetCurrentAnimatorStateInfo(0).IsName("Young") || animator.GetCurrentAnimatorStateInfo(0).IsName("YoungNeckPosition"))
		{
			youngIdleSound.getPlaybackState(out playbackState);
			if (playbackState == FMOD.Studio.PLAYBACK_STATE.STOPPED)
			{
				RuntimeManager.AttachInstanceToGameObject(youngIdleSound, transform, GetComponent<Rigidbody2D>());
				youngIdleSound.start();
			}
		}
		else
		{
			youngIdleSound.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
		}

		// The air sound plays only during the launch animation.
		if (animator.GetCurrentAnimatorStateInfo(0).IsName("YoungLaunch"))
		{
			youngAirSound.getPlaybackState(out playbackState);
			if (playbackState == FMOD.Studio.PLAYBACK_STATE.STOPPED)
			{
				RuntimeManager.AttachInstanceToGameObject(youngAirSound, transform, GetComponent<Rigidbody2D>());
				youngAirSound.start();
			}
		}
		else
		{
			youngAirSound.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
		}

		#endregion
	}

	/// <summary>
	/// Decides which surface a Young clings to, sets rotation, facing and isHorizontal to match,
	/// updates the launch or stuck animation, and turns the walker around at ledges.
	/// </summary>
	void IsSticking()
	{
		// Debug rays show the wall-anchor raycasts used for the player.
		if (transform.eulerAngles.z == 90 || transform.eulerAngles.z == 270)
		{
			Debug.DrawRay(transform.position + new Vector3(0, myCollider.bounds.extents.y, 0), Vector2.up * stickWallCheckDist, Color.red);
			Debug.DrawRay(transform.position - new Vector3(0, myCollider.bounds.extents.y, 0), Vector2.down * stickWallCheckDist, Color.blue);
		}

		// Keeps the anchor parent at the glowbug's scale so the player anchors stay aligned.
		if (parentStickGO.transform.localScale != transform.localScale)
		{
			parentStickGO.transform.localScale = transform.localScale;
		}

		// While wall running the glowbug is not clinging; it faces by velocity: still vertically
		// with rightward motion goes to 270, leftward to 90, falling to 0, rising to 180.
		if (isWallRunning)
		{
			if (stickPlayer != null)
			{
				isWallRunning = false;
			}

			isSticking = false;
			if (isHorizontal)
			{
				if (Speed.y == 0)
				{
					if (Speed.x > 0)
					{
						if (transform.eulerAngles.z != 270)
						{
							transform.eulerAngles = new Vector3(0, 0, 270);
							Facing = Facings.Left;
						}

						isHorizontal = false;
					}

					if (Speed.x < 0)
					{
						if (transform.eulerAngles.z != 90)
						{
							transform.eulerAngles = new Vector3(0, 0, 90);
							Facing = Facings.Right;
						}

						isHorizontal = false;
					}
				}
				else if (Speed.y <= 0)
				{
					if (transform.eulerAngles.z != 0)
					{
						transform.eulerAngles = new Vector3(0, 0, 0);
						Facing = Facings.Right;
					}

					isHorizontal = true;
				}
				else
				{
					if (transform.eulerAngles.z != 180)
					{
						transform.eulerAngles = new Vector3(0, 0, 180);
						Facing = Facings.Right;
					}

					isHorizontal = true;
				}
			}
			else
			{
				if (Speed.y == 0)
				{
					if (Speed.x > 0)
					{
						if (transform.eulerAngles.z != 270)
						{
							transform.eulerAngles = new Vector3(0, 0, 270);
							Facing = Facings.Left;
						}

						isHorizontal = false;
					}

					if (Speed.x < 0)
					{
						if (transform.eulerAngles.z != 90)
						{
							transform.eulerAngles = new Vector3(0, 0, 90);
							Facing = Facings.Right;
						}

						isHorizontal = false;
					}
				}
				else if (Speed.y <= 0)
				{
					if (transform.eulerAngles.z != 0)
					{
						transform.eulerAngles = new Vector3(0, 0, 0);
						Facing = Facings.Right;
					}

					isHorizontal = true;
				}
				else
				{
					if (transform.eulerAngles.z != 180)
					{
						transform.eulerAngles = new Vector3(0, 0, 180);
						Facing = Facings.Right;
					}

					isHorizontal = true;
				}
			}
		}



		// Surface probing only runs when not stuck and not wall running.
		if (isStuck == false)
		{
			if (isWallRunning == false)
			{
				// Being grabbed counts as clinging upside down at 180 but stays mobile.
				if (isGrabbed)
				{
					if (debug)
					{
						print("Stick Up");
					}

					if (isSticking == false)
					{
						Speed = Vector2.zero;
					}


					isSticking = true;
					isImmobile = false;

					if (transform.eulerAngles.z != 180)
					{
						transform.eulerAngles = new Vector3(0, 0, 180);
						Facing = Facings.Right;
					}

					isHorizontal = true;
				}
				else if (isHorizontal)
				{
					//Stick to Top
					if (Speed.y > 0)
					{
						print("Speed.y: " + Speed.y);
					}
					// Flat branch probes up, then down, then left, then right; when free and
					// carrying nothing, a surface only counts if the glowbug is moving toward it,
					// for example the ceiling needs Speed.y above zero; downward probes use solid
					// or one-way ground when nothing is carried.
					if (CheckColInDir(Vector2.up, ignoredColliders, ground_layer) && (isSticking == false && stickPlayer == null ? Speed.y > 0 : true))
					{
						if (debug)
						{
							print("Stick Up");
						}

						if (isSticking == false)
						{
							Speed = Vector2.zero;
						}


						isSticking = true;
						isImmobile = true;

						if (transform.eulerAngles.z != 180)
						{
							transform.eulerAngles = new Vector3(0, 0, 180);
							Facing = Facings.Right;
						}

						isHorizontal = true;
					}
					//Stick to Bottom
					else if (
						//check for oneway
						(stickPlayer != null ? CheckColInDir(Vector2.down, ignoredColliders, ground_layer) : (CheckColInDir(Vector2.down, ignoredColliders, solid_layer) || CheckColInDir(Vector2.down, ignoredColliders, oneway_layer)))
						&&
						(isSticking == false && stickPlayer == null ? Speed.y <= 0 : true))
					{
						if (debug)
						{
							print("Stick Down");
						}

						if (isSticking == false)
						{
							Speed = Vector2.zero;
						}

						isSticking = true;
						isImmobile = false;

						if (transform.eulerAngles.z != 0)
						{
							transform.eulerAngles = new Vector3(0, 0, 0);
							Facing = Facings.Right;
						}

						isHorizontal = true;
					}
					//Stick Left else
					else if (CheckColInDir(Vector2.left, ignoredColliders, ground_layer) && (isSticking == false && stickPlayer == null ? Speed.x < 0 : true))
					{
						if (debug)
						{
							print("Stick Left");
						}

						if (isSticking == false)
						{
							Speed = Vector2.zero;
						}


						isSticking = true;
						isImmobile = true;

						if (transform.eulerAngles.z != 270)
						{
							transform.eulerAngles = new Vector3(0, 0, 270);
							Facing = Facings.Left;
						}

						isHorizontal = false;
					}
					//Stick to Right else
					else if (CheckColInDir(Vector2.right, ignoredColliders, ground_layer) && (isSticking == false && stickPlayer == null ? Speed.x > 0 : true))
					{
						if (debug)
						{
							print("Stick Right");
						}

						if (isSticking == false)
						{
							Speed = Vector2.zero;
						}


						isSticking = true;
						isImmobile = true;

						if (transform.eulerAngles.z != 90)
						{
							transform.eulerAngles = new Vector3(0, 0, 90);
							Facing = Facings.Right;
						}

						isHorizontal = false;
					}
					else
					{
						// When no surface is found while hanging from a player, speed is held at
						// zero.
						if (stickPlayer != null && transform.parent != originalParentTF)
						{
							Speed = Vector2.zero;
						}

						if (debug)
						{
							print("Stick Release: " + Speed);
						}

						isSticking = false;
						isImmobile = false;

						// Free orientation by velocity: on the ground with no vertical speed it
						// takes a wall rotation from horizontal direction, falling gives 0 and
						// rising gives 180.
						if (Speed.y == 0 && onGround)
						{
							if (Speed.x > 0)
							{
								if (transform.eulerAngles.z != 270)
								{
									transform.eulerAngles = new Vector3(0, 0, 270);
									Facing = Facings.Left;
								}

								isHorizontal = false;
							}

							if (Speed.x < 0)
							{
								if (transform.eulerAngles.z != 90)
								{
									transform.eulerAngles = new Vector3(0, 0, 90);
									Facing = Facings.Right;
								}

								isHorizontal = false;
							}
						}
						else if (Speed.y <= 0)
						{
							if (transform.eulerAngles.z != 0)
							{
								transform.eulerAngles = new Vector3(0, 0, 0);
								Facing = Facings.Right;
							}

							isHorizontal = true;
						}
						else
						{
							if (transform.eulerAngles.z != 180)
							{
								transform.eulerAngles = new Vector3(0, 0, 180);
								Facing = Facings.Right;
							}

							isHorizontal = true;
						}
					}
				}
				else
				{
					//Stick to Left
					if (CheckColInDir(Vector2.left, ignoredColliders, ground_layer))
					{
						// Wall branch probes left, right, up, down; the left wall is taken
						// whenever present, with no speed condition.
						if (debug)
						{
							print("Stick Left");
						}

						if (isSticking == false)
						{
							Speed = Vector2.zero;
						}


						isSticking = true;
						isImmobile = true;

						if (transform.eulerAngles.z != 270)
						{
							transform.eulerAngles = new Vector3(0, 0, 270);
							Facing = Facings.Left;
						}

						isHorizontal = false;
					}
					//Stick To right 
					else if (CheckColInDir(Vector2.right, ignoredColliders, ground_layer) && (isSticking == false && stickPlayer == null ? Speed.x > 0 : true))
					{
						if (debug)
						{
							print("Stick Right");
						}

						if (isSticking == false)
						{
							Speed = Vector2.zero;
						}


						isSticking = true;
						isImmobile = true;

						if (transform.eulerAngles.z != 90)
						{
							transform.eulerAngles = new Vector3(0, 0, 90);
							Facing = Facings.Right;
						}

						isHorizontal = false;
					}
					else if (CheckColInDir(Vector2.up, ignoredColliders, ground_layer) && (isSticking == false && stickPlayer == null ? Speed.y > 0 : true))
					{
						if (debug)
						{
							print("Stick Up");
						}

						if (isSticking == false)
						{
							Speed = Vector2.zero;
						}


						isSticking = true;
						isImmobile = true;

						if (transform.eulerAngles.z != 180)
						{
							transform.eulerAngles = new Vector3(0, 0, 180);
							Facing = Facings.Right;
						}

						isHorizontal = true;
					}
					//Stick to Bottom
					else if (CheckColInDir(Vector2.down, ignoredColliders, ground_layer) && (isSticking == false && stickPlayer == null ? Speed.y <= 0 : true))
					{
						if (debug)
						{
							print("Stick Down");
						}

						if (isSticking == false)
						{
							Speed = Vector2.zero;
						}


						isSticking = true;
						isImmobile = false;

						if (transform.eulerAngles.z != 0)
						{
							transform.eulerAngles = new Vector3(0, 0, 0);
							Facing = Facings.Right;
						}

						isHorizontal = true;
					}
					else
					{
						if (debug)
						{
							print("Stick Release: " + Speed);
						}

						isSticking = false;
						isImmobile = false;

						if (Speed.y == 0 && onGround)
						{
							if (Speed.x > 0)
							{
								if (transform.eulerAngles.z != 270)
								{
									transform.eulerAngles = new Vector3(0, 0, 270);
									Facing = Facings.Left;
								}

								isHorizontal = false;
							}

							if (Speed.x < 0)
							{
								if (transform.eulerAngles.z != 90)
								{
									transform.eulerAngles = new Vector3(0, 0, 90);
									Facing = Facings.Right;
								}

								isHorizontal = false;
							}
						}
						else if (Speed.y <= 0)
						{
							if (transform.eulerAngles.z != 0)
							{
								// Coming off a left-hand wall onto the floor reverses Speed.x so
								// the walker keeps going the way it was crawling.
								if (transform.eulerAngles.z == 270)
								{
									Speed.x *= -1;
									Facing = Facings.Left;
								}
								else
								{
									Facing = Facings.Right;
								}

								transform.eulerAngles = new Vector3(0, 0, 0);
							}

							isHorizontal = true;
						}
						else
						{
							if (transform.eulerAngles.z != 180)
							{
								transform.eulerAngles = new Vector3(0, 0, 180);
								Facing = Facings.Right;
							}

							isHorizontal = true;
						}
					}
				}

				// Clinging switches out of the launch animation, except during the Prime to Young
				// clip.
				if (isSticking)
				{
					if (animator.GetCurrentAnimatorStateInfo(0).IsName("YoungLaunch"))
					{
						if (!animator.GetCurrentAnimatorStateInfo(0).IsName("PrimeToYoung"))
						{
							animator.Play("YoungStuck");
						}
					}

					// Landing on a surface ends any throw or launch.
					if (isThrown)
					{
						isPortalLaunch = isThrown = isLaunching = isInLaunch = false;
					}
				}
				else
				{
					// Not clinging and airborne plays the launch animation unless mid transition.
					if (onGround == false && isInTransition == false)
					{
						if (!animator.GetCurrentAnimatorStateInfo(0).IsName("PrimeToYoung"))
						{
							animator.Play("YoungLaunch");
						}
					}
				}
			}
		}

		// Ledge check for a clinging walker: a one-unit ray from the leading corner goes into the
		// surface, and no hit means the edge is reached, so Speed.x reverses.
		if (isSticking)
		{
			if (isLaunching == false)
			{
				// Clinging means no player parent, so it is put back in the scene.
				transform.parent = originalParentTF;

				// Flat case: at rotation 0 facing right the ray starts at the bottom-right corner
				// and points down; at 180 it starts on the top edge and points up.
				if (isHorizontal)
				{
					Debug.DrawRay(new Vector2(((transform.eulerAngles.z == 0 || transform.eulerAngles.z == 90) ? 1 : -1) * (Facing == Facings.Left ? -myCollider.bounds.extents.x : myCollider.bounds.extents.x) + myCollider.bounds.center.x, (transform.eulerAngles.z == 0 ? -myCollider.bounds.extents.y : myCollider.bounds.extents.y) + myCollider.bounds.center.y), (transform.eulerAngles.z == 0 ? Vector2.down : Vector2.up), Color.red);
					if (Physics2D.Raycast(new Vector2((((transform.eulerAngles.z == 0 || transform.eulerAngles.z == 90) ? 1 : -1) * (Facing == Facings.Left ? -myCollider.bounds.extents.x : myCollider.bounds.extents.x) + myCollider.bounds.center.x), ((transform.eulerAngles.z == 0 ? -myCollider.bounds.extents.y : myCollider.bounds.extents.y) + myCollider.bounds.center.y)), (transform.eulerAngles.z == 0 ? Vector2.down : Vector2.up), 1f, ground_layer).collider == null)
					{
						Speed.x *= -1;
					}
				}
				else
				{
					Debug.DrawRay(new Vector2((transform.eulerAngles.z == 270 ? -myCollider.bounds.extents.x : myCollider.bounds.extents.x) + myCollider.bounds.center.x, ((transform.eulerAngles.z == 0 || transform.eulerAngles.z == 90) ? 1 : -1) * (Facing == Facings.Left ? -myCollider.bounds.extents.y : myCollider.bounds.extents.y) + myCollider.bounds.center.y), (transform.eulerAngles.z == 90 ? Vector2.right : Vector2.left), Color.red);
					// Wall case: the ray starts on the right edge at 90 or the left edge at 270,
					// at the leading end, and points toward the wall.
					if (Physics2D.Raycast(new Vector2(((transform.eulerAngles.z == 270 ? -myCollider.bounds.extents.x : myCollider.bounds.extents.x) + myCollider.bounds.center.x), (((transform.eulerAngles.z == 0 || transform.eulerAngles.z == 90) ? 1 : -1) * (Facing == Facings.Left ? -myCollider.bounds.extents.y : myCollider.bounds.extents.y) + myCollider.bounds.center.y)), (transform.eulerAngles.z == 90 ? Vector2.right : Vector2.left), 1f, ground_layer).collider == null)
					{
						Speed.x *= -1;
					}
				}
			}
		}
	}

	/// <summary>
	/// Throws the carried player off after delayUnstick: no input launches straight up, otherwise
	/// moveX scales the horizontal force and only upward moveY adds vertical force.
	/// </summary>
	IEnumerator DelayUnstickCoroutine()
	{
		//Charge up
		yield return new WaitForSeconds(delayUnstick);

		//Cancel if wrong State
		if (stickPlayer == null)
		{
			yield break;
		}

		//Actual Launch
		if (stickPlayer != null)
		{
			// With RidingExitForce (8, 12), moveX 1 and moveY -1 the player gets (8, 0); with no
			// input, (0, 12).
			if (stickPlayer.moveX == 0 && stickPlayer.moveY == 0)
			{
				stickPlayer.Speed = new Vector2(0, stickPlayer.RidingExitForce.y);
			}
			else
			{
				stickPlayer.Speed = new Vector2(stickPlayer.moveX * stickPlayer.RidingExitForce.x, (stickPlayer.moveY > 0) ? (stickPlayer.moveY * stickPlayer.RidingExitForce.y) : 0);
			}

			stickPlayer.isSticking = false;
		}

		// Input away from the surface (down on a floor, right on 90, up on the ceiling, left on
		// 270) opens the timed exit window; other directions only set isPlayerExiting, which
		// clears once the player leaves the box.
		if (transform.eulerAngles.z == 0 && stickPlayer.moveY <= 0)
		{
			PlayerUnStick(stickPlayer);
		}
		else if (transform.eulerAngles.z == 90 && stickPlayer.moveX > 0)
		{
			PlayerUnStick(stickPlayer);
		}
		else if (transform.eulerAngles.z == 180 && stickPlayer.moveY > 0)
		{
			PlayerUnStick(stickPlayer);
		}
		else if (transform.eulerAngles.z == 270 && stickPlayer.moveX < 0)
		{
			PlayerUnStick(stickPlayer);
		}
		else
		{
			isPlayerExiting = true;
		}
		// The link and handle are cleared in every branch, allowing a new delayed unstick.
		stickPlayer = null;
		DelayUnStickIEnum = null;
	}

	/// <summary>
	/// Leaving Young resets, opens an exit window for any held player and fades the idle sound.
	/// </summary>
	void Young_Exit()
	{
		ResetValues();
		PlayerUnStick(stickPlayer);
		youngIdleSound.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
	}

	#endregion

	#region Prime State

	/// <summary>
	/// Entering Prime resets and switches to the special entity layer used for neighbour lists.
	/// </summary>
	void Prime_Enter()
	{
		ResetValues();
		PlayerUnStick(stickPlayer);
		entities_layer = specialEntities_layer;
	}

	/// <summary>
	/// Prime behaviour: flies, counts down the chase buffer, finds the player in its range box and
	/// chases, and runs the explosion countdown while a player is attached.
	/// </summary>
	void Prime_Update()
	{
		if (GameManager.instance.isTimeFrozen || isIonFrozen)
		{
			return;
		}

		if (isInTransition)
		{
			return;
		}

		// A grabbed Prime only holds its base animation.
		if (isGrabbed)
		{
			animator.Play("Prime");
			return;
		}

		// Prime always counts as flying.
		if (isFlying == false)
		{
			isFlying = true;
		}

		if (isImmobile)
		{
			isImmobile = false;
		}

		// Range box corners, centred on attackRangeTransform plus colliderOffset, with half the
		// range on each side.
		Vector2 TL_Pos = (Vector2)attackRangeTransform.position + colliderOffset + new Vector2(-primeAttackRange.x / 2, -primeAttackRange.y / 2);
		Vector2 BR_Pos = (Vector2)attackRangeTransform.position + colliderOffset + new Vector2(primeAttackRange.x / 2, primeAttackRange.y / 2);

		if (isWallRunning == false && isLaunching == false)
		{
			// The buffer only counts down while nothing is attached; the search below runs once it
			// is used up.
			if (chaseBuffer_timer > 0 && stickPlayer == null)
			{
				chaseBuffer_timer -= Time.deltaTime;
			}
			else
			{
				Player player = null;

				// Only the main player is looked for among the hits.
				int targetCol_count = Physics2D.OverlapAreaNonAlloc(TL_Pos, BR_Pos, targetColliders, playerLayer);
				for (int i = 0; i < targetCol_count; i++)
				{
					if (targetColliders[i] == null)
						continue;

					if (targetColliders[i].gameObject == GameManager.instance.player.gameObject)
					{
						player = GameManager.instance.player;
					}
				}

				if (player != null)
				{
					//player is wrong side or dead     
					if (GameManager.instance.player.isGhost != isGhost || GameManager.instance.player.isDead)
					{
						// A ghost mismatch or dead player is ignored as if absent.
						player = null;
					}
					else
					{
						if (targetPlayer == null)
						{
							//End method if player enters Followfly or Dash, or enters block
							if (GameManager.instance.player.fsm.State == Player.States.Dash
							|| GameManager.instance.player.fsm.State == Player.States.Followfly)
							{
								// A player who is dashing or in the Followfly state is not taken
								// as a new target this frame.
								return;
							}
							else
							{
								targetPlayer = GameManager.instance.player.transform;
							}
						}
						else
						{
							//Immediately switch states if player enters Followfly or Dash 
							if (GameManager.instance.player.fsm.State == Player.States.Dash
							|| GameManager.instance.player.fsm.State == Player.States.Followfly)
							{
								// An existing target who starts dashing or enters Followfly ends
								// the chase by resetting.
								ResetValues();
								return;
							}
						}

						// Chasing also suppresses the constant-speed shaping in LateUpdate.
						isChasing = true;
						FollowflyChasing();
					}
				}


				// With no valid player and nothing attached, the countdown rearms, the base
				// animation plays and the chase stops.
				if (player == null && stickPlayer == null)
				{
					explosion_timer = explosionDuration;
					animator.Play("Prime");
					targetPlayer = null;
					isChasing = false;
				}
			}
		}

		//To mimic player gameobj
		if (stickPlayer != null)
		{
			// Mirrors the player's horizontal scale so the glowbug faces the same way on their
			// back.
			transform.localScale = new Vector2(stickPlayer.transform.localScale.x * -1, transform.localScale.y);
		}

		//Init explosion
		if (stickPlayer != null)
		{
			FollowflyExplosion();
		}
		else
		{
			// A player who detached mid-countdown rearms the timer, cancels the ready-up animation
			// and unparents the glowbug.
			if (explosion_timer != explosionDuration)
			{
				explosion_timer = explosionDuration;

				if (animator.GetCurrentAnimatorStateInfo(0).IsName("PrimeExplodeReadyUp"))
				{
					animator.Play("Prime");
				}


				transform.parent = originalParentTF;
			}
		}
	}

	/// <summary>
	/// Puts the glowbug back under its scene parent.
	/// </summary>
	public void UnParent()
	{
		transform.parent = originalParentTF;
	}
	/// <summary>
	/// While the timer runs, the glowbug rides the player's back anchor and plays ready-up with a
	/// rumble; at zero the rumble stops, the player dies, the chase buffer is armed and the glowbug
	/// dies too, so with 5 seconds a player carrying it for 5 seconds is killed.
	/// </summary>
	void FollowflyExplosion()
	{
		if (explosion_timer > 0)
		{
			explosion_timer -= Time.deltaTime;
			// A ghost mismatch leaves the glowbug in the scene while the timer keeps running.
			if (stickPlayer.isGhost == isGhost)
			{

				transform.parent = stickPlayer.stickBackTF;


				if (stickPlayer.fsm.State != Player.States.Respawn
					&& !stickPlayer.isGrabbed
					&& stickPlayer.fsm.State != Player.States.WallRun
					&& stickPlayer.fsm.State != Player.States.Swimming
				)
				{
					stickPlayer.fsm.ChangeState(Player.States.Normal);
				}

				// Local scale and position are forced each frame so it sits flat on the back
				// anchor.
				transform.localScale = new Vector2(-1, 1);
				transform.localPosition = Vector2.zero;
				Speed = Vector2.zero;
				if (!animator.GetCurrentAnimatorStateInfo(0).IsName("PrimeExplodeReadyUp"))
				{
					if (!animator.GetCurrentAnimatorStateInfo(0).IsName("ExplodeIdle"))
					{
						animator.Play("PrimeExplodeReadyUp");
						// Rumble starts only when neither ready-up nor explode-idle is playing, so
						// it is not restarted every frame.
						ProCamera2DShake.Instance.ConstantShake("LowRumble");
					}
				}

			}
			else
			{
				transform.parent = originalParentTF;
			}
		}
		else
		{
			ProCamera2DShake.Instance.StopConstantShaking();

			transform.parent = originalParentTF;
			stickPlayer.Die();

			// A ghost player killed this way is sent to the Followfly state.
			if (stickPlayer.isGhost == true)
			{
				stickPlayer.fsm.ChangeState(Player.States.Followfly);
			}

			animator.Play("Prime");
			// Arming the buffer blocks both chasing and re-sticking for chaseBufferDuration.
			chaseBuffer_timer = chaseBufferDuration;
			targetPlayer = null;
			Die();
			explosion_timer = explosionDuration;
		}
	}

	/// <summary>
	/// Shows the blast at the glowbug: the prefab is instantiated on first use and then reused, and
	/// it is tinted with the ghost colour or white, fading to zero alpha.
	/// </summary>
	void SpawnExplosionParticle()
	{
		GameObject explosionActiveParticle = explosionParticle;

		if (explosionActiveParticle == null)
		{
			explosionActiveParticle = Instantiate(explosionParticlePrefab);
			explosionParticle = explosionActiveParticle;
		}

		// A blast still playing is left alone rather than restarted.
		if (explosionActiveParticle.activeSelf)
		{
			return;
		}

		explosionActiveParticle.transform.position = transform.position;
		explosionActiveParticle.GetComponent<GlowbugBlast>().glowbug = this;
		explosionActiveParticle.GetComponent<GlowbugBlast>().isGhost = isGhost;
		// The final colour keeps the RGB and drops alpha to zero, so the blast fades out.
		Color currColor = isGhost ? ghostColor : Color.white;

		explosionActiveParticle.GetComponent<Particle>().startingColor = currColor;
		explosionActiveParticle.GetComponent<Particle>().finalColor = new Color(currColor.r, currColor.g, currColor.b, 0);

		explosionActiveParticle.SetActive(true);
	}

	/// <summary>
	/// Homing: when free, each axis accelerates toward the target outside the dead zone and
	/// decelerates inside it; when a player is attached it rides their back instead.
	/// </summary>
	void FollowflyChasing()
	{
		if (isSucked)
		{
			return;
		}

		// Distances are measured in the glowbug's local space from the current centre point.
		if (stickPlayer == null)
		{
			transform.parent = originalParentTF;

			animator.Play("PrimeFly");

			// Target local x 6 with centre at 1 and a dead zone of 2 gives 5, so Speed.x
			// approaches chaseSpeed.x, signed by the offset and by scale.x since a mirrored body
			// has its local x flipped.
			if (Mathf.Abs(transform.InverseTransformPoint(targetPlayer.transform.position).x - (currCenterPoint.localPosition.x)) > followflyChaseBuffer.x)
			{
				Speed.x = Calc.Approach(Speed.x, Mathf.Sign((transform.InverseTransformPoint(targetPlayer.transform.position).x - (currCenterPoint.localPosition.x)) * transform.localScale.x) * chaseSpeed.x, RunAccel * Time.deltaTime);
			}
			else
			{
				Speed.x = Calc.Approach(Speed.x, 0, RunDecelerate * Time.deltaTime);
			}

			// Vertical uses the same rule without the scale sign.
			if (Mathf.Abs(transform.InverseTransformPoint(targetPlayer.transform.position).y - (currCenterPoint.localPosition.y)) > followflyChaseBuffer.y)
			{
				Speed.y = Calc.Approach(Speed.y, Mathf.Sign(transform.InverseTransformPoint(targetPlayer.transform.position).y - (currCenterPoint.localPosition.y)) * chaseSpeed.y, RunAccel * Time.deltaTime);
			}
			else
			{
				Speed.y = Calc.Approach(Speed.y, 0, RunDecelerate * Time.deltaTime);
			}
		}
		else
		{
			// Attached: sits on the back anchor, the player is forced to Normal unless in an
			// excluded state, and the glowbug's own speed is zeroed.
			transform.parent = stickPlayer.stickBackTF;

			transform.localPosition = Vector2.zero;

			if (stickPlayer.fsm.State != Player.States.Respawn
				&& !stickPlayer.isGrabbed
				&& stickPlayer.fsm.State != Player.States.WallRun
				&& stickPlayer.fsm.State != Player.States.Swimming
			)
			{
				stickPlayer.fsm.ChangeState(Player.States.Normal);
			}

			Facing = Facings.Left;
			Speed = Vector2.zero;
		}
	}

	/// <summary>
	/// Leaving Prime stops any rumble, resets, and releases the player; a dead glowbug clears the
	/// link without an exit window.
	/// </summary>
	void Prime_Exit()
	{
		//if prime is dying while he's exploding
		if (ProCamera2DShake.Instance != null)
		{
			ProCamera2DShake.Instance.StopConstantShaking();
		}

		// ResetValues runs first, so stickPlayer is already null by the time PlayerUnStick gets
		// it.
		ResetValues();
		if (isDead == false)
		{
			PlayerUnStick(stickPlayer);
		}
		else
		{
			isPlayerExiting = false;
			GameManager.instance.player.wasSticking = false;
			stickPlayer = null;
		}
	}

	#endregion

	#region Old State

	/// <summary>
	/// Entering Old resets and returns to the default entity layer.
	/// </summary>
	void Old_Enter()
	{
		ResetValues();

		entities_layer = defaultEntities_layer;
	}

	/// <summary>
	/// Old behaviour: floats, faces a player inside its range box, records their position for
	/// aiming and drives the shot cycle, slowing to a stop while shooting.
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

		//For flying remnant
		if (isFlying == false)
		{
			// Old always counts as flying.
			isFlying = true;
		}

		// Same box shape as Prime, using oldAttackRange.
		Vector2 TL_Pos = (Vector2)attackRangeTransform.position + colliderOffset + new Vector2(-oldAttackRange.x / 2, -oldAttackRange.y / 2);
		Vector2 BR_Pos = (Vector2)attackRangeTransform.position + colliderOffset + new Vector2(oldAttackRange.x / 2, oldAttackRange.y / 2);
		Player player = null;
		int targetCol_count = Physics2D.OverlapAreaNonAlloc(TL_Pos, BR_Pos, targetColliders, playerLayer);
		for (int i = 0; i < targetCol_count; i++)
		{
			if (targetColliders[i] == null)
				continue;

			if (targetColliders[i].gameObject == GameManager.instance.player.gameObject)
			{
				player = GameManager.instance.player;
			}
		}

		// Only the main player found in range is used.
		if (player != null)
		{
			if (targetPlayer == null)
			{
				targetPlayer = GameManager.instance.player.transform;
			}

			// A ghost mismatch drops the target and skips shooting this frame.
			if (GameManager.instance.player.isGhost != isGhost)
			{
				targetPlayer = null;
				return;
			}

			// Facing follows the player's local x, whose sign flips when the body is mirrored.
			if (transform.localScale.x >= 0)
			{
				if (transform.InverseTransformPoint(GameManager.instance.player.transform.position).x < 0)
				{
					Facing = Facings.Left;
				}
				else if (transform.InverseTransformPoint(GameManager.instance.player.transform.position).x > 0)
				{
					Facing = Facings.Right;
				}
			}
			else
			{
				if (transform.InverseTransformPoint(GameManager.instance.player.transform.position).x > 0)
				{
					Facing = Facings.Left;
				}
				else if (transform.InverseTransformPoint(GameManager.instance.player.transform.position).x < 0)
				{
					Facing = Facings.Right;
				}
			}

			// The bomb aims at this recorded position, not at the player's position when it
			// actually spawns.
			lastPlayerPos = targetPlayer.position;

			BombShooting();

			//Bug fix when player dashes when glowbug is in launch
			if (isLaunching == false && isInLaunch == false && isSucked == false && isWallRunning == false)
			{
				// Drift decays at the gravity rate unless launched, sucked or wall running.
				Speed.x = Calc.Approach(Speed.x, 0, Gravity * Time.deltaTime);
				Speed.y = Calc.Approach(Speed.y, 0, Gravity * Time.deltaTime);
			}

		}

		else
		{
			targetPlayer = null;

			isShooting = false;
		}
	}

	/// <summary>
	/// Shot cycle: counts down while facing the target, then refills the timer and starts the shoot
	/// animation; the bomb itself is spawned by SpawnBombAnimCall.
	/// </summary>
	void BombShooting()
	{
		if (GameManager.instance.isTimeFrozen || isIonFrozen)
		{
			return;
		}

		// Only one bomb exists at a time, so an active bomb pauses the cycle.
		if (bombPool != null && bombPool.activeSelf)
		{
			return;
		}

		//If shotcd goes 0, player must be in range for glowflies to attack
		if (shot_timer > 0)
		{
			// Facing stays on the target during the countdown; a local x of exactly zero leaves it
			// unchanged.
			shot_timer -= Time.deltaTime;
			if (transform.InverseTransformPoint(targetPlayer.transform.position).x < 0)
			{
				Facing = Facings.Left;
			}

			if (transform.InverseTransformPoint(targetPlayer.transform.position).x > 0)
			{
				Facing = Facings.Right;
			}

		}
		else
		{
			// Refilling before the animation ends means the next countdown starts as soon as the
			// bomb is gone.
			shot_timer = shotCD;
			if (!animator.GetCurrentAnimatorStateInfo(0).IsName("OldShoot"))
			{
				animator.Play("OldShoot");
			}

		}
	}

	/// <summary>
	/// Shakes the camera and spawns the bomb.
	/// </summary>
	public void SpawnBombAnimCall()
	{
		ProCamera2DShake.Instance.Shake("LowImpact");
		SpawnBomb();
	}

	/// <summary>
	/// Spawns or reuses the one bomb, copies shot settings and ghost state into it, sets its tint
	/// and death-ground collision, and aims it from the spawn point at lastPlayerPos.
	/// </summary>
	void SpawnBomb()
	{
		GameObject bombSelf = bombPool;
		if (bombSelf == null)
		{
			if (enemySpawner != null)
			{
				bombSelf = Instantiate(bombPrefab, enemySpawner.transform);
			}
			else
			{
				bombSelf = Instantiate(bombPrefab);
			}
			bombPool = bombSelf;
		}

		// The bomb component is cached; a prefab without it makes the shot silently abort.
		if (glowbugBomb == null)
		{
			if (bombSelf.GetComponent<GlowbugBomb>() != null)
			{
				glowbugBomb = bombSelf.GetComponent<GlowbugBomb>();
			}
			else
			{
				if (debug)
				{
					print("GlowbugBomb doesnt exist within gameObj");
				}

				return;
			}
		}

		//Set up glowbugBomb components
		glowbugBomb.glowbug = this;
		// Settings are copied on every shot, so inspector changes apply to the next bomb.
		glowbugBomb.isGhost = isGhost;
		glowbugBomb.shotSpeed = shotSpeed;
		glowbugBomb.shotDuration = shotDuration;
		glowbugBomb.ignoredColliders = shotIgnoredColliders.ToList();

		if (glowbugBomb.projectileSprite == null)
		{
			glowbugBomb.projectileSprite = glowbugBomb.GetComponentInChildren<SpriteRenderer>();
		}

		// Ghost bombs take the ghost tint and have the death-ground bit removed from their
		// collision mask; normal bombs are white and have it added, so with that layer at 9 the
		// bit is 512.
		if (glowbugBomb.isGhost)
		{
			glowbugBomb.projectileSprite.color = ghostColor;

			//Float
			glowbugBomb.shotCollision &= ~(1 << GameManager.instance.deathGround_layer_value);
		}
		else
		{
			glowbugBomb.projectileSprite.color = Color.white;
			glowbugBomb.shotCollision |= (1 << GameManager.instance.deathGround_layer_value);
		}

		// Rotation is set before position, and both before activation.
		bombSelf.transform.rotation = RotateGO(bombSpawnPos.position, lastPlayerPos);
		bombSelf.transform.position = bombSpawnPos.position;

		bombSelf.SetActive(true);
	}

	#endregion

	#region Death State
	/// <summary>
	/// Death uses the base behaviour unchanged.
	/// </summary>
	void Death_Enter()
	{
		base.Death_Enter();
	}

	void Death_Update()
	{
		base.Death_Update();
	}

	/// <summary>
	/// Returns a Z rotation pointing from vec2 to offset, measured in screen space.
	/// </summary>
	Quaternion RotateGO(Vector2 vec2, Vector2 offset)
	{   //Converts to Screen Pos
		// Both points go through the main camera, so the angle matches what is on screen; a target
		// up and right by equal pixels gives 45 degrees.
		Vector2 viewportPoint = Camera.main.WorldToScreenPoint(vec2);
		offset = new Vector3(Camera.main.WorldToScreenPoint(offset).x - viewportPoint.x, Camera.main.WorldToScreenPoint(offset).y - viewportPoint.y, 0);
		float angle = Vector2ToDegree(offset);
		return Quaternion.Euler(new Vector3(0, 0, angle));
	}

	float Vector2ToRad(Vector2 vec2)
	{
		return Mathf.Atan2(vec2.y, vec2.x);
	}

	/// <summary>
	/// atan2 result in radians times 180/π.
	/// </summary>
	float Vector2ToDegree(Vector2 vec2)
	{
		return Vector2ToRad(vec2) * (180 / Mathf.PI);
	}

	void Old_Exit()
	{
		ResetValues();
	}
	#endregion

	/// <summary>
	/// Throws the glowbug opposite to the dash: clears any stick, enters transition, sets speed
	/// from the age tables, waits out ion freezes and waitTime, then ends the launch and steps the
	/// ager back by one.
	/// </summary>
	public override IEnumerator LaunchTarget(Vector2 DashDir, float waitTime)
	{
		if (debug)
		{
			print("LaunchTarget");
		}

		// The player is kept before ResetValues clears stickPlayer, for the Prime repositioning
		// below.
		Player player = stickPlayer;

		ResetValues();
		PlayerUnStick(stickPlayer);
		SetWallRun(false);
		isSticking = false;
		// isInTransition is cleared at the end only when the state is Infant by then.
		isInTransition = true;

		if (fsm.State == States.Young)
		{
			isInTransitionYoungToInfant = true;
		}
		else
		{
			isInTransitionYoungToInfant = false;
		}

		if (isInTransitionYoungToInfant)
		{
			transform.eulerAngles = new Vector3(0, 0, 0);
		}

		// Non-Young launched bodies become one-way platforms.
		if (fsm.State != States.Young)
		{
			if (gameObject.layer != GameManager.instance.oneway_layer_value)
			{
				gameObject.layer = GameManager.instance.oneway_layer_value;
			}
		}

		Speed = Vector2.zero;

		// The launch goes away from the dash direction.
		DashDir *= -1;

		isLaunching = isInLaunch = true;

		if (inWater)
		{
			isWaterSpeedOverwrite = true;
		}

		// Horizontal speed is direction times the age's dash speed, or zero.
		if (DashDir.x != 0)
		{
			Speed.x = DashDir.x * DashSpeedX[(int)ageStage];
		}
		else
		{
			Speed.x = 0;
		}

		// Upward launches add one to the direction before scaling: reversed dash (0, 1) gives
		// Speed.y = 2 × DashSpeedY.
		if (DashDir.y > 0)
		{
			Speed.y = (DashDir.y + 1) * DashSpeedY[(int)ageStage];
		}

		//Set Weird Dash Pos        
		if (player != null && fsm.State == States.Prime)
		{
			// A Prime is moved onto the player's x and back-anchor height before flying off.
			transform.position = new Vector2(player.transform.position.x, player.stickBackTF.position.y);
		}

		if (DashDir.y < 0)
		{
			Speed.y = DashDir.y * DashSpeedY[(int)ageStage];
		}

		// Non-Prime waits first and steps the ager after; Prime steps the ager first and then
		// waits.
		if (fsm.State != States.Prime)
		{
			// Ion freezes pause the wait on both sides, so frozen time does not count toward
			// waitTime.
			while (isIonFrozen)
			{
				yield return null;
			}
			yield return new WaitForSeconds(waitTime);
			while (isIonFrozen)
			{
				yield return null;
			}
			isInLaunch = false;
			// The ager is looked up on a parent first, then on a child.
			if (GetComponentInParent<ShiftProperties>() != null)
			{
				if (GetComponentInParent<ShiftProperties>().fiveStageAger != null)
				{
					GetComponentInParent<ShiftProperties>().fiveStageAger.UpdateSlider(-1);
				}
			}
			else
			{
				if (GetComponentInChildren<ShiftProperties>().fiveStageAger != null)
				{
					GetComponentInChildren<ShiftProperties>().fiveStageAger.UpdateSlider(-1);
				}
			}
		}
		else
		{
			if (GetComponentInParent<ShiftProperties>() != null)
			{
				if (GetComponentInParent<ShiftProperties>().fiveStageAger != null)
				{
					GetComponentInParent<ShiftProperties>().fiveStageAger.UpdateSlider(-1);
				}
			}
			else
			{
				if (GetComponentInChildren<ShiftProperties>().fiveStageAger != null)
				{
					GetComponentInChildren<ShiftProperties>().fiveStageAger.UpdateSlider(-1);
				}
			}

			//Update Young to go cloing to goal direction
			if (fsm.State == States.Young)
			{
				// This reorientation only runs if the state is Young by this point; it picks a
				// rotation from velocity like IsSticking's release rule.
				isSticking = false;
				if (Speed.y == 0)
				{
					if (Speed.x > 0)
					{
						if (transform.eulerAngles.z != 270)
						{
							transform.eulerAngles = new Vector3(0, 0, 270);
							Facing = Facings.Left;
						}

						isHorizontal = false;
					}

					if (Speed.x < 0)
					{
						if (transform.eulerAngles.z != 90)
						{
							transform.eulerAngles = new Vector3(0, 0, 90);
							Facing = Facings.Right;
						}

						isHorizontal = false;
					}
				}
				else if (Speed.y <= 0)
				{
					if (transform.eulerAngles.z != 0)
					{
						transform.eulerAngles = new Vector3(0, 0, 0);
						Facing = Facings.Right;
					}

					isHorizontal = true;
				}
				else
				{
					if (transform.eulerAngles.z != 180)
					{
						transform.eulerAngles = new Vector3(0, 0, 180);
						Facing = Facings.Right;
					}

					isHorizontal = true;
				}
			}

			while (isIonFrozen)
			{
				yield return null;
			}

			yield return new WaitForSeconds(waitTime);
			while (isIonFrozen)
			{
				yield return null;
			}
			isInLaunch = false;

		}

		// Only an Infant leaves the transition here; other states keep isInTransition set.
		if (fsm.State == States.Infant)
		{
			isInTransition = false;
		}

		// Always cleared at the end so Young logic resumes.
		isInTransitionYoungToInfant = false;
	}

	/// <summary>
	/// Kills the glowbug; a Prime first shows its blast and resets, and a call for an already dead
	/// glowbug outside a death zone goes straight to the base unless the check is ignored.
	/// </summary>
	public void Die(bool isIgnoreDeadCheck)
	{
		// This early path skips the blast, so a repeat death does not show it again.
		if (isIgnoreDeadCheck == false && isDead && isInDeathZone == false)
		{
			base.Die();
			return;
		}

		if (isGhost == false)
		{
			MonoBehaviour.print("GLOWBUG DIE");
		}

		// ResetValues releases any latched player before the base death runs.
		if (fsm.State == States.Prime)
		{
			SpawnExplosionParticle();
			ResetValues();
		}

		base.Die();
	}

	/// <summary>
	/// The plain call never skips the dead check.
	/// </summary>
	public override void Die()
	{
		Die(false);
	}

	/// <summary>
	/// Flips the sprite holder by the integer value of Facing, keeping its y and z, and only writes
	/// the scale when it differs.
	/// </summary>
	private void UpdateSprite()
	{
		Vector3 newScale = new Vector3((int)Facing, transform.localScale.y, transform.localScale.z);
		if (SpriteHolder.transform.localScale != newScale)
		{
			SpriteHolder.transform.localScale = newScale;
		}
	}

	/// <summary>
	/// In every state but Young, and for a Young that is not clinging, this is the base ground
	/// test.
	/// </summary>
	bool OnGround()
	{
		if (fsm.State != States.Young)
		{
			return base.OnGround();
		}

		// A clinging Young counts as grounded against solid ground on any side, or against one-way
		// ground below that it is not inside, so a wall or ceiling clinger does not fall.
		if (isSticking)
		{
			bool check = false;

			if (ignoredColliders.Length > 0)
			{
				check = CheckColInDir(Vector2.down, ignoredColliders, solid_layer) || (CheckColInDir(Vector2.down, ignoredColliders, oneway_layer) && !CollisionSelf(oneway_layer, ignoredColliders));
			}
			else
			{
				check = CheckColInDir(Vector2.down, ignoredColliders, solid_layer) || (CheckColInDir(Vector2.down, ignoredColliders, oneway_layer) && !CollisionSelf(oneway_layer, ignoredColliders));
			}

			if (check == true)
			{
				return check;
			}

			// The one-way half of each side check always probes downward.
			if (ignoredColliders.Length > 0)
			{
				check = CheckColInDir(Vector2.up, ignoredColliders, solid_layer) || (CheckColInDir(Vector2.down, ignoredColliders, oneway_layer) && !CollisionSelf(oneway_layer, ignoredColliders));
			}
			else
			{
				check = CheckColInDir(Vector2.up, ignoredColliders, solid_layer) || (CheckColInDir(Vector2.down, ignoredColliders, oneway_layer) && !CollisionSelf(oneway_layer, ignoredColliders));
			}

			if (check == true)
			{
				return check;
			}

			if (ignoredColliders.Length > 0)
			{
				check = CheckColInDir(Vector2.left, ignoredColliders, solid_layer) || (CheckColInDir(Vector2.down, ignoredColliders, oneway_layer) && !CollisionSelf(oneway_layer, ignoredColliders));
			}
			else
			{
				check = CheckColInDir(Vector2.left, ignoredColliders, solid_layer) || (CheckColInDir(Vector2.down, ignoredColliders, oneway_layer) && !CollisionSelf(oneway_layer, ignoredColliders));
			}

			if (check == true)
			{
				return check;
			}

			if (ignoredColliders.Length > 0)
			{
				check = CheckColInDir(Vector2.right, ignoredColliders, solid_layer) || (CheckColInDir(Vector2.down, ignoredColliders, oneway_layer) && !CollisionSelf(oneway_layer, ignoredColliders));
			}
			else
			{
				check = CheckColInDir(Vector2.right, ignoredColliders, solid_layer) || (CheckColInDir(Vector2.down, ignoredColliders, oneway_layer) && !CollisionSelf(oneway_layer, ignoredColliders));
			}

			return check;
		}

		return base.OnGround();
	}

	/// <summary>
	/// Accumulates sub-pixel motion and moves whole units: counter 0.3 plus 0.4 is 0.7, which
	/// rounds to 1, moves one unit and leaves -0.3.
	/// </summary>
	public override bool MoveHPlatform(float moveH)
	{
		movementCounter.x += moveH;
		// Rounding rather than truncating lets the leftover go negative, so the average matches
		// the requested speed.
		int intMoveH = (int)Mathf.Round(movementCounter.x);
		if (intMoveH != 0)
		{
			movementCounter.x -= intMoveH;
			return MoveHExactPlatform(intMoveH);
		}
		return false;
	}

	/// <summary>
	/// Same accumulation for the vertical axis.
	/// </summary>
	public override bool MoveVPlatform(float moveV)
	{
		movementCounter.y += moveV;
		int intMoveV = (int)Mathf.Round(movementCounter.y);
		if (intMoveV != 0)
		{
			movementCounter.y -= intMoveV;
			return MoveVExactPlatform(intMoveV);
		}
		return false;
	}

	/// <summary>
	/// Moves one unit at a time, stepping up or down one-unit ledges and carrying riders; it stops
	/// early and returns true when a bumper-layer collider is ahead and the glowbug is not stuck.
	/// </summary>
	public override bool MoveHExactPlatform(int moveH)
	{
		int sign = (int)Mathf.Sign(moveH);

		// Each loop is one unit, so a move of 3 runs three step, collision and carry passes.
		while (moveH != 0)
		{
			// Non-Young states carry whatever is on top through step-ups and step-downs; Young
			// carries what is inside it.
			if (fsm.State != States.Young)
			{
				//Assist to eulerAngle 0
				if (CheckColAtPlace(Vector2.right * sign, ignoredColliders, solid_layer) && !CheckColAtPlace(Vector2.right * sign + Vector2.up, ignoredColliders, solid_layer))
				{
					transform.position = new Vector2(transform.position.x, transform.position.y + 1);

					foreach (Actor entity in EntitiesOnTop)
					{
						if (entity.isFlying || entity.isImmobile)
							continue;

						if (entity.GetComponent<Player>() != null)
						{
							if (entity.GetComponent<Player>().fsm.State == Player.States.Dash)
							{
								continue;
							}
						}

						if (entity.transform.root != transform)
						{
							entity.MoveVExact(1);
						}
					}
				}

				//Assist to eulerAngle 180
				if (!CheckColAtPlace(Vector2.right * sign, ignoredColliders, solid_layer) && !CheckColAtPlace(Vector2.right * sign + Vector2.down, ignoredColliders, solid_layer) && CheckColAtPlace(Vector2.right * sign + Vector2.down * 2, ignoredColliders, solid_layer))
				{
					transform.position = new Vector2(transform.position.x, transform.position.y - 1);

					foreach (Actor entity in EntitiesOnTop)
					{
						if (entity.isFlying || entity.isImmobile)
							continue;

						if (entity.GetComponent<Player>() != null)
						{
							if (entity.GetComponent<Player>().fsm.State == Player.States.Dash)
							{
								continue;
							}
						}

						if (entity.transform.root != transform)
						{
							entity.MoveVExact(-1);
						}
					}
				}
			}
			else
			{
				// Assist to eulerAngle 0
				if (CheckColAtPlace(Vector2.right * sign, ignoredColliders, solid_layer) && !CheckColAtPlace(Vector2.right * sign + Vector2.up, ignoredColliders, solid_layer))
				{
					transform.position = new Vector2(transform.position.x, transform.position.y + 1);

					foreach (Actor entity in EntitiesInside)
					{
						if (entity.isFlying || entity.isImmobile)
							continue;

						if (entity.GetComponent<Player>() != null)
						{
							if (entity.GetComponent<Player>().fsm.State == Player.States.Dash)
							{
								continue;
							}
						}

						if (entity.transform.root != transform)
						{
							entity.MoveVExact(1);
						}
					}
				}

				//Assist to eulerAngle 180
				if (!CheckColAtPlace(Vector2.right * sign, ignoredColliders, solid_layer) && !CheckColAtPlace(Vector2.right * sign + Vector2.down, ignoredColliders, solid_layer) && CheckColAtPlace(Vector2.right * sign + Vector2.down * 2, ignoredColliders, solid_layer))
				{
					transform.position = new Vector2(transform.position.x, transform.position.y - 1);

					foreach (Actor entity in EntitiesInside)
					{
						if (entity.isFlying || entity.isImmobile)
							continue;

						if (entity.GetComponent<Player>() != null)
						{
							if (entity.GetComponent<Player>().fsm.State == Player.States.Dash)
							{
								continue;
							}
						}

						if (entity.transform.root != transform)
						{
							entity.MoveVExact(-1);
						}
					}
				}

				// A Young on a ceiling at 180 drags anything inside it sideways with each step.
				if (fsm.State == States.Young)
				{
					if (transform.eulerAngles.z == 180 && EntitiesInside.Count > 0)
					{
						foreach (Actor entity in EntitiesInside)
						{
							if (entity.isFlying || entity.isImmobile)
								continue;

							if (entity.transform.root != transform)
							{
								entity.MoveHExact(sign);
							}
						}
					}
				}
			}

			// If we hit a collider
			bool collided = CheckColInDir(Vector2.right * sign, ignoredColliders, bumper_layer);

			// Hitting a bumper clears the horizontal accumulator so no leftover motion leaks into
			// the next frame.
			if (collided && !isStuck)
			{
				movementCounter.x = 0;
				return true;
			}

			// Position changes before riders are pushed, so they follow the new position.
			moveH -= sign;
			transform.position = new Vector2(transform.position.x + sign, transform.position.y);

			if (fsm.State != States.Young || fsm.State != States.Prime)
			{
				//Launch anything on top
				if (EntitiesOnTop.Count > 0)
				{
					//Push anything above            
					foreach (Actor entity in EntitiesOnTop)
					{
						if (entity.isFlying || entity.isImmobile)
							continue;

						//Check Two Way
						if (EntitiesOnBot.Count > 0)
						{
							// With actors below too, each top entity is moved at most once per
							// step, provided some entity below is a different actor; players in
							// water or dashing are skipped.
							foreach (Actor entity_Bot in EntitiesOnBot)
							{
								if (entity != entity_Bot && entity.inWater == false)
								{
									if (entity.GetComponent<Player>() != null)
									{
										if (entity.GetComponent<Player>().fsm.State == Player.States.Dash)
										{
											continue;
										}
									}

									if (entity.transform.root != transform)
									{
										entity.MoveHExact(sign);
									}
									break;
								}
							}
						}
						else
						{
							if (entity.isFlying || entity.isImmobile)
								continue;

							if (entity.GetComponent<Player>() != null)
							{
								if (entity.GetComponent<Player>().fsm.State == Player.States.Dash)
								{
									continue;
								}
							}

							if (entity.inWater == false && entity.transform.root != transform)
							{
								entity.MoveHExact(sign);
							}
						}
					}
				}
			}

			// Infant and Old also shove side neighbours in the direction of travel.
			if (fsm.State != States.Young && fsm.State != States.Prime)
			{
				if (sign < 0)
				{
					//Move anything on the left
					if (EntitiesOnLeft.Count > 0)
					{
						foreach (Actor entity in EntitiesOnLeft)
						{
							if (entity.isFlying || entity.isImmobile)
								continue;

							if (entity.transform.root != transform)
							{
								entity.MoveHExact(sign);
							}
						}
					}
				}
				else if (sign > 0)
				{
					//Move anything on the right
					if (EntitiesOnRight.Count > 0)
					{
						foreach (Actor entity in EntitiesOnRight)
						{
							if (entity.isFlying || entity.isImmobile)
								continue;

							if (entity.transform.root != transform)
							{
								entity.MoveHExact(sign);
							}
						}
					}
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Unit-step move used when others push the glowbug: steps over one-unit ledges, may push
	/// blocks when grounded, and returns true at the first solid wall.
	/// </summary>
	public override bool MoveHExact(int moveH)
	{
		int sign = (int)Mathf.Sign(moveH);

		while (moveH != 0)
		{
			// Assist to eulerAngle 0
			if (CheckColAtPlace(Vector2.right * sign, solid_layer) && !CheckColAtPlace(Vector2.right * sign + Vector2.up, solid_layer))
			{
				transform.position = new Vector2(transform.position.x, transform.position.y + 1);
			}

			//Assist to eulerAngle 180
			if (!CheckColAtPlace(Vector2.right * sign, solid_layer) && !CheckColAtPlace(Vector2.right * sign + Vector2.down, solid_layer) && CheckColAtPlace(Vector2.right * sign + Vector2.down * 2, solid_layer))
			{
				transform.position = new Vector2(transform.position.x, transform.position.y - 1);
			}

			// If we hit a collider
			bool collidedWithBlock = CheckColAtPlace(Vector2.right * sign, solid_layer);
			// Only push blocks are moved; a block that cannot move sets pushing for this frame.
			if (collidedWithBlock && canPushBlock && onGround)
			{
				moveH = Mathf.Clamp(moveH, -1, 1);
				Collider2D[] colliders = CheckColAtPlaceAll(Vector2.right * sign, solid_layer);

				if (colliders.Length > 0)
				{
					foreach (Collider2D collider in colliders)
					{
						Actor block = collider.GetComponent<Actor>();

						if (!block)
						{
							continue;
						}

						PushBlock pushblock = block as PushBlock;

						if (pushblock)
						{
							bool pushBlock = block.MoveHExact(sign);
							if (!pushBlock && !pushing)
							{
								pushing = true;
							}
						}
					}
				}
			}

			// If we hit a collider
			bool collided = CheckColAtPlace(Vector2.right * sign, ignoredColliders, solid_layer);
			// The wall test uses ignoredColliders, unlike the block test above.
			if (collided)
			{
				movementCounter.x = 0;
				return true;
			}

			moveH -= sign;
			transform.position = new Vector2(transform.position.x + sign, transform.position.y);
		}

		return false;
	}

	/// <summary>
	/// Vertical unit steps: a collision check first, then one unit of movement, then riders or
	/// contents are carried with it.
	/// </summary>
	public override bool MoveVExactPlatform(int moveV)
	{
		int sign = (int)Mathf.Sign(moveV);
		while (moveV != 0)
		{
			bool collided = false;

			// A clinging Young checks its travel direction on the ground layer both ways; other
			// clingers and non-clingers check upward, and use OnGround when moving down.
			if (isSticking)
			{
				collided = (fsm.State != States.Young ? sign > 0 : true) ? CheckColInDir(Vector2.up * sign, ignoredColliders, ground_layer) : OnGround();
			}
			else
			{
				collided = sign > 0 ? CheckColInDir(Vector2.up * sign, ignoredColliders, ground_layer) : OnGround();
			}
			// If we hit a collider
			if (collided && !isStuck)
			{
				movementCounter.y = 0;

				return true;
			}

			moveV -= sign;
			transform.position = new Vector2(transform.position.x, transform.position.y + sign);



			// Young moves everything inside it; flying entities are left behind when descending.
			if (fsm.State == States.Young)
			{
				if (EntitiesInside.Count > 0)
				{
					foreach (Actor entity in EntitiesInside)
					{
						if (entity.isImmobile)
							continue;

						//Skip in case youngnest is needed for Murgox
						if (entity.isFlying && sign < 0)
							continue;

						if (entity.transform.root != transform)
						{
							entity.MoveVExact(sign);
						}
					}
				}
			}
			else
			{
				//Launch anything on top
				if (EntitiesOnTop.Count > 0)
				{
					//Push anything above
					foreach (Actor entity in EntitiesOnTop)
					{
						if (entity.isImmobile)
							continue;

						//Skip in case youngnest is needed for Murgox
						if (entity.isFlying && sign < 0)
							continue;

						if (entity.GetComponent<Player>() != null)
						{
							if (entity.GetComponent<Player>().fsm.State == Player.States.Dash)
							{
								continue;
							}
						}

						// With actors below too, a top entity moves once per step if some entity
						// below differs from it, and other enemies of the two named kinds are
						// moved with their own platform move so their riders follow.
						if (EntitiesOnBot.Count > 0)
						{
							foreach (Actor entity_Bot in EntitiesOnBot)
							{
								if (entity != entity_Bot)
								{
									// RhinoEnemy and Stage5Enemy riders take their own platform
									// move instead, so anything standing on them is carried too.
									if (entity.GetComponent<RhinoEnemy>() != null)
									{
										entity.GetComponent<RhinoEnemy>().MoveVExactPlatform(sign);
									}
									else if (entity.GetComponent<Stage5Enemy>() != null && !entity.GetComponent<Stage5Enemy>().isImmobile)
									{
										entity.GetComponent<Stage5Enemy>().MoveVExactPlatform(sign);
									}
									//If not self
									else if (entity.transform.root != transform)
									{
										entity.MoveVExact(sign);
									}
									break;
								}
							}
						}
						else
						{
							if (fsm.State != States.Young)
							{
								if (entity.transform.root != transform)
								{
									entity.MoveVExact(sign);
								}
							}
						}
					}
				}
			}

			// Descending also pulls along anything below, except dashing players and players when
			// the glowbug is in water.
			if (sign < 0)
			{
				//Move anything on the bottom
				if (EntitiesOnBot.Count > 0)
				{
					foreach (Actor entity in EntitiesOnBot)
					{
						if (entity.isImmobile)
							continue;

						//Allow player in water to avoid launching
						if (entity.GetComponent<Player>() != null && inWater)
						{
							// Skipped players stay in place rather than being dragged down.
							continue;
						}

						if (entity.GetComponent<Player>() != null)
						{
							if (entity.GetComponent<Player>().fsm.State == Player.States.Dash)
							{
								continue;
							}
						}

						if (entity.transform.root != transform)
						{
							entity.MoveVExact(sign);
						}
					}
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Frees a glowbug that overlaps ground: it sets stuck, zeros speed, and pushes out toward the
	/// first open side in the order left, right, down, up, clinging to the blocked side; with all
	/// sides blocked it tries corners, and with none open it dies.
	/// </summary>
	protected override void StuckFix()
	{
		if (GameManager.instance.isTimeFrozen || isIonFrozen || isGrabbed)
		{
			return;
		}

		// Vector2.zero checks the glowbug's own footprint.
		if (CheckColInDir(Vector2.zero, ignoredColliders, ground_layer))
		{
			isStuck = true;
			Speed = Vector2.zero;


			//Left ground empty
			if (!CheckColInDir(Vector2.left, ignoredColliders, ground_layer))
			{
				// Push distance per frame is stuckPushValue times delta time, fed through the
				// sub-pixel accumulator.
				if (debug)
				{
					print("StuckFix ground empty left");
				}
				transform.parent = originalParentTF;

				if (fsm.State == States.Young)
				{
					if (transform.eulerAngles.z != 90)
					{
						transform.eulerAngles = new Vector3(0, 0, 90);
						Facing = Facings.Right;
					}
				}

				isSticking = true;
				isHorizontal = false;
				isImmobile = true;
				// Left open means a wall on the right, so a Young turns to 90 and clings there.
				MoveHPlatform(-stuckPushValue * Time.deltaTime);
			}
			//Right ground empty
			else if (!CheckColInDir(Vector2.right, ignoredColliders, ground_layer))
			{
				if (debug)
				{
					print("StuckFix ground empty right");
				}
				transform.parent = originalParentTF;

				if (fsm.State == States.Young)
				{
					if (transform.eulerAngles.z != 270)
					{
						transform.eulerAngles = new Vector3(0, 0, 270);
						Facing = Facings.Left;
					}
				}

				isSticking = true;
				isHorizontal = false;
				isImmobile = true;
				MoveHPlatform(stuckPushValue * Time.deltaTime);
			}
			//Botom ground empty
			else if (!CheckColInDir(Vector2.down, ignoredColliders, ground_layer))
			{
				if (debug)
				{
					print("StuckFix ground empty down");
				}
				transform.parent = originalParentTF;

				if (fsm.State == States.Young)
				{
					if (transform.eulerAngles.z != 180)
					{
						transform.eulerAngles = new Vector3(0, 0, 180);
						Facing = Facings.Right;
					}
				}

				isSticking = true;
				isHorizontal = true;
				isImmobile = true;
				MoveVPlatform(-stuckPushValue * Time.deltaTime);
			}
			else if (!CheckColInDir(Vector2.up, ignoredColliders, ground_layer))
			{
				if (debug)
				{
					print("StuckFix ground empty up");
				}
				transform.parent = originalParentTF;

				if (fsm.State == States.Young)
				{
					if (transform.eulerAngles.z != 0)
					{
						transform.eulerAngles = new Vector3(0, 0, 0);
						Facing = Facings.Right;
					}
				}

				isSticking = true;
				isHorizontal = true;
				MoveVPlatform(stuckPushValue * Time.deltaTime);
			}
			else
			{
				// Corner rays of length 1 go out from each corner along both edges; a corner is
				// open when both of its rays miss.
				RaycastHit2D topRight = Physics2D.Raycast(new Vector2(myCollider.bounds.center.x + myCollider.bounds.extents.x, myCollider.bounds.center.y + myCollider.bounds.extents.y), Vector2.up, 1, ground_layer);
				RaycastHit2D topLeft = Physics2D.Raycast(new Vector2(myCollider.bounds.center.x - myCollider.bounds.extents.x, myCollider.bounds.center.y + myCollider.bounds.extents.y), Vector2.up, 1, ground_layer);

				RaycastHit2D botRight = Physics2D.Raycast(new Vector2(myCollider.bounds.center.x + myCollider.bounds.extents.x, myCollider.bounds.center.y - myCollider.bounds.extents.y), Vector2.down, 1, ground_layer);
				RaycastHit2D botLeft = Physics2D.Raycast(new Vector2(myCollider.bounds.center.x - myCollider.bounds.extents.x, myCollider.bounds.center.y - myCollider.bounds.extents.y), Vector2.down, 1, ground_layer);


				RaycastHit2D rightTop = Physics2D.Raycast(new Vector2(myCollider.bounds.center.x + myCollider.bounds.extents.x, myCollider.bounds.center.y + myCollider.bounds.extents.y), Vector2.right, 1, ground_layer);
				RaycastHit2D rightbot = Physics2D.Raycast(new Vector2(myCollider.bounds.center.x + myCollider.bounds.extents.x, myCollider.bounds.center.y - myCollider.bounds.extents.y), Vector2.right, 1, ground_layer);
				RaycastHit2D leftTop = Physics2D.Raycast(new Vector2(myCollider.bounds.center.x - myCollider.bounds.extents.x, myCollider.bounds.center.y + myCollider.bounds.extents.y), Vector2.left, 1, ground_layer);
				RaycastHit2D leftBot = Physics2D.Raycast(new Vector2(myCollider.bounds.center.x - myCollider.bounds.extents.x, myCollider.bounds.center.y - myCollider.bounds.extents.y), Vector2.left, 1, ground_layer);

				// Corner pushes leave the glowbug mobile.
				isImmobile = false;

				//Top-Right corner empty
				if (topRight.collider == null && rightTop.collider == null)
				{
					// The push goes diagonally toward the open corner, both axes together.
					if (debug)
					{
						print("Top right corner");
					}
					transform.parent = originalParentTF;
					MoveHPlatform(stuckPushValue * Time.deltaTime);
					MoveVPlatform(stuckPushValue * Time.deltaTime);
				}
				//Top-Left corner empty
				else if (topLeft.collider == null && leftTop.collider == null)
				{
					if (debug)
					{
						print("Top left corner");
					}
					transform.parent = originalParentTF;
					MoveHPlatform(-stuckPushValue * Time.deltaTime);
					MoveVPlatform(stuckPushValue * Time.deltaTime);
				}
				//Bot-Right corner empty
				else if (botRight.collider == null && rightbot.collider == null)
				{
					if (debug)
					{
						print("Bot right corner");
					}
					transform.parent = originalParentTF;
					MoveHPlatform(stuckPushValue * Time.deltaTime);
					MoveVPlatform(-stuckPushValue * Time.deltaTime);
				}
				//Bot-Left corner empty
				else if (botLeft.collider == null && leftBot.collider == null)
				{
					if (debug)
					{
						print("Bot left corner");
					}
					transform.parent = originalParentTF;
					MoveHPlatform(-stuckPushValue * Time.deltaTime);
					MoveVPlatform(-stuckPushValue * Time.deltaTime);
				}
				//If no empty colliders
				else
				{
					if (debug)
					{
						print("StuckFix ground Die");
					}
					// Fully enclosed: it is unparented and killed.
					transform.parent = originalParentTF;

					Die();
				}
			}

			//Round to avoid players being stuck            
			if (stickPlayer != null)
			{
				// A carried player is snapped to whole units so they do not end up inside
				// geometry.
				stickPlayer.transform.position = new Vector2(Mathf.Round(stickPlayer.transform.position.x), Mathf.Round(stickPlayer.transform.position.y));
			}
			// Any stuck frame leaves the glowbug clinging.
			isSticking = true;


		}
		else
		{
			// Clearing isStuck here lets normal movement resume the next frame.
			isStuck = false;
		}
	}

	/// <summary>
	/// Applies a new age from the ager: resets, reconfigures bumpers, top platform and centre
	/// point, then switches the state machine by stage index: 0 Infant, 1 Young, 2 Prime, 3 Old, 4
	/// Death.
	/// </summary>
	protected override void AgeChecker()
	{
		if (debug)
		{
			print(gameObject.name + " AgeChecker");
		}

		// Kill and target boxes are turned off on every age change.
		if (killBox != null)
		{
			killBox.gameObject.SetActive(false);
		}

		if (targetBox != null)
		{
			targetBox.gameObject.SetActive(false);
		}

		// Destructible objects are added to the bumper mask, so the horizontal move stops at them.
		ResetProperties();

		//Edit Bumpers
		bumper_layer |= (1 << GameManager.instance.destructible_layer_value);

		//Change Boss Top Platforms
		if (topCollider != null)
		{
			//Change Layer
			topCollider.gameObject.layer = GameManager.instance.oneway_layer_value;

			//Change Vector        
			if (topColliderPosition.Length > (int)fiveStageAger.ageStage)
			{
				// The top platform target and speed are only changed when a position exists for
				// this stage.
				topCollider.targetPosition = topColliderPosition[(int)fiveStageAger.ageStage];
				topCollider.colliderSpeed = colliderPlatformSpeed;
			}
		}

		// With no centre points the glowbug's own transform is used; a stage past the end of the
		// list keeps the previous point.
		if (centerPoints.Length == 0)
		{
			currCenterPoint = transform;
		}
		else
		{
			if ((int)fiveStageAger.ageStage < centerPoints.Length)
			{
				currCenterPoint = centerPoints[(int)fiveStageAger.ageStage];
			}
		}

		// Each case only changes state when different, so repeat calls do not rerun enter and
		// exit.
		switch ((int)fiveStageAger.ageStage)
		{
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

		// Leaving Young puts the glowbug in transition.
		if(ageStage == FiveStageAger.AgeStage.Young)
        {
			isInTransition = true;
        }

		// Recorded last, so Update only calls this again on the next change.
		ageStage = fiveStageAger.ageStage;
	}

	/// <summary>
	/// Draws the range boxes: while playing only the current Prime or Old box in red; in the editor
	/// both, Prime in blue and Old in yellow.
	/// </summary>
	void OnDrawGizmosSelected()
	{
		if (Application.isPlaying)
		{
			if (ageStage == FiveStageAger.AgeStage.Prime)
			{
				Gizmos.color = Color.red;

				Vector2 TL_Pos = (Vector2)attackRangeTransform.position + colliderOffset + new Vector2(-primeAttackRange.x / 2, -primeAttackRange.y / 2);
				Vector2 BR_Pos = (Vector2)attackRangeTransform.position + colliderOffset + new Vector2(primeAttackRange.x / 2, primeAttackRange.y / 2);

				Gizmos.DrawLine(TL_Pos, new Vector3(TL_Pos.x, BR_Pos.y));
				Gizmos.DrawLine(new Vector3(TL_Pos.x, BR_Pos.y), BR_Pos);
				Gizmos.DrawLine(BR_Pos, new Vector3(BR_Pos.x, TL_Pos.y));
				Gizmos.DrawLine(new Vector3(BR_Pos.x, TL_Pos.y), TL_Pos);
			}

			if (ageStage == FiveStageAger.AgeStage.Old)
			{
				Gizmos.color = Color.red;

				Vector2 TL_Pos = (Vector2)attackRangeTransform.position + colliderOffset + new Vector2(-oldAttackRange.x / 2, -oldAttackRange.y / 2);
				Vector2 BR_Pos = (Vector2)attackRangeTransform.position + colliderOffset + new Vector2(oldAttackRange.x / 2, oldAttackRange.y / 2);

				Gizmos.DrawLine(TL_Pos, new Vector3(TL_Pos.x, BR_Pos.y));
				Gizmos.DrawLine(new Vector3(TL_Pos.x, BR_Pos.y), BR_Pos);
				Gizmos.DrawLine(BR_Pos, new Vector3(BR_Pos.x, TL_Pos.y));
				Gizmos.DrawLine(new Vector3(BR_Pos.x, TL_Pos.y), TL_Pos);
			}
		}
		else
		{
			Gizmos.color = Color.blue;
			Vector2 TL_Pos = (Vector2)attackRangeTransform.position + colliderOffset + new Vector2(-primeAttackRange.x / 2, -primeAttackRange.y / 2);
			Vector2 BR_Pos = (Vector2)attackRangeTransform.position + colliderOffset + new Vector2(primeAttackRange.x / 2, primeAttackRange.y / 2);

			Gizmos.DrawLine(TL_Pos, new Vector3(TL_Pos.x, BR_Pos.y));
			Gizmos.DrawLine(new Vector3(TL_Pos.x, BR_Pos.y), BR_Pos);
			Gizmos.DrawLine(BR_Pos, new Vector3(BR_Pos.x, TL_Pos.y));
			Gizmos.DrawLine(new Vector3(BR_Pos.x, TL_Pos.y), TL_Pos);

			Gizmos.color = Color.yellow;
			TL_Pos = (Vector2)attackRangeTransform.position + colliderOffset + new Vector2(-oldAttackRange.x / 2, -oldAttackRange.y / 2);
			BR_Pos = (Vector2)attackRangeTransform.position + colliderOffset + new Vector2(oldAttackRange.x / 2, oldAttackRange.y / 2);

			Gizmos.DrawLine(TL_Pos, new Vector3(TL_Pos.x, BR_Pos.y));
			Gizmos.DrawLine(new Vector3(TL_Pos.x, BR_Pos.y), BR_Pos);
			Gizmos.DrawLine(BR_Pos, new Vector3(BR_Pos.x, TL_Pos.y));
			Gizmos.DrawLine(new Vector3(BR_Pos.x, TL_Pos.y), TL_Pos);
		}
	}
}
