using UnityEngine;

public interface ITeleportable {
	/// <summary>
	/// Puts the object (its center point where it has one) at newPos, carrying what rides on it.
	/// </summary>
	void Teleport(Vector2 newPos);
}
