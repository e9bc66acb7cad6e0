/*
 * Moves up and down a list of toggles with wrap-around. It only turns on toggles that are
 * interactable. InitToggles must run before any OnMove, because OnMove indexes the list it builds.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class OverworldSelectComponent : MonoBehaviour, IMoveHandler, ISelectHandler
{
    /// <summary>
    /// Static, so every instance shares one reference, found by the object name "Overworld Canvas"
    /// only while it is still null.
    /// </summary>
    private static OverworldLevelSelectScript overworldLevelSelectScript;

    private List<Toggle> toggles;
    private int current;

    // Start is called before the first frame update
    void Start()
    {
        if (overworldLevelSelectScript == null)
        {
            overworldLevelSelectScript = GameObject.Find("Overworld Canvas").GetComponent<OverworldLevelSelectScript>();
        }
    }

    public void InitToggles(GameObject toggleableRoot)
    {
        toggles = new List<Toggle>();
        // Adds one entry per direct child. A child without a Toggle adds null.
        foreach (Transform child in toggleableRoot.transform)
        {
            toggles.Add(child.gameObject.GetComponent<Toggle>());
        }
    }
    // Update is called once per frame
    void Update()
    {
    }

    /// <summary>
    /// With 3 toggles and current 2, Down wraps next to 0. A non-interactable target leaves current
    /// unchanged, so a move never skips past a locked toggle.
    /// </summary>
    public void OnMove(AxisEventData eventData)
    {
        int next = current;
        if (eventData.moveDir == MoveDirection.Down)
        {
            if (++next >= toggles.Count)
            {
                next = 0;
            }
            if(toggles[next].IsInteractable())
            {
                toggles[next].isOn = true;
                current = next;
            }
        }
        else if (eventData.moveDir == MoveDirection.Up)
        {
            if (--next < 0)
            {
                next = toggles.Count - 1;
            }
            if (toggles[next].IsInteractable())
            {
                toggles[next].isOn = true;
                current = next;
            }
        }
    }

    public void OnSelect(BaseEventData eventData)
    {
        // Resets the position to 0 whichever toggle received the selection.
        current = 0;
        this.GetComponent<Toggle>().isOn = true;
    }
}
