/*
 * Each frame, shows every object in one list and hides every object in the other when the named
 * button is pressed while unpaused. It also does this whenever the raw axis of the same name reads
 * exactly 1.
 */
using System.Collections.Generic;
using UnityEngine;

public class ButtonPrompt : MonoBehaviour
{
    [SerializeField]
    private string inputName;

    [SerializeField]
    private List<GameObject> enableOnButtonPressed;

    [SerializeField]
    private List<GameObject> disableOnButtonPressed;

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        // The axis test sits outside the pause check, so an axis held at full positive value fires
        // every frame, even while paused.
        if ((GameManager.RwGetButtonDown(inputName) && !GameManager.instance.isPaused) || GameManager.RwGetAxisRaw(inputName) == 1)
        {
            foreach (GameObject enableGm in enableOnButtonPressed)
            {
                enableGm.SetActive(true);
            }

            foreach (GameObject disableGm in disableOnButtonPressed)
            {
                disableGm.SetActive(false);
            }
        }
    }
}
