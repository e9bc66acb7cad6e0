using System.Collections.Generic;
using MonsterLove.StateMachine;
using UnityEngine;

/// <summary>
/// The Spectre boss, in one sin at a time. Its colliders and shots serve it: Envy fires pooled
/// EnvyShots at the player every shotCD seconds, Greed grabs what its GreedCollider touches and
/// holds it at grabPoint, Gluttony sucks actors and shots toward it, Pride teleports beside the
/// player and pushes them along pushDirection. A glowbug bomb or blast stuns it for stunDuration,
/// after which it returns to the sin it was in.
/// </summary>
public class SpectreBoss : MonoBehaviour {

	public enum States {
		Envy,
		Gluttony,
		Greed,
		Pride,
		Stunned
	}

	public StateMachine<States> fsm;
	[SerializeField] private States startState;

	[Header("Facing Direction")]
	public Facings Facing = Facings.Right;

	[Header("Envy Properties")]
	[SerializeField] private GameObject shotPrefab;
	[SerializeField] private List<GameObject> envyShotPool = new List<GameObject>();
	[SerializeField] private float shotCD;
	[SerializeField] private float shotTimer;
	[SerializeField] private float shotSpeed;
	[SerializeField] private float shotDuration;

	[Header("Gluttony Properties")]
	public Vector2 suckSpeed;
	public float suckProjectileSpeed;
	public float suckReduceSpeed = 0.25f;
	public LayerMask glowbug_layer;

	[Header("Greed Properties")]
	[SerializeField] private Transform grabPoint;
	[SerializeField] private GameObject grabbedGO;

	[Header("Pride Properties")]
	public Vector2 pushDirection;
	public Vector3 teleportPosition;
	[SerializeField] private float pushSpeed;

	[Header("Stun Properties")]
	[SerializeField] private float stunDuration = 1f;
	[SerializeField] private float stun_timer;

	void Awake() {
		fsm = StateMachine<States>.Initialize(this, startState);
	}

	/// <summary>
	/// Holds one thing at a time: a grabbed player goes into its Grabbed state, a grabbed actor
	/// stops, and a grabbed shot stops flying.
	/// </summary>
	public void Grab(GameObject go) {
		if (grabbedGO != null)
			return;

		grabbedGO = go;

		Actor actor = go.GetComponent<Actor>();
		if (actor != null) {
			actor.isGrabbed = true;
			actor.Speed = Vector2.zero;
		}

		Player player = go.GetComponent<Player>();
		if (player != null)
			player.fsm.ChangeState(Player.States.Grabbed);

		ProjectileShot shot = go.GetComponent<ProjectileShot>();
		if (shot != null)
			shot.shotSpeed = 0;
	}

	/// <summary>
	/// Pushes the player along pushDirection at pushSpeed in its SpectrePush state.
	/// </summary>
	public void Push() {
		Player player = GameManager.instance.player;
		player.Speed = pushDirection * pushSpeed;
		player.fsm.ChangeState(Player.States.SpectrePush);
	}

	public void Teleport() {
		transform.position = teleportPosition;
	}

	/// <summary>
	/// A stun while stunned only restarts the stun time.
	/// </summary>
	public void StunBoss() {
		stun_timer = stunDuration;

		if (fsm.State != States.Stunned)
			fsm.ChangeState(States.Stunned);
	}

	/// <summary>
	/// Fires a shot every shotCD seconds while time is not frozen.
	/// </summary>
	void Envy_Update() {
		if (GameManager.instance.isTimeFrozen)
			return;

		if (shotTimer > 0)
			shotTimer -= Time.deltaTime;
		else {
			shotTimer = shotCD;
			EnvyShooting();
		}
	}

	/// <summary>
	/// Takes the first inactive shot from the pool, or adds a new one when none is free, and fires
	/// it from the boss at the player.
	/// </summary>
	public void EnvyShooting() {
		GameObject pool = envyShotPool.Find(g => !g.activeSelf);

		if (pool == null) {
			pool = Instantiate(shotPrefab);
			envyShotPool.Add(pool);
		}

		EnvyShot shot = pool.GetComponent<EnvyShot>();
		shot.spectreBoss = this;
		shot.shotSpeed = shotSpeed;
		shot.shotDuration = shotDuration;

		Vector2 toPlayer = GameManager.instance.player.transform.position - transform.position;
		pool.transform.rotation = Quaternion.Euler(0, 0, Mathf.Atan2(toPlayer.y, toPlayer.x) * Mathf.Rad2Deg);
		pool.transform.position = transform.position;

		pool.SetActive(true);
	}

	/// <summary>
	/// Lets go of what was switched off or freed, and of a player whose hold time ran out.
	/// </summary>
	void Greed_LateUpdate() {
		if (grabbedGO == null)
			return;

		Actor actor = grabbedGO.GetComponent<Actor>();
		if (!grabbedGO.activeInHierarchy || (actor != null && !actor.isGrabbed) || (actor is Player player && player.ionSwitch_timer <= 0))
			Greed_Exit();
		else
			grabbedGO.transform.position = grabPoint.position;
	}

	/// <summary>
	/// Leaving Greed, stunned or not, lets go of what is held; a held player goes back to Normal.
	/// </summary>
	void Greed_Exit() {
		if (grabbedGO == null)
			return;

		Actor actor = grabbedGO.GetComponent<Actor>();
		if (actor != null)
			actor.isGrabbed = false;

		Player player = grabbedGO.GetComponent<Player>();
		if (player != null && player.fsm.State == Player.States.Grabbed)
			player.fsm.ChangeState(Player.States.Normal);

		grabbedGO = null;
	}

	void Stunned_Update() {
		if (GameManager.instance.isTimeFrozen)
			return;

		if (stun_timer > 0)
			stun_timer -= Time.deltaTime;
		else
			fsm.ChangeState(fsm.LastState);
	}
}
