/*
 * Drives an enemy that chases the player and breaks into parts when it crashes, then puts itself
 * back together. Each frame, Update applies gravity and moves the enemy through Actor's MoveH and
 * MoveV. It also picks the chase speed, camera rumble, trail lengths and animation, and freezes
 * animation while GameManager reports launch mode. Crash scatters the parts and starts
 * ReformAtPos, which slides the body to reformLocation and then each part back to its stored local
 * position. Player death and respawn events disable the darkness kill box and send the chaser to
 * reformLocations[resetReformLocationCtr]. Chasing starts only after a dialogue scene begins and
 * ends, plus initialStartChaseDelay.
 */
using Com.LuisPedroFonseca.ProCamera2D;
using System.Collections;
using UnityEngine;

public class Chaser : Actor
{

    [SerializeField]
    private float distanceBetweenChaserAndPlayer;

    [Header("Enemy Properties")]
    [SerializeField]
    private Animator animator;
    /// <summary>
    /// While airborne, not reforming and not in the Uppercut state, Speed.y approaches MaxFall by
    /// Gravity per second.
    /// </summary>
    public float Gravity = 900f;
    public float MaxFall = -160f;

    /// <summary>
    /// Stays at its serialized value until DelayStartMoving sets it to initialSpeed; ResetPosition
    /// sets it to 0, which halts the chase.
    /// </summary>
    public float enemySpeed;
    [SerializeField]
    private float fasterEnemySpeed;
    [SerializeField]
    private float distanceSpeedMult = 0.005f;
    [SerializeField]
    private float initialStartChaseDelay = 5f;
    [SerializeField]
    private float initialSpeed = 190f;
    [SerializeField]
    private Player player;
    [SerializeField]
    private int maxDistanceApart;
    [SerializeField]
    private Transform uppercutTransform;
    [SerializeField]
    private Vector2 playerOffset;
    [SerializeField]
    private bool isResetting;
    [SerializeField]
    private bool isPlayerBehind;

    [Header("Enemy Reform Properties")]
    public int resetReformLocationCtr;
    public int reformLocationCtr;
    public Transform reformLocation;
    public Transform[] reformLocations;
    [SerializeField]
    private float waitDuration;
    [SerializeField]
    private float waitDurationMin = 0.5f;
    [SerializeField]
    private float waitDurationMax = 2f;
    [SerializeField]
    private float waitDistance;
    [SerializeField]
    private bool isReforming;
    /// <summary>
    /// Counts MoveFromTo runs that have finished; ReformAtPos waits on it, and Crash and
    /// UpdateReformLocation reset it to 0.
    /// </summary>
    [SerializeField]
    private int partsReformed;

    [Header("Enemy GameObject Variables")]
    [SerializeField]
    private GameObject enemyBody;
    [SerializeField]
    private Transform[] enemyParts;
    /// <summary>
    /// Filled in Awake with each part's starting local position, which reformed parts slide back
    /// to.
    /// </summary>
    [SerializeField]
    private Vector2[] enemyPartsPos;
    [SerializeField]
    private Vector2[] launchDirections;

    [Header("Enemy Parts Properties")]
    [SerializeField]
    private int minLaunchSpeed;
    [SerializeField]
    private int maxLaunchSpeed;
    [SerializeField]
    private float minLaunchDuration;
    [SerializeField]
    private float maxLaunchDuration;
    [Header("Trail Parts Properties")]
    [SerializeField]
    private float trailDisableDelay = 0.1f;
    [SerializeField]
    private float originalTrailTime = 0.5f;
    /// <summary>
    /// Trail lifetime used during launch mode so trails stay visible while the chaser is frozen.
    /// </summary>
    [SerializeField]
    private float timeFreezeTrailTime = 1000f;
    [SerializeField]
    private float uppercutPositioningTime = 0.25f;
    [SerializeField]
    private int reformSpeed;
    [SerializeField]
    private float reformTime;
    /// <summary>
    /// Holds the body's running move so UpdateReformLocation can stop it; MoveFromTo clears it on
    /// finishing.
    /// </summary>
    [SerializeField]
    private IEnumerator moveFromTo;
    [SerializeField]
    private IEnumerator[] moveFromToParts;
    private Coroutine reformCoroutine;
    [SerializeField]
    private int waitDurationOnPlayerRespawn;

