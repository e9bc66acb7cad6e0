/*
 * Collects this object's children as buttons on wake, and on every enable reactivates any of them
 * that were hidden, so all collected buttons show again when the menu reopens.
 */
using System.Collections.Generic;
using UnityEngine;

public class OverworldButtonHandler : MonoBehaviour
{
    [SerializeField] private List<GameObject> buttons;
    
    private void Awake()
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            buttons.Add(transform.GetChild(i).gameObject);
        }
    }

    private void OnEnable()
    {
        foreach (GameObject g in buttons)
        {
            if (g.activeSelf == false)
            {
                g.SetActive(true);
            }
        }
    }
}
