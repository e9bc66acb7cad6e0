/*
 * When a controller is in use, selects this UI element each frame in which the shared overworld
 * cursor's box overlaps it. Awake caches the element's RectTransform and takes the event system
 * from the pause menu system, creating it first if needed. The overlap test builds both boxes from
 * local positions, with the cursor box's offset and size taken from the game manager.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CursorOverlapChecker : MonoBehaviour
{
    private EventSystem eventSystem;
    public RectTransform rectTransform;
    public Rect rect;
    public Rect otherRect;
    [SerializeField] private bool isOverlapping;

    private void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        rect = GetWorldRect(rectTransform);
        
        // The pause menu system may not have built its event system when this Awake runs;
        // initialising it here keeps the cached reference from being null.
        if (GameManager.instance.pauseMenuSystem.eventSystem == null)
        {
            GameManager.instance.pauseMenuSystem.InitEventSystem();
        }
        
        eventSystem = GameManager.instance.pauseMenuSystem.eventSystem;
    }

    private void Start()
    {

    }

    private void Update()
    {
        // Nothing is tested or selected unless the game manager reports controller input.
        if (!GameManager.instance.isUsingController) return;
        
        isOverlapping = CheckForOverlap(rectTransform, GameManager.instance.overworldCursor);

        if (CheckForOverlap(rectTransform, GameManager.instance.overworldCursor) == true)
        {
            // Clearing another selected object first makes it receive its deselect before this one
            // is selected.
            if (EventSystem.current.currentSelectedGameObject != gameObject)
            {
                EventSystem.current.SetSelectedGameObject(null);
            }

            eventSystem.SetSelectedGameObject(gameObject, new BaseEventData(eventSystem));
        }
    }
    
    /// <summary>
    /// Uses Rect.Overlaps on boxes whose corner is the local position; the cursor's own rect size
    /// is ignored. For example, a 100x40 element at (0,0) and a 20x20 cursor box at (90,30)
    /// overlap, because 0–100 meets 90–110 and 0–40 meets 30–50.
    /// </summary>
    private bool CheckForOverlap(RectTransform rectTrans1, RectTransform rectTrans2)
    {
        Rect rect1 = new Rect(rectTrans1.localPosition.x, rectTrans1.localPosition.y, rectTrans1.rect.width, rectTrans1.rect.height);
        Rect rect2 = new Rect(rectTrans2.localPosition.x + GameManager.instance.overworldCursorOffset.x, rectTrans2.localPosition.y + GameManager.instance.overworldCursorOffset.y, GameManager.instance.overworldCursorSize.x,GameManager.instance.overworldCursorSize.y);
        return rect1.Overlaps(rect2);
    }
    
    /// <summary>
    /// Pairs the bottom-left world corner, the first one GetWorldCorners fills, with the rect's
    /// unscaled local size.
    /// </summary>
    private Rect GetWorldRect(RectTransform rt)
    {
        Vector3[] corners = new Vector3[4];
        rt.GetWorldCorners(corners);
        
        Vector3 bottomLeftCorner = corners[0];
        Vector2 size = new Vector2(rt.rect.size.x, rt.rect.size.y);
        
        return new Rect(bottomLeftCorner, size);
    }
    
    /// <summary>
    /// Same as GetWorldRect but a quarter of the width and height, e.g. a 64x64 rect gives a 16x16
    /// box.
    /// </summary>
    private Rect GetWorldRectCursor(RectTransform rt)
    {
        Vector3[] corners = new Vector3[4];
        rt.GetWorldCorners(corners);
        
        Vector3 bottomLeftCorner = corners[0];
        Vector2 size = new Vector2(rt.rect.size.x / 4, rt.rect.size.y / 4);
        
        return new Rect(bottomLeftCorner, size);
    }
    
    public void Print()
    {
        print("TEST");
    }
    
    public void Print2()
    {
        print("TEST2");
    }
}
