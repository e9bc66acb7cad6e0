/*
 * Sets the toggle to isToggledOnReset on each enable and turns it off on disable.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleResetHandler : MonoBehaviour {

    [SerializeField]
    private bool isToggledOnReset;

    Toggle toggle;

    // Use this for initialization
    void Awake () {
        toggle = GetComponent<Toggle>();
	}
	
	void OnEnable () {
		if(isToggledOnReset)
        {
            // Sets it off first, so the next line always switches it from off to on.
            toggle.isOn = !isToggledOnReset;
        }
        toggle.isOn = isToggledOnReset;
	}

    void OnDisable()
    {
        toggle.isOn = false;
    }
}
