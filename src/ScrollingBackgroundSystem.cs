/*
 * Pushes one shared direction, speed and wrap range to a set of ScrollingBackground layers and
 * starts or stops them together, optionally starting on enable and always stopping on disable.
 */
using UnityEngine;

public class ScrollingBackgroundSystem : MonoBehaviour
{
    [SerializeField]
    private ScrollingBackground[] scrollingBackgrounds;

    [SerializeField]
    private float scrollSpeed;

    [SerializeField]
    private bool onEnable;

    [SerializeField]
    private Vector2 topPosition;

    [SerializeField]
    private Vector2 botPosition;

    [SerializeField]
    private Vector2 direction;

    void Start()
    {

    }

    void OnEnable()
    {
        if (onEnable)
        {
            StartScrollingBackground();
        }
    }

    void OnDisable()
    {
        StopScrollingBackground();
    }

    public void StartScrollingBackground()
    {
        // Settings are copied on every start, so values changed in between take effect on the next
        // call; isMoving is set last, after each layer has its values.
        foreach (var scrollingBackground in scrollingBackgrounds)
        {
            scrollingBackground.direction = direction;
            scrollingBackground.topPosition = topPosition;
            scrollingBackground.botPosition = botPosition;
            scrollingBackground.scrollSpeed = scrollSpeed;
            scrollingBackground.isMoving = true;
        }
    }

    public void StopScrollingBackground()
    {
        foreach (var scrollingBackground in scrollingBackgrounds)
        {
            scrollingBackground.isMoving = false;
        }
    }
}
