/*
 * Writes each configured flag's name and value to the progress data, then quick-saves with the
 * position of playerSavedPos. It runs on enable, when the player's own object enters the trigger,
 * or when SetFlag is called, depending on the toggles.
 */
using System.Collections.Generic;
using UnityEngine;

public class FlagAltering : MonoBehaviour
{
    [SerializeField] private List<Flag> flags;

    [SerializeField] private bool onGameObjectEnable;
    [SerializeField] private bool onTriggerEntered;
    [SerializeField] private Transform playerSavedPos;
    [SerializeField] private void OnEnable()
    {
        if (onGameObjectEnable)
        {
            SetFlag();
        }
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (onTriggerEntered)
        {
            if (collision.gameObject == GameManager.instance.player.gameObject)
            {
                SetFlag();
            }
        }
    }

    public void SetFlag()
    {
        foreach (var flag in flags)
        {
            GameManager.instance.progressDataSystem.SetFlag(flag.name, flag.value);
        }
        // One quick-save per call, after all flags are set; playerSavedPos must be assigned.
        GameManager.instance.progressDataSystem.QuickSaveData((Vector2)playerSavedPos.position, string.Empty);
    }
}