    [Header("Darkness Properties")]
    [SerializeField]
    private PandoraDarkness darkness;
    [SerializeField]
    private KillBox darknessKillBox;

    [Header("Rumble Properties")]
    [SerializeField]
    private float lowRumbleDist = 300;
    [SerializeField]
    private float medRumbleDist = 200;
    [SerializeField]
    private float highRumbleDist = 100;

    private void Awake()
    {
        base.Awake();
        // Both arrays are index-matched to enemyParts. Gravity on the parts stays off until Crash
        // launches them.
        enemyPartsPos = new Vector2[enemyParts.Length];
        moveFromToParts = new IEnumerator[enemyParts.Length];
        for (int i = 0; i < enemyParts.Length; i++)
        {
            enemyPartsPos[i] = enemyParts[i].transform.localPosition;
            enemyParts[i].GetComponent<GravityObjects>().enabled = false;
        }
        reformLocationCtr = 0;

        if(uppercutTransform == null)
        {
            uppercutTransform = this.transform;
        }
    }

    private void Start()
    {
       
    }

    private void OnEnable()
    {
        // Subscription is put off one frame by AddListener; OnDisable removes both listeners.
        if (this.gameObject.activeSelf)
        {
            StartCoroutine(AddListener());
        }
        // Chasing waits for a dialogue scene to start and then end, via DelayStartMoving.
        StartCoroutine(OnEnableDelayStartMoving());
        darkness.gameObject.SetActive(true);     
    }

    private void OnDisable()
    {
        GameManager.instance.OnPlayerDeadEvents.RemoveListener(DisableDarknessKillbox);
        GameManager.instance.OnPlayerRespawnEvents.RemoveListener(ResetPosition);
    }

    private IEnumerator AddListener()
    {
        yield return null;
        GameManager.instance.OnPlayerDeadEvents.AddListener(DisableDarknessKillbox);
        GameManager.instance.OnPlayerRespawnEvents.AddListener(ResetPosition);
    }

    private IEnumerator RemoveListener()
    {
        yield return null;
        GameManager.instance.OnPlayerDeadEvents.RemoveListener(DisableDarknessKillbox);
        GameManager.instance.OnPlayerRespawnEvents.RemoveListener(ResetPosition);
    }

