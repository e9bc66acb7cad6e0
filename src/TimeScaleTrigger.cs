/*
 * Slows time as the first Player to enter this trigger approaches targetPos. On entry its position
 * is saved as originalPos. Each frame, progress is measured as 2D distance, X only or Y only, and
 * Time.timeScale is eased from 1 down toward timeScale.
 */
using UnityEngine;

public class TimeScaleTrigger : MonoBehaviour
{
    [SerializeField]
    [Range(0f, 1f)]
    private float currentTimeScale;

    [SerializeField]
    [Range(0f, 1f)]
    private float timeScale;

    [SerializeField]
    private Vector2 originalPos;

    [SerializeField]
    private Vector2 targetPos;

    [SerializeField]
    private Player player;

    [SerializeField]
    private bool isUsingXDist;

    [SerializeField]
    private bool isUsingYDist;

    [SerializeField]
    private float dist;

    [SerializeField]
    private float temp;

    void Start()
    {

    }

    void Update()
    {
        if (player != null)
        {
            if (isUsingXDist && isUsingYDist)
            {
                // dist = 1 - current distance / starting distance. It is 0 at the entry point, 1
                // at the target, and negative farther away than the start.
                dist = 1 - (Vector2.Distance(player.transform.position, targetPos) / Vector2.Distance(originalPos, targetPos));
            }
            else if (isUsingXDist)
            {
                dist = 1 - Mathf.Abs(player.transform.position.x - targetPos.x) / Mathf.Abs(originalPos.x - targetPos.x);
            }
            else if (isUsingYDist)
            {
                dist = 1 - Mathf.Abs(player.transform.position.y - targetPos.y) / Mathf.Abs(originalPos.y - targetPos.y);
            }

            // Snapping the last 10% to 1 makes the full slowdown apply slightly before the target
            // is reached.
            if (dist > 0.9f)
            {
                dist = 1;
            }

            // Example with timeScale 0.2: dist 0.5 gives 1 - 0.8 * 0.5 = 0.6, and dist 1 gives
            // 0.2. A negative dist gives above 1, which is capped at 1.
            temp = 1 - (1 - timeScale) * dist;

            if (temp >= 1)
            {
                temp = 1;
            }

            Time.timeScale = temp;
        }

        currentTimeScale = Time.timeScale;
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (!enabled)
        {
            return;
        }

        if (collision.GetComponent<Player>() != null && player == null)
        {
            player = collision.GetComponent<Player>();
            originalPos = player.transform.position;
        }
    }
}
