/*
 * Pauses the game by saving and zeroing the time scale and showing a menu, either from the Start
 * button or when the application loses focus or is paused. Resuming restores the saved scale one
 * frame later. During a room transition a focus loss only sets a flag, and Update applies the
 * pause later. Update also restores a lost UI selection to the last valid item and lets Tab and
 * Shift+Tab move through the menu.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Rewired;
using UnityEngine.SceneManagement;

public class PauseMenuSystem : MonoBehaviour
{
    [SerializeField]
    public EventSystem eventSystem;

    [SerializeField]
    private GameObject menuPanel;

    [SerializeField]
    private GameObject backgroundGO;

    public GameObject lastSelected;

    [SerializeField]
    public float currTimeScale;
    [SerializeField]
    private GameObject pauseMenuCursor;

    [SerializeField]
    private bool isSetPause;

    [SerializeField]
    private bool wasOutOfFocus;

    private void Awake()
    {
        InitEventSystem();
    }

    public void InitEventSystem()
    {
        if (eventSystem == null)
        {
            eventSystem = GameObject.Find("EventSystem").GetComponent<EventSystem>();
        }
    }
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if (GameManager.instance.isExitingLevel)
            return;

        // Deferred pause from a focus loss during a room transition. The time scale is set to 1
        // first, so PauseGame saves 1 and a later resume returns to normal speed.
        if (isSetPause)
        {
            if (!GameManager.instance.isPaused)
            {
                isSetPause = false;
                Time.timeScale = 1;
                PauseGame();
            }
        }

        // The deferred pause above runs even when pausing is disabled; the button handling below
        // does not.
        if (GameManager.instance.canPause == false)
        {
            return;
        }


        if (GameManager.RwGetButtonDown("Start") || GameManager.RwGetButtonDown("UICancel"))
        {
            if (SceneManager.GetActiveScene().name != "Start Screen" && SceneManager.GetActiveScene().name != "RelicRewards2" && SceneManager.GetActiveScene().name != "Start Screen Demo")
            {

                // Start pauses when unpaused and resumes otherwise, while UICancel never pauses
                // and only closes an open menu.
                if (!GameManager.instance.isPaused && !GameManager.RwGetButtonDown("UICancel"))
                {
                    PauseGame();
                }
                else
                {
                    if (menuPanel.activeSelf)
                    {
                        ResumeGame();
                    }
                }
            }
        }

        if (GameManager.instance.isPaused)
        {
            // After a focus loss the time scale is forced to 0 on every paused frame until
            // ResumeGame() clears the flag.
            if (wasOutOfFocus)
            {
                Time.timeScale = 0;
            }
            if (pauseMenuCursor != null)
            {
                pauseMenuCursor.transform.position = ReInput.controllers.Mouse.screenPosition;
            }
        }

        if (EventSystem.current.currentSelectedGameObject == null)
        {
            // Re-selects the last item only if its parent is still active.
            if (lastSelected != null && (lastSelected.transform.parent.gameObject.activeSelf == true))
            {
                EventSystem.current.SetSelectedGameObject(lastSelected);
            }
        }
        else if (EventSystem.current.currentSelectedGameObject.transform.parent.gameObject.activeSelf == true)
        {
            lastSelected = EventSystem.current.currentSelectedGameObject;
        }

        if (Input.GetKeyDown(KeyCode.Tab))
        {
            Selectable nextSelectable;

            if(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
            {
                 // Shift+Tab moves up and Tab moves down, following the Selectable navigation.
                 nextSelectable = eventSystem.currentSelectedGameObject.GetComponent<Selectable>().FindSelectableOnUp();
            }

            else
            {
                 nextSelectable = eventSystem.currentSelectedGameObject.GetComponent<Selectable>().FindSelectableOnDown();
            }

            if (nextSelectable != null)
            {
                InputField inputfield = nextSelectable.GetComponent<InputField>();
                if (inputfield != null)
                    inputfield.OnPointerClick(new PointerEventData(eventSystem));  //if it's an input field, also set the text caret

                eventSystem.SetSelectedGameObject(nextSelectable.gameObject, new BaseEventData(eventSystem));
            }
        }

       
    }

    public void PauseGame()
    {
        // Keeps a second pause from overwriting currTimeScale with 0.
        if(GameManager.instance.isPaused)
        {
            return;
        }
        currTimeScale = Time.timeScale;
        Time.timeScale = 0.0f;
        menuPanel.SetActive(true);
        backgroundGO.SetActive(true);

        //Clear selected gameobject
        eventSystem.SetSelectedGameObject(null);

        //Set the new selected gameobject
        eventSystem.SetSelectedGameObject(eventSystem.firstSelectedGameObject);

        GameManager.instance.isPaused = true;
        if (pauseMenuCursor != null)
        {
            pauseMenuCursor.SetActive(GameManager.instance.isPaused);
        }
    }

    public void ResumeGame()
    {
        // Clearing the flag stops Update from zeroing the time scale again after the resume.
        wasOutOfFocus = false;
        ResumeGame(false);
    }

    public void ResumeGame(bool isResetTimeScale)
    {
        StartCoroutine(ResumeGameCoroutine(isResetTimeScale));
    }

    IEnumerator ResumeGameCoroutine(bool isResetTimeScale)
    {
        // The changes apply on the next frame; yield return null still resumes while the time
        // scale is 0.
        yield return null;  

        if (!isResetTimeScale)
        {
            Time.timeScale = currTimeScale;
        }
        else
        {
            Time.timeScale = 1.0f;
        }
        menuPanel.SetActive(false);
        backgroundGO.SetActive(false);
        if(pauseMenuCursor != null)
        {
            pauseMenuCursor.SetActive(false);
        }
        // isPaused stays true for 0.1 real seconds after the menu hides, so a Start press in that
        // window takes the resume branch, which does nothing while the panel is hidden.
        yield return new WaitForSecondsRealtime(0.1f);
        GameManager.instance.isPaused = false;
    }

    public void QuitToMainMenu()
    {
        // Set first so Update stops handling input. The time scale is set to 1 at once because the
        // resume coroutine acts only on the next frame.
        GameManager.instance.isExitingLevel = true;
        ResumeGame(true);
        Time.timeScale = 1.0f;

        GameManager.instance.LoadScene(0);
    }
    public void SkipCutscene() {
        DialogueSystem.instance.EndDialogue();
    }

    void OnApplicationFocus(bool focus)
    {
        if (!focus)
        {
            // Outside the listed scenes a focus loss pauses at once, or defers the pause through
            // isSetPause during a room transition; wasOutOfFocus is set in every scene.
            if (SceneManager.GetActiveScene().name != "Start Screen" && SceneManager.GetActiveScene().name != "RelicRewards2")
            {
                if (!GameManager.instance.isRoomTransition)
                {
                    PauseGame();
                }
                else
                {
                    isSetPause = true;
                }
            }

            wasOutOfFocus = true;

        }
    }

    void OnApplicationPause(bool pause)
    {
        // Same handling as OnApplicationFocus, for the application pause callback.
        if (pause)
        {
            if (SceneManager.GetActiveScene().name != "Start Screen" && SceneManager.GetActiveScene().name != "RelicRewards2")
            {
                if (!GameManager.instance.isRoomTransition)
                {
                    PauseGame();
                }
                else
                {
                    isSetPause = true;
                }
            }

            wasOutOfFocus = true;
        }
        
    }
}