    void Update()
    {
        wasOnGround = onGround;
        onGround = OnGround();

        // Launch mode freezes the chaser: the else branch stops animation, lengthens trails and
        // stops rumble, and no movement happens.
        if(GameManager.instance.playerIsInLaunchMode == false)
        {
            if(animator.speed != 1f)
            {
                animator.speed = 1f;
            }

            if (onGround == false)
            {
                if (isReforming == false)
                {
                    if (animator.GetCurrentAnimatorStateInfo(0).IsName("Uppercut") == false)
                    {
                        var maxFall = MaxFall;
                        Speed.y = Calc.Approach(Speed.y, maxFall, Gravity * Time.deltaTime);
                    }
                }
            }

            // A true result from the horizontal move is treated as a crash; a true vertical result
            // zeroes Speed.y.
            bool moveH = MoveH(Speed.x * Time.deltaTime);
            if (moveH)
            {
                Crash();
            }

            bool moveV = MoveV(Speed.y * Time.deltaTime);
            if (moveV)
            {
                Speed.y = 0;
            }

            if (isReforming == false && isResetting == false)
            {
                if (Vector2.Distance(player.transform.position, transform.position) > maxDistanceApart)
                {
                    if (Speed.x != fasterEnemySpeed * Mathf.Abs(Vector2.Distance(player.transform.position, transform.position)) * distanceSpeedMult)
                    {
                        Speed.x = fasterEnemySpeed * Mathf.Abs(Vector2.Distance(player.transform.position, transform.position)) * distanceSpeedMult;
                    }
                }
                else
                {
                    if (Speed.x != enemySpeed)
                    {
                        Speed.x = enemySpeed;
                    }
                }

            }


            // Rumble plays only when moving forward on the ground. Within highRumbleDist it is
            // "MedRumble", within medRumbleDist "LowRumble", and farther away no shake call is
            // made.
            if (Speed.x > 0 && onGround == true)
            {
                if (Vector2.Distance(player.transform.position, transform.position) <= highRumbleDist)
                {
                    ProCamera2DShake.Instance.ConstantShake("MedRumble");
                }
                else if (Vector2.Distance(player.transform.position, transform.position) <= medRumbleDist)
                {
                    ProCamera2DShake.Instance.ConstantShake("LowRumble");                       
                }
            }
            else
            {
                ProCamera2DShake.Instance.StopConstantShaking(0f);
            }
           

            for (int i = 0; i < enemyParts.Length; i++)
            {
                if (enemyParts[i].GetComponent<TrailRenderer>().time != originalTrailTime)
                {
                    enemyParts[i].GetComponent<TrailRenderer>().time = originalTrailTime;
                }
            }

            // While Uppercut plays, Speed.x is forced to 0 so the chaser stands and lets the
            // uppercut move finish.
            if (animator.GetCurrentAnimatorStateInfo(0).IsName("Uppercut") == false)
            {
                if (Speed.x == 0)
                {
                    if(animator.gameObject.activeSelf == true)
                    {
                        if (animator.GetCurrentAnimatorStateInfo(0).IsName("Idle") == false)
                        {
                            animator.Play("Idle");
                        }
                    }

                }
                else
                {
                    if (animator.gameObject.activeSelf == true)
                    {
                        if (animator.GetCurrentAnimatorStateInfo(0).IsName("Run") == false)
                        {
                            animator.Play("Run");
                        }
                    }
                }
            }
            else
            {
                Speed.x = 0;
            }
        }
        else
        {
            if (animator.speed != 0)
            {
                animator.speed = 0;
            }

            for (int i = 0; i < enemyParts.Length; i++)
            {
                if (enemyParts[i].GetComponent<TrailRenderer>().time != timeFreezeTrailTime)
                {
                    enemyParts[i].GetComponent<TrailRenderer>().time = timeFreezeTrailTime;
                }          
            }

            ProCamera2DShake.Instance.StopConstantShaking(0f);
        }

 
    }

    private IEnumerator OnEnableDelayStartMoving()
    {
        yield return new WaitUntil(() => DialogueSystem.instance.isInDialogueScene == true);
        StartCoroutine(DelayStartMoving());
    }

    private IEnumerator DelayStartMoving()
    {
        yield return new WaitUntil(() => DialogueSystem.instance.isInDialogueScene == false);
        yield return new WaitForSeconds(initialStartChaseDelay);
        enemySpeed = initialSpeed;
    }

    /// <summary>
    /// A transform equal to the current one is ignored. Mid-reform, the running reform and all
    /// moves are stopped, the parts are detached with gravity and visuals on, and a new reform
    /// starts toward the new location.
    /// </summary>
    public void UpdateReformLocation(Transform tf)
    {
        if (reformLocation == tf)
        {
            return;
        }
        print("UpdateReformLocation");
        reformLocation = tf;

        if (isReforming == true)
        {
            if (reformCoroutine != null)
            {
                StopCoroutine(reformCoroutine);
            }

            if (moveFromTo != null)
            {
                StopCoroutine(moveFromTo);
            }

            foreach (IEnumerator coroutine in moveFromToParts)
            {
                if (coroutine != null)
                {
                    StopCoroutine(coroutine);
                }
            }

            foreach (Transform enemyPart in enemyParts)
            {
                enemyPart.parent = null;
                enemyPart.GetComponent<GravityObjects>().enabled = true;
                enemyPart.GetComponent<SpriteRenderer>().enabled = true;
                enemyPart.GetComponent<TrailRenderer>().enabled = true;
                partsReformed = 0;
            }

            reformCoroutine = StartCoroutine(ReformAtPos(true, reformTime, false));
        }
    }

    private void DisableDarknessKillbox()
    {
        darknessKillBox.gameObject.SetActive(false);
    }

    /// <summary>
    /// StopAllCoroutines also cancels any running reform and DelayStartMoving; WaitForPlayerRespawn
    /// later restarts the delayed start.
    /// </summary>
    private void ResetPosition()
    {
        print("ResetPosition");
        StopAllCoroutines();
        foreach (Transform enemyPart in enemyParts)
        {
            enemyPart.GetComponent<TrailRenderer>().enabled = false;
        }
        enemySpeed = 0f;
        StartCoroutine(WaitForPlayerRespawn());
    }

