/*
 * Reapplies the inspector's sorting layer name and order to the attached SpriteRenderer each time
 * the object is enabled.
 */
using UnityEngine;

public class SetSpriteRendererProperties : MonoBehaviour
{
    [SerializeField]
    private string sortingLayer;

    [SerializeField]
    private int orderInLayer;

    void OnEnable()
    {
        GetComponent<SpriteRenderer>().sortingLayerName = sortingLayer;
        GetComponent<SpriteRenderer>().sortingOrder = orderInLayer;
    }
}
