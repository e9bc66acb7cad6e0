/*
 * Runs a one-time orb interaction. When the player enters the trigger, it loads a dialogue text
 * into the textbox, shows the input prompt, swaps the start music for the orb-room music and
 * disables the fade screen. Once that textbox is visible and the configured button is pressed
 * while not paused, Update hides the textbox and prompt, shows the last dialogue object,
 * re-enables the fade screen and raises TriggerAgeOrb. isTriggered keeps both paths from running
 * again.
 */
using UnityEngine;
using TMPro;

public class AgeOrbScene : MonoBehaviour
{
    [SerializeField]
    string level;
    [SerializeField]
    int scene;
    [SerializeField]
    int number;

    [SerializeField]
    GameObject textboxGameObject;

    [SerializeField]
    TextMeshProUGUI textbox;

    [Header("QTE")]
    [SerializeField]
    bool isTriggered = false;

    [SerializeField]
    string inputName;

    [SerializeField]
    GameObject promptImage;

    [SerializeField]
    GameObject LastDialogue;

    [SerializeField]
    GameObject startMusic;

    [SerializeField]
    GameObject orbRoomMusic;

    [SerializeField]
    FadeScreen fadeScreen;

    /// <summary>
    /// Static, so listeners attach to the type rather than to one orb; each instance raises it at
    /// most once.
    /// </summary>
    public static event AgeOrbAction TriggerAgeOrb;
    public delegate void AgeOrbAction();

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // The activeSelf check means the press only counts after OnTriggerEnter2D has shown the
        // textbox.
        if(GameManager.RwGetButtonDown(inputName) && !GameManager.instance.isPaused && !isTriggered && textboxGameObject.activeSelf)
        {
            textboxGameObject.SetActive(false);
            promptImage.SetActive(false);
            LastDialogue.SetActive(true);
            
            isTriggered = true;
            fadeScreen.enabled = true;

            // Invoking an event with no subscribers would throw, hence the null check.
            if(TriggerAgeOrb != null)
            {
                TriggerAgeOrb();
            }
        }
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        //If player triggers this script
       if(collision.gameObject == GameManager.instance.player.gameObject && !isTriggered)
        {
            //Activate dialogue
            ActivationText();
        }
    }

    void ActivationText()
    {
        // With level "L1", scene 2 and number 3, the path is
        // Dialogue/<language>/L1/Cutscene2/dialogue3; if no such asset exists, Load returns null
        // and reading text throws.
        textbox.text = Resources.Load<TextAsset>("Dialogue/" + DialogueSystem.instance.language + "/" + level+"/Cutscene"+scene.ToString()+"/dialogue"+number.ToString()).text;
        textboxGameObject.SetActive(true);

        promptImage.SetActive(true);

        startMusic.SetActive(false);
        orbRoomMusic.SetActive(true);
        fadeScreen.enabled = false;
    }
}