    /// <summary>
    /// Plays the uppercut and slides the body to the player plus playerOffset. It rises only if the
    /// player is level or higher; otherwise it keeps its own y.
    /// </summary>
    private void Uppercut()
    {
        if(animator.gameObject.activeSelf == true)
        {
            if (animator.GetCurrentAnimatorStateInfo(0).IsName("Uppercut") == false)
            {
                animator.Play("Uppercut");
            }
        }

        if(player.transform.position.y >= transform.position.y)
        {
            moveFromTo = MoveFromTo(transform, transform.position, new Vector2(player.transform.position.x + playerOffset.x, player.transform.position.y + playerOffset.y), uppercutPositioningTime);
        }
        else
        {
            moveFromTo = MoveFromTo(transform, transform.position, new Vector2(player.transform.position.x + playerOffset.x, transform.position.y), uppercutPositioningTime);
        }
     
        StartCoroutine(moveFromTo);
    }

    private IEnumerator WaitForPlayerRespawn()
    {
        print("WaitForPlayerRespawn");
        // Teleports to the checkpoint. If the chaser was mid-reform, it reforms there at once with
        // no wait and zero move time, which MoveFromTo turns into 0.01 s.
        isResetting = true;
        reformLocationCtr = resetReformLocationCtr;
        transform.position = reformLocations[reformLocationCtr].position;

        if (isReforming == true)
        {
            reformLocation = reformLocations[reformLocationCtr];
            reformCoroutine = StartCoroutine(ReformAtPos(false, 0f, false));
        }
               
        yield return new WaitForSeconds(waitDurationOnPlayerRespawn);
        darkness.ResetPosition();
        isResetting = false;
        darknessKillBox.gameObject.SetActive(true);
        StartCoroutine(DelayStartMoving());
    }

    /// <summary>
    /// _reformTime is halved and used once for the body move and once for the parts, so a
    /// reformTime of 1 gives 0.5 s each. stopMoveAfter becomes isReforming at the end, and every
    /// call here passes false.
    /// </summary>
    private IEnumerator ReformAtPos(bool wait, float _reformTime, bool stopMoveAfter)
    {
        print("ReformAtPos");
        if (_reformTime != 0f)
        {
            _reformTime /= 2f;
        }

        // Parts are detached so the body move does not carry them.
        foreach (Transform enemyPart in enemyParts)
        {
            enemyPart.parent = null;
        }

        if (wait == true)
        {
            print("Distance " + Mathf.Abs(Vector2.Distance(player.transform.position, transform.position)));
            // The wait is waitDuration × waitDistance / distance, clamped to the min and max. For
            // example, 1 × 100 / 200 = 0.5.
            var waitVal = waitDuration / (Mathf.Abs(Vector2.Distance(player.transform.position, transform.position)) / waitDistance);
            if(waitVal >= waitDurationMax)
            {
                waitVal = waitDurationMax;
            }
            if(waitVal <= waitDurationMin)
            {
                waitVal = waitDurationMin;
            }
            print("Wait for " + waitVal);
            yield return new WaitForSeconds(waitVal);
        }       

        Vector3 pos = reformLocation.position;
        moveFromTo = MoveFromTo(transform, transform.position, pos, _reformTime);

        StartCoroutine(moveFromTo);

        print("Reform Body: " + pos);

        // Exact equality is reached because MoveFromTo ends by assigning b.
        yield return new WaitUntil(() => transform.position == pos);

        // Parts become children again with gravity off, so their localPosition moves are relative
        // to the body.
        foreach (Transform enemyPart in enemyParts)
        {
            enemyPart.GetComponent<GravityObjects>().onGround = false;
            enemyPart.GetComponent<GravityObjects>().enabled = false;
            enemyPart.parent = transform;
        }

        print("Reform Parts");

        for (int i = 0; i < enemyParts.Length; i++)
        {
            moveFromToParts[i] = MoveFromTo(enemyParts[i], enemyParts[i].localPosition, enemyPartsPos[i], _reformTime);
            StartCoroutine(moveFromToParts[i]);
        }

        // Every finished MoveFromTo increments partsReformed, the body move included; the wait
        // ends once it reaches enemyParts.Length - 1.
        yield return new WaitUntil(() => partsReformed >= enemyParts.Length - 1);

        // Swaps the chaser's own sprite for the assembled body, hides the parts and turns their
        // trails off after trailDisableDelay.
        GetComponent<SpriteRenderer>().enabled = false;
        enemyBody.GetComponent<SpriteRenderer>().enabled = true;

        foreach (Transform enemyPart in enemyParts)
        {
            enemyPart.GetComponent<SpriteRenderer>().enabled = false;
            StartCoroutine(EnableTrail(enemyPart.GetComponent<TrailRenderer>(), false));
        }

        isReforming = stopMoveAfter;
    }

