/*
 * Runs a bomb that moves pixel by pixel with its own gravity and friction, and turns into a blast
 * when it hits solid ground, a wall or a ceiling, or when its fuse runs out in the youngest age
 * stage. The bomb is pooled, so OnEnable resets the fuse, the motion flags and the antibody link
 * each time it is reactivated, and starts a looping FMOD event that follows it; OnDisable stops
 * that event and OnDestroy releases it. Update pauses the sound while game time is frozen. Gravity
 * and friction apply only when no grab, throw, launch or wall run owns the speed; after that the
 * bomb moves and checks what it touched. EmpBlast places one cached blast object at the bomb and
 * then deactivates the bomb. LaunchTarget is a coroutine that sets launch speed from per-age
 * arrays and later feeds the age slider.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FMOD.Studio;

public class EMPBomb : Actor, ILaunchable, ITeleportable
{

    [SerializeField] private bool debug = false;
    /// <summary>
    /// Edge flag, so the FMOD pause and resume calls run once per freeze instead of every frame.
    /// </summary>
    [SerializeField] private bool wasTimeFrozen = false;  //set and reset in .Update() only

    public bool isThrown = false;

    [Header("Movement Variables")]
    public float Gravity = 900.0f; //roughly -9.8 * 10
    public float MaxFall = -160;
    public float RunReduce = 400;
    public float RunDecelerate = 400.0f;

    [Header("Dash Properties")]
    public float[] DashSpeedX;
    public float[] DashSpeedY;
    /// <summary>
    /// isLaunching is only cleared by OnEnable and keeps friction off for the rest of the flight;
    /// isInLaunch is cleared after the launch wait and, while set, suspends all of Update's own
    /// speed changes.
    /// </summary>
    public bool isLaunching = false;
    public bool isInLaunch = false;

    [Header("Squash & Stretch")]
    public Transform SpriteHolder;
    public Vector2 SpriteScale = Vector2.one;

    [Header("TwoStageAger Properties")]
    [SerializeField] public TwoStageAger twoStageAger;
    public TwoStageAger.AgeStage ageStage;

    [Header("EMP Bomb Properties")]
    public Antibody antibody = null;
    public bool isWallRunning = false;
    public bool isVerticalRun = false;
    [SerializeField] private GameObject empBlastPrefab;
    /// <summary>
    /// Created from empBlastPrefab on the first blast and reused for every later one.
    /// </summary>
    [SerializeField] private GameObject empBlast;
    [SerializeField] private float bombDuration;  //do not change the name
    /// <summary>
    /// Fuse countdown in seconds, refilled from bombDuration on enable and on every age stage
    /// change, and only run down in the Youngest stage.
    /// </summary>
    [SerializeField] private float bomb_timer = 0f;  //do not change the name
    /// <summary>
    /// Skipped by the step-by-step collision checks; EMPPlant gives its own array to the bombs it
    /// creates.
    /// </summary>
    [SerializeField] public Collider2D[] ignoredColliders;
    /// <summary>
    /// Handle to the running ResetSolidLayerIenum; null means none is running, so Update keeps at
    /// most one going.
    /// </summary>
    IEnumerator delayResetSolidLayer;

    [Header("Sound Properties")]
    [FMODUnity.EventRef]
    public string bombActiveEventPath;
    /// <summary>
    /// Created once in Awake and reused across every enable and disable; it is started only when
    /// stopped, so a re-enable does not start a second playback.
    /// </summary>
    [SerializeField] private EventInstance bombActiveSound;
    private FMOD.Studio.PLAYBACK_STATE playbackState;


    private void Awake()
    {
        base.Awake();

        bombActiveSound = FMODUnity.RuntimeManager.CreateInstance(bombActiveEventPath);
    }

    private void OnEnable()
    {
        // Coroutines cannot start on an inactive object; the respawn listener is registered one
        // frame later by AddListener.
        if (gameObject.activeSelf)
        {
            StartCoroutine(AddListener());
        }
           
        bomb_timer = bombDuration;
        // Teleport measures offsets from currCenterPoint, so the bomb's own transform is used when
        // none is assigned.
        if (currCenterPoint == null)
        {
            currCenterPoint = transform;
        }

        // A re-enabled pooled bomb must not keep the launch or wall-run state from its previous
        // flight.
        isLaunching = isInLaunch = isWallRunning = isVerticalRun = false;
        antibody = null;
        Speed = Vector2.zero;

        //FMOD audio
        bombActiveSound.getPlaybackState(out playbackState);
        if (playbackState == FMOD.Studio.PLAYBACK_STATE.STOPPED)
        {
            // Passing the Rigidbody2D keeps the sound's position following the moving bomb.
            FMODUnity.RuntimeManager.AttachInstanceToGameObject(bombActiveSound, transform, GetComponent<Rigidbody2D>());
            bombActiveSound.start();
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        // Unregistered right away so an inactive bomb is not disabled again on respawn, balancing
        // the registration made from OnEnable.
        GameManager.instance.OnPlayerRespawnEvents.RemoveListener(DisableSelf);
        isGrabbed = isThrown = false;
        Speed = Vector2.zero;

        //FMOD audio
        bombActiveSound.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
    }

    private void OnDestroy()
    {
        // Releasing only here, not in OnDisable, keeps the one instance reusable across pooling
        // cycles.
        bombActiveSound.release();  //essential to ensure proper handling of struct parameter
    }

    protected IEnumerator AddListener()
    {
        yield return null;  //wait for player to Awake before finding player

        GameManager.instance.OnPlayerRespawnEvents.AddListener(DisableSelf);
    }

    protected IEnumerator RemoveListener()
    {
        yield return null;  //wait for player to Awake before finding player

        GameManager.instance.OnPlayerRespawnEvents.RemoveListener(DisableSelf);
    }

    /// <summary>
    /// Respawn handler: removes a live bomb from the level without a blast.
    /// </summary>
    void DisableSelf()
    {
        gameObject.SetActive(false);
    }

    IEnumerator DelayDisableSelfIenum()
    {
        yield return null;
        yield return null;  //have to wait for 2 frames for Update() to update properly
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Waits one frame, plus one more if time is frozen at that point, then clears the handle so
    /// Update can start the next one.
    /// </summary>
    IEnumerator ResetSolidLayerIenum()
    {
        yield return null;  //allow for movement s.t. it doesn't get stuck when >1 code calls this
        if (GameManager.instance.isTimeFrozen)
        {
            yield return null;
        }
        delayResetSolidLayer = null;
    }

    private void Update()
    {
        // With the game paused, the fuse, the movement and the sound bookkeeping all wait.
        if (Time.timeScale == 0)
        {
            return;
        }  

        // A freeze stops movement and the fuse; the sound is paused only on the first frozen
        // frame.
        if (GameManager.instance.isTimeFrozen)
        {
            if (!wasTimeFrozen)
            {
                wasTimeFrozen = true;

                //FMOD audio
                bombActiveSound.setPaused(true);
            }
            
            return;
        }  

        if (delayResetSolidLayer == null)
        {
            delayResetSolidLayer = ResetSolidLayerIenum();
            StartCoroutine(delayResetSolidLayer);
        }
        // First frame after a freeze: the sound resumes, and getPaused is checked first so
        // setPaused(false) is sent only when needed.
        if (wasTimeFrozen)
        {
            wasTimeFrozen = false;

            //FMOD audio
            bombActiveSound.getPaused(out bool pausedCheck);
            if (pausedCheck)
            {
                bombActiveSound.setPaused(false);
            }
        }

        base.Update();

        // Keeps last frame's ground state before onGround is refreshed.
        wasOnGround = onGround;
        onGround = OnGround();
        inWater = InWater();

        // On the ground the bomb does not move this frame. It blasts if anything solid other than
        // itself or a shield throw is below. A bomb standing only on a one-way platform or on a
        // shield throw stays put.
        if (onGround)
        {
            if (CheckColAtPlaceExcludingShieldThrow(Vector2.down, solid_layer))
            {
                EmpBlast();
            }            
            return;
        }

        // Built-in physics run only while no grab, throw or launch phase owns the speed.
        if (!isGrabbed && !isThrown && !isInLaunch)
        {
            if (!isWallRunning && !isLaunching)
            {
                // Friction example: Speed.x 200 with RunDecelerate 400 at 60 fps loses about 6.67
                // per frame and reaches 0 after 30 frames.
                Speed.x = Calc.Approach(Speed.x, 0, RunDecelerate * Time.deltaTime);
            }

            if (!isVerticalRun && !isWallRunning)
            {
                if (!onGround)
                {
                    // With Gravity 900 and MaxFall -160, a bomb falling from rest reaches full
                    // fall speed after about 0.18 s.
                    Speed.y = Calc.Approach(Speed.y, MaxFall, Gravity * Time.deltaTime);
                }
                else
                {
                    Speed.y = 0;
                }
            }
        }

        // MoveH from Actor reports a sideways block, and any sideways block is a blast.
        bool hit = MoveH(Speed.x * Time.deltaTime);
        if (hit)
        {
            if (isWallRunning)
            {
                isWallRunning = false;
            }

            antibody = null;  //1 cycle bug fix (side launch, ShieldBashReset Ienum keeps antibody til next cycle->MoveV false)

            EmpBlast();
        }

        bool hit2 = MoveV(Speed.y * Time.deltaTime);
        if (hit2)
        {
            if (isWallRunning)
            {
                isWallRunning = false;
            }

            antibody = null;  //1 cycle bug fix (side launch, ShieldBashReset Ienum keeps antibody til next cycle->MoveV false)

            // Moving down or at rest, the bomb blasts only if something solid other than a shield
            // throw is below, so a one-way platform or a shield throw can stop it without a blast;
            // any ceiling hit while rising blasts.
            if (Speed.y <= 0)
            {
                if (CheckColAtPlaceExcludingShieldThrow(Vector2.down, solid_layer))
                {
                    EmpBlast();
                }
            }
            else
            {
                EmpBlast();
            }
        }

        // The fuse runs only in the Youngest stage; in older stages only a contact makes the bomb
        // blast, and an age change refills the fuse.
        if (ageStage == TwoStageAger.AgeStage.Youngest)
        {
            if (bomb_timer > 0)
            {
                bomb_timer -= Time.deltaTime;
            }
            else
            {
                EmpBlast();
            }
        }
            
        AgeChecker();
    }

    /// <summary>
    /// Moves one pixel per step. Before each step it climbs one pixel if the next column is blocked
    /// but the one above it is free. It drops one pixel if the next column and the pixel below it
    /// are free but there is ground two below, so it follows small slopes. At the first blocked
    /// column it clears the horizontal remainder and returns true; for moveH = -3 it tries up to
    /// three steps left.
    /// </summary>
    public override bool MoveHExact(int moveH)
    {
        int dir = (int)Mathf.Sign(moveH);

        while (moveH != 0)
        {
            if (CheckColAtPlace(Vector2.right * dir, ignoredColliders, solid_layer) && !CheckColAtPlace(Vector2.right * dir + Vector2.up, ignoredColliders, solid_layer))
            {
                transform.position = new Vector2(transform.position.x, transform.position.y + 1);
            }

            if (!CheckColAtPlace(Vector2.right * dir, ignoredColliders, solid_layer) && !CheckColAtPlace(Vector2.right * dir + Vector2.down, ignoredColliders, solid_layer) && CheckColAtPlace(Vector2.right * dir + Vector2.down * 2, ignoredColliders, solid_layer))
            {
                transform.position = new Vector2(transform.position.x, transform.position.y - 1);
            }

            if (CheckColAtPlace(Vector2.right * dir, ignoredColliders, solid_layer))
            {
                movementCounter.x = 0;

                return true;
            }

            moveH -= dir;
            transform.position = new Vector2(transform.position.x + dir, transform.position.y);
        }

        return false;
    }

    /// <summary>
    /// Upward steps test the pixel above, and downward steps use OnGround, so one-way platforms
    /// stop a fall but not a rise; a block clears the vertical remainder and returns true.
    /// </summary>
    public bool MoveVExact(int moveV)
    {
        int dir = (int)Mathf.Sign(moveV);

        while (moveV != 0)
        {
            bool col;
            if (dir > 0)
            {
                col = CheckColAtPlace(Vector2.up * dir, ignoredColliders, solid_layer);
            }
            else
            {
                col = OnGround();
            }

            if (col)
            {
                movementCounter.y = 0;
                return true;
            }

            moveV -= dir;
            transform.position = new Vector2(transform.position.x, transform.position.y + dir);
        }

        return false;
    }

    /// <summary>
    /// Grounded on solid below, or on a one-way platform below unless CollisionSelf reports the
    /// one-way layer at the current position.
    /// </summary>
    public override bool OnGround()
    {
        bool col = CheckColAtPlace(Vector2.down, ignoredColliders, solid_layer) || (CheckColAtPlace(Vector2.down, ignoredColliders, oneway_layer) && !CollisionSelf(oneway_layer));
        return col;
    }


    /// <summary>
    /// Copies the shared TwoStageAger stage; each change refills the fuse, so a bomb that ages
    /// restarts its countdown.
    /// </summary>
    private void AgeChecker() {
        if (debug)
            print(gameObject.name + " AgeChecker");

        if (ageStage != twoStageAger.ageStage)
        {
            ageStage = twoStageAger.ageStage;
            bomb_timer = bombDuration;
        }
    }


    /// <summary>
    /// If called more than once in a frame, it moves and re-enables the same cached blast again
    /// rather than making another.
    /// </summary>
    public void EmpBlast() {
 
        GameObject temp_blast = empBlast;
        if (temp_blast == null)
        {
            temp_blast = Instantiate(empBlastPrefab);
            empBlast = temp_blast;
        }

        temp_blast.transform.position = transform.position;
        temp_blast.SetActive(true);

        gameObject.SetActive(false);
    }

    /// <summary>
    /// A different antibody, null included, starts a ShieldBashReset that clears whichever antibody
    /// is set 0.5 s later; a repeated call with the same antibody starts none. isVerticalRun
    /// changes only when val is true, so ending a wall run keeps the old direction flag.
    /// </summary>
    public void SetWallRun(bool val, bool _isVerticalRun, Antibody _antibody)
    {
        if (antibody != _antibody)
        {
            StartCoroutine(ShieldBashReset());
        }

        isWallRunning = val;
        if (isWallRunning)
        {
            isVerticalRun = _isVerticalRun;
        }
        antibody = _antibody;

    }

    IEnumerator ShieldBashReset()
    {
        yield return new WaitForSeconds(0.5f);
        antibody = null;
    }

    /// <summary>
    /// DashDir is reversed, so the bomb flies away from the given direction: DashDir (1, 0) at
    /// stage value 1 gives Speed (-DashSpeedX[0], 0), and Speed.y stays 0 when DashDir.y is 0. The
    /// bomb also moves to the one-way layer. After waitTime gravity resumes, friction stays off
    /// while isLaunching holds, and one unit goes to the TwoStageAger slider of a ShiftProperties
    /// in the parents, else in the children.
    /// </summary>
    public IEnumerator LaunchTarget(Vector2 DashDir, float waitTime)
    {
        if (debug)
            print("LaunchTarget");

        isWallRunning = false;
        antibody = null;

        if (gameObject.layer != GameManager.instance.oneway_layer_value)
        {
            gameObject.layer = GameManager.instance.oneway_layer_value;
        }

        //position trackers
        {
            DashDir *= -1;
            isLaunching = isInLaunch = true;
        }

        if (inWater)
        {
            isWaterSpeedOverwrite = true;
        }

        Speed = Vector2.zero;
        if(DashDir.x != 0)
        {
            Speed.x = DashDir.x * DashSpeedX[(int)ageStage - 1];
        }
        else
        {
            Speed.x = 0;
        }

        if (DashDir.y > 0)
        {
            Speed.y = DashDir.y * DashSpeedY[(int)ageStage - 1];
        }

        //down
        if (DashDir.y < 0)
        {
            Speed.y = DashDir.y * DashSpeedY[(int)ageStage - 1];
        }

        yield return new WaitForSeconds(waitTime);
        isInLaunch = false;

        if (GetComponentInParent<ShiftProperties>() != null)
        {
            if (GetComponentInParent<ShiftProperties>().twoStageAger != null)
            {
                GetComponentInParent<ShiftProperties>().twoStageAger.AddToSlider(1, false);
            }
        }
        else if (GetComponentInChildren<ShiftProperties>().twoStageAger != null)
        {
            GetComponentInChildren<ShiftProperties>().twoStageAger.AddToSlider(1, false);
        }

        isVerticalRun = false;
    }

    /// <summary>
    /// Places the center point, not the pivot, on newPos: with the pivot at (10, 0) and the center
    /// at (10, 2), newPos (50, 50) puts the pivot at (50, 48).
    /// </summary>
    public void Teleport(Vector2 newPos)
    {
        transform.position = newPos - new Vector2(currCenterPoint.position.x - transform.position.x, currCenterPoint.position.y - transform.position.y);
    }

    /// <summary>
    /// Checks the collider's bounds, inset by 0.1 on every side and shifted by extraPos, so edges
    /// that only touch do not count. It reports a hit only for a collider other than the bomb's own
    /// that has no AntibodyShieldThrow. OverlapArea is a quick test before OverlapAreaAll collects
    /// every overlap.
    /// </summary>
    public bool CheckColAtPlaceExcludingShieldThrow(Vector2 extraPos, LayerMask layer)
    {
        bool ret = false;
        Vector2 topLeft = new Vector2(myCollider.bounds.center.x - myCollider.bounds.extents.x + 0.1f, myCollider.bounds.center.y + myCollider.bounds.extents.y - 0.1f) + extraPos;
        Vector2 bottomRight = new Vector2(myCollider.bounds.center.x + myCollider.bounds.extents.x - 0.1f, myCollider.bounds.center.y - myCollider.bounds.extents.y + 0.1f) + extraPos;

        if (Physics2D.OverlapArea(topLeft, bottomRight, layer))
        {
            Collider2D[] allHitColliders = Physics2D.OverlapAreaAll(topLeft, bottomRight, layer);
            if (allHitColliders.Length > 0)
            {
                foreach (Collider2D j in allHitColliders)
                {
                    if (j != myCollider && !j.GetComponent<AntibodyShieldThrow>())
                    {
                        ret = true;
                        break;
                    }
                }
            }
        }

        return ret;
    }
}
