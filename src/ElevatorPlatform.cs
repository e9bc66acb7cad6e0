/*
 * Drives a vertical platform that carries a player between bumpers. Every Update refreshes the
 * actors standing on it and shows or hides a button prompt. When something is detected above and
 * Interact is pressed, it calls MoveElevator, which freezes the found player, sets a vertical
 * speed and starts the FMOD sound. LateUpdate then moves the platform in whole-unit steps through
 * MoveVPlatform, carrying the actors on top, until a probe hits a bumper layer. That hit stops the
 * platform, flips the direction for the next trip and gives the player its movement back;
 * isTriggered blocks a new trip while one is under way.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Com.LuisPedroFonseca.ProCamera2D;

public class ElevatorPlatform : MonoBehaviour
{
    #region Variables
    [Header("ElevatorPlatform Variables")]
    [SerializeField]
    private GameObject prompt;

    [SerializeField]
    private Animator animator;


    [SerializeField]
    private float playerMaxCenterDistance = 20;

    [Header("ElevatorPlatform Properties")]
    [SerializeField]
    private Actor player;

    [SerializeField]
    private float elevatorSpeed = 50;

    [SerializeField]
    private bool isControllable = true;

    [SerializeField]
    private Vector2 prevSpeed;

    /// <summary>
    /// isStartGoingUp sets the direction on enable, isGoingUp flips after each stop, isTriggered
    /// stays true from MoveElevator until a bumper is hit, and onGameObjectEnable starts a delayed
    /// trip on enable.
    /// </summary>
    [SerializeField]
    private bool
        isStartGoingUp,
        isGoingUp,
        isTriggered,
        onGameObjectEnable,
        debug,
        wasTimeFrozen
        ;

    [SerializeField]
    private float 
        delayOnEnableTime = 0.2f;

    [SerializeField]
    private IEnumerator promptIEnum;

    [SerializeField]
    private bool enableMovingAfterStop = true;

    [Header("Speed/Direction of the Movement")]
    public Vector2 Speed = Vector2.zero;

    /// <summary>
    /// Fraction of a unit of movement not yet applied, carried between frames by MoveVPlatform.
    /// </summary>
    public Vector2 movementCounter = Vector2.zero;

    [Header("Bumper Layer")]
    public LayerMask bumper_layer;

    /// <summary>
    /// entities_layer collects the actors carried along, while entitiesDetect_layer decides whether
    /// something stands on top for the prompt and the Interact input.
    /// </summary>
    public LayerMask entities_layer;
    public LayerMask entitiesDetect_layer;

    [SerializeField]
    private List<Actor> EntitiesOnTop = new List<Actor>();

    Collider2D myCollider;

    #region Sound Properties
    [Header("Sound Properties")]
    [FMODUnity.EventRef]
    public string elevatorEventPath;
    [SerializeField]
    private FMOD.Studio.EventInstance elevatorSound;
    FMOD.Studio.PLAYBACK_STATE playbackState;

    #endregion
    #endregion
    #region private predicates
    static System.Predicate<Actor> tb;

    #endregion


    void Awake()
    {
        // The collider's bounds define every probe box.
        myCollider = GetComponent<Collider2D>();
        animator = GetComponentInChildren<Animator>();
    }
    void OnDisable () {
        elevatorSound.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
    }

    void OnDestroy () {
        elevatorSound.release();
    }

    void Start()
    {
        elevatorSound = FMODUnity.RuntimeManager.CreateInstance(elevatorEventPath);
    }
    void Update()
    {
        // Refreshed before the checks below, so both the prompt and the carrying use this frame's
        // riders.
        EntitiesOnTop = GetEntitiesOnDir(Vector2.up, entities_layer);

        //input query checkers, prompt, elevator stuff
        if(isControllable)
        {
            //there aint nothing above
            if(!CheckColInDir(Vector2.up, entitiesDetect_layer) || isTriggered)
            {
                // During a trip the prompt is hidden even when a rider is detected.
                if(prompt.activeSelf)
                {
                    promptIEnum = DisableButtonPrompt();
                    StartCoroutine(promptIEnum);
                }
            }
            //there is someone above
            else if(Speed.y == 0 && !isTriggered)
            {
                // Takes the first actor on top that has a Player component, or null when there is
                // none.
                player = EntitiesOnTop.Find(a => a.GetComponent<Player>());

                //someone's standing on top is definitely a player with those checks
                if(player)
                {
                    if(Mathf.Abs(player.transform.position.x - transform.position.x) <= playerMaxCenterDistance)
                    {
                        // Cancels a pending hide so the prompt shown now stays up.
                        if(promptIEnum != null)
                        {
                            StopCoroutine(promptIEnum);
                        }
                        prompt.SetActive(true);
                    }
                }

            }

            else if(prompt.activeSelf)
            {
                promptIEnum = DisableButtonPrompt();
                StartCoroutine(promptIEnum);
            }

            // Input only needs something on entitiesDetect_layer above and no trip under way; the
            // Player and distance checks that govern the prompt do not gate it.
            if(CheckColInDir(Vector2.up, entitiesDetect_layer) 
                && GameManager.RwGetButtonDown("Interact") 
                && !isTriggered)
            {
                MoveElevator();
            }
        }

    }

    void LateUpdate()
    {
        // Moving while Speed.y is non-zero; for example, 50 units/s over a 0.02 s frame asks for
        // one unit.
        if(Speed.y != 0f)
        {
            var hitted = MoveVPlatform(Speed.y * Time.deltaTime);

            //hits a bumper
            if(hitted)
            {
                Speed.y = 0;
                // The next trip goes the other way, and clearing isTriggered lets Update show the
                // prompt and accept input again.
                isGoingUp = !isGoingUp;

                isTriggered = false;

                if(player != null)
                {
					// Restores the same player that MoveElevator froze.
					var playerTemp = player.GetComponent<Player>();

                    playerTemp.canAnimate = enableMovingAfterStop;
                    playerTemp.canMove = enableMovingAfterStop;
                    playerTemp.canJump = enableMovingAfterStop;
                    playerTemp.canShift = enableMovingAfterStop;
                }
                
                elevatorSound.setParameterValue("Phase1ToPhase2", 1);
                ProCamera2DShake.Instance.Shake(
                    "LowImpact");

                animator.Play("Idle");
            }
        }
    }

    void OnEnable()
    {
        // Resets the direction every time the object is enabled.
        isGoingUp = isStartGoingUp;

        // WaitForSeconds resumes in a later frame, after Start has created elevatorSound on the
        // first enable.
        if(onGameObjectEnable)
            StartCoroutine(DelayMoveElevatorCoroutine());
    }

    IEnumerator DelayMoveElevatorCoroutine()
    {
        yield return new WaitForSeconds(delayOnEnableTime);
        MoveElevator();
    }

    /// <summary>
    /// Starts a trip in the current direction; it sets isTriggered but does not check it, so
    /// callers must.
    /// </summary>
    public void MoveElevator()
    {
        ProCamera2DShake.Instance.Shake("LowImpact");
        animator.Play("Activate");
        isTriggered = true;

        Speed.y = isGoingUp ? elevatorSpeed : -elevatorSpeed;

        if(player != null)
        {
            // Freezes the player for the ride: no animation, movement, jump or shift, zero speed,
            // and Idle on both animators.
            var playerTemp = player.GetComponent<Player>();

            playerTemp.canAnimate = false;
            playerTemp.canMove = false;
            playerTemp.canJump = false;
            playerTemp.canShift = false;
            playerTemp.Speed = Vector2.zero;

            playerTemp.animator.Play("Idle");

            if(playerTemp.animator2.gameObject.activeSelf)
            {
                playerTemp.animator2.Play("Idle");
            }

            print("Animator: " + playerTemp.animator.GetCurrentAnimatorStateInfo(0).IsName("Idle"));
        }
        
        //playing sound
        elevatorSound.setParameterValue("Phase1ToPhase2", 0);
        // The sound follows the platform's transform.
        FMODUnity.RuntimeManager.AttachInstanceToGameObject(elevatorSound, transform, GetComponent<Rigidbody2D>());
        elevatorSound.start();
    }

    IEnumerator DisableButtonPrompt()
    {
        // The 0.1 s wait gives Update a window to cancel the hide by stopping this coroutine.
        yield return new WaitForSeconds (0.1f);

        if(prompt.activeSelf)
        {
            prompt.SetActive(false);
        }

        promptIEnum = null;
    }
    public void SetElevatorPosition(bool istop)
    {

    }

    List<Actor> GetEntitiesOnDir(Vector2 dir, LayerMask layer)
    {
        // Collects each Actor once even if it has several colliders in the probe, and returns an
        // empty list when nothing overlaps.
        List<Actor> falseCol = new List<Actor>();

        Collider2D[] disaracayi = CheckColsInDirAll(dir, layer);

        if(disaracayi.Length > 0)
        {
            foreach(Collider2D b in disaracayi)
            {
                Actor actor = b.GetComponent<Actor>();

                if(actor && !falseCol.Contains(actor))
                {
                    falseCol.Add(actor);
                }
            }
        }

        return falseCol;
    }

    public bool MoveVPlatform(float moveV)
    {
        // Example: a counter of 0.3 plus 0.4 gives 0.7, which rounds to 1, so the platform moves
        // one unit and -0.3 carries over.
        movementCounter.y += moveV;

        int moveInt = (int)Mathf.Round(movementCounter.y);

        if (moveInt != 0)
        {
            movementCounter.y -= moveInt;
            return MoveVExactPlatform(moveInt);
        }

        return false;
    }

    public bool MoveVExactPlatform(int moveV)
    {
        int sign = (int)Mathf.Sign(moveV);

        while (moveV != 0)
        {
            // Before each one-unit step, probes half a unit beyond the edge it moves toward; a hit
            // drops the remaining steps and the leftover fraction and reports the stop.
            var hitSomething = CheckColInDir(
                Vector2.up * sign,
                bumper_layer);

            if(hitSomething)
            {
                movementCounter.y = 0;
                return true;
            }

            moveV -= sign;

            //movement = add a tiny bit of vertical movement by sign
            transform.position = new Vector2(
                transform.position.x,
                transform.position.y + sign);

            // Riders come from the last Update and are not re-queried per step; each is moved the
            // same unit, except flying actors while the platform goes down.
            if (EntitiesOnTop.Count > 0)
            {
                foreach (Actor item in EntitiesOnTop)
                {
                    if (item.isFlying && sign < 0)
                        continue;

                    item.MoveVExact(sign);
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Builds a box half a unit deep beside the collider on the side given by dir, inset 0.1 along
    /// that side so touches at the corners are ignored, and reports whether any collider on layer
    /// overlaps it. The x sign is checked first, so a diagonal dir uses the left or right side. For
    /// up, x runs from left + 0.1 to right - 0.1 and y from top to top + 0.5.
    /// </summary>
    public bool CheckColInDir(Vector2 dir, LayerMask layer)
    {
        Vector2 topLeft = Vector2.zero;
        Vector2 bottomLeft = Vector2.zero;
        
        if(dir.x > 0)
        {
            topLeft = new Vector2(
                myCollider.bounds.center.x + myCollider.bounds.extents.x, 
                myCollider.bounds.center.y + myCollider.bounds.extents.y - 0.1f);
            bottomLeft = new Vector2(
                myCollider.bounds.center.x + myCollider.bounds.extents.x + 0.5f, 
                myCollider.bounds.center.y - myCollider.bounds.extents.y + 0.1f);
        }

        else if(dir.x < 0)
        {
            topLeft = new Vector2(
                myCollider.bounds.center.x - myCollider.bounds.extents.x - 0.5f, 
                myCollider.bounds.center.y + myCollider.bounds.extents.y - 0.1f);
            bottomLeft = new Vector2(
                myCollider.bounds.center.x - myCollider.bounds.extents.x, 
                myCollider.bounds.center.y - myCollider.bounds.extents.y + 0.1f);
        }

        else if (dir.y > 0)
        {
            topLeft = new Vector2(
                myCollider.bounds.center.x - myCollider.bounds.extents.x + 0.1f, 
                myCollider.bounds.center.y + myCollider.bounds.extents.y + 0.5f);
            bottomLeft = new Vector2(
                myCollider.bounds.center.x + myCollider.bounds.extents.x - 0.1f, 
                myCollider.bounds.center.y + myCollider.bounds.extents.y);
        }

        else if (dir.y < 0)
        {
            topLeft = new Vector2(
                myCollider.bounds.center.x - myCollider.bounds.extents.x + 0.1f, 
                myCollider.bounds.center.y - myCollider.bounds.extents.y);
            bottomLeft = new Vector2(
                myCollider.bounds.center.x + myCollider.bounds.extents.x - 0.1f, 
                myCollider.bounds.center.y - myCollider.bounds.extents.y - 0.5f);
        }

        return Physics2D.OverlapArea(topLeft, bottomLeft, layer);
    }
    
    /// <summary>
    /// Same box as CheckColInDir, but returns every overlapping collider on layer instead of
    /// whether one exists.
    /// </summary>
    public Collider2D[] CheckColsInDirAll(Vector2 dir, LayerMask layer)
    {
        Vector2 topLeft = Vector2.zero;
        Vector2 bottomLeft = Vector2.zero;
        
        if(dir.x > 0)
        {
            topLeft = new Vector2(
                myCollider.bounds.center.x + myCollider.bounds.extents.x, 
                myCollider.bounds.center.y + myCollider.bounds.extents.y - 0.1f);
            bottomLeft = new Vector2(
                myCollider.bounds.center.x + myCollider.bounds.extents.x + 0.5f, 
                myCollider.bounds.center.y - myCollider.bounds.extents.y + 0.1f);
        }

        else if(dir.x < 0)
        {
            topLeft = new Vector2(
                myCollider.bounds.center.x - myCollider.bounds.extents.x - 0.5f, 
                myCollider.bounds.center.y + myCollider.bounds.extents.y - 0.1f);
            bottomLeft = new Vector2(
                myCollider.bounds.center.x - myCollider.bounds.extents.x, 
                myCollider.bounds.center.y - myCollider.bounds.extents.y + 0.1f);
        }

        else if (dir.y > 0)
        {
            topLeft = new Vector2(
                myCollider.bounds.center.x - myCollider.bounds.extents.x + 0.1f, 
                myCollider.bounds.center.y + myCollider.bounds.extents.y + 0.5f);
            bottomLeft = new Vector2(
                myCollider.bounds.center.x + myCollider.bounds.extents.x - 0.1f, 
                myCollider.bounds.center.y + myCollider.bounds.extents.y);
        }

        else if (dir.y < 0)
        {
            topLeft = new Vector2(
                myCollider.bounds.center.x - myCollider.bounds.extents.x + 0.1f, 
                myCollider.bounds.center.y - myCollider.bounds.extents.y);
            bottomLeft = new Vector2(
                myCollider.bounds.center.x + myCollider.bounds.extents.x - 0.1f, 
                myCollider.bounds.center.y - myCollider.bounds.extents.y - 0.5f);
        }

        return Physics2D.OverlapAreaAll(topLeft, bottomLeft, layer);
    }
}
