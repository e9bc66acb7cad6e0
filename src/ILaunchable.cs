using System.Collections;
using UnityEngine;

public interface ILaunchable {
	/// <summary>
	/// Launches the target away from DashDir; the launch lasts waitTime seconds.
	/// </summary>
	IEnumerator LaunchTarget(Vector2 DashDir, float waitTime);
}
