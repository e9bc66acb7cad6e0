using UnityEngine;

/// <summary>
/// A block on the solid layer that grounded actors with canPushBlock push one unit per step (they
/// call its MoveHExact), and that falls under its own gravity.
/// </summary>
public class PushBlock : Actor {
	public float Gravity = 900f;
	public float MaxFall = -160f;

	void Update() {
		base.Update();
		wasOnGround = onGround;
		onGround = OnGround();

		if (!onGround)
			Speed.y = Calc.Approach(Speed.y, MaxFall, Gravity * Time.deltaTime);

		if (MoveV(Speed.y * Time.deltaTime))
			Speed.y = 0;
	}
}
