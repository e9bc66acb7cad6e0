using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MonsterLove.StateMachine;

/// <summary>
/// The player, and with isVi set the companion Vi, which reads no input: its moveX and moveY come
/// from whoever drives it (a toss, a replay). Each state does its work in its _Update; LateUpdate
/// then moves the body by Speed in the states that move it, and picks facing and animation.
/// </summary>
public class Player : Actor, IKillable {

	public enum States {
		Normal,
		Dash,
		WallRun,
		Riding,
		Ducking,
		LaunchMode,
		Swimming,
		Respawn,
		Followfly,
		Grabbed,
		SpectrePush
	}

	public StateMachine<States> fsm;

	#region Variables

	[Header("Movement Variables")]
	public float Gravity = 900f;
	public float InitGravity;
	public float MaxFall = -160f;
	public float InitMaxFall;
	public float MaxRun = 90f;
	public float RunAccel = 1000f;
	[SerializeField] private float RunReduce = 400f;
	[SerializeField] private float MaxWalk = 40f;
	[SerializeField] private float AirMult = 0.65f;
	public float JumpSpeed = 105f;
	[SerializeField] private float VarJumpTime = 0.2f;
	public float varJumpTimer;
	/// <summary>
	/// Fall speed cap (negative, like MaxFall) while falling against a wall the player holds toward.
	/// </summary>
	public float WallSlideStartMax = -20f;
	public Vector2 RidingExitForce = new Vector2(90f, 150f);

	[Header("Dash Properties")]
	public Vector2 DashDir;
	public float DashTime = 0.15f;
	[SerializeField] private float DashSpeed = 240f;
	[SerializeField] private float dash_timer;
	public GameObject DashDustParticle;

	[Header("Swim Properties")]
	[SerializeField] private float SwimMaxSpeed = 60f;
	[SerializeField] private float SwimAccel = 600f;
	public bool inShallowWater;
	public bool isUnderWater;
	[SerializeField] private AirBubbleController[] airBubbles;
	[SerializeField] private int airBubble_ctr;

	[Header("Input")]
	public int moveX;
	public int moveY;

	[Header("Facing Direction")]
	public Facings Facing = Facings.Right;

	[Header("Abilities")]
	public bool canMove = true;
	public bool canJump = true;
	public bool canShift = true;
	public bool canShoot = true;
	public bool canAnimate = true;
	public bool canViPortal;
	public bool isSlowWalk;

	[Header("Animator")]
	public Animator animator;
	public Animator animator2;
	public SpriteRenderer sr;
	public SpriteRenderer sr2;
	public float ageShotAnimTime = 0.3f;
	public float ageShotAnimTimer;

	[Header("Components")]
	public PlayerShift playerShift;
	public PlayerAgeShooter playerAgeShooter;
	public Rigidbody2D playerRB2D;

	[Header("LayerMasks")]
	public LayerMask ground_layer;
	[SerializeField] private LayerMask entities_layer;

	[Header("Entity Check")]
	public List<Actor> EntitiesOnBot = new List<Actor>();
	public Vector2 groundPos;
	public bool groundReached;

	[Header("Vi Properties")]
	public bool isVi;
	public bool isViLaunched;
	public bool isRecording;
	public bool isSpinning;
	public bool isSpinningPrompt;
	public bool hasTossed;
	public Portal viPortal;
	public TimeBattlePortal viTimeBattlePortal;
	public bool isExitPortalMode;

	[Header("Riding Properties")]
	public IRideable rideable;
	public WhaleEnemy whaleEnemy;
	public WhaleEnemy targetMount;
	public bool isOnYolk;
	public float defaultCameraOffsetY;
	public float ridingCameraOffsetY;
	public bool isTailWhipPreSetup;
	public bool isTailWhipSetup;
	public bool isTailWhipped;

	[Header("Wall Run Properties")]
	public bool isVerticalRun;
	public Antibody antibody;
	[SerializeField] private float shieldbash_forgetAntibody_resetTimer = 0.5f;
	private IEnumerator shieldBashResetIenum;

