/*
 * Turns a floor tile into one that crumbles when colliders arrive next to it, spreads the crumble
 * to neighbouring tiles of the same kind, and restores itself once its area is empty. Each frame
 * Update counts colliders in four strips around the collider through CheckColsInDirAll and
 * compares them with the stored counts. A rise calls Triggered, which checks with the shared
 * CrumblingFloorManager before starting Crumble. CrumbleAnim then walks neighbours through
 * CrumbleSignalCheck, using each floor's crumblingFloors list so the signal does not bounce back.
 * Init restores the baseline and runs on Awake, enable, disable and player respawn.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UnityEngine.Events;

public class CrumblingFloor : MonoBehaviour
{
    [SerializeField] private bool debug;
    /// <summary>
    /// Depth in world units of each side strip that CheckColsInDirAll probes beyond the collider's
    /// edge.
    /// </summary>
    [SerializeField] private float crumbleDist = 1;

    [SerializeField] private SpriteRenderer sr;
    [SerializeField] private Animator anim;
    [SerializeField] private Collider2D myCollider;
    
    /// <summary>
    /// Corners of the collider's bounds grown by 1.1 on every side, set once in Awake. The centre
    /// check reads this area, so it does not follow the floor if it moves.
    /// </summary>
    [SerializeField] private Vector2 leftCorner;
    [SerializeField] private Vector2 rightCorner;

    /// <summary>
    /// Guards AddResetCount so the manager hears about one reset per crumble; Init clears it.
    /// </summary>
    [SerializeField] private bool isResetted;

    /// <summary>
    /// Neighbours collected by CrumbleSignalCheck during one CrumbleAnim call; it is emptied again
    /// at the end of that call.
    /// </summary>
    [SerializeField] private List<CrumblingFloor> crumblingOrder;
    [SerializeField] private CrumblingFloorManager crumblingFloorManager;

    [SerializeField] private int totalColliders_ctr;
    [SerializeField] private Collider2D[] ignoredColliders;
    /// <summary>
    /// Ten-slot buffer reused by every overlap query; colliders past the tenth are not seen.
    /// </summary>
    Collider2D[] checkColInDirAllArray;

    [SerializeField] private List<Collider2D> tempCollidersOnTop;
    [SerializeField] private List<Collider2D> tempCollidersOnBot;
    [SerializeField] private List<Collider2D> tempCollidersOnLeft;
    [SerializeField] private List<Collider2D> tempCollidersOnRight;
    [SerializeField] private List<Collider2D> collidersOnTop;
    [SerializeField] private List<Collider2D> collidersOnBot;
    [SerializeField] private List<Collider2D> collidersOnLeft;
    [SerializeField] private List<Collider2D> collidersOnRight;

    [SerializeField] private LayerMask interact_layers;
    [SerializeField] private LayerMask crumble_layer;

    /// <summary>
    /// Floors the crumble signal has already passed through on its way here, this floor included
    /// once CrumbleAnim runs. CrumbleSignalCheck compares these lists to decide whether a neighbour
    /// may be signalled.
    /// </summary>
    [SerializeField] private List<CrumblingFloor> crumblingFloors;

    /// <summary>
    /// Starting state copied into isCrumbling and isPlayingCrumbleAnim by Init; it also picks the
    /// Cracked or Idle animation.
    /// </summary>
    public bool isInitialCrumbling;
    public bool isPlayingCrumbleAnim;
    public bool isCrumbling;

    /// <summary>
    /// Counts written by the overlap queries. The check values are the latest frame; the actorValue
    /// fields are the stored baseline they are compared against.
    /// </summary>
    [SerializeField] private int checkActorValueCenter;

    [SerializeField] private int checkActorValueUp;
    [SerializeField] private int actorValueUp;

    [SerializeField] private int checkActorValueDown;
    [SerializeField] private int actorValueDown;

    [SerializeField] private int checkActorValueLeft;
    [SerializeField] private int actorValueLeft;

    [SerializeField] private int checkActorValueRight;
    [SerializeField] private int actorValueRight;

    /// <summary>
    /// Counts down while the collider is off; at zero the centre area is probed for a reset.
    /// </summary>
    [SerializeField] private float reset_timer;
    /// <summary>
    /// Seconds CrumbleAnimCoroutine keeps crumbleIEnum set after isCrumbling changes, which blocks
    /// new triggers from Update.
    /// </summary>
    [SerializeField] private float graceDur = 1;
    [SerializeField] private float resetDur = 5;

    [Header("Particles")]
    [SerializeField] private GameObject crumbleParticle;

    private IEnumerator respawnCheckIEnum;
    private IEnumerator crumbleIEnum;

    private void Awake()
    {
        checkColInDirAllArray = new Collider2D[10];
        myCollider = GetComponent<Collider2D>();
        sr = GetComponent<SpriteRenderer>();
        anim = GetComponent<Animator>();
        // Example: centre (0,0), extents (1,0.5) gives leftCorner (-2.1,1.6) and rightCorner
        // (2.1,-1.6).
        leftCorner = new Vector2(myCollider.bounds.center.x - myCollider.bounds.extents.x - 1.1f, myCollider.bounds.center.y + myCollider.bounds.extents.y + 1.1f);
        rightCorner = new Vector2(myCollider.bounds.center.x + myCollider.bounds.extents.x + 1.1f, myCollider.bounds.center.y - myCollider.bounds.extents.y - 1.1f);
        // Needs a parent that has a CrumblingFloorManager; without one the next call throws.
        crumblingFloorManager = transform.parent.GetComponent<CrumblingFloorManager>();

        tempCollidersOnTop = tempCollidersOnBot = tempCollidersOnLeft = tempCollidersOnRight = new List<Collider2D>();
        crumblingOrder = new List<CrumblingFloor>();

        crumblingFloorManager.AddCrumblingFloor(this);

        // Init runs here and again in OnEnable, so the first activation resets the floor twice.
        Init();
    }

    void Start()
    {
    }

    protected void OnEnable()
    {
        // Subscribing is delayed one frame through AddListener; Init is then re-run on each player
        // respawn.
        if (gameObject.activeSelf == true)
            StartCoroutine(AddListener());

        Init();
    }

    protected void OnDisable()
    {
        // Init and the coroutine stops run after unsubscribing, so the floor is back at its
        // baseline while inactive.
        GameManager.instance.OnPlayerRespawnEvents.RemoveListener(Init);
        Init();

        if(respawnCheckIEnum != null)
            StopCoroutine(respawnCheckIEnum);

        if(crumbleIEnum != null)
            StopCoroutine(crumbleIEnum);
    }
    #region Delegates
    protected IEnumerator AddListener()
    {
        yield return null;

        GameManager.instance.OnPlayerRespawnEvents.AddListener(Init);
    }

    protected IEnumerator RemoveListener()
    {
        yield return null;

        GameManager.instance.OnPlayerRespawnEvents.RemoveListener(Init);
    }
    #endregion
    void Update()
    {
        if (!GameManager.instance.playerIsInLaunchMode)
        {
            // A disabled collider means the floor has crumbled, so it waits for reset_timer and
            // then for an empty centre area before telling the manager once.
            if(myCollider.enabled == false)
            {
                if(reset_timer > 0)
                {
                    reset_timer -= Time.deltaTime;
                }
                else
                {
                    CheckColsInDirAll(ignoredColliders, interact_layers, ref checkActorValueCenter);

                    if (checkActorValueCenter == 0)
                    {
                        if (isResetted == false)
                        {
                            isResetted = true;
                            crumblingFloorManager.AddResetCount();
                        }
                    }
                    else
                    {
                        // Something still occupies the area, so it tries again after 0.2 seconds
                        // rather than every frame.
                        reset_timer = 0.2f;
                    }
                }
            }

            tempCollidersOnTop = collidersOnTop;
            tempCollidersOnBot = collidersOnBot;
            tempCollidersOnLeft = collidersOnLeft;
            tempCollidersOnRight = collidersOnRight;

            // The checkActorValue fields end up holding the counts for this frame; the lists are
            // kept for Triggered to pass to the manager.
            collidersOnTop = CheckColsInDirAll(Vector2.up, ignoredColliders, interact_layers, ref checkActorValueUp).ToList();
            collidersOnBot = CheckColsInDirAll(Vector2.down, ignoredColliders, interact_layers, ref checkActorValueDown).ToList();
            collidersOnLeft = CheckColsInDirAll(Vector2.left, ignoredColliders, interact_layers, ref checkActorValueLeft).ToList();
            collidersOnRight = CheckColsInDirAll(Vector2.right, ignoredColliders, interact_layers, ref checkActorValueRight).ToList();

            if (myCollider.enabled == true)
            {
                //For if something activated
                if (crumbleIEnum == null && actorValueUp + actorValueDown + actorValueLeft + actorValueRight < checkActorValueUp + checkActorValueDown + checkActorValueLeft + checkActorValueRight)
                {
                    if (actorValueUp < checkActorValueUp)
                        Triggered(true);
                    else if (actorValueDown < checkActorValueDown)
                        Triggered(true);
                    else if (actorValueLeft < checkActorValueLeft)
                        Triggered(true);
                    else if (actorValueRight < checkActorValueRight)
                        Triggered(true);
                }

                // Something left, so the baseline is lowered to the new counts and the manager is
                // told through Triggered(false) without crumbling.
                if (actorValueUp + actorValueDown + actorValueLeft + actorValueRight > checkActorValueUp + checkActorValueDown + checkActorValueLeft + checkActorValueRight)
                {
                    if (actorValueUp != checkActorValueUp)
                        actorValueUp = checkActorValueUp;
                    if (actorValueDown != checkActorValueDown)
                        actorValueDown = checkActorValueDown;
                    if (actorValueLeft != checkActorValueLeft)
                        actorValueLeft = checkActorValueLeft;
                    if (actorValueRight != checkActorValueRight)
                        actorValueRight = checkActorValueRight;

                    Triggered(false);
                }
            }

            if (anim.speed != 1)
                anim.speed = 1;
        }
        else
        {
            // Speed 0 freezes the crumble animation for as long as the player is in launch mode.
            if (anim.speed != 0)
                anim.speed = 0;
        }
    }

    /// <summary>
    /// True when the grown bounds area holds no collider on interact_layers other than this one and
    /// the ignored ones.
    /// </summary>
    public bool CheckCrumbleReset()
    {
        CheckColsInDirAll(ignoredColliders, interact_layers, ref checkActorValueCenter);

        if (checkActorValueCenter == 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// True when any direction's count from the last query fell below the stored baseline, which
    /// means something moved away on that side.
    /// </summary>
    public bool CheckCrumble()
    {
        if (checkActorValueUp < actorValueUp)
        {
            return true;
        }
        else if (checkActorValueDown < actorValueDown)
        {
            return true;
        }
        else if (checkActorValueLeft < actorValueLeft)
        {
            return true;
        }
        else if (checkActorValueRight < actorValueRight)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Called when an object is on the vicinity of this object.
    /// Triggered will tell us if the object is possible to break this object.
    /// This will count the amount of colliders on the surroundings on the start and on Update,
    /// after being counted on the Update this will be called to determine if the update is an addition or means something disappeared.
    /// </summary>
    private void Triggered(bool willCrumble)
    {
        if (debug)
            print(gameObject.name + " Triggered: " + willCrumble);

        // The baseline is copied first, so the comparison in Update does not fire this again for
        // the same change.
        actorValueUp = checkActorValueUp;
        actorValueDown = checkActorValueDown;
        actorValueLeft = checkActorValueLeft;
        actorValueRight = checkActorValueRight;

        bool doCrumble = false;

        // All four lists reach the manager because these are separate ifs; doCrumble is true when
        // any call returns true.
        if (crumblingFloorManager.UpdateColliderList(collidersOnTop))
        {
            if (debug)
                print(gameObject.name+" crumblingFloorManager.UpdateColliderList OnTop true");
            if(doCrumble == false)
                doCrumble = true;
        }

        if (crumblingFloorManager.UpdateColliderList(collidersOnBot))
        {
            if (debug)
                print(gameObject.name+" crumblingFloorManager.UpdateColliderList OnBot true");
            if (doCrumble == false)
                doCrumble = true;
        }

        if (crumblingFloorManager.UpdateColliderList(collidersOnLeft))
        {
            if (debug)
                print(gameObject.name+" crumblingFloorManager.UpdateColliderList OnLeft true");
            if (doCrumble == false)
                doCrumble = true;
        }

        if (crumblingFloorManager.UpdateColliderList(collidersOnRight))
        {
            if (debug)
                print(gameObject.name+" crumblingFloorManager.UpdateColliderList OnRight true");
            if (doCrumble == false)
                doCrumble = true;
        }

        if (willCrumble == true)
        {
            crumblingFloors.Clear();

            if (debug)
                print(gameObject.name+"crumblingFloorManager.CrumbleCheck()");

            // CrumbleCheck is always called because it sits first in the &&; Crumble starts only
            // when both the manager and at least one list agree.
            if (crumblingFloorManager.CrumbleCheck() && doCrumble)
                Crumble(false);
        }
        else
        {
            crumblingFloorManager.SetActorToCollider();
        }
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        // A GlowbugBlast entering the trigger crumbles the floor directly, skipping the count
        // comparison and the manager checks.
        if(collision.GetComponent<GlowbugBlast>() != null)
        {
            Crumble(false);
        }
    }

    /// <summary>
    /// After 0.2 seconds it calls Init and clears the handle, so Init's stop does not target a
    /// finished coroutine.
    /// </summary>
    IEnumerator RespawnCheckCoroutine()
    {
        yield return new WaitForSeconds(0.2f);

        Init();

        respawnCheckIEnum = null;
    }

    /// <summary>
    /// Restores the floor through Init after half a second.
    /// </summary>
    IEnumerator DelayEnable()
    {
        yield return new WaitForSeconds(0.5f);

        Init();
    }

    /// <summary>
    /// Restores the floor to its uncrumbled state and stops both coroutines, so a pending grace
    /// period cannot outlive the reset.
    /// </summary>
    public void Init()
    {
        if (respawnCheckIEnum != null)
            StopCoroutine(respawnCheckIEnum);
        if (crumbleIEnum != null)
            StopCoroutine(crumbleIEnum);
        respawnCheckIEnum = null;
        crumbleIEnum = null;

        isResetted = false;
        crumblingFloorManager.ResetProperties();
        isCrumbling = isInitialCrumbling;
        isPlayingCrumbleAnim = isInitialCrumbling;
        if (isInitialCrumbling)
        {
            anim.Play("Cracked");
        }
        else
        {
            anim.Play("Idle");
        }

        // A fresh timer means a later crumble waits the full resetDur before the reset probe runs.
        reset_timer = resetDur;

        sr.enabled = true;
        if (anim != null)
            anim.SetBool("IsBreaking", false);
        myCollider.enabled = true;

        
        // The new baseline goes into the actorValue fields, so colliders already touching the
        // floor at reset do not count as arrivals in Update.
        CheckColsInDirAll(Vector2.up, ignoredColliders, interact_layers, ref actorValueUp);
        CheckColsInDirAll(Vector2.down, ignoredColliders, interact_layers, ref actorValueDown);
        CheckColsInDirAll(Vector2.left, ignoredColliders, interact_layers, ref actorValueLeft);
        CheckColsInDirAll(Vector2.right, ignoredColliders, interact_layers, ref actorValueRight);

        crumblingFloors.Clear();
        crumblingOrder.Clear();
    }

    /// <summary>
    /// Ends crumbling and turns the collider back on without touching the animator or the baseline
    /// counts.
    /// </summary>
    public void ResetCrumbleAnim()
    {
        isCrumbling = false;

        reset_timer = resetDur;

        myCollider.enabled = true;

        crumblingFloors.Clear();
        crumblingOrder.Clear();
    }

    /// <summary>
    /// The first call plays Cracking. A call made while the animation is already playing moves it
    /// to the breaking state instead. Only an interrupt restarts a running grace coroutine.
    /// </summary>
    public void Crumble(bool isInterrupt)
    {
        if (debug)
            print(gameObject.name + " Crumble(" + isInterrupt + ") (crumbleIEnum == null):" + (crumbleIEnum == null));

        if (anim != null)
        {
            if (isPlayingCrumbleAnim == false)
            {
                if (debug)
                    print(gameObject.name + " CrumbleAnimCoroutine Cracking");

                anim.Play("Cracking");
                isPlayingCrumbleAnim = true;
            }
            else
            {
                if (debug)
                    print(gameObject.name + " CrumbleAnimCoroutine Breaking");

                // Cracked is forced unless it is already Cracked or Breaking, so IsBreaking takes
                // effect from a state that leads to breaking.
                if (!anim.GetCurrentAnimatorStateInfo(0).IsName("Cracked") && !anim.GetCurrentAnimatorStateInfo(0).IsName("Breaking"))
                    anim.Play("Cracked");

                // Setting isCrumbling to false here can end the WaitUntil of a running
                // CrumbleAnimCoroutine that started while it was true.
                isCrumbling = false;
                anim.SetBool("IsBreaking", true);
            }
        }

        if (crumbleIEnum == null)
        {
            if (debug)
                print(gameObject.name + "crumbleIEnum == null");

            crumbleIEnum = CrumbleAnimCoroutine();
            StartCoroutine(crumbleIEnum);
        }
        else if (isInterrupt)
        {
            if (debug)
                print(gameObject.name + "crumbleIEnum != null && isInterrupt");

            // An interrupt starts a new chain, so the old list of visited floors is dropped before
            // the coroutine restarts.
            crumblingFloors.Clear();
            StopCoroutine(crumbleIEnum);
            crumbleIEnum = CrumbleAnimCoroutine();
            StartCoroutine(crumbleIEnum);
        }
        else if (debug)
        {
            print(gameObject.name + "crumbleIEnum != null && !isInterrupt");
        }
    }

    /// <summary>
    /// The state is captured at start; the coroutine waits until CrumbleAnim or Crumble flips
    /// isCrumbling, then waits graceDur, then clears the handle that gates Update and Crumble.
    /// </summary>
    IEnumerator CrumbleAnimCoroutine()
    {
        bool temp = isCrumbling;

        yield return new WaitUntil(() => temp != isCrumbling);
        yield return new WaitForSeconds(graceDur);

        crumbleIEnum = null;
    }

    /// <summary>
    /// Flips isCrumbling and spreads the change to neighbours.
    /// </summary>
    public void CrumbleAnim()
    {
        CrumbleAnim(!isCrumbling);
    }

    /// <summary>
    /// Spreads a non-crumbling state to neighbours; it does not flip the current value.
    /// </summary>
    public void BreakAnim()
    {
        CrumbleAnim(false);
    }

    /// <summary>
    /// This floor is added to its own chain before probing, so a neighbour that checks back against
    /// this floor sees it and skips it.
    /// </summary>
    public void CrumbleAnim(bool _isCrumbling)
    {
        if (debug)
            print(gameObject.name + " CrumbleAnim " + _isCrumbling);

        crumblingFloors.Add(this);
        isCrumbling = _isCrumbling;

        if (debug)
            print("Crumble: " + gameObject.name + " isCrumble " + isCrumbling);

        CrumblingFloor crumblingFloor = null;
        // The buffer passed to CrumbleSignalCheck is replaced inside it by the query result, so
        // its one-slot size does not limit the hits.
        Collider2D[] col2d = new Collider2D[1];
        int col2dLength = 0;

        CrumbleSignalCheck(Vector2.left, ref crumblingFloor, ref crumblingOrder, col2d, ref col2dLength);
        CrumbleSignalCheck(Vector2.right, ref crumblingFloor, ref crumblingOrder, col2d, ref col2dLength);
        CrumbleSignalCheck(Vector2.up, ref crumblingFloor, ref crumblingOrder, col2d, ref col2dLength);
        CrumbleSignalCheck(Vector2.down, ref crumblingFloor, ref crumblingOrder, col2d, ref col2dLength);

        for (int i = 0; i < crumblingOrder.Count; i++)
        {
            // A neighbour already crumbling starts a fresh chain holding only this floor;
            // otherwise this floor is appended to its list.
            if (crumblingOrder[i].isCrumbling == true) crumblingOrder[i].crumblingFloors.Clear();
            crumblingOrder[i].crumblingFloors.Add(this);
            if (debug)
                print(gameObject.name + " affects " + crumblingOrder[i].gameObject.name);
            // Each neighbour is interrupted, which restarts its coroutine and clears its list; the
            // signal then moves on when its own CrumbleAnim runs.
            crumblingOrder[i].Crumble(true);
        }

        crumblingOrder.Clear();
    }

    /// <summary>
    /// Only the first collider found on crumble_layer in the direction is considered. Because
    /// crumblingOrder is the field passed by ref, the Distinct reassignment replaces the field's
    /// list.
    /// </summary>
    private void CrumbleSignalCheck(Vector2 direction, ref CrumblingFloor crumblingFloor, ref List<CrumblingFloor> crumblingOrder, Collider2D[] col2d, ref int col2dLength)
    {
        bool canCrumble = true;
        col2d = CheckColsInDirAll(direction, ignoredColliders, crumble_layer, ref col2dLength);
        if(col2dLength > 0)
        {
            if (debug)
                print(gameObject.name + " Something on " + direction);

            crumblingFloor = col2d[0].GetComponent<CrumblingFloor>();
            if (crumblingFloor != null)
            {
                if (debug)
                    print(gameObject.name + " isCrumbling: " + isCrumbling);

                if (debug)
                    print(crumblingFloor.gameObject.name + " isCrumbling: " + crumblingFloor.isCrumbling);

                // A neighbour in the opposite state loses its chain, so it can be signalled again,
                // unless this floor started out crumbling.
                if (isCrumbling != crumblingFloor.isCrumbling && !isInitialCrumbling)
                {
                    crumblingFloor.crumblingFloors.Clear();
                }


                if (debug)
                    print(gameObject.name + " crumblingFloors.Count: " + crumblingFloors.Count);

                if (debug)
                    print(crumblingFloor.gameObject.name + " crumblingFloor.crumblingFloors.Count: " + crumblingFloor.crumblingFloors.Count);

                // Blocks the neighbour if the two chains share any floor or if the neighbour is
                // already in its own chain. Example: A signals B, so B's list holds A. When B
                // probes A, A's list holds A and A is skipped. An empty list on either side lets
                // the neighbour through.
                for (int i = 0; i < crumblingFloors.Count; i++)
                {
                    for (int j = 0; j < crumblingFloor.crumblingFloors.Count; j++)
                    {
                        if (debug)
                            print(gameObject.name + " Check " + crumblingFloors[i].gameObject.name);
                        if (debug)
                            print(gameObject.name + " Check " + crumblingFloor.crumblingFloors[j].gameObject.name);
                        if (debug)
                            print(gameObject.name + " Check " + crumblingFloor.gameObject.name);

                        if (crumblingFloors[i] == crumblingFloor.crumblingFloors[j] || crumblingFloor == crumblingFloor.crumblingFloors[j])
                        {

                            canCrumble = false;
                            break;
                        }
                    }

                    if (!canCrumble)
                        break;
                }

                if (debug)
                    print("Something on " + direction + ": " + canCrumble);

                if (canCrumble)
                {
                    if (debug)
                        print(gameObject.name + " affects " + crumblingFloor.gameObject.name);

                    crumblingOrder.Add(crumblingFloor);

                    // Distinct keeps a neighbour found in two directions from being signalled
                    // twice.
                    crumblingOrder = crumblingOrder.Distinct().ToList();
                }
            }
        }
    }

    /// <summary>
    /// After one frame it passes the opposite of this floor's state to the given floor's
    /// CrumbleAnim.
    /// </summary>
    IEnumerator CrumbleCoroutine(CrumblingFloor cr)
    {
        yield return null;
        cr.CrumbleAnim(!isCrumbling);
    }

    void EnableCrumbleParticleAnimCall()
    {
        crumbleParticle.SetActive(true);
    }

    /// <summary>
    /// With the collider off, Update starts the reset_timer countdown and the centre probe.
    /// </summary>
    void DisableCollider()
    {
        myCollider.enabled = false;
    }

    #region CheckCollider
    /// <summary>
    /// Probes with interact_layers and the serialized ignore list, and writes the count into
    /// checkActorValueUp whatever direction is given.
    /// </summary>
    public Collider2D[] CheckColsInDirAll(Vector2 dir)
    {
        return CheckColsInDirAll(dir, ignoredColliders, interact_layers, ref checkActorValueUp);
    }

    /// <summary>
    /// Only the sign of each axis matters, and x is tested before y, so a diagonal gets a side
    /// strip. A zero vector probes the collider's own area inset by 0.1.
    /// </summary>
    public Collider2D[] CheckColsInDirAll(Vector2 dir, Collider2D[] colException, LayerMask layer, ref int val)
    {
        val = 0;
        List<Collider2D> col = new List<Collider2D>();

        Vector2 leftC = Vector2.zero;
        Vector2 rightC = Vector2.zero;

        // X-axis
        if (dir.x > 0)   // right
        {
            // Example for right: centre (0,0), extents (1,0.5), crumbleDist 1 gives the area
            // (1,0.4) to (2,-0.4). The 0.1 insets keep tiles touching at corners out of the side
            // strips.
            leftC = new Vector2(myCollider.bounds.center.x + myCollider.bounds.extents.x, myCollider.bounds.center.y + myCollider.bounds.extents.y - .1f);
            rightC = new Vector2(myCollider.bounds.center.x + myCollider.bounds.extents.x + crumbleDist, myCollider.bounds.center.y - myCollider.bounds.extents.y + .1f);
        }
        else if (dir.x < 0)  // left
        {
            leftC = new Vector2(myCollider.bounds.center.x - myCollider.bounds.extents.x - crumbleDist, myCollider.bounds.center.y + myCollider.bounds.extents.y - .1f);
            rightC = new Vector2(myCollider.bounds.center.x - myCollider.bounds.extents.x, myCollider.bounds.center.y - myCollider.bounds.extents.y + .1f);
        }
        // Y-axis
        else if (dir.y > 0)    // up
        {
            // Example for up with the same bounds: the area is (-0.9,1.5) to (0.9,0.5).
            leftC = new Vector2(myCollider.bounds.center.x - myCollider.bounds.extents.x + .1f, myCollider.bounds.center.y + myCollider.bounds.extents.y + crumbleDist);
            rightC = new Vector2(myCollider.bounds.center.x + myCollider.bounds.extents.x - .1f, myCollider.bounds.center.y + myCollider.bounds.extents.y);
        }
        else if (dir.y < 0)    // down
        {
            leftC = new Vector2(myCollider.bounds.center.x - myCollider.bounds.extents.x + .1f, myCollider.bounds.center.y - myCollider.bounds.extents.y);
            rightC = new Vector2(myCollider.bounds.center.x + myCollider.bounds.extents.x - .1f, myCollider.bounds.center.y - myCollider.bounds.extents.y - crumbleDist);
        }
        else if (dir.x == 0 && dir.y == 0)
        {
            leftC = new Vector2(myCollider.bounds.center.x - myCollider.bounds.extents.x + .1f, myCollider.bounds.center.y + myCollider.bounds.extents.y - .1f);
            rightC = new Vector2(myCollider.bounds.center.x + myCollider.bounds.extents.x - .1f, myCollider.bounds.center.y - myCollider.bounds.extents.y + .1f);
        }

        // Clearing first matters because the query fills only as many slots as it finds; old
        // entries would otherwise be counted again.
        System.Array.Clear(checkColInDirAllArray, 0, checkColInDirAllArray.Length);
        Physics2D.OverlapAreaNonAlloc(leftC, rightC, checkColInDirAllArray, (int)layer);
        //check colliders from LayerMask layer if it not null, not equal to this.myCollider, and not in colException.
        for (int i = 0; i < checkColInDirAllArray.Length; i++)
        {
            if (checkColInDirAllArray[i] == null)
            {
                continue;
            }

            //we check exceptions for colliders we don't want
            bool isException = checkColInDirAllArray[i] == myCollider;
            // The loop stops at the first match, and val counts only colliders that pass, so val
            // equals the length of the returned array.
            for (int j = 0; j < colException.Length && !isException; j++)
            {
                isException = checkColInDirAllArray[i] == colException[j];
            }

            if (isException)
                continue;

            col.Add(checkColInDirAllArray[i]);
            val++;
        }

        return col.ToArray();
    }

    /// <summary>
    /// Same filter as the directional overload, but over the grown area stored in Awake, which
    /// reaches 1.1 units past the collider on every side.
    /// </summary>
    public Collider2D[] CheckColsInDirAll(Collider2D[] colException, LayerMask layer, ref int val)
    {
        val = 0;
        List<Collider2D> col = new List<Collider2D>();

        System.Array.Clear(checkColInDirAllArray, 0, checkColInDirAllArray.Length);
        Physics2D.OverlapAreaNonAlloc(leftCorner, rightCorner, checkColInDirAllArray, (int)layer);
        //check colliders from LayerMask layer if it not null, not equal to this.myCollider, and not in colException.
        for (int i = 0; i < checkColInDirAllArray.Length; i++)
        {
            if (checkColInDirAllArray[i] == null)
            {
                continue;
            }

            //we check exceptions for colliders we don't want
            bool isException = checkColInDirAllArray[i] == myCollider;
            for (int j = 0; j < colException.Length && !isException; j++)
            {
                isException = checkColInDirAllArray[i] == colException[j];
            }

            if (isException)
                continue;

            col.Add(checkColInDirAllArray[i]);
            val++;
        }

        return col.ToArray();
    }
    #endregion
}
