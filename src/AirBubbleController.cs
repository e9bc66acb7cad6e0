/*
 * Runs one air bubble in a chain of bubbles shown for the player. StartTimer begins the Drain
 * animation and a countdown of bubbleDuration seconds. When the countdown ends while Drain is
 * playing, Update switches to Pop. PopNextBubble, reached from outside this class, tells the
 * player to pop and starts the next bubble's timer. While the game is in launch mode, the animator
 * speed is 0 and the timer does not count down, so the whole chain pauses.
 */
using Rewired;
using UnityEngine;

public class AirBubbleController : MonoBehaviour
{
    [SerializeField]
    private Player player;
    [SerializeField]
    private AirBubbleController nextAirBubble;
    [SerializeField]
    private float bubbleDuration;
    [SerializeField]
    private float timer;
    private SpriteRenderer sr;
    private Animator animator;

    void Awake()
    {
        animator = GetComponent<Animator>();
        sr = GetComponent<SpriteRenderer>();
        sr = null;
    }

    private void OnEnable()
    {
        animator.Play("Enter", -1, 0);

        if(sr != null)
        {
            if (sr.color != Color.white)
            {
                sr.color = Color.white;
            }
        }
    }

    private void OnDisable()
    {
        if (sr != null)
        {
            sr.sprite = null;
        }

        if (sr != null)
        {
            if (sr.color != Color.white)
            {
                sr.color = Color.white;
            }
        }
    }

    public void StartTimer()
    {
        // Restarts the countdown and replays Drain from its first frame, even if this bubble was
        // already running.
        timer = bubbleDuration;
        animator.Play("Drain", -1, 0);
    }


    void Update()
    {
        // The countdown and the Pop switch only run outside launch mode.
        if (!GameManager.instance.playerIsInLaunchMode)
        {
            if (timer > 0)
            {
                timer -= Time.deltaTime;
            }
            else if (!animator.GetCurrentAnimatorStateInfo(0).IsName("Pop"))
            {
                if (animator.GetCurrentAnimatorStateInfo(0).IsName("Drain"))
                {
                    animator.Play("Pop");
                }
            }

            // Copies the player's horizontal scale so the bubble flips with the player's facing.
            transform.localScale = new Vector2(player.transform.localScale.x, transform.localScale.y);

            if (animator.speed != 1)
            {
                animator.speed = 1;
            }
        }
        else
        {
            animator.speed = 0;
        }
    }

    public void PopNextBubble()
    {
        player.PopAirBubbles();

        // The last bubble in the chain has no next bubble. Only a console message is printed.
        if(nextAirBubble != null)
        {
            nextAirBubble.StartTimer();
        }
        else
        {
            print("LAST AIR BUBBLE POPPED");
        }
    }
}
