/*
 * Selects this object in the current event system one frame after each enable, so it takes focus
 * whenever its menu opens.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(Selectable))]
public class DefaultSelected : MonoBehaviour
{
    private void OnEnable()
    {
        StartCoroutine(Select());
    }

    private IEnumerator Select()
    {
        // Wait a frame, then select the game object
        yield return null;
        EventSystem.current.SetSelectedGameObject(gameObject);
    }
}
