/*
 * Each time the panel opens, the skip-cutscene button is shown only when a dialogue system exists
 * and reports a dialogue scene, a running cutscene and a sentence past the first; otherwise it is
 * hidden.
 */
using UnityEngine;

public class MenuPanelScript : MonoBehaviour
{
    [SerializeField] private GameObject skipCutsceneBtn;
    
    void Start()
    {
        
    }
    
    void Update()
    {
        
    }

    private void OnEnable()
    {
        if (DialogueSystem.instance != null)
        {
            if (DialogueSystem.instance.isInDialogueScene == true && DialogueSystem.instance.isInCutscene == true 
                && DialogueSystem.instance.isFirstSentence == false)
            {
                skipCutsceneBtn.SetActive(true);
            }
            else
            {
                skipCutsceneBtn.SetActive(false);
            }
        }
        else
        {
            skipCutsceneBtn.SetActive(false);
        }
    }
}
