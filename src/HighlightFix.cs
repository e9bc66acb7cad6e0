/*
 * Ties selection to the mouse. Hovering selects this element unless a selection change is already
 * under way, and leaving deselects it. On deselect the Selectable gets a pointer exit, so its
 * hover highlight clears.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(Selectable))]
public class HighlightFix : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IDeselectHandler
{
    public void OnPointerEnter(PointerEventData eventData)
    {
        if (EventSystem.current.alreadySelecting != true)
        {
            EventSystem.current.SetSelectedGameObject(gameObject);
        }
    }

    public void OnDeselect(BaseEventData eventData)
    {
        GetComponent<Selectable>().OnPointerExit(null);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        EventSystem.current.SetSelectedGameObject(null);
    }
}
