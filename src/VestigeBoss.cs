/*
 * Drives a 2D boss through four states (Normal, Mines, Charge, Laser) using the MonsterLove state
 * machine, which calls methods named after each state, such as Charge_Enter, Charge_Update and
 * Charge_Exit. Separate trigger components hand the boss its waypoints, mine handler and flags,
 * and switch its state. The public methods SetupMinesAnimCall, LaserSetup, LaserAttackAnimCall and
 * LaserAttackEnd are further entry points. All movement runs through the MoveFromTo coroutine held
 * in moveIEnum, so starting a new movement cancels the previous one. While GameManager reports
 * launch mode, Update pauses the animator and the FMOD sound, and the movement coroutines wait.
 */
using FMOD.Studio;
using FMODUnity;
using MonsterLove.StateMachine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
public class VestigeBoss : MonoBehaviour
{
    #region Encapsulated Variables
    /// <summary>
    /// The state machine finds each state's methods by name, so renaming a value means renaming its
    /// Name_Enter, Name_Update and Name_Exit methods as well.
    /// </summary>
    public enum States
    {
        Normal,
        Mines,
        Charge,
        Laser
    }
    #endregion

    #region Global Variables
    // If time freeze was activated by player
    [Header("Boss Properties")]
    [SerializeField] private bool wasTimeFrozen;

    /// <summary>
    /// ResetBoss teleports the boss here on enable and on every player respawn.
    /// </summary>
    [SerializeField] public Transform bossSpawnPosition;
    [SerializeField] private Animator animator;

    // Mine Variables
    [Header("Mine Properties")]
    [SerializeField] private int miniWayPointDistance = 2;
    /// <summary>
    /// VestigeBossMinesTrigger assigns this before switching to Mines, and SetupMinesAnimCall
    /// forwards to it, so it must be set before that call.
    /// </summary>
    public VestigeBossMinesHandler vestigeBossMinesHandler;
    /// <summary>
    /// Written by VestigeBossMinesTrigger; Mines_Enter reads it to choose between the
    /// MineFallSwordStuck and SwordPlunge clips.
    /// </summary>
    public bool isOverrideSwordPlungeAnimation;

    [Header("Laser Properties")]
    [SerializeField] private float laserSetupSpeed;
    /// <summary>
    /// LaserSetup overwrites this; LaserAttackAnimCall moves the boss to it and LaserAttackEnd
    /// snaps the boss onto it.
    /// </summary>
    [SerializeField] private Vector2 laserEndPosition;
    /// <summary>
    /// Overwritten by LaserSetup; it sets how long the laser sweep in LaserAttackCoroutine takes.
    /// </summary>
    [SerializeField] private float laserTimeToMove;
    [SerializeField] private GameObject laserGO;

    // Charge Variables
    [Header("Charge Properties")]
    public int playerWayPoint_ctr;
    
    /// <summary>
    /// Index into chargeWayPoints of the next charge target; Charge_Enter resets it to 0 and it
    /// goes up by one after each completed charge.
    /// </summary>
    [SerializeField] private int chargeWayPoint_ctr;
    [SerializeField] private List<Transform> chargeWayPoints;
    /// <summary>
    /// Parallel to chargeWayPoints, with one false entry per waypoint from SetChargeWayPoints; a
    /// true entry cuts the wait before charging at that waypoint to at most one second.
    /// </summary>
    [SerializeField] public List<bool> wpInstantCharge;
    /// <summary>
    /// charge_timer counts down in Charge_Update and a charge starts once it drops below 0;
    /// chargeCD is the normal wait between charges.
    /// </summary>
    [SerializeField] private float charge_timer, chargeCD;
    /// <summary>
    /// True while ChargeAttackCoroutine runs, which stops Charge_Update from counting down or
    /// starting another charge.
    /// </summary>
    [SerializeField] private bool isCharging;
    [SerializeField] private float chargeSpeed;

