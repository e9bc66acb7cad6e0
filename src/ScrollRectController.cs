/*
 * Scrolls a vertical ScrollRect so the selected child Toggle stays in view, mapping that toggle's
 * index to a normalized position and easing toward it each frame.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(ScrollRect))]
public class ScrollRectController : MonoBehaviour {

    [SerializeField]
    private float lerpTime;

    [SerializeField]
    private ScrollRect scrollRect;

    [SerializeField]
    private Toggle[] toggles;

    [SerializeField]
    private int index;

    [SerializeField]
    private float verticalPos;

    public void Start () {
        scrollRect = GetComponent<ScrollRect>();
        toggles = GetComponentsInChildren<Toggle>();
        for (int i = 0; i < toggles.Length; i++)
        {
            if (toggles[i].gameObject == EventSystem.current.currentSelectedGameObject)
            {
                index = i;
            }
        }
        // The first toggle maps to 1 (top) and the last to 0: with 5 toggles, index 2 gives 1 −
        // 2/4 = 0.5.
        verticalPos = 1 - ( (float)index / ((float)toggles.Length - 1) );
    }
	
	// Update is called once per frame
	public void Update () {
        for (int i = 0; i < toggles.Length; i++)
        {
            if (toggles[i].gameObject == EventSystem.current.currentSelectedGameObject)
            {
                index = i;
            }
        }
        verticalPos = 1 - ((float)index / ((float)toggles.Length - 1));

        // Unscaled time keeps the easing running at a time scale of 0; when no toggle is selected,
        // index keeps its last value.
        scrollRect.verticalNormalizedPosition = Mathf.Lerp(scrollRect.verticalNormalizedPosition, verticalPos, Time.unscaledDeltaTime / lerpTime);
	}
}
