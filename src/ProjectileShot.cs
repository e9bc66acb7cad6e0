using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of the pooled shots: a shot flies along its own right direction at shotSpeed until
/// shotTimer runs out, and stands still while time is frozen. Subclasses decide what a hit does.
/// </summary>
public class ProjectileShot : GhostActor {

	[Header("Shot Properties")]
	public float shotSpeed;
	public float shotTimer;
	public LayerMask shotCollision;
	public List<Collider2D> ignoredColliders = new List<Collider2D>();
	public SpriteRenderer projectileSprite;
	public float freezeDuration;

	[Header("Shot States")]
	public Antibody antibody;
	public bool isHit;
	public bool isReflected;
	public bool isThrown;
	public bool isEmittingParticle;

	protected Collider2D myCollider;

	protected void Awake() {
		myCollider = GetComponent<Collider2D>();
	}

	/// <summary>
	/// A pooled shot starts every flight unhit and with no particle emitted yet.
	/// </summary>
	protected void OnEnable() {
		isHit = isEmittingParticle = false;
	}

	protected void Update() {
		if (GameManager.instance.isTimeFrozen)
			return;

		transform.position += transform.right * shotSpeed * Time.deltaTime;

		if (shotTimer > 0)
			shotTimer -= Time.deltaTime;
		else
			gameObject.SetActive(false);
	}

	/// <summary>
	/// Whether the shot's box (inset 0.1, moved by dir) overlaps anything on layer but itself.
	/// </summary>
	public bool CheckColInDir(Vector2 dir, LayerMask layer) {
		Bounds b = myCollider.bounds;
		Vector2 topLeft = new Vector2(b.center.x - b.extents.x + 0.1f, b.center.y + b.extents.y - 0.1f) + dir;
		Vector2 botRight = new Vector2(b.center.x + b.extents.x - 0.1f, b.center.y - b.extents.y + 0.1f) + dir;

		foreach (Collider2D col in Physics2D.OverlapAreaAll(topLeft, botRight, layer)) {
			if (col != myCollider)
				return true;
		}

		return false;
	}

	/// <summary>
	/// Sends the shot back the way it came; the reflecting antibody is remembered so the shot
	/// cannot hit it.
	/// </summary>
	public virtual void ReflectProjectile(Antibody _antibody) {
		antibody = _antibody;
		transform.rotation = transform.rotation * Quaternion.Euler(0, 0, 180f);
	}

	/// <summary>
	/// A young shield sends the shot straight up, or straight down when the shield is upside down.
	/// </summary>
	public void YoungReflectProjectile(Antibody _antibody, bool isUpsideDown) {
		antibody = _antibody;
		transform.rotation = Quaternion.Euler(0, 0, isUpsideDown ? -90f : 90f);
	}

	public virtual void ThrowProjectile() {
		isThrown = true;
	}

	public void DisableWithParticle(GameObject particle, Transform particleTransform, bool isEmitting) {
		DisableWithParticle(particle, particleTransform, isEmitting, Color.white);
	}

	/// <summary>
	/// Emits the disable particle in the given colour at particleTransform (the shot itself when
	/// null) unless one was already emitted, then switches the shot off.
	/// </summary>
	public void DisableWithParticle(GameObject particle, Transform particleTransform, bool isEmitting, Color color) {
		if (particle != null && !isEmitting) {
			isEmittingParticle = true;
			GameObject go = GameManager.instance.Emit(particle, particleTransform != null ? particleTransform.position : transform.position);
			Particle par = go.GetComponent<Particle>();
			if (par != null) {
				par.startingColor = color;
				par.finalColor = new Color(color.r, color.g, color.b, 0f);
			}
		}

		gameObject.SetActive(false);
	}
}