    private IEnumerator EnableTrail(TrailRenderer tr, bool val)
    {
        yield return new WaitForSeconds(trailDisableDelay);
        tr.enabled = val;
    }

    private void Crash()
    {
        Crash(true);   
    }

    /// <summary>
    /// Ignored while reforming or while the player is in the Death state. With reform false, the
    /// parts stay scattered and isReforming stays true, so the chaser remains stopped.
    /// </summary>
    public void Crash(bool reform)
    {
        

        if (isReforming == true || player.animator.GetCurrentAnimatorStateInfo(0).IsName("Death"))
        {
            return;
        }

        print("Crash");
        ProCamera2DShake.Instance.Shake("ChaserCrash");
        Speed.x = 0;
        isReforming = true;
        GetComponent<SpriteRenderer>().enabled = true;
        enemyBody.GetComponent<SpriteRenderer>().enabled = false;

        foreach (Transform enemyPart in enemyParts)
        {
            enemyPart.parent = null;
            enemyPart.GetComponent<GravityObjects>().enabled = true;
            enemyPart.GetComponent<SpriteRenderer>().enabled = true;
            enemyPart.GetComponent<TrailRenderer>().enabled = true;
            // The int Random.Range excludes its max, so +1 lets maxLaunchSpeed occur. The float
            // overload includes its max, so the duration ranges up to maxLaunchDuration + 1.
            enemyPart.GetComponent<GravityObjects>().LaunchTargets(enemyPart.gameObject, launchDirections[Random.Range(0, launchDirections.Length)], Random.Range(minLaunchSpeed, maxLaunchSpeed + 1), Random.Range(minLaunchDuration, maxLaunchDuration + 1));
            partsReformed = 0;
        }
        animator.Play("Idle");
        
        if(reform == true)
        {
            reformCoroutine = StartCoroutine(ReformAtPos(true, reformTime, false));
        }
        
    }

    /// <summary>
    /// Slerps localPosition from a to b as t grows by deltaTime/timeToMove, pausing while launch
    /// mode is on. Vector3.Slerp clamps t, and the final assignment snaps to b.
    /// </summary>
    private IEnumerator MoveFromTo(Transform objectToMove, Vector3 a, Vector3 b, float timeToMove)
    {
        // A zero or negative time is raised to 0.01 s, so the move finishes in about one frame
        // instead of dividing by zero.
        if(timeToMove <= 0)
        {
            timeToMove = 0.01f;
        }
      
        var t = 0f;
        while (t < 1)
        {
            t += Time.deltaTime / timeToMove;
            objectToMove.localPosition = Vector3.Slerp(a, b, t);

            if (GameManager.instance.playerIsInLaunchMode == false)
            {
                yield return null;
            }
            else
            {
                yield return new WaitUntil(() => GameManager.instance.playerIsInLaunchMode == false);
            }
        }
               
        objectToMove.localPosition = b;
        partsReformed += 1;
        moveFromTo = null;
    }

    /// <summary>
    /// Touching an Enemy-tagged collider crashes the chaser; touching the player triggers an
    /// uppercut unless the Idle state is playing.
    /// </summary>
    private void OnTriggerEnter2D(Collider2D collision)
    {
        if(collision.tag == "Enemy")
        {
            Crash();
        }

        if (collision.tag == "Player")
        {
            if (animator.GetCurrentAnimatorStateInfo(0).IsName("Idle") == false)
            {
                Uppercut();
            }
        }

    }
}