    // Sounds
    [Header("Sound Properties")]
    [EventRef]
    public string floatingEventPath;
    /// <summary>
    /// Created once in Awake and restarted whenever it is found stopped; playbackState is only the
    /// out target for getPlaybackState.
    /// </summary>
    [SerializeField] private EventInstance floatingSound;
    PLAYBACK_STATE playbackState;

    /// <summary>
    /// Handles kept so ResetBoss and the state exits can stop these coroutines; moveIEnum is shared
    /// by the charge and laser movements.
    /// </summary>
    private IEnumerator chargeIEnum;
    private IEnumerator laserIEnum;
    private IEnumerator moveIEnum;
    #endregion

    private void Awake()
    {
        // Must run before ChangeState, which reads fsm.State.
        fsm = StateMachine<States>.Initialize(this);
        ChangeState(States.Normal);

        floatingSound = RuntimeManager.CreateInstance(floatingEventPath);
    }

    // Start is called before the first frame update
    void Start()
    {
        // Replaces any inspector lists with empty ones, so waypoints only arrive through
        // SetChargeWayPoints.
        chargeWayPoints = new List<Transform>();
        wpInstantCharge = new List<bool>();

        charge_timer = chargeCD;
        chargeWayPoint_ctr = 0;
    }

    // Update is called once per frame
    void Update()
    {
        // wasTimeFrozen detects the change into and out of launch mode, so the sound is paused or
        // resumed once per change instead of every frame.
        if (GameManager.instance.playerIsInLaunchMode)
        {
            if (!wasTimeFrozen)
            {
                wasTimeFrozen = true;
                floatingSound.setPaused(true);
            }

            if (animator != null)
            {
                if (animator.speed != 0)
                {
                    animator.speed = 0;
                }
            }
        } 
        else
        {
            if(wasTimeFrozen)
            {
                wasTimeFrozen = false;
                // Resumes only an instance that is actually paused.
                floatingSound.getPaused(out bool paused);

                if(paused)
                {
                    floatingSound.setPaused(false);
                }
            }

            if (animator != null)
            {
                if (animator.speed != 1)
                {
                    animator.speed = 1;
                }
            }
        }
    }

    void OnEnable() {
        // StartCoroutine needs an active object; the respawn listener is added one frame later
        // through AddListener, while the reset happens at once.
        if(gameObject.activeSelf) {
            StartCoroutine(AddListener());
        }

        ResetBoss();
    }

    void OnDisable()
    {
        GameManager.instance.OnPlayerRespawnEvents.RemoveListener(ResetBoss);

        // ALLOWFADEOUT lets the FMOD event fade instead of cutting off.
        floatingSound.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
    }

    IEnumerator AddListener() {
        yield return null;
        GameManager.instance.OnPlayerRespawnEvents.AddListener(ResetBoss);
    }

    IEnumerator RemoveListener() {
        yield return null;
        GameManager.instance.OnPlayerRespawnEvents.RemoveListener(ResetBoss);
    }

    /// <summary>
    /// Stops every tracked coroutine before teleporting, so no running movement can overwrite the
    /// spawn position afterwards. ChangeState runs the current state's Exit unless the boss is
    /// already Normal.
    /// </summary>
    void ResetBoss() {
        print("ResetBoss");

        if(laserIEnum != null) {
            StopCoroutine(laserIEnum);
        }
        
        if(chargeIEnum != null) {
            StopCoroutine(chargeIEnum);
        }
        
        if(moveIEnum != null) {
            StopCoroutine(moveIEnum);
        }

        ChangeState(States.Normal);

        transform.position = bossSpawnPosition.position;
        animator.Play("Idle");
    }

    /// <summary>
    /// Faces the boss by the sign of its x scale; any other scale magnitude is replaced with 1, and
    /// unknown facings count as Right.
    /// </summary>
    public void SetFacingDirection(Facings facings)
    {
        switch (facings)
        {
            case Facings.Right:
                transform.localScale = new Vector2(1, 1);
                break;

            case Facings.Left:
                transform.localScale = new Vector2(-1, 1);
                break;

            default:
                transform.localScale = new Vector2(1, 1);
                break;
        }
    }

