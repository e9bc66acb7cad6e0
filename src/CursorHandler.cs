using UnityEngine;
using UnityEngine.UI;

public class CursorHandler : MonoBehaviour
{
    Animator animator;

    [SerializeField]
    bool isCursorVisible;

    [SerializeField]
    int currentCursorState;

    [SerializeField]
    Image cursorImage;
    [SerializeField]
    bool isInMainMenu;

    void Awake()
    {
        //Toggle Cursor Visibility
        if (Cursor.visible != isCursorVisible) Cursor.visible = isCursorVisible;

        // Overrides any Image assigned in the inspector.
        cursorImage = GetComponent<Image>();

        // The animator is optional. Without one, the click animation is skipped.
        if (GetComponent<Animator>() != null) animator = GetComponent<Animator>();
    }
    
    // Start is called before the first frame update
    void Start()
    {
       
    }

    void OnLevelWasLoaded(int level)
    {
        // Build index 0 is treated as the main menu.
        isInMainMenu = level == 0;
    }

    // Update is called once per frame
    void Update()
    {
        //Failsafe
        if (cursorImage == null)
        {
            return;
        }

        //Visibility script based on current game state

        //Default to hidden except for Main Menu
        if (isInMainMenu)
        {
            if (!cursorImage.enabled)
            {
                cursorImage.enabled = true;
            }
        }
        else
        {
            //Player shooter is where player states live, if they have it, then cursor is enabled.
            //Otherwise it is visible, such as if player is dead.
            if (GameManager.instance.player != null)
            {
                // Follows the shooter's active state, so the cursor hides whenever the shooter is
                // disabled.
                if (cursorImage.enabled != GameManager.instance.player.playerAgeShooter.isActiveAndEnabled)
                {
                    cursorImage.enabled = GameManager.instance.player.playerAgeShooter.isActiveAndEnabled;
                }
            }
            else
            {
                // With no player, the cursor stays shown.
                cursorImage.enabled = true;
            }

            
        }

        // Once the menu or player check hides the cursor, the dialogue check, positioning and
        // animation are skipped this frame. The next frame recomputes everything.
        if(!cursorImage.enabled)
        {
            return;
        }

        //Visibility script based on dialogue state
        if (DialogueSystem.instance != null)
        {
            if (!DialogueSystem.instance.isInCutscene)
            {
                // Hidden when paused with timeScale at 0, or when time is frozen and the player
                // shifts with the mouse.
                cursorImage.enabled = (!GameManager.instance.isPaused || Time.timeScale != 0) && !(GameManager.instance.isTimeFrozen && GameManager.instance.player.playerShift.isUsingMouse);

                if (cursorImage.enabled)
                {
                    // Controller use always hides the image cursor.
                    cursorImage.enabled = !GameManager.instance.isUsingController;
                }
            }
            else
            {
                // Always hidden during a cutscene.
                cursorImage.enabled = false;
            }
        }
        else
        {
            //Visibility script based on game pause
            cursorImage.enabled = (!GameManager.instance.isPaused || Time.timeScale != 0) && !(GameManager.instance.isTimeFrozen && GameManager.instance.player.playerShift.isUsingMouse);

            if (cursorImage.enabled)
            {
                cursorImage.enabled = !GameManager.instance.isUsingController;
            }
        }

        //Hover over on 2D screen
        transform.position = Rewired.ReInput.controllers.Mouse.screenPosition;

        //Animation script based on state of age button
        if (GameManager.RwGetButton("Age") || GameManager.RwGetButton("DeAge"))
        {
            if (animator != null && animator.gameObject.activeSelf)
            {
                // Checking the current state first keeps Clicked from restarting every frame a
                // button is held.
                if (!animator.GetCurrentAnimatorStateInfo(0).IsName("Clicked"))
                    animator.Play("Clicked");
            }
        }
        else if ((GameManager.RwGetButtonUp("Age") && !GameManager.RwGetButton("DeAge")) ||
                (GameManager.RwGetButtonUp("DeAge") && !GameManager.RwGetButton("Age")))
        {
            if (animator != null && animator.gameObject.activeSelf)
            {
                // Returns to Idle only when one button is released and the other is not still
                // held.
                if (!animator.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
                    animator.Play("Idle");
            }
        }
    }
}
