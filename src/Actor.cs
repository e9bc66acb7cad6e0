using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of everything that moves on the whole-unit grid. Sub-unit movement builds up in
/// movementCounter and is applied one unit at a time, stopping at the first collision. Collision
/// checks are box overlaps against layer masks: the collider's box inset by 0.1 (so touching edges
/// do not count), either moved to a place or as a 0.5 deep strip beside one side. The actor's own
/// collider, the given exceptions and actors of the other ghost state never count.
/// </summary>
public class Actor : GhostActor {

	[Header("Actor Properties")]
	public Vector2 Speed;
	protected Vector2 movementCounter;
	public Collider2D myCollider;
	public SpriteRenderer spriteRenderer;
	public Transform currCenterPoint;

	[Header("Actor LayerMasks")]
	public LayerMask solid_layer;
	public LayerMask oneway_layer;
	public LayerMask water_layer;

	[Header("Actor States")]
	public bool onGround;
	public bool wasOnGround;
	public bool inWater;
	public bool isFlying;
	public bool isGrabbed;
	public bool isImmobile;
	public bool isIonFrozen;
	public bool isWaterSpeedOverwrite;
	public bool isBounced;
	public bool isDead;

	[Header("Push Block")]
	public bool canPushBlock;
	public bool pushing;

	protected void Awake() {
		if (myCollider == null) {
			myCollider = GetComponent<Collider2D>();//grab our main collider here

			if (myCollider == null)
				Debug.Log("This Actor has no Collider2D component");
		}

		// The sprite may sit on a child sprite holder.
		if (spriteRenderer == null)
			spriteRenderer = GetComponentInChildren<SpriteRenderer>();

		if (currCenterPoint == null)
			currCenterPoint = transform;
	}

	/// <summary>
	/// Subclasses call this first and then refresh wasOnGround, onGround and inWater themselves, so
	/// the base leaves them alone (refreshing here too would leave wasOnGround equal to onGround).
	/// </summary>
	protected void Update() {
	}

	#region Move Functions
	/// <summary>
	/// Example: 0.3 per frame builds to 0.6, which rounds to a one-unit move on the second frame and
	/// leaves -0.4. Returns true when the move was stopped by a collision.
	/// </summary>
	public bool MoveH(float moveH) {
		movementCounter.x += moveH;
		int moveAmt = (int)Mathf.Round(movementCounter.x);

		if (moveAmt != 0) {
			movementCounter.x -= moveAmt;
			return MoveHExact(moveAmt);
		}

		return false;
	}

	public bool MoveV(float moveV) {
		movementCounter.y += moveV;
		int moveAmt = (int)Mathf.Round(movementCounter.y);

		if (moveAmt != 0) {
			movementCounter.y -= moveAmt;
			return MoveVExact(moveAmt);
		}

		return false;
	}

	/// <summary>
	/// Steps one unit at a time and stops before the first unit that would overlap solid_layer,
	/// dropping the leftover sub-unit movement.
	/// </summary>
	public virtual bool MoveHExact(int moveH) {
		int sign = (int)Mathf.Sign(moveH);

		while (moveH != 0) {
			if (CheckColAtPlace(Vector2.right * sign, solid_layer)) {
				movementCounter.x = 0;
				return true;
			}

			moveH -= sign;
			transform.position = new Vector2(transform.position.x + sign, transform.position.y);
		}

		return false;
	}

	/// <summary>
	/// Moving up stops at solid_layer; moving down uses OnGround, so one-way platforms stop a fall
	/// but not a rise.
	/// </summary>
	public virtual bool MoveVExact(int moveV) {
		int sign = (int)Mathf.Sign(moveV);

		while (moveV != 0) {
			bool hit = sign > 0 ? CheckColAtPlace(Vector2.up * sign, solid_layer) : OnGround();

			if (hit) {
				movementCounter.y = 0;
				return true;
			}

			moveV -= sign;
			transform.position = new Vector2(transform.position.x, transform.position.y + sign);
		}

		return false;
	}
	#endregion

	#region Check Functions
	/// <summary>
	/// A one-way platform counts only when the actor is not already inside it, so one it is rising
	/// through does not hold it.
	/// </summary>
	public virtual bool OnGround() {
		return CheckColAtPlace(Vector2.down, solid_layer) || (CheckColAtPlace(Vector2.down, oneway_layer) && !CollisionSelf(oneway_layer));
	}

	public virtual bool InWater() {
		return CollisionSelf(water_layer);
	}

	public bool CheckColInDir(Vector2 dir, LayerMask layer) {
		return CheckColInDir(myCollider, dir, null, layer);
	}

	public bool CheckColInDir(Vector2 dir, Collider2D[] colException, LayerMask layer) {
		return CheckColInDir(myCollider, dir, colException, layer);
	}

	/// <summary>
	/// Tests a strip 0.5 deep just outside the side of col that dir points to, or col's own inset
	/// box for a zero dir.
	/// </summary>
	public virtual bool CheckColInDir(Collider2D col, Vector2 dir, Collider2D[] colException, LayerMask layer) {
		return Filter(OverlapInDir(col, dir, 0.5f, layer), col, colException).Count > 0;
	}

	public Collider2D[] CheckColsInDirAll(Vector2 dir, Collider2D[] colException, LayerMask layer) {
		return CheckColsInDirAll(dir, colException, layer, 0.5f);
	}

