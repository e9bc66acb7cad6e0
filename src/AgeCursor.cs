/*
 * Drives the in-game aging cursor. Each frame it follows the Rewired mouse position, works out
 * from the hovered ager's stage whether aging or de-aging is allowed, picks a sprite for that
 * stage, and pulls the cursor toward the hovered object while a button is held. Hover state
 * arrives through OnTriggerStay2D and OnTriggerExit2D on objects tagged "AgeAoe". Update then uses
 * that state to set tickUp or tickDown on a TwoStageAger or FiveStageAger, and clears both once
 * the buttons are released. Only one ager kind is tracked at a time until the cursor leaves.
 */
using UnityEngine;
using Rewired;

public class AgeCursor : MonoBehaviour
{
    Animator animator;
    [SerializeField]
    bool isCursorVisible;
    [SerializeField]
    int currentCursorState = 0;
    /// <summary>
    /// True while an Age or DeAge press that was allowed is still held. It selects the closed
    /// sprite and enables lock-on movement.
    /// </summary>
    [SerializeField]
    bool pressed;
    [SerializeField]
    bool entered;
    [SerializeField]
    bool isImmobile;
    /// <summary>
    /// Vector2.zero stands for "not locked". A lock taken exactly at the world origin is treated as
    /// no lock.
    /// </summary>
    [SerializeField]
    Vector2 lockedOnPos;
    [SerializeField]
    int lockOnSpeed;
    [SerializeField]
    float lockedOnMaxDistance;   // the maximum distance on mouse for the cursor to be lockedOn on the clicked object
    /// <summary>
    /// When set to 0, Start replaces it with a third of lockedOnMaxDistance.
    /// </summary>
    [SerializeField]
    float lockOutDistance;   // the distance at which the cursor will be lockedOn on the clicked object
    [SerializeField]
    bool isAgeable;
    [SerializeField]
    bool isDeAgeable;
    /// <summary>
    /// Indexed by the hovered ager's ageStage cast to int, so each array needs an entry for every
    /// stage value. Index 0 is also the idle sprite.
    /// </summary>
    [SerializeField]
    Sprite[] cursorSpriteOpen;
    [SerializeField]
    Sprite[] cursorSpriteClose;
    [SerializeField]
    GameObject hoveredGameObject;
    [SerializeField]
    AgeAoe hoveredAgeAoe;
    [SerializeField]
    TwoStageAger hovered2SA;
    [SerializeField]
    FiveStageAger hovered5SA;

    private void Awake()
    {
        Cursor.visible = isCursorVisible;
        animator = GetComponent<Animator>();
    }

    void Start()
    {
        // A speed of 0 would make MoveTowards never move the cursor, so it falls back to 1 unit
        // per second.
        if (lockOnSpeed == 0)
        {
            lockOnSpeed = 1;
        }

        if(lockOutDistance == 0)
        {
            // For example, a max distance of 3 gives a lock-out distance of 1.
            lockOutDistance = lockedOnMaxDistance / 3;
        }
    }

