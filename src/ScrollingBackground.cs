/*
 * Scrolls its object vertically while isMoving is true, wrapping between two local y values; every
 * field is set by ScrollingBackgroundSystem and hidden from the inspector.
 */
using UnityEngine;

public class ScrollingBackground : MonoBehaviour
{
    [HideInInspector]
    public float scrollSpeed;

    [HideInInspector]
    public bool isMoving;

    [HideInInspector]
    public Vector2 topPosition;

    [HideInInspector]
    public Vector2 botPosition;

    [HideInInspector]
    public Vector2 direction;

    // Update is called once per frame
    void Update()
    {
        if (isMoving)
        {
            transform.localPosition = new Vector2(transform.localPosition.x, transform.localPosition.y + direction.y * scrollSpeed * Time.deltaTime);

            // Wraps to the opposite end: moving down past botPosition.y jumps to topPosition.y,
            // moving up past topPosition.y jumps to botPosition.y, and any overshoot is discarded.
            if (direction.y < 0)
            {
                if (transform.localPosition.y <= botPosition.y)
                {
                    transform.localPosition = new Vector2(transform.localPosition.x, topPosition.y);
                }
            }
            else
            {
                if (transform.localPosition.y >= topPosition.y)
                {
                    transform.localPosition = new Vector2(transform.localPosition.x, botPosition.y);
                }
            }
        }
    }
}
