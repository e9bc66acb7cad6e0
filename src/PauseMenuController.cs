/*
 * A pause-menu panel that hides itself and reopens the previous panel on Start or cancel. It plays
 * the back sound at the player, or at the origin when there is none. Each frame it also makes sure
 * something in the menu keeps focus, and it sets cursor visibility.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PauseMenuController : MonoBehaviour
{
    [SerializeField]
    private PauseMenuSystem pauseMenuSystem;

    [SerializeField]
    private GameObject prevPanel;

    [SerializeField]
    private GameObject firstSelected;

    [SerializeField]
    private bool isCursorVisible;

    public bool isExitable = true;

    // Start is called before the first frame update
    void Awake()
    {
        // Uses the parent's PauseMenuSystem when none is assigned in the Inspector.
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
        if (!isExitable)
        {
            return;
        }

        if (prevPanel != null)
        {
            if (GameManager.RwGetButtonDown("Start") || GameManager.RwGetButtonDown("UICancel"))
            {
                // Acts only while timeScale is 0 or the active scene is build index 0.
                if (Time.timeScale == 0 || UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex == 0)
                {
                    FMODUnity.RuntimeManager.PlayOneShot(GameManager.instance.backButtonEventPath,
                    GameManager.instance.player != null ? GameManager.instance.player.transform.position : Vector3.zero);
                    // Hides this panel before showing prevPanel.
                    gameObject.SetActive(false);
                    prevPanel.SetActive(true);
                }
            }
        }

        if (pauseMenuSystem.lastSelected != null)
        {
            // Focus returns to firstSelected when the remembered object or its parent has been
            // deactivated.
            if (!pauseMenuSystem.lastSelected.activeSelf || !pauseMenuSystem.lastSelected.transform.parent.gameObject.activeSelf)
            {
                pauseMenuSystem.lastSelected = firstSelected;
                EventSystem.current.SetSelectedGameObject(pauseMenuSystem.lastSelected);
            }
        }
        else
        {
            // With nothing remembered, firstSelected is selected. This keeps focus in the menu
            // from the first frame it is shown.
            pauseMenuSystem.lastSelected = firstSelected;
            EventSystem.current.SetSelectedGameObject(pauseMenuSystem.lastSelected);
        }

        if (Cursor.visible != isCursorVisible) Cursor.visible = isCursorVisible;
    }

    void OnEnable()
    {
        
    }
}
