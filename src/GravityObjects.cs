using System.Collections;
using UnityEngine;

/// <summary>
/// A piece of debris: launched at a speed along a direction, it keeps that horizontal speed for the
/// launch duration, falls under gravity throughout and slides to a stop once the launch is over.
/// </summary>
public class GravityObjects : Actor {
	public float Gravity = 900f;
	public float MaxFall = -160f;
	public float RunReduce = 400f;
	public bool isInLaunch;

	void Update() {
		base.Update();
		wasOnGround = onGround;
		onGround = OnGround();

		if (!onGround)
			Speed.y = Calc.Approach(Speed.y, MaxFall, Gravity * Time.deltaTime);

		if (!isInLaunch)
			Speed.x = Calc.Approach(Speed.x, 0, RunReduce * Time.deltaTime);

		if (MoveH(Speed.x * Time.deltaTime))
			Speed.x = 0;

		if (MoveV(Speed.y * Time.deltaTime))
			Speed.y = 0;
	}

	/// <summary>
	/// Launches target (which carries this component) along dir at speed for duration seconds.
	/// </summary>
	public IEnumerator LaunchTarget(GameObject target, Vector2 dir, float speed, float duration) {
		GravityObjects launched = target.GetComponent<GravityObjects>();
		launched.onGround = false;
		launched.Speed = dir.normalized * speed;
		launched.isInLaunch = true;

		yield return new WaitForSeconds(duration);

		launched.isInLaunch = false;
	}

	/// <summary>
	/// The same launch, run on this component.
	/// </summary>
	public void LaunchTargets(GameObject target, Vector2 dir, float speed, float duration) {
		StartCoroutine(LaunchTarget(target, dir, speed, duration));
	}
}
