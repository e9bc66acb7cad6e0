/*
 * Runs a kiosk-style showcase mode. Awake swaps the normal UI for the showcase UI. Update counts
 * an idle timer down in every scene except build index 0 and restarts the game when it runs out.
 * Any input refills the idle timer. Key 9 resets the time-up timer and hides its warning, and key
 * 0 forces a restart. RestartGame clears save data, resumes from the pause menu at normal speed
 * and loads scene 0.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;

public class ShowcaseScript : MonoBehaviour
{
    [SerializeField] private GameObject[] showcaseUI;
    [SerializeField] private GameObject[] normalUI;

    [SerializeField] private float showcaseIdle_timer;
    [SerializeField] private float showcaseIdleDuration = 60;

    [SerializeField] private float showcaseTimeUp_timer;
    [SerializeField] private float showcaseTimeUpContinueDuration = 420;
    [SerializeField] private float showcaseTimeUpDuration = 60;

    [SerializeField] private TextMeshProUGUI showcaseTimerText;
    [SerializeField] private GameObject showcaseTimeUpWarning;

    private void Awake()
    {
        // The idle countdown starts full, 60 seconds by default.
        showcaseIdle_timer = showcaseIdleDuration;
        // Awake also runs on a disabled component, so this check leaves the normal UI in place
        // unless showcase mode is switched on.
        if(this.enabled)
        {
            foreach (GameObject go in showcaseUI)
            {
                go.SetActive(true);
            }

            foreach (GameObject go in normalUI)
            {
                go.SetActive(false);
            }
        }
    }
    
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {

        // Build index 0 is exempt, so no idle restart happens on the first scene.
        if (SceneManager.GetActiveScene().buildIndex != 0)
        {
            if (showcaseIdle_timer > 0)
            {
                showcaseIdle_timer -= Time.deltaTime;
            }
            else
            {
                // RestartGame refills the idle timer, so an expiry triggers one restart rather
                // than one per frame.
                RestartGame();
            }


            if (Input.GetKeyDown(KeyCode.Alpha9))
            {
                showcaseTimeUp_timer = showcaseTimeUpContinueDuration;
                showcaseTimeUpWarning.SetActive(false);
                Time.timeScale = 1;
            }
        }
        else
        {
            // On scene 0 the time-up timer is held at showcaseTimeUpDuration, the warning is
            // hidden and time runs at normal speed.
            showcaseTimeUp_timer = showcaseTimeUpDuration;
            showcaseTimeUpWarning.SetActive(false);
            Time.timeScale = 1;
        }

        // Checked after the countdown, so input on the frame the timer reaches zero still refills
        // it, but only after this frame's check.
        if(GameManager.RwGetAnyButton() || Input.anyKeyDown)
        {
            showcaseIdle_timer = showcaseIdleDuration;
        }

        if (Input.GetKeyDown(KeyCode.Alpha0))
        {
            RestartGame();
        }
    }

    public void RestartGame()
    {
        showcaseTimeUp_timer = showcaseTimeUpContinueDuration;
        showcaseTimeUpWarning.SetActive(false);
        Time.timeScale = 1;
        showcaseIdle_timer = showcaseIdleDuration;
        // A fresh SaveData replaces the current progress, so the next visitor starts from nothing.
        GameManager.instance.progressDataSystem.saveData = new SaveData();
        GameManager.instance.pauseMenuSystem.currTimeScale = 1;
        GameManager.instance.pauseMenuSystem.ResumeGame();
        GameManager.instance.LoadScene(0);
    }
}
