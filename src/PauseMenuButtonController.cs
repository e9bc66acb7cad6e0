/*
 * Closes a pause-menu panel on Start or cancel by invoking a linked button and reopening the
 * previous panel. Each frame it also restores menu focus when the remembered selection has been
 * hidden, and keeps cursor visibility in line with this panel's setting.
 */
using FMOD.Studio;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems; 

public class PauseMenuButtonController : MonoBehaviour
{
    [SerializeField]
    private PauseMenuSystem pauseMenuSystem;

    [SerializeField]
    private GameObject prevPanel;

    [SerializeField]
    private GameObject firstSelected;

    [SerializeField]
    private Button triggeredButton;

    [SerializeField]
    private bool isCursorVisible;

    public bool isExitable = true;

    // Start is called before the first frame update
    void Awake()
    {
        // Falls back to the PauseMenuSystem on the parent when none is assigned.
        if (pauseMenuSystem == null)
        {
            pauseMenuSystem = transform.parent.GetComponent<PauseMenuSystem>();
        }
    }

    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // A non-exitable panel skips everything below, including the selection repair and the
        // cursor update.
        if (!isExitable)
        {
            return;
        }

        if (prevPanel != null)
        {
            if (GameManager.RwGetButtonDown("Start") || GameManager.RwGetButtonDown("UICancel"))
            {
                // Back only works while the game is paused (timeScale 0) or in the scene at build
                // index 0.
                if (Time.timeScale == 0 || UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex == 0)
                {
                    // The sound plays at the player's position, or at the origin where there is
                    // no player (the start screen).
                    FMODUnity.RuntimeManager.PlayOneShot(GameManager.instance.backButtonEventPath,
                    GameManager.instance.player != null ? GameManager.instance.player.transform.position : Vector3.zero);
                    // The button's listeners run first, and then the previous panel is shown. This
                    // panel is not deactivated here.
                    triggeredButton.onClick.Invoke();
                    prevPanel.SetActive(true);
                }
            }
        }

        if (pauseMenuSystem.lastSelected != null)
        {
            // The remembered selection counts as lost if it or its parent is inactive, and focus
            // then moves to firstSelected. A null lastSelected is left alone.
            if (!pauseMenuSystem.lastSelected.activeSelf || !pauseMenuSystem.lastSelected.transform.parent.gameObject.activeSelf)
            {
                pauseMenuSystem.lastSelected = firstSelected;
                EventSystem.current.SetSelectedGameObject(pauseMenuSystem.lastSelected);
            }
        }

        // Writes Cursor.visible only when it differs from isCursorVisible.
        if (Cursor.visible != isCursorVisible) Cursor.visible = isCursorVisible;
    }

    void OnEnable()
    {
        
    }
}
