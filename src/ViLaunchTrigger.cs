/*
 * Lets the player pick up vi and toss it. While the player stands in this trigger in Normal or
 * Ducking, a prompt shows if vi is grounded, neither is wall running, vi is not dashing and the
 * player is not riding. Pressing Interact locks the player's controls, snaps it onto vi and enters
 * spinning. While spinning, horizontal input shows a direction arrow and Jump launches vi that way
 * by setting moveX and isViLaunched and forcing Dash. Interact or vi leaving the ground cancels
 * instead. The prompt hides after a 0.1 s coroutine, and player respawn clears the spin and launch
 * state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ViLaunchTrigger : MonoBehaviour
{
    [SerializeField]
    private Player vi;

    [SerializeField]
    private GameObject prompt;
    
    [SerializeField]
    private bool playerIsInRange;
    
    /// <summary>
    /// Non-null while a delayed prompt hide is pending.
    /// </summary>
    [SerializeField]
    private IEnumerator promptIEnum;

    [SerializeField]
    private GameObject arrowLeft;
    
    [SerializeField]
    private GameObject arrowRight;

    /// <summary>
    /// Chooses which of Update's two branches runs, pickup or aiming.
    /// </summary>
    [SerializeField]
    private bool isSpinning;
    
    /// <summary>
    /// When true, Jump launches even with no horizontal input, giving moveX 0. It is cleared after
    /// one launch.
    /// </summary>
    [SerializeField]
    private bool isUsingMouse;

    private void Awake()
    {
        // Forced to a trigger so the OnTrigger callbacks fire rather than physical collisions.
        GetComponent<Collider2D>().isTrigger = true;

        if (vi == null)
        {
            vi = GameManager.instance.vi;
        }
    }

    protected void OnEnable()
    {
        if (gameObject.activeSelf)
            StartCoroutine(AddListener());
    }

    protected void OnDisable()
    {
        GameManager.instance.OnPlayerRespawnEvents.RemoveListener(ResetProperties);
        // Clears the player's prompt flag so it does not stay set after this trigger is gone.
        GameManager.instance.player.isSpinningPrompt = false;
    }

    protected IEnumerator AddListener()
    {
        yield return null;
        GameManager.instance.OnPlayerRespawnEvents.AddListener(ResetProperties);
    }

    protected IEnumerator RemoveListener()
    {
        yield return null;
        GameManager.instance.OnPlayerRespawnEvents.RemoveListener(ResetProperties);
    }


    private void ResetProperties()
    {
        vi.isViLaunched = false;
        isSpinning = false;
        prompt.SetActive(false);
    }

    private void Update()
    {
        // While time is frozen, nothing here updates: not the prompt flag, the arrows or any
        // input.
        if (GameManager.instance.isTimeFrozen)
        {
            return;
        }

        GameManager.instance.player.isSpinningPrompt = prompt.activeSelf;

        // A negative X scale mirrors the trigger and its arrows to match vi's facing.
        if (vi.Facing == Facings.Left)
        {
            transform.localScale = new Vector2(-1, 1);
        }
        else
        {
            transform.localScale = new Vector2(1, 1);
        }

        if (!isSpinning)
        {
            // Repeats OnTriggerStay2D's conditions, plus playerIsInRange, which Prompt sets.
            if (playerIsInRange && !GameManager.instance.player.isDead && (GameManager.instance.player.fsm.State == Player.States.Normal || GameManager.instance.player.fsm.State == Player.States.Ducking) && vi.fsm.State != Player.States.Dash && GameManager.instance.player.fsm.State != Player.States.Riding && GameManager.instance.player.fsm.State != Player.States.WallRun && vi.fsm.State != Player.States.WallRun && vi.onGround)
            {
                if (GameManager.RwGetButtonDown("Interact"))
                {
                    isSpinning = true;
                    GameManager.instance.player.canMove = false;
                    GameManager.instance.player.canShoot = false;
                    GameManager.instance.player.canJump = false;
                    GameManager.instance.player.canShift = false;
                    GameManager.instance.player.isSpinning = true;
                    GameManager.instance.player.Speed.x = 0;
                    // The player is moved onto vi with zero horizontal speed. vi is turned right,
                    // so the next frame unflips the trigger.
                    GameManager.instance.player.transform.position = vi.transform.position;
                    vi.Facing = Facings.Right;
                    // "Spin" is played on animator layers 0 and 1.
                    GameManager.instance.player.animator.Play("Spin", 0);
                    GameManager.instance.player.animator.Play("Spin", 1);
                    vi.animator.Play("Spin");
                    // Schedules hiding the prompt and clears playerIsInRange.
                    Prompt(false);
                }
            }
            else
            {
                // When pickup is not possible, both aim arrows are hidden.
                if (arrowRight.activeSelf)
                {
                    arrowRight.SetActive(false);
                }

                if (arrowLeft.activeSelf)
                {
                    arrowLeft.SetActive(false);
                }
            }
        }
        else
        {
            // Cancels the spin and unlocks the player. The aiming code below still runs this
            // frame, so a Jump press with a direction held can still launch.
            if (GameManager.RwGetButtonDown("Interact") || !vi.onGround)
            {
                vi.isViLaunched = false;
                isSpinning = false;
                GameManager.instance.player.canShoot = true;
                GameManager.instance.player.canMove = true;
                GameManager.instance.player.canJump = true;
                GameManager.instance.player.canShift = true;
                GameManager.instance.player.isSpinning = false;

                GameManager.instance.player.animator.Play("Idle");
                vi.animator.Play("IdleSitBreakLeg");
            }
            
            // Rounding turns the raw axis into -1, 0 or 1; for example 0.6 gives 1 and -0.4 gives
            // 0.
            int horizontal = Mathf.RoundToInt(GameManager.RwGetAxisRaw("Horizontal"));

            if (horizontal > 0)
            {
                if (!arrowRight.activeSelf)
                {
                    arrowRight.SetActive(true);
                }

                if (arrowLeft.activeSelf)
                {
                    arrowLeft.SetActive(false);
                }
            }
            else if (horizontal < 0)
            {
                if (!arrowLeft.activeSelf)
                {
                    arrowLeft.SetActive(true);
                }

                if (arrowRight.activeSelf)
                {
                    arrowRight.SetActive(false);
                }
            }
            else
            {
                if (arrowRight.activeSelf)
                {
                    arrowRight.SetActive(false);
                }

                if (arrowLeft.activeSelf)
                {
                    arrowLeft.SetActive(false);
                }
            }

            // Holding a direction keeps the player's horizontal speed at zero, so it stays on vi
            // while aiming.
            if (horizontal != 0 || isUsingMouse)
            {
                GameManager.instance.player.Speed.x = 0;
                if (GameManager.RwGetButtonDown("Jump"))
                {
                    isUsingMouse = false;
                    if (arrowRight.activeSelf)
                    {
                        arrowRight.SetActive(false);
                    }

                    if (arrowLeft.activeSelf)
                    {
                        arrowLeft.SetActive(false);
                    }
                    // moveX takes the sign of the held direction. The Overwrite transition forces
                    // vi into Dash regardless of its current state.
                    vi.moveX = horizontal;
                    vi.isViLaunched = true;
                    isSpinning = false;
                    GameManager.instance.player.isSpinning = false;

                    GameManager.instance.player.canShoot = true;
                    GameManager.instance.player.canMove = true;
                    GameManager.instance.player.canJump = true;
                    GameManager.instance.player.hasTossed = true;
                    GameManager.instance.player.canShift = true;

                    GameManager.instance.player.animator.Play("Toss");
                    vi.animator.Play("Tossed");
                    vi.fsm.ChangeState(Player.States.Dash, MonsterLove.StateMachine.StateTransition.Overwrite);
                }
            }
        }
    }

    private void OnTriggerStay2D(Collider2D collision)
    {
        // When disabled or frozen, a pending hide is left alone; otherwise a visible prompt is
        // scheduled to hide.
        if (!gameObject.activeSelf || GameManager.instance.isTimeFrozen)
        {
            if (promptIEnum != null)
            {
                return;
            }

            if (prompt.activeSelf)
            {
                Prompt(false);
            }
            return;
        }

        if (isSpinning)
        {
            return;
        }

        if (collision.gameObject == GameManager.instance.player.gameObject)
        {
            // && binds tighter than ||, so this returns when the player is dead or in any state
            // other than Normal or Ducking.
            if (GameManager.instance.player.isDead ||  GameManager.instance.player.fsm.State != Player.States.Normal && GameManager.instance.player.fsm.State != Player.States.Ducking)
            {
                return;
            }

            if (vi.fsm.State != Player.States.Dash && GameManager.instance.player.fsm.State != Player.States.Riding && GameManager.instance.player.fsm.State != Player.States.WallRun && vi.fsm.State != Player.States.WallRun && vi.onGround)
            {
                Prompt(true);
            }
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if (!gameObject.activeSelf || GameManager.instance.isTimeFrozen)
        {
            return;
        }

        if (collision.gameObject == GameManager.instance.player.gameObject)
        {
            Prompt(false);
        }
    }

    /// <summary>
    /// Prompt(true) stops a pending hide and shows the prompt at once. Prompt(false) only starts
    /// the delayed hide if the prompt is visible. Either way it updates playerIsInRange, unless
    /// prompt is null.
    /// </summary>
    public void Prompt(bool val)
    {
        if (prompt != null)
        {   
            playerIsInRange = val;
            
            if (val)
            {
                if (promptIEnum != null)
                {
                    StopCoroutine(promptIEnum);
                }
                
                prompt.SetActive(true);
                return; 
            }

            if (prompt.activeSelf)
            {
                promptIEnum = DisableButtonPrompt();
                StartCoroutine(promptIEnum);
            }
        }
    }

    /// <summary>
    /// Waits 0.1 s of scaled time, hides the prompt if it is still visible, and marks no hide
    /// pending.
    /// </summary>
    private IEnumerator DisableButtonPrompt()
    {
        yield return new WaitForSeconds(0.1f);
        if (prompt.activeSelf)
        {
            prompt.SetActive(false);
        }

        promptIEnum = null;
    }
}