	[Header("Sticking Properties")]
	public bool isSticking;
	public bool wasSticking;
	public Glowbug stuckToGlowbug;
	public Transform stickNeckTF;
	public Transform stickBackTF;

	[Header("Hazard Properties")]
	public bool isWebbed;
	[SerializeField] private float webbedHangTime = 1f;
	[SerializeField] private float webbedHang_timer;
	public bool isSucked;
	public bool isBouncedLeft;
	public TreeEnemy treeEnemyShiftBuffer;
	public Vector2 treeEnemyShiftBufferPos;

	[Header("Ion Properties")]
	public IonKey ionKey;
	public Transform ionKeyPosition;
	/// <summary>
	/// Time a grab holds the player: a Grabbed player counts it down, and whatever holds the player
	/// lets go at zero. An ion switch sets it to zero at once.
	/// </summary>
	public float ionSwitch_timer;
	[SerializeField] private float ionSwitchDuration = 2f;

	[Header("Ghost & Respawn Properties")]
	public bool isAgeShot;
	[SerializeField] private float exitGhostDelay = 0.5f;
	[SerializeField] private float respawnDelay = 0.5f;
	[SerializeField] private float FollowflySpeed = 200f;

	#endregion

	protected void Awake() {
		base.Awake();

		fsm = StateMachine<States>.Initialize(this);

		// The companion hands itself to GameManager, which outlives the level and so cannot hold it
		// from the scene; ViSpawner, ViLaunchTrigger and AgeShot find it there.
		if (isVi)
			GameManager.instance.vi = this;

		playerShift = GetComponent<PlayerShift>();
		playerAgeShooter = GetComponent<PlayerAgeShooter>();
		playerRB2D = GetComponent<Rigidbody2D>();

		if (sr == null)
			sr = animator.GetComponent<SpriteRenderer>();
		if (sr2 == null && animator2 != null)
			sr2 = animator2.GetComponent<SpriteRenderer>();

		InitGravity = Gravity;
		InitMaxFall = MaxFall;

		fsm.ChangeState(States.Normal);
	}

	#region Update

	protected void Update() {
		if (Time.timeScale == 0.0f)
			return;

		base.Update();
		wasOnGround = onGround;
		onGround = OnGround();
		inWater = InWater();

		// Water above the head means the player is under; bubbles show and refill on each change.
		bool wasUnderWater = isUnderWater;
		isUnderWater = inWater && CheckColInDir(Vector2.up, water_layer);
		inShallowWater = inWater && onGround && !isUnderWater;
		if (isUnderWater != wasUnderWater)
			RefillAirBubbles();

		groundReached = onGround;
		if (onGround) {
			groundPos = new Vector2(transform.position.x, myCollider.bounds.min.y);
			treeEnemyShiftBuffer = null;

			// Bounces and whips last until the player comes down on the ground again.
			if (Speed.y <= 0)
				isBounced = isTailWhipped = false;
		}

		if (!isSticking)
			stuckToGlowbug = null;

		EntitiesOnBot = GetEntitiesOnBot();

		if (!isVi && canMove) {
			moveX = Mathf.RoundToInt(GameManager.RwGetAxisRaw("Horizontal"));
			moveY = Mathf.RoundToInt(GameManager.RwGetAxisRaw("Vertical"));
		}

		if (ageShotAnimTimer > 0)
			ageShotAnimTimer -= Time.deltaTime;

		if (webbedHang_timer > 0)
			webbedHang_timer -= Time.deltaTime;
		else if (isWebbed && onGround)
			isWebbed = false;

		// A ghost out of a death zone lives only until ghostDeath_timer runs out; an age shot
		// holds that off while it brings the ghost back.
		if (isGhost && !isInDeathZone && !isDead && !isAgeShot) {
			if (ghostDeath_timer > 0)
				ghostDeath_timer -= Time.deltaTime;
			else
				ForceDeath();
		}

		if (ionKey != null && !isVi && !isDead && GameManager.RwGetButtonDown("Interact")) {
			animator.Play("SwapFlip", 0, 0f);
			ionSwitch_timer = 0;
			// A key swaps once: it hides itself and the player lets go of it.
			ionKey.IonSwitch();
			ionKey = null;
		}
	}

