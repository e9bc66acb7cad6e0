using UnityEngine;

/// <summary>
/// A collider at the tip of a shot; whatever hits the tip acts on the shot it belongs to.
/// </summary>
public class ProjectileShotTip : MonoBehaviour {
	public ProjectileShot projectileShot;

	void Awake() {
		if (projectileShot == null)
			projectileShot = GetComponentInParent<ProjectileShot>();
	}
}
