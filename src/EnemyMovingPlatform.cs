using UnityEngine;

/// <summary>
/// A collider belonging to an enemy (its top, sides or shield) that slides toward targetPosition
/// (local) at colliderSpeed when the enemy's stage changes. It keeps the owner's ghost state, and
/// aiming at it aims at the owner when isTargetableThroughSolids is set.
/// </summary>
public class EnemyMovingPlatform : MonoBehaviour {
	public RhinoEnemy rhinoEnemy;
	public Stage5Enemy stage5Enemy;
	public bool isGhost;
	public bool isTargetableThroughSolids;
	public Vector2 targetPosition;
	public float colliderSpeed;

	void Awake() {
		// Stays where it was placed until its owner gives it a target.
		targetPosition = transform.localPosition;
	}

	void Update() {
		if ((Vector2)transform.localPosition != targetPosition)
			transform.localPosition = Vector2.MoveTowards(transform.localPosition, targetPosition, colliderSpeed * Time.deltaTime);
	}
}