	/// <summary>
	/// Moves by Speed in the states that move the body; a blocked move ends a dash, wall run or
	/// push along that axis.
	/// </summary>
	protected void LateUpdate() {
		if (Time.timeScale == 0.0f)
			return;

		States state = fsm.State;
		bool moves = state == States.Normal || state == States.Ducking || state == States.Dash || state == States.WallRun
			|| state == States.Swimming || state == States.SpectrePush;

		if (moves && !isRecording && !isSticking) {
			if (MoveH(Speed.x * Time.deltaTime)) {
				Speed.x = 0;
				if (state == States.Dash || state == States.SpectrePush || (state == States.WallRun && !isVerticalRun))
					fsm.ChangeState(States.Normal);
			}

			if (MoveV(Speed.y * Time.deltaTime)) {
				if (Speed.y > 0)
					varJumpTimer = 0;
				Speed.y = 0;
				if (state == States.Dash || state == States.SpectrePush || (state == States.WallRun && isVerticalRun))
					fsm.ChangeState(States.Normal);
			}
		}

		if (isBounced)
			Facing = isBouncedLeft ? Facings.Left : Facings.Right;
		else if (moveX != 0 && !isOnYolk && (state == States.Normal || state == States.Ducking || state == States.Swimming))
			Facing = (Facings)moveX;

		transform.localScale = new Vector3((int)Facing, transform.localScale.y, transform.localScale.z);

		Animate();
	}

	#endregion

	#region States

	void Normal_Update() {
		// A glowbug holds a clinging player, and a whale holds the player still through its whip.
		if (isSticking || isTailWhipSetup) {
			Speed = Vector2.zero;
			return;
		}

		if (onGround && moveY < 0 && canMove && !isOnYolk) {
			fsm.ChangeState(States.Ducking);
			return;
		}

		if (inWater && !inShallowWater && Speed.y <= 0) {
			fsm.ChangeState(States.Swimming);
			return;
		}

		// A webbed player hangs in the air for the hang time, then drops.
		if (isWebbed) {
			Speed.x = 0;
			if (webbedHang_timer > 0)
				Speed.y = 0;
		} else if (!isSucked && !isViLaunched) {
			float mult = onGround || isBounced ? 1 : AirMult;
			float max = isSlowWalk ? MaxWalk : MaxRun;

			if (Mathf.Abs(Speed.x) > max && Mathf.Sign(Speed.x) == moveX)
				Speed.x = Calc.Approach(Speed.x, max * moveX, RunReduce * mult * Time.deltaTime);
			else
				Speed.x = Calc.Approach(Speed.x, max * moveX, RunAccel * mult * Time.deltaTime);
		}

		if (!onGround && !isSucked && (!isWebbed || webbedHang_timer <= 0)) {
			float maxFall = MaxFall;
			if (moveX != 0 && Speed.y < 0 && CheckColInDir(Vector2.right * moveX, solid_layer))
				maxFall = Mathf.Max(MaxFall, WallSlideStartMax);

			Speed.y = Calc.Approach(Speed.y, maxFall, Gravity * Time.deltaTime);
		}

		// Holding Jump keeps the jump speed for VarJumpTime; letting go ends it.
		if (varJumpTimer > 0) {
			varJumpTimer -= Time.deltaTime;
			if (!isVi && GameManager.RwGetButton("Jump"))
				Speed.y = Mathf.Max(Speed.y, JumpSpeed);
			else
				varJumpTimer = 0;
		}

		if (!isVi && canJump && onGround && !isWebbed && GameManager.RwGetButtonDown("Jump"))
			Jump();
	}

	void Jump() {
		Speed.y = JumpSpeed;
		varJumpTimer = VarJumpTime;
	}

	/// <summary>
	/// Ducking shrinks the box to its lower half; the player stands up once Down is let go (or the
	/// ground is left) and there is room above.
	/// </summary>
	void Ducking_Enter() {
		BoxCollider2D box = myCollider as BoxCollider2D;
		if (box != null) {
			box.size = new Vector2(box.size.x, box.size.y / 2);
			box.offset = new Vector2(box.offset.x, box.offset.y - box.size.y / 2);
		}
	}

