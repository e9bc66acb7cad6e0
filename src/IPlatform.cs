using UnityEngine;

public interface IPlatform {
	/// <summary>
	/// The speed the platform is moving at, which riders take on.
	/// </summary>
	Vector2 GetPlatformSpeed();
}