    void Update()
    {
        // Rewired's screen position is converted to world space, and z is zeroed so distances and
        // positions stay on the 2D plane.
        Vector3 mousePosition = Camera.main.ScreenToWorldPoint(ReInput.controllers.Mouse.screenPosition);
        mousePosition.z = 0;

        if (GameManager.RwGetButtonDown("Age") || GameManager.RwGetButtonDown("DeAge"))
        {
            AudioManager.instance.Play("CursorClick", true);
        }

        if (GameManager.RwGetButtonUp("Age") && !GameManager.RwGetButton("DeAge"))
        {
        }
        else if (GameManager.RwGetButtonUp("DeAge") && !GameManager.RwGetButton("Age"))
        {
        }

        //////// Check if player is able to age / deage

        if (hoveredGameObject != null)
        {
            // Five-stage rule: Infant cannot be de-aged and Death cannot be aged. Every other
            // stage allows both.
            if (hovered5SA != null)
            {
                if (hovered5SA.ageStage == FiveStageAger.AgeStage.Infant)
                {
                    isDeAgeable = false;
                }
                else
                {
                    isDeAgeable = true;
                }

                if (hovered5SA.ageStage == FiveStageAger.AgeStage.Death)
                {
                    isAgeable = false;
                }
                else
                {
                    isAgeable = true;
                }
            }

            if (hovered2SA != null)
            {
                if (hovered2SA.ageStage == TwoStageAger.AgeStage.Youngest)
                {
                    isDeAgeable = false;
                }
                else
                {
                    isDeAgeable = true;
                }
                if (hovered2SA.ageStage == TwoStageAger.AgeStage.Oldest)
                {
                    isAgeable = false;
                }
                else
                {
                    isAgeable = true;
                }
            }
        }
        else
        {
            // With nothing hovered, both actions are off. The end of Update then releases pressed.
            isAgeable = isDeAgeable = false;
        }

        if (!entered)
        {
            // While a hovered object is still active but not entered, Update returns here. This
            // frame skips cursor movement and button handling.
            if (hoveredGameObject != null && (hoveredGameObject.activeSelf))
            {
                return;
            }
                // Reset cursor
                if (GetComponent<SpriteRenderer>().sprite != cursorSpriteOpen[0])
                {
                    GetComponent<SpriteRenderer>().sprite = cursorSpriteOpen[0];
                }

            lockedOnPos = Vector2.zero;
            hoveredGameObject = null;

        }
        else
        {
            if (hovered2SA != null)
            {
                // The open sprite is set first. If pressed, the closed sprite replaces it in the
                // same frame.
                currentCursorState = (int)hovered2SA.ageStage;
                if (GetComponent<SpriteRenderer>().sprite != cursorSpriteOpen[(int)hovered2SA.ageStage])
                {
                    GetComponent<SpriteRenderer>().sprite = (cursorSpriteOpen[(int)hovered2SA.ageStage]);
                }

                if (GetComponent<SpriteRenderer>().sprite != cursorSpriteClose[(int)hovered2SA.ageStage] && pressed)
                {
                    GetComponent<SpriteRenderer>().sprite = (cursorSpriteClose[(int)hovered2SA.ageStage]);
                }
            }

            if (hovered5SA != null)
            {
                currentCursorState = (int)hovered5SA.ageStage;
                if (GetComponent<SpriteRenderer>().sprite != cursorSpriteOpen[(int)hovered5SA.ageStage])
                {
                    GetComponent<SpriteRenderer>().sprite = (cursorSpriteOpen[(int)hovered5SA.ageStage]);
                }

                if (GetComponent<SpriteRenderer>().sprite != cursorSpriteClose[(int)hovered5SA.ageStage] && pressed)
                {
                    GetComponent<SpriteRenderer>().sprite = (cursorSpriteClose[(int)hovered5SA.ageStage]);
                }
            }

            // Records where the cursor is while hovering, which the immobile branch uses as the
            // pin point.
            lockedOnPos = transform.position;

            //Lock the cursor immobile
            if (hoveredGameObject.GetComponent<AgeAoe>().shiftProperties != null)
            {
                isImmobile = hoveredGameObject.GetComponent<AgeAoe>().shiftProperties.isImmobile;
            }

            // A hovered object that was deactivated ends the hover. The next frame goes through
            // the reset branch.
            if (!hoveredGameObject.gameObject.activeSelf)
            {
                entered = false;
            }

        }

        // An immobile target pins the cursor at the lock point while pressed. Otherwise the cursor
        // tracks the mouse directly.
        if (isImmobile)
        {
            if (pressed && lockedOnPos != Vector2.zero)
            {
                transform.position = lockedOnPos;
            }
            else
            {
                transform.position = mousePosition;
            }

        }
        //Less than max lock on distance
        else if (pressed && Vector3.Distance(mousePosition, transform.position) < lockedOnMaxDistance)
        {
            float distance = Vector3.Distance(mousePosition, transform.position);
            //Has clicked object
            if (hoveredGameObject != null)
            {
                //If less than break distance, then locked onto object but movable
                if (distance <= lockOutDistance)
                {
                    transform.position = Vector2.MoveTowards(transform.position, hoveredGameObject.transform.position, lockOnSpeed * Time.deltaTime);
                }
                else
                {
                    transform.position = Vector2.MoveTowards(transform.position, mousePosition, lockOnSpeed * Time.deltaTime);
                }

            }

            //Out of max lock on distance, return mouse position
        }
        else
        {
            transform.position = mousePosition;
        }


        // Age takes priority if both are pressed in one frame. A press only registers when that
        // direction is allowed, so a Death-stage object ignores Age.
        if (GameManager.RwGetButtonDown("Age") && isAgeable)
        {
            pressed = true;

            if (hovered2SA != null)
            {
                hovered2SA.tickUp = true;
            }

            if (hovered5SA != null)
            {
                hovered5SA.tickUp = true;
            }

        }
        else if (GameManager.RwGetButtonDown("DeAge") && isDeAgeable)
        {
            pressed = true;

            if (hovered2SA != null)
            {
                hovered2SA.tickDown = true;
            }

            if (hovered5SA != null)
            {
                hovered5SA.tickDown = true;
            }
        }
        // Releasing both buttons stops ticking on whichever ager is hovered.
        if (!GameManager.RwGetButton("Age") && !GameManager.RwGetButton("DeAge"))
        {
            pressed = false;

            if (hovered2SA != null)
            {
                hovered2SA.tickUp = false;
                hovered2SA.tickDown = false;
            }

            if (hovered5SA != null)
            {
                hovered5SA.tickUp = false;
                hovered5SA.tickDown = false;
            }
        }

        // Drops the press when the hovered stage no longer allows either direction.
        if (pressed && (!isAgeable && !isDeAgeable))
        {
            pressed = false;
        }

    }