	void Ducking_Update() {
		Speed.x = Calc.Approach(Speed.x, 0, RunReduce * Time.deltaTime);
		if (!onGround)
			Speed.y = Calc.Approach(Speed.y, MaxFall, Gravity * Time.deltaTime);

		if ((moveY >= 0 || !onGround) && !CheckColInDirWhenDucking())
			fsm.ChangeState(States.Normal);
	}

	void Ducking_Exit() {
		BoxCollider2D box = myCollider as BoxCollider2D;
		if (box != null) {
			box.offset = new Vector2(box.offset.x, box.offset.y + box.size.y / 2);
			box.size = new Vector2(box.size.x, box.size.y * 2);
		}
	}

	/// <summary>
	/// Whether something solid fills the room the standing box needs above the ducking box.
	/// </summary>
	public bool CheckColInDirWhenDucking() {
		return CheckColAtPlace(Vector2.up * myCollider.bounds.size.y, solid_layer);
	}

	/// <summary>
	/// Dashes along the shift direction (the player) or moveX and moveY (Vi, tossed), or straight
	/// ahead without one. PlayerShift reads DashDir and DashTime right after entering.
	/// </summary>
	void Dash_Enter() {
		Vector2 dir = playerShift != null && !isVi ? new Vector2(playerShift.moveX, playerShift.moveY) : new Vector2(moveX, moveY);
		if (dir == Vector2.zero)
			dir = new Vector2((int)Facing, 0);
		// A toss hands Vi its direction and the dash uses it up, so she stops once the launch ends.
		if (isVi)
			moveX = moveY = 0;

		DashDir = dir.normalized;
		Speed = DashDir * DashSpeed;
		dash_timer = DashTime;
		varJumpTimer = 0;
		isSticking = false;

		if (DashDustParticle != null)
			GameManager.instance.Emit(DashDustParticle, transform.position);
	}

	void Dash_Update() {
		if (dash_timer > 0)
			dash_timer -= Time.deltaTime;
		else
			fsm.ChangeState(States.Normal);
	}

	/// <summary>
	/// Runs along the antibody's shield at the speed the bash gave, without gravity, until blocked.
	/// </summary>
	public void SetStateWallRun(bool _isVerticalRun, Antibody _antibody) {
		isVerticalRun = _isVerticalRun;
		antibody = _antibody;
		ShieldBashReset(_antibody);

		if (fsm.State != States.WallRun)
			fsm.ChangeState(States.WallRun);
	}

	void WallRun_Update() {
		if (isVerticalRun)
			Speed.x = 0;
		else
			Speed.y = 0;

		if (Speed == Vector2.zero)
			fsm.ChangeState(States.Normal);
	}

	/// <summary>
	/// Forgets the antibody after shieldbash_forgetAntibody_resetTimer, so it can bash again.
	/// </summary>
	public void ShieldBashReset(Antibody _antibody) {
		if (shieldBashResetIenum != null)
			StopCoroutine(shieldBashResetIenum);

		shieldBashResetIenum = ShieldBashResetCoroutine(_antibody);
		StartCoroutine(shieldBashResetIenum);
	}

	IEnumerator ShieldBashResetCoroutine(Antibody _antibody) {
		yield return new WaitForSeconds(shieldbash_forgetAntibody_resetTimer);

		if (antibody == _antibody)
			antibody = null;
	}

	/// <summary>
	/// The mount places and animates the rider. When it lets go (whaleEnemy cleared), the rider
	/// jumps off with RidingExitForce in the held direction.
	/// </summary>
	void Riding_Enter() {
		Speed = Vector2.zero;
		isSticking = false;
	}

	void Riding_Update() {
		Speed = Vector2.zero;

		if (whaleEnemy == null) {
			fsm.ChangeState(States.Normal);
			Speed = new Vector2(moveX * RidingExitForce.x, RidingExitForce.y);
		}
	}