    /// <summary>
    /// Copies the given transforms into the boss's own list and resets every instant flag to false,
    /// so callers must set instant flags after this call. chargeWayPoint_ctr is left unchanged.
    /// </summary>
    public void SetChargeWayPoints(List<Transform> wayPoints)
    {
        chargeWayPoints.Clear();
        wpInstantCharge.Clear();

        chargeWayPoints.AddRange(wayPoints);

        foreach (Transform wayPoint in wayPoints)
        {
            wpInstantCharge.Add(false);
        }
    }

    #region StateMachine

    /// <summary>
    /// Public so the trigger components can read the current state.
    /// </summary>
    public StateMachine<States> fsm;

    /// <summary>
    /// Asking for the current state does nothing, so Enter is not re-run when triggers keep
    /// requesting the same state every physics step.
    /// </summary>
    public void ChangeState(States state)
    {
        if(state != fsm.State) {
            fsm.ChangeState(state);
            print("VB ChangeState: " + state.ToString());
        }
    }
    #endregion

    #region Normal Phase
    private void Normal_Enter()
    {
    }

    private void Normal_Update()
    {
        // If game is frozen, skip
        if (GameManager.instance.playerIsInLaunchMode)
        {
            return;
        }
    }

    private void Normal_Exit()
    {
    }
    #endregion

    #region Mines Phase
    /// <summary>
    /// Only plays the opening clip; mines appear when SetupMinesAnimCall is called.
    /// </summary>
    private void Mines_Enter()
    {
        if (animator != null)
        {
            if(isOverrideSwordPlungeAnimation)
            {
                animator.Play("MineFallSwordStuck");
            }
            else
            {
                print("MINE ENTER SwordPlunge");
                animator.Play("SwordPlunge");
            }
        }
    }

    private void Mines_Update()
    {
        // If game is frozen, skip
        if (GameManager.instance.playerIsInLaunchMode)
        {
            return;
        }
        
    }

    private void Mines_Exit()
    {
    }

    public void SetupMinesAnimCall()
    {
        vestigeBossMinesHandler.SetupMines();
    }

    #endregion

    #region Charge Phase
    /// <summary>
    /// With the timer at 0, the first Charge_Update drops it just below 0 and the next update
    /// starts ChargeAttack, so the first charge begins about two frames after entering.
    /// </summary>
    private void Charge_Enter()
    {
        isCharging = false;
        charge_timer = 0;
        chargeWayPoint_ctr = 0;
    }

    private void Charge_Update()
    {
        // If game is frozen, skip
        if (GameManager.instance.playerIsInLaunchMode)
        {
            return;
        }

        if (!isCharging)
        {
            // An instant waypoint cuts a long wait: to 0 if a charge clip is already playing,
            // otherwise to 1 second so the pull-out can play. The charge_timer > 1 test keeps this
            // from resetting the timer every frame.
            if(wpInstantCharge.Count > chargeWayPoint_ctr && wpInstantCharge[chargeWayPoint_ctr] && charge_timer > 1) {
                // If is already charging
                if (animator.GetCurrentAnimatorStateInfo(0).IsName("Charge") || animator.GetCurrentAnimatorStateInfo(0).IsName("ChargeLoop")) {
                    SetChargeTimer(0);
                } else {
                    SetChargeTimer(1);
                }
            }

            // In the last second before a charge, a stuck sword starts the ChargePullOut clip
            // once; the IsName check keeps it from restarting.
            if (charge_timer <= 1 && charge_timer > 0 && animator != null)
            {
                // If sword is not being pulled out
                if (!animator.GetCurrentAnimatorStateInfo(0).IsName("ChargePullOut"))
                {
                    if (animator.GetCurrentAnimatorStateInfo(0).IsName("ChargeFallSwordStuck") ||
                        animator.GetCurrentAnimatorStateInfo(0).IsName("SwordPlunge"))
                    {
                        animator.Play("ChargePullOut");                        
                    }
                }
            }

            // While the counter is past the last waypoint, ChargeAttack only logs and returns, so
            // this branch repeats every frame until the state changes.
            if(charge_timer >= 0){
                charge_timer -= Time.deltaTime;
            } else {
                ChargeAttack();
            }
        }
    }

