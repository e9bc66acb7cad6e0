/*
 * Animates a butterfly gate's branches, pausing them while game time is frozen and relaying an
 * animation event that disables the gate's collider.
 */
using UnityEngine;
#pragma warning disable 0618

public class ButterflyGateBranch : UnityEngine.MonoBehaviour {
	public ButterflyGate butterflyGate;
	public Animator anim;

	void Awake () {
		anim = GetComponent<Animator>();
	}

	void OnEnable () {
		// Reset animation
		if (!butterflyGate.isUnlocked) {
			anim.Play("Closed");
		}
	}

	void Update () {
		// Checked every frame, so the animator stops and resumes with the global time freeze.
		if (!GameManager.instance.isTimeFrozen) {
			anim.speed = 1;
		} else {
			anim.speed = 0;
		}
	}

	public void OpenBranches () {
		anim.Play("Open");
	}

	public void DisableColliderAnimEvent () {
		butterflyGate.DisableCollider();
	}
}
