/*
 * Trigger zone that, when the player's collider enters or stays, either rewrites the player's
 * control flags, speeds and animation from inspector values, or copies start and end presets into
 * the DialogueSystem singleton. Both trigger callbacks pass one gate on cutscene progress, then
 * route to SetPlayerProperties, SendToDialogueSystem or both, depending on the two
 * alterDialogueSystem flags. Each path has its own latch, isTriggered and isTriggered2, so with
 * canBeTriggeredAgain off each fires once. A countdown started in Start delays the direct path.
 * Update slides the captured player along x toward point while that point is non-zero.
 */
using UnityEngine;

public class PlayerDisabler : MonoBehaviour
{
	[SerializeField] bool debug;

	[Header("PlayerDisabler Properties")]
	[SerializeField] bool isCheckpoint = false;
	[SerializeField] bool alterDialogueSystemStart = false;
	[SerializeField] bool alterDialogueSystemEnd = false;
	/// <summary>
	/// Preset handed to DialogueSystem as its Start values when alterDialogueSystemStart is set;
	/// playerDisablerEnd fills the End values.
	/// </summary>
	[SerializeField] PlayerDisablerProperties playerDisablerStart = default;
	[SerializeField] PlayerDisablerProperties playerDisablerEnd = default;
	[Header("Player Properties")]
	[SerializeField] bool playerCanAnimate = true;
	[SerializeField] bool playerCanMove = true;
	[SerializeField] bool playerCanJump = true;
	[SerializeField] bool playerCanViPortal = default;
	[SerializeField] bool playerCanWalk = true;
	[SerializeField] bool playerCanShift = true;
	[SerializeField] bool playerCanShoot = true;
	[SerializeField] bool playerForceMove = default;
	[SerializeField] float playerForceMoveValue = default;
	[SerializeField] bool playerForceJump = default;
	[SerializeField] float playerForceJumpValue = default;
	[SerializeField] bool setFacingDirection = default;
	[SerializeField] Facings facingDir = default;
	[SerializeField] bool setSpeedXZero = default;
	[SerializeField] static float originalMaxRun = 110f;
	[SerializeField] string animationPlay = string.Empty;
	[SerializeField] bool moveToPoint = default;
	[SerializeField] public bool moveToPointTrigger = false;
	[SerializeField] float moveToPointSpeed = default;
	[SerializeField] Vector2 point = default;
	/// <summary>
	/// Negative means leave RunAccel untouched, and any value of zero or more replaces it, so the
	/// default of -1 keeps the player's own acceleration.
	/// </summary>
	[SerializeField] private float playerAccelValue = -1f;

	[Header("Time Properties")]
	[SerializeField] float setTime = default;
	/// <summary>
	/// Counts down from setTime, and while above zero SetPlayerProperties does nothing, so a
	/// setTime of 1.5 ignores the player for the first 1.5 seconds after Start.
	/// </summary>
	[SerializeField] float timer = default;

	[Header("Trigger Properties")]
	[SerializeField] bool canBeTriggeredAgain = default;
	[SerializeField] bool isTriggered = default;
	[SerializeField] bool isTriggered2 = default;

	[Header("Player Properties")]
	[SerializeField] Player player = default;

	[Header("Cutscene Properties")]
	[SerializeField] Cutscene cutscene = default;

	private void Awake()
	{
		if(cutscene == null && GetComponent<Cutscene>() != null)
		{
			cutscene = GetComponent<Cutscene>();
		}
	}

	private void Start()
	{
		timer = setTime;
	}

	private void Update()
	{
		if(timer > 0f)
		{
			timer -= Time.deltaTime;
		}

		// player is only set by SetPlayerProperties, so the slide waits until the direct path has
		// run at least once; a zero point counts as no target.
		if(player != null && point != Vector2.zero)
		{
			player.transform.position = Vector2.MoveTowards(
				player.transform.position, 
				new Vector2(
					point.x,
					player.transform.position.y), 
				moveToPointSpeed * 
				Time.deltaTime);

			// Exact comparison works because MoveTowards returns the target itself once it is
			// within one step; clearing point and player ends the slide.
			if(player.transform.position.x == point.x)
			{
				point = Vector2.zero;
				player = null;
			}
		}
	}