    /// <summary>
    /// Stops any earlier charge coroutine and aims at chargeWayPoints[chargeWayPoint_ctr].
    /// StartCoroutine runs the coroutine up to its first yield at once, so isCharging is already
    /// true when this returns.
    /// </summary>
    void ChargeAttack()
    {
        if (chargeWayPoint_ctr >= chargeWayPoints.Count)
        {
            print("ChargeAttack Failed: ChargeWayPoint_Ctr is more than the amount of ChargeWayPoints | Ctr > Count");
            return;
        }
        print("ChargeAttack: chargeWayPoints[" + chargeWayPoint_ctr + "].position: " + chargeWayPoints[chargeWayPoint_ctr].position);
        if (chargeIEnum != null)
        {
            StopCoroutine(chargeIEnum);
        }
        chargeIEnum = ChargeAttackCoroutine(this.transform, this.transform.position, chargeWayPoints[chargeWayPoint_ctr].position, chargeSpeed);
        StartCoroutine(chargeIEnum);
    }

    /// <summary>
    /// A horizontal move plays Charge and starts the sound; a vertical move plays ChargeFallStart
    /// and stops the sound, overriding Charge when both apply. The boss faces left only for a
    /// negative x delta.
    /// </summary>
    IEnumerator ChargeAttackCoroutine(Transform objectToMove, Vector3 a, Vector3 b, float speed)
    {
        isCharging = true;

        float xVal = b.x - a.x;
        float yVal = b.y - a.y;
        if (xVal != 0)
        {
            // Start Charge Animation
            if (animator != null)
            {
                animator.Play("Charge");
            }

            // Sounds
            floatingSound.getPlaybackState(out playbackState);
            if(playbackState == PLAYBACK_STATE.STOPPED) {
                RuntimeManager.AttachInstanceToGameObject(floatingSound, transform, GetComponent<Rigidbody2D>());
                floatingSound.start();
            }
        }

        if (yVal != 0)
        {
            // Start Fall Animation / If is falling
            if (animator != null)
            {
                animator.Play("ChargeFallStart");
            }

            floatingSound.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }

        if(xVal < 0)
        {
            transform.localScale = new Vector2(-1, 1);
        } else
        {
            transform.localScale = new Vector2(1, 1);
        }

        // Travel time is distance over speed; for example 10 units at speed 5 gives 2 seconds.
        float timeToMove = Vector2.Distance(a, b) / speed;
        if (moveIEnum != null)
        {
            StopCoroutine(moveIEnum);
        }
        moveIEnum = MoveFromTo(objectToMove, a, b, timeToMove);
        StartCoroutine(moveIEnum);
        // Exact equality works because MoveFromTo ends by assigning b.
        yield return new WaitUntil(() => objectToMove.position == b);

        // Charge End
        // Next Charge Way Point
        chargeWayPoint_ctr++;
        isCharging = false;

        bool trueCharge = false;

        // The next charge is quick if the player is at least miniWayPointDistance waypoints ahead,
        // after the first charge, or if the next waypoint is flagged instant. For example, with
        // player at 5 and the counter just raised to 3, 5 - 2 >= 3 holds.
        trueCharge =
            (playerWayPoint_ctr - miniWayPointDistance >= chargeWayPoint_ctr)
            || chargeWayPoint_ctr == 1
            || (wpInstantCharge.Count > chargeWayPoint_ctr ? wpInstantCharge[chargeWayPoint_ctr] : false);

        // If instant way point
        if (trueCharge)
        {
            // If is already charging
            if (animator.GetCurrentAnimatorStateInfo(0).IsName("Charge") || animator.GetCurrentAnimatorStateInfo(0).IsName("ChargeLoop"))
            {
                SetChargeTimer(0);
            }
            else
            {
                SetChargeTimer(1);
            }
        }
        else
        {
            // Otherwise the full cooldown applies before the next charge.
            charge_timer = chargeCD;
        }
    }