	void Riding_Exit() {
		transform.parent = null;
		whaleEnemy = null;
		rideable = null;
	}

	void LaunchMode_Update() {
		Speed = Vector2.zero;
	}

	void Swimming_Update() {
		if (!inWater || inShallowWater) {
			fsm.ChangeState(States.Normal);
			return;
		}

		Speed.x = Calc.Approach(Speed.x, moveX * SwimMaxSpeed, SwimAccel * Time.deltaTime);

		// A speed given from outside (a bounce, a launch) is kept until it has run down.
		if (isWaterSpeedOverwrite) {
			Speed.y = Calc.Approach(Speed.y, 0, SwimAccel * Time.deltaTime);
			if (Speed.y == 0)
				isWaterSpeedOverwrite = false;
		} else
			Speed.y = Calc.Approach(Speed.y, (isUnderWater ? moveY : Mathf.Min(moveY, 0)) * SwimMaxSpeed, SwimAccel * Time.deltaTime);

		// At the surface the player can jump out.
		if (!isUnderWater && !isVi && canJump && GameManager.RwGetButtonDown("Jump")) {
			fsm.ChangeState(States.Normal);
			Jump();
		}
	}

	public void RefillAirBubbles() {
		airBubble_ctr = airBubbles.Length;

		for (int i = 0; i < airBubbles.Length; i++) {
			airBubbles[i].gameObject.SetActive(false);
			airBubbles[i].gameObject.SetActive(isUnderWater);
		}

		if (isUnderWater && airBubbles.Length > 0)
			airBubbles[0].StartTimer();
	}

	/// <summary>
	/// Each popped bubble is one less; the player drowns when the last one pops.
	/// </summary>
	public void PopAirBubbles() {
		airBubble_ctr--;

		if (airBubble_ctr <= 0)
			Die();
	}

	/// <summary>
	/// Waits respawnDelay, then returns to the spawn point and raises the respawn events. Leaving
	/// the state meanwhile (Followfly) skips the return.
	/// </summary>
	IEnumerator Respawn_Enter() {
		Speed = Vector2.zero;
		yield return new WaitForSeconds(respawnDelay);

		if (fsm.State != States.Respawn)
			yield break;

		transform.parent = null;
		transform.position = GameManager.instance.SpawnPosVec2;
		isDead = isWebbed = isSucked = isSticking = isGrabbed = false;

		if (isGhost)
			ExitGhostMode();

		GameManager.instance.PlayerRespawn();
		fsm.ChangeState(States.Normal);
	}

	/// <summary>
	/// Flies through everything: Vi to the player, a dead player to its spawn point to respawn.
	/// </summary>
	void Followfly_Enter() {
		Speed = Vector2.zero;
		isFlying = true;
	}

	void Followfly_Update() {
		Vector2 target = isVi ? (Vector2)GameManager.instance.player.transform.position : GameManager.instance.SpawnPosVec2;
		transform.position = Vector2.MoveTowards(transform.position, target, FollowflySpeed * Time.deltaTime);

		if ((Vector2)transform.position == target)
			fsm.ChangeState(isDead ? States.Respawn : States.Normal);
	}

	void Followfly_Exit() {
		isFlying = false;
	}

	/// <summary>
	/// Held where the holder puts it; the holder lets go when ionSwitch_timer runs out.
	/// </summary>
	void Grabbed_Enter() {
		Speed = Vector2.zero;
		isSticking = false;
		ionSwitch_timer = ionSwitchDuration;
	}

	void Grabbed_Update() {
		Speed = Vector2.zero;

		if (ionSwitch_timer > 0)
			ionSwitch_timer -= Time.deltaTime;
	}

	#endregion

	#region Hazards

	public void Webbed() {
		isWebbed = true;
		isSticking = false;
		Speed = Vector2.zero;
		varJumpTimer = 0;
	}

	public void ResetWebbedHangTime() {
		webbedHang_timer = webbedHangTime;
	}

	/// <summary>
	/// The whale has set the launch speed; a held jump must not cut it.
	/// </summary>
	public void TailWhipped() {
		varJumpTimer = 0;
		isBounced = true;
	}