	private void OnTriggerEnter2D(Collider2D collision)
	{
		if(collision.tag == "Player")
		{
			// Checkpoint zones skip only the enter logic; OnTriggerStay2D does not test this flag
			// and still applies the settings.
			if(isCheckpoint)
			{
				return;
			}

			if(cutscene != null)
			{
				// Blocks only when the dialogue is behind on both counters: number 2 and scene 1
				// against a cutscene at 3 and 2 returns, but scene 2 or higher lets it through.
				if(DialogueSystem.instance.number < cutscene.number && DialogueSystem.instance.scene < cutscene.scene)
				{
					return;
				}
			}

			Player collisionPlayer = collision.GetComponent<Player>();
			// Forces the player back to the Normal state before any flags change; the animator
			// checks then call Play for Idle, or for Run when force move is on, only when that
			// state is already active on layer 0.
			if(collisionPlayer.fsm.State != Player.States.Normal)
			{
				collisionPlayer.fsm.ChangeState(Player.States.Normal);

				if(collisionPlayer.animator.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
				{
					collisionPlayer.animator.Play("Idle");
				}

				if(collisionPlayer.animator2.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
				{
					collisionPlayer.animator2.Play("Idle");
				}

				if(playerForceMove)
				{
					if(collisionPlayer.animator.GetCurrentAnimatorStateInfo(0).IsName("Run"))
					{
						collisionPlayer.animator.Play("Run");
					}

					if(collisionPlayer.animator2.GetCurrentAnimatorStateInfo(0).IsName("Run"))
					{
						collisionPlayer.animator2.Play("Run");
					}
				}
			}

			// With the start preset going to DialogueSystem, the direct settings are skipped; an
			// end-only setup applies them here and also sends the end preset.
			if(alterDialogueSystemStart == false)
			{
				SetPlayerProperties(collision);
			}

			if(alterDialogueSystemStart || alterDialogueSystemEnd)
			{
				SendToDialogueSystem(alterDialogueSystemStart, alterDialogueSystemEnd);
			}
		}
	}

	private void OnTriggerStay2D(Collider2D collision)
	{
		// Runs every physics step while overlapping, so once the timer expires the settings apply
		// without the player leaving and re-entering; the latches stop repeats when
		// canBeTriggeredAgain is off.
		if(collision.tag == "Player")
		{
			if(cutscene != null)
			{
				if(DialogueSystem.instance.number < cutscene.number && DialogueSystem.instance.scene < cutscene.scene)
				{
					return;
				}
			}

			if(alterDialogueSystemStart == false)
			{
				SetPlayerProperties(collision);
			}

			if(alterDialogueSystemStart || alterDialogueSystemEnd)
			{
				SendToDialogueSystem(alterDialogueSystemStart, alterDialogueSystemEnd);
			}
		}
	}

	private void SetPlayerProperties(Collider2D collision)
	{
		if(isTriggered)
		{
			return;
		}

		if(timer > 0f)
		{
			return;
		}

		if(GetComponent<Checkpoint>() != null && DialogueSystem.instance.isInCutscene == true)
		{
			return;
		}

		// Only the GameManager's player is captured; any other collider leaves player as it was,
		// which returns below if it was never set.
		if(collision.gameObject == GameManager.instance.player.gameObject)
		{
			player = GameManager.instance.player;
		}
		
		if(player == null)
		{
			return;
		}

		player.canAnimate = playerCanAnimate;
		player.canJump = playerCanJump;
		player.canMove = playerCanMove;
		player.isSlowWalk = playerCanWalk;
		player.canShoot = playerCanShoot;
		player.canShift = playerCanShift;

		player.canViPortal = playerCanViPortal;

		if(playerForceJump)
		{
			player.Speed.y = playerForceJumpValue;
		}

		if(playerForceMove)
		{
			player.Speed.x = playerForceMoveValue;

			if(playerForceMoveValue == 0f)
			{
				player.moveX = (int)playerForceMoveValue;
			}
		}

		if(setFacingDirection)
		{
			player.Facing = facingDir;
		}

		// MaxRun is written on every call that gets this far, either to 0 to pin horizontal speed
		// or back to originalMaxRun, so this zone overrides an earlier zone's cap.
		if(setSpeedXZero)
		{
			player.MaxRun = 0f;
		}
		else
		{
			player.MaxRun = originalMaxRun;
		}

		if (playerAccelValue >= 0f)
		{
			player.RunAccel = playerAccelValue;
		}

		if(animationPlay != string.Empty && player.gameObject.activeSelf == true)
		{
			// Skipping Play when the state is already current keeps repeated stay calls from
			// issuing Play for a clip that is already showing.
			if(player.animator.GetCurrentAnimatorStateInfo(0).IsName(animationPlay) == false)
			{
				player.animator.Play(animationPlay);
			}
		}

		if(canBeTriggeredAgain == false)
		{
			isTriggered = true;
		}
	}

	/// <summary>
	/// Copies the chosen presets into DialogueSystem fields rather than touching the player; when
	/// they are applied is decided by DialogueSystem.
	/// </summary>
	private void SendToDialogueSystem(bool sendStart, bool sendEnd)
	{
		if(isTriggered2)
		{
			return;
		}
		
		print("SendToDialogueSystem");

		if(sendStart)
		{
			//send player properties
			DialogueSystem.instance.playerCanAnimateStart = playerDisablerStart.playerCanAnimate;
			DialogueSystem.instance.playerCanMoveStart = playerDisablerStart.playerCanMove;
			DialogueSystem.instance.playerCanJumpStart = playerDisablerStart.playerCanJump;
			DialogueSystem.instance.playerCanWalkStart = playerDisablerStart.playerCanWalk;
			DialogueSystem.instance.playerCanShiftStart = playerDisablerStart.playerCanShift;
			DialogueSystem.instance.playerCanShootStart = playerDisablerStart.playerCanShoot;
			DialogueSystem.instance.playerForceMoveStart = playerDisablerStart.playerForceMove;
			DialogueSystem.instance.playerForceMoveValueStart = playerDisablerStart.playerForceMoveValue;
			DialogueSystem.instance.playerForceJumpStart = playerDisablerStart.playerForceJump;
			DialogueSystem.instance.playerForceJumpValueStart = playerDisablerStart.playerForceJumpValue;
			DialogueSystem.instance.playerAccelValueStart = playerDisablerStart.playerAccelValue;
			DialogueSystem.instance.animationPlayStart = playerDisablerStart.animationPlay;
			//player control overrides
			DialogueSystem.instance.moveToPointStart = playerDisablerStart.moveToPoint;
			DialogueSystem.instance.moveToPointStartTrigger = playerDisablerStart.moveToPointTrigger;
			DialogueSystem.instance.moveToPointSpeedStart = playerDisablerStart.moveToPointSpeed;
			DialogueSystem.instance.pointStart = playerDisablerStart.point;
		}

		if(sendEnd)
		{
			//send player properties
			DialogueSystem.instance.playerCanAnimateEnd = playerDisablerEnd.playerCanAnimate;
			DialogueSystem.instance.playerCanMoveEnd = playerDisablerEnd.playerCanMove;
			DialogueSystem.instance.playerCanJumpEnd = playerDisablerEnd.playerCanJump;
			DialogueSystem.instance.playerCanWalkEnd = playerDisablerEnd.playerCanWalk;
			DialogueSystem.instance.playerCanShiftEnd = playerDisablerEnd.playerCanShift;
			DialogueSystem.instance.playerCanShootEnd = playerDisablerEnd.playerCanShoot;
			DialogueSystem.instance.playerForceMoveEnd = playerDisablerEnd.playerForceMove;
			DialogueSystem.instance.playerForceMoveValueEnd = playerDisablerEnd.playerForceMoveValue;
			DialogueSystem.instance.playerForceJumpEnd = playerDisablerEnd.playerForceJump;
			DialogueSystem.instance.playerForceJumpValueEnd = playerDisablerEnd.playerForceJumpValue;
			DialogueSystem.instance.playerAccelValueEnd = playerDisablerEnd.playerAccelValue;
			DialogueSystem.instance.playerAccelValueEnd = playerDisablerEnd.playerAccelValue;
			DialogueSystem.instance.animationPlayEnd = playerDisablerEnd.animationPlay;
			//player control overrides
			DialogueSystem.instance.moveToPointEnd = playerDisablerEnd.moveToPoint;
			DialogueSystem.instance.moveToPointEndTrigger = playerDisablerEnd.moveToPointTrigger;
			DialogueSystem.instance.moveToPointSpeedEnd = playerDisablerEnd.moveToPointSpeed;
			DialogueSystem.instance.pointEnd = playerDisablerEnd.point;
		}

		if(canBeTriggeredAgain == false)
		{
			isTriggered2 = true;
		}
	}
}