    /// <summary>
    /// Stops charge movement and sound so no charge carries on into another state.
    /// </summary>
    private void Charge_Exit()
    {
        if (chargeIEnum != null)
        {
            StopCoroutine(chargeIEnum);
        }

        if (moveIEnum != null)
        {
            StopCoroutine(moveIEnum);
        }

        floatingSound.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
    }
    #endregion

    /// <summary>
    /// Public setter for other components to shorten or extend the wait before the next charge.
    /// </summary>
    public void SetChargeTimer(float val) {
        charge_timer = val;
    }
    #region Laser Phase
    /// <summary>
    /// LaserSetupCoroutine enters this state when the boss reaches its setup point; the sweep
    /// itself starts from LaserAttackAnimCall.
    /// </summary>
    private void Laser_Enter()
    {
        LaserAttack();
    }

    private void Laser_Update()
    {
        // If game is frozen, skip
        if (GameManager.instance.playerIsInLaunchMode)
        {
            return;
        }
    }

    /// <summary>
    /// Stores the sweep target and duration for LaserAttackAnimCall, then moves the boss from
    /// moveFrom to moveTo. The state stays unchanged until that move ends. The boss jumps to
    /// moveFrom on the first step.
    /// </summary>
    public void LaserSetup(Vector2 moveFrom, Vector2 moveTo, Vector2 laserEndPos, float timeToMove)
    {
        print("LaserSetup");
        laserTimeToMove = timeToMove;
        laserEndPosition = laserEndPos;

        if (animator != null)
        {
            animator.Play("LaserFall");
        }

        floatingSound.getPlaybackState(out playbackState);
        if(playbackState == PLAYBACK_STATE.STOPPED) {
            RuntimeManager.AttachInstanceToGameObject(floatingSound, transform, GetComponent<Rigidbody2D>());
            floatingSound.start();
        }

        if(laserIEnum != null) {
            StopCoroutine(laserIEnum);
        }
        laserIEnum = LaserSetupCoroutine(moveFrom, moveTo);
        StartCoroutine(laserIEnum);
    }

    IEnumerator LaserSetupCoroutine(Vector2 moveFrom, Vector2 moveTo)
    {
        print("LaserSetupCoroutine");
        // Duration is distance over laserSetupSpeed; for example 6 units at speed 3 takes 2
        // seconds. The arrival check below compares only x and y.
        float timeToMove = Vector2.Distance(moveFrom, moveTo) / laserSetupSpeed;
        if (moveIEnum != null)
        {
            StopCoroutine(moveIEnum);
        }
        moveIEnum = MoveFromTo(this.transform, moveFrom, moveTo, timeToMove);
        StartCoroutine(moveIEnum);
        yield return new WaitUntil(() => (Vector2)this.transform.position == moveTo);

        ChangeState(States.Laser);
    }

    void LaserAttack()
    {
        print("LaserAttack");
        if (animator != null) {
            animator.Play("LaserBlast");
        }
    }

    /// <summary>
    /// This coroutine's handle isn't stored, but its movement goes through moveIEnum, so Laser_Exit
    /// and ResetBoss still halt the sweep.
    /// </summary>
    public void LaserAttackAnimCall()
    {
        StartCoroutine(LaserAttackCoroutine(this.transform, this.transform.position, laserEndPosition, laserTimeToMove));
    }

    IEnumerator LaserAttackCoroutine(Transform objectToMove, Vector3 a, Vector3 b, float timeToMove)
    {
        print("LaserAttackCoroutine");

        laserGO.SetActive(true);

        if (moveIEnum != null)
        {
            StopCoroutine(moveIEnum);
        }
        moveIEnum = MoveFromTo(objectToMove, a, b, timeToMove);
        StartCoroutine(moveIEnum);
        yield return new WaitUntil(() => objectToMove.position == b);
    }

