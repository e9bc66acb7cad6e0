/*
 * A trigger zone that lets the player shift into a launch mode and then fires them upward.
 * Entering caches the player and blocks shifting; while time is paused, Update allows shifting
 * again and copies this zone's allowed directions into the player once. Staying inside while shift
 * mode is on forces the LaunchMode state. Pressing Jump while holding straight up starts
 * LaunchPlayer, which applies the launch, plays the boss animation, restores every direction and
 * emits dust while the player rises.
 */
using System.Collections;
using UnityEngine;

public class RemnantBossShift : MonoBehaviour
{
    [SerializeField] private Player player;

    [SerializeField] private float launchForce;
    [SerializeField] private bool[] allowedShiftDirection;

    /// <summary>
    /// Filled with eight true values in Start, and written back into the player's allowed
    /// directions after each launch.
    /// </summary>
    [SerializeField] private bool[] prev_shiftDirection;

    [SerializeField] private bool isPlayerLaunched;

    [SerializeField] private Animator remnantBossAnim;

    [SerializeField] private bool isAllowedDirectionSet;

    private void Start()
    {
        prev_shiftDirection = new bool[8];

        for (int i = 0; i < 8; i++)
        {
            prev_shiftDirection[i] = true;
        }
    }

    private void Update()
    {
        if (player != null)
        {
            if (Time.timeScale == 0)
            {
                player.canShift = true;
            }

            // The flag limits the copy to once per pause; LaunchPlayer clears it so the next pause
            // copies again.
            if(Time.timeScale == 0 && !isAllowedDirectionSet)
            {
                for(int i = 0; i < allowedShiftDirection.Length; i++)
                {
                    player.playerShift.allowedDirection[i] = allowedShiftDirection[i];
                }

                isAllowedDirectionSet = true;
            }


            if (player.canShift && GameManager.RwGetButtonDown("Shift"))
            {
                player.playerShift.ActivateShiftMode();
            }


            // moveY == 1 with moveX == 0 means holding straight up with no horizontal input.
            if (player.moveY == 1 && player.moveX == 0 && GameManager.RwGetButtonDown("Jump") && player.fsm.State == Player.States.LaunchMode)
            {
                player.playerShift.ResetShiftMode();
                StartCoroutine(LaunchPlayer());
            }


            // Random.value < 0.85f emits on about 85% of frames, and the int Random.Range(1, 3)
            // gives 1 or 2 particles.
            if (isPlayerLaunched && player.Speed.y > 0 && Random.value < 0.85f)
            {
                if (GameManager.instance != null)
                {
                    GameManager.instance.Emit(player.DashDustParticle, Random.Range(1, 3), new Vector2(player.transform.position.x, player.transform.position.y) + new Vector2(0f, -5f), Vector2.one * 3);
                }
            }
        }



    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject == GameManager.instance.player.gameObject)
        {
            if (player == null)
            {
                player = GameManager.instance.player;
            }

            player.canShift = false;

        }
    }

    private void OnTriggerStay2D(Collider2D collision)
    {
        if (collision.gameObject == GameManager.instance.player.gameObject)
        {
            if (player != null)
            {
                if (player.playerShift.shiftMode)
                {
                    // This runs on every stay callback while shift mode is on, so the state is
                    // reapplied each time.
                    player.fsm.ChangeState(Player.States.LaunchMode, MonsterLove.StateMachine.StateTransition.Overwrite);

                }

                if (player.fsm.State == Player.States.LaunchMode)
                {
                    player.playerShift.DirectionSelector();
                }
            }
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.gameObject == GameManager.instance.player.gameObject && player != null)
        {
            player = null;
        }
    }

    IEnumerator LaunchPlayer()
    {
        // The launch is applied one frame after the Jump press, not in the same frame.
        yield return null;
        isPlayerLaunched = true;
        player.Speed.y = launchForce;

        remnantBossAnim.Play("DeAge");

        for(int i = 0; i < allowedShiftDirection.Length; i++)
        {
            player.playerShift.allowedDirection[i] = prev_shiftDirection[i];
        }

        isAllowedDirectionSet = false;

        // The local copy keeps the dust loop running after the field is cleared.
        Player launchedPlayer = player;
        player = null;

        // The loop ends once vertical speed is no longer positive, at the top of the rise.
        while (launchedPlayer != null && launchedPlayer.Speed.y > 0)
        {
            if (Random.value < 0.85f && GameManager.instance != null)
            {
                GameManager.instance.Emit(launchedPlayer.DashDustParticle, Random.Range(1, 3), new Vector2(launchedPlayer.transform.position.x, launchedPlayer.transform.position.y) + new Vector2(0f, -5f), Vector2.one * 3);
            }

            yield return null;
        }

        isPlayerLaunched = false;
    }


}