	private void OnTriggerEnter2D(Collider2D collision) {
		if (collision.GetComponent<KillBox>() != null)
			Die();
	}

	#endregion

	#region Death & Ghost

	/// <summary>
	/// Inside a death zone a living player crosses over as a ghost instead of dying.
	/// </summary>
	public void Die() {
		if (isDead)
			return;

		if (isInDeathZone && !isGhost) {
			EnterGhostMode();
			return;
		}

		ForceDeath();
	}

	public void ForceDeath() {
		if (isDead)
			return;

		isDead = true;
		isSticking = false;
		// Death ends a time shift at once (PlayerShift skips the reform and fades the snapshot
		// instantly for a dead player).
		if (playerShift != null && playerShift.shiftMode)
			playerShift.ResetShiftMode();
		GameManager.instance.PlayerDead();
		fsm.ChangeState(States.Respawn, StateTransition.Overwrite);
	}

	/// <summary>
	/// A ghost passes through death ground, so that layer leaves the movement masks.
	/// </summary>
	void EnterGhostMode() {
		isGhost = true;
		solid_layer &= ~(1 << GameManager.instance.deathGround_layer_value);
		ground_layer &= ~(1 << GameManager.instance.deathGround_layer_value);
		sr.color = ghostColor;
	}

	void ExitGhostMode() {
		isGhost = isAgeShot = false;
		solid_layer |= 1 << GameManager.instance.deathGround_layer_value;
		ground_layer |= 1 << GameManager.instance.deathGround_layer_value;
		sr.color = Color.white;
	}

	public void DelayExitGhostMode() {
		StartCoroutine(DelayExitGhostModeCoroutine());
	}

	IEnumerator DelayExitGhostModeCoroutine() {
		yield return new WaitForSeconds(exitGhostDelay);
		ExitGhostMode();
	}

	#endregion

	List<Actor> GetEntitiesOnBot() {
		List<Actor> entities = new List<Actor>();

		foreach (Collider2D col in CheckColsInDirAll(Vector2.down, null, entities_layer)) {
			Actor entity = col.GetComponent<Actor>();
			if (entity != null && !entity.isImmobile && !entities.Contains(entity))
				entities.Add(entity);
		}

		return entities;
	}

	/// <summary>
	/// Plays the state's animation on both layers of each animator, unless something else is
	/// showing: the bow after a shot, a spin, a toss, a swap, a portal Vi opens, a mount's own animation.
	/// </summary>
	void Animate() {
		if (!canAnimate || ageShotAnimTimer > 0 || isSpinning || isOnYolk)
			return;
		if (playerAgeShooter != null && (playerAgeShooter.isAgeTriggerHeld || playerAgeShooter.isDeAgeTriggerHeld))
			return;

		AnimatorStateInfo info = animator.GetCurrentAnimatorStateInfo(0);
		if ((info.IsName("Toss") || info.IsName("SwapFlip") || info.IsName("OpenPortal")) && info.normalizedTime < 1)
			return;
		hasTossed = false;

		string anim = null;
		switch (fsm.State) {
			case States.Normal:
				anim = onGround ? (moveX != 0 ? "Run" : "Idle") : (Speed.y > 0 ? "Jump" : "Fall");
				break;
			case States.Ducking:
				anim = "Ducking";
				break;
			case States.Dash:
				anim = "Dash";
				break;
			case States.WallRun:
				anim = "WallRun";
				break;
			case States.Swimming:
				anim = "Swim";
				break;
			case States.Respawn:
				anim = "Death";
				break;
			case States.Followfly:
				anim = "Fly";
				break;
			case States.SpectrePush:
				anim = "Fall";
				break;
		}

		if (anim == null)
			return;

		if (!info.IsName(anim)) {
			animator.Play(anim, 0);
			animator.Play(anim, 1);
		}

		if (animator2 != null && animator2.gameObject.activeSelf && !animator2.GetCurrentAnimatorStateInfo(0).IsName(anim)) {
			animator2.Play(anim, 0);
			animator2.Play(anim, 1);
		}
	}
}
