/*
 * Runs a two-stage boss. In stage 1, Update keeps the boss level with the camera and picks a
 * random subset of enabled arms. It blooms their flowers as a warning, extends the arms after a
 * delay, holds them while extend and retract callbacks feed AddArmCounter, then retracts them.
 * SetupActiveArms changes which arms may attack. In stage 2, clap arms extend one at a time on a
 * cooldown, and each AddClapCounter call moves to the next arm and stacks it above the previous
 * one. Player respawn events reset the current stage, and every countdown pauses while GameManager
 * reports launch mode.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class RemnantBoss : MonoBehaviour
{
    /// <summary>
    /// Stage selector read by Update and ResetBossStage. 1 runs the arm attacks, 2 runs the clap
    /// attacks, and any other value does nothing. It is set from outside, for example by
    /// RemnantBossHandler.
    /// </summary>
    public int currBossStage;

    // Stage 1 
    [Header("Stage 1 Properties")]
    [SerializeField]
    private bool isInititialized;
    [SerializeField]
    private Vector3 currentLocation;
    public Transform[] armLocations;
    [SerializeField]
    private Vector2 armStartPos;
    [SerializeField]
    private Transform armEndPos;
    [SerializeField]
    private Transform[] armsTF;
    [SerializeField]
    private Animator[] armsAnims;
    [SerializeField]
    private Animator[] flowerAnims;

    /// <summary>
    /// Indices of the arms currently enabled in activeArm, in ascending order; SetupActiveArms
    /// rebuilds it and SetupAttackArms draws from it.
    /// </summary>
    [SerializeField]
    private List<int> availableArms;
    /// <summary>
    /// Working copy of availableArms; previous attackers are removed from it and chosen arms are
    /// drawn out of it.
    /// </summary>
    [SerializeField]
    private List<int> tempAvailableArms;
    /// <summary>
    /// Arms chosen for the current attack; their flowers bloom in SetupAttackArms and they extend
    /// in LaunchArms.
    /// </summary>
    [SerializeField]
    private List<int> attackingArms;
    /// <summary>
    /// Snapshot of attackingArms taken at launch, used to keep the next pick from repeating the
    /// same arms.
    /// </summary>
    [SerializeField]
    private List<int> prevAttackingArms;

    [SerializeField]
    private int activeArm_count;
    /// <summary>
    /// One flag per arm location; arms whose flag is true are eligible to attack.
    /// </summary>
    [SerializeField]
    public bool[] activeArm;
    /// <summary>
    /// When true, AddArmCounter ends the cycle as soon as the first previous attacker is
    /// retracting, and RetractArms leaves isArmsAttacking unchanged.
    /// </summary>
    [SerializeField]
    private bool isNewSetup;
    [SerializeField]
    private float stuckPrevention_timer;
    /// <summary>
    /// Awake overwrites this with 0.5 whatever the serialized value is.
    /// </summary>
    [SerializeField]
    private float stuckPreventionDuration = 2f;

    /// <summary>
    /// Request flag: when true, the next SetupAttackArms call picks new attackers and clears it.
    /// </summary>
    [SerializeField]
    private bool isArmAttackSetup;
    /// <summary>
    /// While true, Update stops counting down to the next launch. LaunchArms sets it; RetractArms
    /// clears it unless isNewSetup, and setup and reset also clear it.
    /// </summary>
    [SerializeField]
    private bool isArmsAttacking;
    /// <summary>
    /// AddArmCounter sets this once arms have extended; it makes Update count down
    /// armAttackDur_timer and lets RetractArms act once.
    /// </summary>
    [SerializeField]
    private bool isArmsHolding;
    [SerializeField]
    private int armsAttacking_ctr;
    [SerializeField]
    private int armsRetracting_ctr;
    [SerializeField]
    private int numberOfAttackingArms;
    [SerializeField]
    private int minNumOfAttackingArms = 1;
    [SerializeField]
    private int maxNumOfAttackingArms = 1;

    /// <summary>
    /// While true, SetupAttackArms does nothing; it is raised for the duration of SetupActiveArms.
    /// </summary>
    [SerializeField]
    private bool isWaitingForSetup;
    /// <summary>
    /// armResetDelay refills armAttack_timer, the countdown before arms launch; armAttackDur
    /// refills armAttackDur_timer, how long arms hold before retracting.
    /// </summary>
    [SerializeField]
    private float armResetDelay;
    [SerializeField]
    private float armAttackCD;
    [SerializeField]
    private float armAttack_timer;
    [SerializeField]
    private float armAttackDur;
    [SerializeField]
    private float armAttackDur_timer;
    [SerializeField]
    private float timeToReachEndPos;
    [SerializeField]
    private float timeToReachStartPos;

    /// <summary>
    /// Handles of running coroutines; while one is non-null, new AddArmCounter or SetActiveArms
    /// calls are dropped.
    /// </summary>
    [SerializeField]
    private IEnumerator ArmCounterIenum;
    [SerializeField]
    private IEnumerator SetupActiveArmsIenum;

    [SerializeField]
    private Player player;

    // Stage 1 Move
    [Header("Stage 1 Move Properties")]
    [SerializeField]
    private float locationSnapDistance;
    [SerializeField]
    private float moveDuration;
    [SerializeField]
    private float moveDelayDuration;
    [SerializeField]
    private float moveDelay_timer;

    // Stage 2
    [Space(10)]
    [Header("Stage 2 Properties")]
    [SerializeField]
    private Vector2 stage2StartLoc;
    [SerializeField]
    private Transform[] clapArmsTF;
    [SerializeField]
    private Vector2[] clapArmsTFStartLoc;
    /// <summary>
    /// Index of the clap arm that attacks next; Update only counts the clap timer down when
    /// prevClapArms_ctr equals it.
    /// </summary>
    [SerializeField]
    private int clapArms_ctr;
    [SerializeField]
    private int prevClapArms_ctr;
    /// <summary>
    /// Vertical gap used to stack each new clap arm above the previous one; Awake sets it to the
    /// first clap arm's collider height when that arm has one.
    /// </summary>
    [SerializeField]
    private float clapAttackDistBuffer;
    [SerializeField]
    private float originalClapAttackCD;
    [SerializeField]
    private float clapAttack_CD;
    [SerializeField]
    private float clapAttack_timer;
    [SerializeField]
    private float timeToClapEndPos;

    private float scriptStartTime;

    private void Awake()
    {
        availableArms = new List<int>();
        tempAvailableArms = new List<int>();
        attackingArms = new List<int>();
        prevAttackingArms = new List<int>();
        stuckPreventionDuration = .5f;
        stuckPrevention_timer = stuckPreventionDuration;
        // If the serialized arm arrays don't match the number of arm locations, they are rebuilt
        // from the first child of each location and that child's Animator.
        if (armsTF.Length != armLocations.Length)
        {
            armsTF = new Transform[armLocations.Length];
            armsAnims = new Animator[armLocations.Length];
            for (int i = 0; i < armLocations.Length; i++)
            {
                armsTF[i] = armLocations[i].GetChild(0);
                armsAnims[i] = armsTF[i].GetComponent<Animator>();
            }
        }
        // Only on this size mismatch are all arms enabled and availableArms filled; otherwise
        // availableArms stays empty until SetupActiveArms runs.
        if (activeArm.Length != armLocations.Length)
        {
            activeArm = new bool[armLocations.Length];
            for (int i = 0; i < armLocations.Length; i++)
            {
                activeArm[i] = true;
                availableArms.Add(i);
                activeArm_count++;
            }
        }

        // The first stage 1 Update then picks attackers, and the launch countdown starts from
        // armResetDelay.
        isArmAttackSetup = true;
        armAttack_timer = armResetDelay;
        armAttackDur_timer = armAttackDur;
        clapArms_ctr = 0;
        if (clapArmsTF[0].GetComponent<Collider2D>() != null)
        {
            clapAttackDistBuffer = clapArmsTF[0].GetComponent<Collider2D>().bounds.size.y;
        }
        clapAttack_CD = originalClapAttackCD;
        // The stage 2 start position is the clap arms' shared parent, and each clap arm's local
        // position is stored so ResetStage2 can put it back.
        stage2StartLoc = clapArmsTF[0].parent.position;
        clapArmsTFStartLoc = new Vector2[clapArmsTF.Length];
        for (int i = 0; i < clapArmsTF.Length; i++)
        {
            clapArmsTFStartLoc[i] = clapArmsTF[i].localPosition;
        }
        scriptStartTime = Time.time;
    }

    private void OnEnable()
    {
        // The respawn listener is added one frame after enabling through the AddListener
        // coroutine, and OnDisable removes it, so a disabled boss gets no respawn resets.
        if (this.gameObject.activeSelf)
        {
            StartCoroutine(AddListener());
        }
    }

    private void OnDisable()
    {
        GameManager.instance.OnPlayerRespawnEvents.RemoveListener(ResetBossStage);
    }

    private IEnumerator AddListener()
    {
        yield return null;
        GameManager.instance.OnPlayerRespawnEvents.AddListener(ResetBossStage);
    }

    /// <summary>
    /// Sets the boss's Y to the camera's Y and leaves X unchanged; the comparison skips the write
    /// when they already match.
    /// </summary>
    private void MoveRemnantBoss()
    {
        if ((Vector2)transform.position != new Vector2(transform.position.x, Camera.main.transform.position.y))
        {
            transform.position = new Vector2(transform.position.x, Camera.main.transform.position.y);
        }
    }

    private void Update()
    {
        // Nothing in either stage advances while the player is in launch mode, so all countdowns
        // pause.
        if (!GameManager.instance.playerIsInLaunchMode)
        {
            // Stage 1
            if (currBossStage == 1)
            {
                MoveRemnantBoss();

                // SetupAttackArms returns at once unless a new pick was requested, so calling it
                // every frame has no effect most of the time.
                SetupAttackArms();
                if (!isArmsAttacking)
                {
                    // Countdown to launch. It is refilled from armResetDelay only in Awake, in
                    // SetupActiveArms with instant retract, and in AddArmCounter's new-setup
                    // branch, not after each launch.
                    if (armAttack_timer > 0)
                    {
                        armAttack_timer -= Time.deltaTime;
                    }
                    else
                    {
                        LaunchArms();
                    }
                }
                else if (isNewSetup)
                {
                    // For a new setup while arms are still out, the flag is cleared, and the
                    // launch countdown only advances if the hold timer is full, that is, no hold
                    // is in progress.
                    isNewSetup = false;
                    if (armAttackDur_timer >= armAttackDur)
                    {
                        if (armAttack_timer > 0)
                        {
                            armAttack_timer -= Time.deltaTime;
                        }
                        else
                        {
                            LaunchArms();
                        }
                    }
                }

                // When the hold timer runs out it is refilled and the arms retract.
                if (isArmsHolding)
                {
                    if (armAttackDur_timer > 0)
                    {
                        armAttackDur_timer -= Time.deltaTime;
                    }
                    else
                    {
                        armAttackDur_timer = armAttackDur;
                        RetractArms();
                    }
                }
            }

            // Stage 2
            if (currBossStage == 2)
            {
                // Any hold left over from stage 1 is retracted here; RetractArms returns
                // immediately when nothing is holding.
                RetractArms();
                // The clap timer only runs after DelayedAnimationCall has placed the current arm,
                // which makes the two counters equal, and while the player is alive. Once the
                // timer reaches zero, ClapAttack is called every frame until the counter advances.
                if (prevClapArms_ctr == clapArms_ctr && !player.isDead)
                {
                    if (clapAttack_timer > 0)
                    {
                        clapAttack_timer -= Time.deltaTime;
                    }
                    else
                    {
                        ClapAttack();
                    }
                }

                // The Slash key advances the clap counter manually.
                if (Input.GetKeyDown(KeyCode.Slash))
                {
                    AddClapCounter();
                }
            }
        }
    }

    private void PreResetBossStage()
    {
        // Forcing isArmsHolding makes RetractArms run even when no hold was active, pulling back
        // any extended arms.
        if (currBossStage == 1)
        {
            isArmsHolding = true;
            RetractArms();
        }
    }

    private void ResetBossStage()
    {
        PreResetBossStage();
        print("ResetBossStage");
        // Stage 1 restarts through an instant-retract setup with the current activeArm mask and
        // arm counts, after clearing isInititialized. Stage 2 restores the clap arm positions.
        switch (currBossStage)
        {
            case 1:
                isInititialized = false;
                isArmsAttacking = false;
                armAttackDur_timer = armAttackDur;
                SetActiveArms(minNumOfAttackingArms, maxNumOfAttackingArms, activeArm, true);
                transform.position = new Vector2(transform.position.x, Camera.main.transform.position.y);
                break;
            case 2:
                ResetStage2();
                break;
            default:
                break;
        }
    }

    private IEnumerator ResetBossStageCoroutine()
    {
        // WaitForSecondsRealtime keeps the half-second delay independent of Time.timeScale.
        yield return new WaitForSecondsRealtime(.5f);
        ResetBossStage();
    }

    private void ResetBossStageCall()
    {
        StartCoroutine(ResetBossStageCoroutine());
    }

    /// <summary>
    /// Starts SetupActiveArms unless one is already running, in which case the call is ignored. A
    /// non-instant call marks the boss initialized first, so SetupActiveArms will not pick
    /// attackers right away.
    /// </summary>
    public void SetActiveArms(int minNumOfAtkArm, int maxNumOfAtkArm, bool[] b, bool isInstantRetract)
    {
        if (!isInstantRetract)
        {
            isInititialized = true;
        }
        if (SetupActiveArmsIenum == null)
        {
            SetupActiveArmsIenum = SetupActiveArms(minNumOfAtkArm, maxNumOfAtkArm, b, isInstantRetract);
            StartCoroutine(SetupActiveArmsIenum);
        }
    }

    /// <summary>
    /// Shorthand that keeps the current activeArm and always retracts instantly. Stage 2 calls it
    /// with 0 and 0, and Random.Range(0, 0) returns 0, so no arms attack.
    /// </summary>
    public void SetActiveArms(int minNumOfAtkArm, int maxNumOfAtkArm)
    {
        if (SetupActiveArmsIenum == null)
        {
            SetupActiveArmsIenum = SetupActiveArms(minNumOfAtkArm, maxNumOfAtkArm, activeArm, true);
            StartCoroutine(SetupActiveArmsIenum);
        }
    }

    /// <summary>
    /// Unlike SetActiveArms, this stops any running setup and always starts a new one with
    /// isInititialized cleared, so a non-instant call picks attackers immediately.
    /// </summary>
    public void FirstSetActiveArms(int minNumOfAtkArm, int maxNumOfAtkArm, bool[] b, bool isInstantRetract)
    {
        if (SetupActiveArmsIenum != null) StopCoroutine(SetupActiveArmsIenum);
        isInititialized = false;
        SetupActiveArmsIenum = SetupActiveArms(minNumOfAtkArm, maxNumOfAtkArm, b, isInstantRetract);
        StartCoroutine(SetupActiveArmsIenum);
    }

    /// <summary>
    /// Copies b into activeArm index by index, so b must be no longer than activeArm and armsAnims.
    /// It rebuilds availableArms in ascending index order.
    /// </summary>
    private IEnumerator SetupActiveArms(int minNumOfAtkArm, int maxNumOfAtkArm, bool[] b, bool isInstantRetract)
    {
        print("SetupActiveArms");
        isWaitingForSetup = true;
        availableArms.Clear();
        minNumOfAttackingArms = minNumOfAtkArm;
        maxNumOfAttackingArms = maxNumOfAtkArm;

        int armCheckCtr = 0;

        for (int i = 0; i < b.Length; i++)
        {
            activeArm[i] = b[i];

            if (activeArm[i]) availableArms.Add(i);

            // For an instant retract, any arm in Extend is sent to Retract, and arms already Idle
            // are counted.
            if (isInstantRetract)
            {
                if (armsAnims[i].GetCurrentAnimatorStateInfo(0).IsName("Extend"))
                {
                    armsAnims[i].Play("Retract");
                }
                if (armsAnims[i].GetCurrentAnimatorStateInfo(0).IsName("Idle"))
                {
                    armCheckCtr++;
                }
            }
        }

        if (armCheckCtr == 6) isArmsAttacking = false;

        // Blooming flowers of non-attacking arms are closed here; the later loop closes every
        // blooming flower, attackers included.
        if (isInstantRetract)
        {
            for (int i = 0; i < flowerAnims.Length; i++)
            {
                bool continueTF = false;
                for (int j = 0; j < attackingArms.Count; j++)
                {
                    if (i == attackingArms[j])
                    {
                        continueTF = true;
                        break;
                    }
                }

                if (continueTF)
                {
                    continue;
                }
                if (flowerAnims[i].GetCurrentAnimatorStateInfo(0).IsName("Bloom"))
                {
                    flowerAnims[i].Play("Close");
                }
            }
        }

        activeArm_count = availableArms.Count;

        // An instant retract refills both timers and requests a new pick, which SetupAttackArms
        // only makes after isWaitingForSetup clears on the next frame.
        if (isInstantRetract)
        {
            if (!isInititialized)
            {
                armAttackDur_timer = armAttackDur;
                isInititialized = true;
            }
            else
            {
                armAttackDur_timer = armAttackDur;
            }
            isArmAttackSetup = true;
            armAttack_timer = armResetDelay;
        }
        else
        {
            // Without an instant retract the arms keep their current motion, and only a first
            // setup (isInititialized false) makes a pick at once.
            isWaitingForSetup = false;
            if (!isInititialized)
            {
                isArmAttackSetup = true;
                isWaitingForSetup = false;
                SetupAttackArms();
            }
        }

        if (isInstantRetract)
        {
            for (int i = 0; i < flowerAnims.Length; i++)
            {
                if (flowerAnims[i].GetCurrentAnimatorStateInfo(0).IsName("Bloom"))
                {
                    flowerAnims[i].Play("Close");
                }
            }
        }

        // After one frame the instant path clears the attack and waiting flags and forgets the
        // previous attackers, so they can be chosen again.
        yield return null;

        if (isInstantRetract) isArmsAttacking = false;
        if (isInstantRetract) isWaitingForSetup = false;
        if (isInstantRetract) prevAttackingArms.Clear();

        // The handle stays set for one more second, so SetActiveArms calls made in that window are
        // ignored.
        yield return new WaitForSeconds(1f);
        SetupActiveArmsIenum = null;
    }

    /// <summary>
    /// Runs once per request. While the player is dead or a setup is pending it returns and leaves
    /// the request for a later frame.
    /// </summary>
    private void SetupAttackArms()
    {
        if (!isArmAttackSetup || player.isDead || isWaitingForSetup) return;
        print("SetupAttackArms");

        isArmAttackSetup = false;
        if (isWaitingForSetup)
        {
            for (int i = 0; i < armsAnims.Length; i++)
            {
                if (armsAnims[i].GetCurrentAnimatorStateInfo(0).IsName("Extend"))
                {
                    armsAnims[i].Play("Retract");
                }
            }
        }
        int rnd = -1;
        // Random.Range with ints excludes the upper bound, so with min 1 and max 3 the count is 1
        // or 2; when min equals max, that value is returned.
        numberOfAttackingArms = Random.Range(minNumOfAttackingArms, maxNumOfAttackingArms);
        attackingArms.Clear();
        tempAvailableArms.Clear();
        tempAvailableArms = availableArms.ToList();

        // Prevents same attacks from being repeated
        if (!isNewSetup)
        {
            if (prevAttackingArms.Count > 1)
            {
                prevAttackingArms.Sort();
            }

            // Each previous attacker is looked up by its position in the pool, and one that isn't
            // found leaves -1, which the removal skips. For example, pool [0,1,2,3] and previous
            // [3,1] sort to [1,3] and give positions [1,3]; removing from the end leaves [0,2] and
            // keeps the earlier positions valid.
            List<int> rndList = new List<int>();
            for (int i = 0; i < prevAttackingArms.Count; i++)
            {
                rnd = -1;
                for (int j = 0; j < tempAvailableArms.Count; j++)
                {
                    if (prevAttackingArms[i] == tempAvailableArms[j])
                    {
                        rnd = j;
                        break;
                    }
                }
                if (rnd < tempAvailableArms.Count)
                {
                    rndList.Add(rnd);
                }
            }

            if (rndList.Any())
            {
                for (int i = rndList.Count - 1; i >= 0; i--)
                {
                    if (rndList[i] < tempAvailableArms.Count && rndList[i] >= 0)
                        tempAvailableArms.RemoveAt(rndList[i]);
                }
            }
        }
        // If the previous attackers covered the whole pool, the count drops to zero and no flower
        // blooms this round.
        if (tempAvailableArms.Count < numberOfAttackingArms) numberOfAttackingArms = tempAvailableArms.Count;
        // Picks without repeats by removing each chosen entry; with a single attacker no removal
        // is needed.
        for (int i = 0; i < numberOfAttackingArms; i++)
        {
            rnd = Random.Range(0, tempAvailableArms.Count);
            attackingArms.Add(tempAvailableArms[rnd]);
            if (numberOfAttackingArms > 1)
            {
                tempAvailableArms.RemoveAt(rnd);
            }
        }
        for (int i = 0; i < attackingArms.Count; i++)
        {
            // Bloom restarts from time 0, showing which arms will strike.
            flowerAnims[attackingArms[i]].Play("Bloom", -1, 0f);
        }
    }

    /// <summary>
    /// Does nothing while the player is dead; otherwise it marks the arms as attacking, which stops
    /// Update's launch countdown.
    /// </summary>
    public void LaunchArms()
    {
        if (player.isDead)
        {
            return;
        }
        print("LaunchArms");
        isArmsAttacking = true;

        // This copy lets the next SetupAttackArms avoid these arms and lets AddArmCounter check
        // them.
        prevAttackingArms = attackingArms.ToList();

        Animator _anim;
        for (int i = 0; i < attackingArms.Count; i++)
        {
            _anim = armsAnims[attackingArms[i]];
            _anim.Play("Extend");
            // Each attacker's warning flower closes as its arm extends, unless it is already Close
            // or Dormant.
            if (!flowerAnims[attackingArms[i]].GetCurrentAnimatorStateInfo(0).IsName("Close"))
            {
                if (!flowerAnims[attackingArms[i]].GetCurrentAnimatorStateInfo(0).IsName("Dormant"))
                {
                    flowerAnims[attackingArms[i]].Play("Close");
                }
            }
        }
    }

    /// <summary>
    /// Acts once per hold because it clears isArmsHolding; later calls return at once.
    /// </summary>
    private void RetractArms()
    {
        if (!isArmsHolding)
        {
            return;
        }
        print("RetractArms");
        isArmsHolding = false;

        if (!isNewSetup)
            isArmsAttacking = false;

        armsAttacking_ctr = 0;

        Animator _anim;
        // Every arm that is neither Idle nor already in Retract is sent to Retract.
        for (int i = 0; i < armsTF.Length; i++)
        {
            _anim = armsAnims[i];
            bool continueTF = true;
            for (int j = 0; j < attackingArms.Count; j++)
            {
                if (i == attackingArms[j])
                {
                    continueTF = true;
                    break;
                }
            }

            if (continueTF)
            {
                if (!_anim.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
                {
                    if (!_anim.GetCurrentAnimatorStateInfo(0).IsName("Retract"))
                    {
                        _anim.Play("Retract");
                    }
                }
            }

            bool continueTF2 = false;
            for (int j = 0; j < attackingArms.Count; j++)
            {
                if (i == attackingArms[j])
                {
                    continueTF2 = true;
                    break;
                }
            }

            // Flowers of non-attacking arms close unless they are Close or Dormant. While the
            // player lives this only happens when at least one arm is attacking; after death it
            // happens regardless.
            if (continueTF2)
            {
                continue;
            }
            if (!player.isDead)
            {
                for (int j = 0; j < attackingArms.Count; j++)
                {
                    if (attackingArms[j] != i)
                    {
                        if (!flowerAnims[i].GetCurrentAnimatorStateInfo(0).IsName("Close"))
                        {
                            if (!flowerAnims[i].GetCurrentAnimatorStateInfo(0).IsName("Dormant"))
                            {
                                flowerAnims[i].Play("Close");
                            }
                        }
                    }
                }
            }
            else
            {
                if (!flowerAnims[i].GetCurrentAnimatorStateInfo(0).IsName("Close"))
                {
                    if (!flowerAnims[i].GetCurrentAnimatorStateInfo(0).IsName("Dormant"))
                    {
                        flowerAnims[i].Play("Close");
                    }
                }
            }
        }
    }

    /// <summary>
    /// Moves the transform linearly from a to b over timeToMove seconds, with a 0.01 s floor so the
    /// division never uses zero. It freezes while launch mode is on, then snaps to b and reports to
    /// AddArmCounter. For example, 0.5 s at 60 fps adds about 0.033 to t per frame and ends after
    /// about 30 frames.
    /// </summary>
    private IEnumerator MoveFromTo(Transform objectToMove, Vector3 a, Vector3 b, float timeToMove, bool isRetracted)
    {
        if (timeToMove <= 0)
            timeToMove = .01f;

        float t = 0f;
        while (t < 1f)
        {
            t += Time.deltaTime / timeToMove;
            objectToMove.position = Vector3.Lerp(a, b, t);
            if (!GameManager.instance.playerIsInLaunchMode)
            {
                yield return null;
            }
            else
            {
                yield return new WaitUntil(() => { return !GameManager.instance.playerIsInLaunchMode; });
            }
        }

        objectToMove.position = b;
        AddArmCounter(isRetracted);
    }

    /// <summary>
    /// Only one counter coroutine runs at a time. Its body runs up to the first yield inside
    /// StartCoroutine, and the handle clears a frame later, so further calls in that frame are
    /// dropped and several arms finishing together count once.
    /// </summary>
    public void AddArmCounter(bool isRetracted)
    {
        if (ArmCounterIenum == null)
        {
            ArmCounterIenum = AddArmCounterIenumerator(isRetracted);
            StartCoroutine(ArmCounterIenum);
        }
    }

    private IEnumerator AddArmCounterIenumerator(bool isRetracted)
    {
        print("AddArmCounter isRetracted: " + isRetracted);
        if (!isRetracted)
        {
            armsAttacking_ctr++;
        }
        else
        {
            armsRetracting_ctr++;
        }

        // In a new setup the cycle ends once the first previous attacker is retracting: counters
        // and previous attackers are cleared and the launch countdown refills. prevAttackingArms
        // must not be empty here.
        if (isNewSetup)
        {
            if (armsAnims[prevAttackingArms[0]].GetCurrentAnimatorStateInfo(0).IsName("Retract"))
            {
                print("AddArmCounter isNewSetup Triggered");

                isNewSetup = false;
                isArmsAttacking = false;
                armsRetracting_ctr = 0;
                prevAttackingArms.Clear();

                armAttack_timer = armResetDelay;
                yield return null;
                ArmCounterIenum = null;
                yield break;
            }
        }

        // An extension starts the hold. A new pick is requested only while every current attacker
        // is among those launched, so a pick already made since the launch is not replaced.
        if (armsAttacking_ctr > 0)
        {
            print("AddArmCounter Next Attack");

            isArmsHolding = true;
            if (!isNewSetup && attackingArms.All(prevAttackingArms.Contains))
            {
                isArmAttackSetup = true;
            }
        }
        // The retract count is only a signal and is cleared right away.
        if (armsRetracting_ctr > 0)
        {
            print("AddArmCounter Reset ArmRetract Ctr");
            armsRetracting_ctr = 0;
        }

        yield return null;
        ArmCounterIenum = null;
    }

    #region Stage 2

    /// <summary>
    /// Puts the clap rig and each clap arm back where Awake recorded them and plays Empty on each.
    /// It restarts both counters at the first arm and restores the original cooldown.
    /// </summary>
    private void ResetStage2()
    {
        clapArmsTF[0].parent.position = stage2StartLoc;
        for (int i = 0; i < clapArmsTFStartLoc.Length; i++)
        {
            clapArmsTF[i].localPosition = clapArmsTFStartLoc[i];
            clapArmsTF[i].GetComponent<Animator>().Play("Empty");
        }
        clapArms_ctr = 0;
        prevClapArms_ctr = 0;

        SetClapProperties(originalClapAttackCD);
    }

    public void ResetClapProperties()
    {
        print("ResetClapProperties");
        clapAttack_CD = originalClapAttackCD;
    }

    public void SetClapProperties(float clapAttackCD)
    {
        print("SetClapProperties: " + clapAttackCD);
        clapAttack_CD = clapAttackCD;
    }

    /// <summary>
    /// Only the current clap arm extends.
    /// </summary>
    private void ClapAttack()
    {
        clapArmsTF[clapArms_ctr].GetComponent<Animator>().Play("Extend");
    }

    /// <summary>
    /// Advances to the next clap arm with wraparound and restarts the cooldown. It points
    /// prevClapArms_ctr at the previous arm, so Update's timer waits until DelayedAnimationCall has
    /// moved the new arm. With three arms, counter 2 becomes 0 and the previous index becomes 2.
    /// </summary>
    public void AddClapCounter()
    {
        clapArms_ctr++;
        if (clapArms_ctr > clapArmsTF.Length - 1)
        {
            clapArms_ctr = 0;
        }
        clapAttack_timer = clapAttack_CD;
        prevClapArms_ctr = clapArms_ctr - 1;
        if (prevClapArms_ctr < 0)
        {
            prevClapArms_ctr = clapArmsTF.Length - 1;
        }
        StartCoroutine(DelayedAnimationCall());
        clapArmsTF[clapArms_ctr].GetComponent<Animator>().Play("Idle");
    }

    /// <summary>
    /// One frame later, places the current arm at its own X and at the previous arm's Y plus
    /// clapAttackDistBuffer. It then makes the counters equal, so Update resumes the clap
    /// countdown.
    /// </summary>
    private IEnumerator DelayedAnimationCall()
    {
        yield return null;
        clapArmsTF[clapArms_ctr].position = new Vector2(clapArmsTF[clapArms_ctr].position.x, clapArmsTF[prevClapArms_ctr].position.y + clapAttackDistBuffer);
        prevClapArms_ctr = clapArms_ctr;
    }
    #endregion
}
