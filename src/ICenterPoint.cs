using UnityEngine;

public interface ICenterPoint {
	/// <summary>
	/// The point that aiming and teleports use as the object's middle.
	/// </summary>
	Transform GetCenterPoint();
}