    /// <summary>
    /// Snaps to laserEndPosition, hides the laser and switches to Charge, whose Enter zeroes the
    /// timer and waypoint counter so a charge follows within a couple of frames.
    /// </summary>
    public void LaserAttackEnd(Vector2 chargePos)
    {
        print("LaserAttackEnd");

        transform.position = laserEndPosition;
        laserGO.SetActive(false);
        ChangeState(States.Charge);

        charge_timer = 0;
    }

    /// <summary>
    /// Turns the laser off on every exit; the floating sound keeps going only if the new state is
    /// Charge.
    /// </summary>
    private void Laser_Exit()
    {
        if (laserIEnum != null)
        {
            StopCoroutine(laserIEnum);
        }

        if (moveIEnum != null)
        {
            StopCoroutine(moveIEnum);
        }

        laserGO.SetActive(false);

        if(fsm.State != States.Charge)
        {
            floatingSound.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }
    }
    #endregion

    #region Misc

    /// <summary>
    /// In Charge, any touching player dies. If a charge clip is playing, ChargeAttack plays and
    /// StopAllCoroutines halts this component's coroutines, including the movement and
    /// ChargeAttackCoroutine, so isCharging stays true. A sword-stuck clip also kills the player
    /// and plays SwordRemoval.
    /// </summary>
    private void OnTriggerEnter2D(Collider2D collision)
    {
        Player player = collision.GetComponent<Player>();
        if (player != null)
        {
            if (fsm.State == States.Charge)
            {
                // If is already charging
                if (animator != null)
                {
                    if (animator.GetCurrentAnimatorStateInfo(0).IsName("Charge") || animator.GetCurrentAnimatorStateInfo(0).IsName("ChargeLoop"))
                    {
                        animator.Play("ChargeAttack");
                        StopAllCoroutines();
                    }
                }

                player.Die();
            }

            // Boss Check
            if(animator.GetCurrentAnimatorStateInfo(0).IsName("SwordPlunge") || animator.GetCurrentAnimatorStateInfo(0).IsName("ChargeFallSwordStuck"))
            {
                if(animator != null)
                {
                    animator.Play("SwordRemoval");
                }

                player.Die();
            }
        }
    }

    /// <summary>
    /// Repeats only the sword-stuck check, so a player already inside dies as soon as that clip
    /// starts.
    /// </summary>
    private void OnTriggerStay2D(Collider2D collision)
    {
        Player player = collision.GetComponent<Player>();
        if (player != null)
        {
            // Boss Check
            if (animator.GetCurrentAnimatorStateInfo(0).IsName("SwordPlunge") || animator.GetCurrentAnimatorStateInfo(0).IsName("ChargeFallSwordStuck"))
            {
                if (animator != null)
                {
                    animator.Play("SwordRemoval");
                }

                player.Die();
            }
        }
    }

    /// <summary>
    /// Lerps localPosition from a to b over timeToMove seconds, clamping a non-positive time to
    /// 0.01 so it finishes in about a frame. For example, 2 seconds at 0.02 s per frame takes 100
    /// frames. Launch mode pauses progress, and the final assignment leaves the object exactly on
    /// b.
    /// </summary>
    IEnumerator MoveFromTo(Transform objectToMove, Vector3 a, Vector3 b, float timeToMove)
    {
        if (timeToMove <= 0)
        {
            timeToMove = 0.01f;
        }
        var t = 0f;
        while (t < 1)
        {
            // If game is frozen, pause
            if(GameManager.instance.playerIsInLaunchMode)
            {
                yield return new WaitUntil(() => !GameManager.instance.playerIsInLaunchMode);
            }
            
            t += Time.deltaTime / timeToMove;
            objectToMove.localPosition = Vector3.Lerp(a, b, t);
            if (objectToMove.localPosition != b)
            {
                yield return null;
            } else
            {
                t = 1f;
            }
        }
        objectToMove.localPosition = b;
    }
    #endregion
}