    void UpdateCursorSprite()
    {

    }

    /// <summary>
    /// Ignored while time is frozen. Each check only fills its ager slot while the other slot is
    /// empty, so once one kind is stored the other is never picked up until exit clears both.
    /// </summary>
    void OnTriggerStay2D(Collider2D other)
    {
        if (other.tag == "AgeAoe")
        {
            if (GameManager.instance.isTimeFrozen == false)
            {
                hoveredGameObject = other.gameObject;
                hoveredAgeAoe = other.GetComponent<AgeAoe>();
                //check if there is twostageager
                if (hoveredAgeAoe.AgeMeter.GetComponent<TwoStageAger>() != null && hovered5SA == null)
                {
                    hovered2SA = hoveredAgeAoe.AgeMeter.GetComponent<TwoStageAger>();
                }
                //check for fivestageager
                if (hoveredAgeAoe.AgeMeter.GetComponent<FiveStageAger>() != null && hovered2SA == null)
                {
                    hovered5SA = hoveredAgeAoe.AgeMeter.GetComponent<FiveStageAger>();
                }

                entered = true;
            }
        }
    }

    void OnTriggerExit2D(Collider2D other)
    {

        if (other.tag == "AgeAoe")
        {
            // Clears only tickDown here, then drops every hover reference so the next overlap
            // starts fresh.
            entered = false;
            pressed = false;
            lockedOnPos = Vector2.zero;

            //check if there is twostageager
            if (hovered2SA != null)
            {
                hovered2SA.tickDown = false;
            }

            //check for fivestageager
            if (hovered5SA != null)
            {
                hovered5SA.tickDown = false;
            }

            hoveredGameObject = null;
            hovered2SA = null;
            hovered5SA = null;
            hoveredAgeAoe = null;



        }

    }

}
