using UnityEngine;

public static class Calc {

	/// <summary>
	/// Moves val toward target by at most maxMove and never past it. Example: Approach(-150, -160, 14.4)
	/// gives -160.
	/// </summary>
	public static float Approach(float val, float target, float maxMove) {
		return val > target ? Mathf.Max(val - maxMove, target) : Mathf.Min(val + maxMove, target);
	}
}
