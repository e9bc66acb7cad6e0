/*
 * Shows promptGO while the player is inside this trigger and checkedGO's own active flag equals
 * checkedGORef. Pressing the named input while inside hides the prompt, disables this component
 * and enables scriptsToEnable. isPlayerInside is written by the trigger callbacks and read in
 * Update.
 */
using NaughtyAttributes;
using Rewired;
using UnityEngine;

public class PostGOPrompt : MonoBehaviour
{
  [SerializeField] private bool isPlayerInside;
  [SerializeField] private string inputName;

  [SerializeField] private bool checkedGORef;
  [SerializeField] private GameObject checkedGO;
  [SerializeField] private GameObject promptGO;
  [SerializeField] private MonoBehaviour[] scriptsToEnable;

  // Start is called before the first frame update
  private void Start()
  {

  }

  // Update is called once per frame
  private void Update()
  {
    if (GameManager.RwGetButtonDown(inputName)
                    && !GameManager.instance.isPaused)
    {
      if (isPlayerInside)
      {
        enabled = false;
        // Leaving the trigger clears isPlayerInside but leaves promptGO active, so only this press
        // hides it.
        promptGO.SetActive(false);

        foreach (var script in scriptsToEnable)
        {
          script.enabled = true;
        }
      }
    }
  }

  private void OnTriggerStay2D(Collider2D collision)
  {
    if (collision.gameObject == GameManager.instance.player.gameObject
                 && enabled && checkedGO.activeSelf == checkedGORef)
    {
      isPlayerInside = true;
      promptGO.SetActive(true);
    }
  }

  private void OnTriggerExit2D(Collider2D collision)
  {
    if (collision.gameObject == GameManager.instance.player.gameObject
               && enabled)
    {
      isPlayerInside = false;
    }
  }
}
