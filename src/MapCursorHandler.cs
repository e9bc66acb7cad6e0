/*
 * Holds a serialized cursor object; enabling and disabling do nothing.
 */
using UnityEngine;

public class MapCursorHandler : MonoBehaviour
{

    [SerializeField]
    private GameObject regularCursor;

    private void OnEnable()
    {
    }

    private void OnDisable()
    {
    }
}