	/// <summary>
	/// Every collider in the strip beside that side, each once; topDistance is the strip's depth.
	/// </summary>
	public Collider2D[] CheckColsInDirAll(Vector2 dir, Collider2D[] colException, LayerMask layer, float topDistance) {
		return Filter(OverlapInDir(myCollider, dir, topDistance, layer), myCollider, colException).ToArray();
	}

	public Collider2D[] CheckColsInDirAll(Collider2D col, Vector2 dir, Collider2D[] colException, LayerMask layer) {
		return Filter(OverlapInDir(col, dir, 0.5f, layer), col, colException).ToArray();
	}

	/// <summary>
	/// Whether the actor would overlap something on layer if it were moved by extraPos.
	/// </summary>
	public bool CheckColAtPlace(Vector2 extraPos, LayerMask layer) {
		return CheckColAtPlace(myCollider, extraPos, null, layer);
	}

	public bool CheckColAtPlace(Vector2 extraPos, Collider2D colException, LayerMask layer) {
		return CheckColAtPlace(myCollider, extraPos, new Collider2D[] { colException }, layer);
	}

	public bool CheckColAtPlace(Vector2 extraPos, Collider2D[] colException, LayerMask layer) {
		return CheckColAtPlace(myCollider, extraPos, colException, layer);
	}

	public bool CheckColAtPlace(Collider2D col, Vector2 extraPos, Collider2D[] colException, LayerMask layer) {
		return Filter(OverlapAtPlace(col, extraPos, layer), col, colException).Count > 0;
	}

	public Collider2D[] CheckColAtPlaceAll(Vector2 extraPos, LayerMask layer) {
		return Filter(OverlapAtPlace(myCollider, extraPos, layer), myCollider, null).ToArray();
	}

	/// <summary>
	/// Whether the actor already overlaps something on layer where it stands.
	/// </summary>
	public bool CollisionSelf(LayerMask layer) {
		return CheckColAtPlace(Vector2.zero, layer);
	}

	public bool CollisionSelf(LayerMask layer, Collider2D colException) {
		return CheckColAtPlace(Vector2.zero, colException, layer);
	}

	public bool CollisionSelf(LayerMask layer, Collider2D[] colException) {
		return CheckColAtPlace(Vector2.zero, colException, layer);
	}

	static Collider2D[] OverlapAtPlace(Collider2D col, Vector2 extraPos, LayerMask layer) {
		Bounds b = col.bounds;
		Vector2 topLeft = new Vector2(b.center.x - b.extents.x + 0.1f, b.center.y + b.extents.y - 0.1f) + extraPos;
		Vector2 botRight = new Vector2(b.center.x + b.extents.x - 0.1f, b.center.y - b.extents.y + 0.1f) + extraPos;

		return Physics2D.OverlapAreaAll(topLeft, botRight, layer);
	}

	static Collider2D[] OverlapInDir(Collider2D col, Vector2 dir, float depth, LayerMask layer) {
		Bounds b = col.bounds;
		Vector2 topLeft, botRight;

		if (dir.x > 0) {
			topLeft = new Vector2(b.center.x + b.extents.x, b.center.y + b.extents.y - 0.1f);
			botRight = new Vector2(b.center.x + b.extents.x + depth, b.center.y - b.extents.y + 0.1f);
		} else if (dir.x < 0) {
			topLeft = new Vector2(b.center.x - b.extents.x - depth, b.center.y + b.extents.y - 0.1f);
			botRight = new Vector2(b.center.x - b.extents.x, b.center.y - b.extents.y + 0.1f);
		} else if (dir.y > 0) {
			topLeft = new Vector2(b.center.x - b.extents.x + 0.1f, b.center.y + b.extents.y + depth);
			botRight = new Vector2(b.center.x + b.extents.x - 0.1f, b.center.y + b.extents.y);
		} else if (dir.y < 0) {
			topLeft = new Vector2(b.center.x - b.extents.x + 0.1f, b.center.y - b.extents.y);
			botRight = new Vector2(b.center.x + b.extents.x - 0.1f, b.center.y - b.extents.y - depth);
		} else
			return OverlapAtPlace(col, Vector2.zero, layer);

		return Physics2D.OverlapAreaAll(topLeft, botRight, layer);
	}

	/// <summary>
	/// Drops the actor's own colliders and the exceptions, actors of the other ghost state, and for a
	/// ghost also ghost destructibles (so a ghost is never trapped in one); other destructibles
	/// block both states.
	/// </summary>
	List<Collider2D> Filter(Collider2D[] hits, Collider2D col, Collider2D[] colException) {
		List<Collider2D> cols = new List<Collider2D>();

		foreach (Collider2D hit in hits) {
			if (hit == myCollider || hit == col || cols.Contains(hit))
				continue;
			if (colException != null && System.Array.IndexOf(colException, hit) >= 0)
				continue;

			Destructibles destructibles = hit.GetComponent<Destructibles>();
			GhostActor ghostActor = hit.GetComponentInParent<GhostActor>();
			if (destructibles != null) {
				if (isGhost && destructibles.isGhost)
					continue;
			} else if (ghostActor != null && ghostActor.isGhost != isGhost)
				continue;

			cols.Add(hit);
		}

		return cols;
	}
	#endregion
}
