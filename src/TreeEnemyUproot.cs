/*
 * Drives a tree hazard that follows the player's ground position while hidden, then rises out of a
 * solid, bounces the actors standing on it, waits and sinks back. Update does all the work. While
 * launchTimer is positive it steers the parent transform toward player.groundPos. Once launchTimer
 * reaches zero, it sets an upward Speed.y, and MoveVPlatform applies that speed in whole-unit
 * steps until the bumper_layer probe blocks it. The first block sets isUprooted, which starts the
 * uprootTimer countdown and later reverses Speed.y; the block that ends the sinking starts the
 * coroutine that turns bumperGO off. OnEnable resets speed and flags on each enable, and the FMOD
 * instances created in Awake are paused while time is frozen and released on destroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using DG.Tweening;
using UnityEngine.Events;
using FMODUnity;
using FMOD.Studio;

/// <summary>
/// The required BoxCollider2D becomes myCollider, whose bounds build every probe box and ray in
/// this class, and the Rigidbody2D is passed to FMOD when a sound is attached.
/// </summary>
[RequireComponent(typeof(Rigidbody2D))]
[RequireComponent(typeof(BoxCollider2D))]
public class TreeEnemyUproot : GhostActor, IPlatform
{
    [Header("TreeEnemy Properties")]
    public TreeEnemy treeEnemy;
    SpriteRenderer sr;
    /// <summary>
    /// Shown instead of the sprite while launchTimer runs and the tree is not uprooted.
    /// </summary>
    public GameObject treeUprootParticles;
    SpriteRenderer treeUprootParticleSR;

    /// <summary>
    /// Passed to CheckColInDir on every vertical step; a bumper collider that matches an entry
    /// here, or any entry when ghost states differ, never stops the movement.
    /// </summary>
    public Collider2D[] ignoredColliders;


    [Header("TreeEnemyUproot Properties")]
    public float originalSpeed;
    /// <summary>
    /// Only y is written here: 0 while idle, positive while rising, negative while sinking.
    /// </summary>
    public Vector2 Speed;
    public float bounceForce;

    [SerializeField]
    public Vector2 originalPosition;
    /// <summary>
    /// Seconds to stay up after the rise is blocked; it counts down only while isUprooted, and
    /// DisableGameObject zeroes it to force an immediate sink.
    /// </summary>
    public float uprootTimer;
    /// <summary>
    /// While positive, the tree tracks the player hidden; OnEnable does not reset it, so the value
    /// it holds when enabled decides how long tracking lasts.
    /// </summary>
    public float launchTimer;

    [SerializeField]
    bool isUprooted;
    [SerializeField]
    bool isDownroot;
    public float uprootTrackSpeed;


    [SerializeField]
    LayerMask ground_layer;

    [SerializeField]
    Vector2 currentHeldPos;

    [SerializeField]
    float bounce_timer;

    [Header("Player Properties")]
    public Player player;
    /// <summary>
    /// player.groundReached as seen on the previous tracked frame, so a landing frame snaps x even
    /// when the tree overlaps a solid.
    /// </summary>
    public bool playerWasGroundReached;

    [Header("Bumper Variables")]
    [SerializeField]
    Transform bumperGO;


    [Header("Layer Properties")]
    public LayerMask solid_layer;
    /// <summary>
    /// Vertical steps stop when the one-unit probe in the step direction finds this layer.
    /// </summary>
    public LayerMask bumper_layer;
    public LayerMask entities_layer;

    /// <summary>
    /// Holds fractional movement left over between frames, so small per-frame speeds still add up
    /// to whole-unit steps.
    /// </summary>
    public Vector2 movementCounter = Vector2.zero;

    [SerializeField]
    float checkValue;

    [SerializeField]
    float groundCheckDist = 1f;
    [SerializeField]
    float chaseOffset = 1f;

    [Header("Entity Check")]
    [SerializeField]
    public List<Actor> EntitiesOnTop = new List<Actor>();

    [Header("Sound Properties")]
    [EventRef]
    public string treeUprootEventPath;
    [SerializeField]
    private FMOD.Studio.EventInstance treeUprootSound;

    [EventRef]
    public string treeDownrootEventPath;
    [SerializeField]
    private FMOD.Studio.EventInstance treeDownrootSound;

    FMOD.Studio.PLAYBACK_STATE playbackState;

    Collider2D myCollider;

    /// <summary>
    /// Handle of the pending DelayDisableCoroutine, null when none is running, so a single frame
    /// cannot start it twice.
    /// </summary>
    IEnumerator delayDisableIenum;

    [SerializeField]
    float delayDisableDuration = 0.2f;

    private void Awake()
    {
        myCollider = GetComponent<Collider2D>();

        // When Speed.y is zero, originalSpeed keeps its inspector value.
        if (Speed.y != 0)
        {
            originalSpeed = Speed.y;
        }

        originalPosition = transform.localPosition;

        treeUprootSound = RuntimeManager.CreateInstance(treeUprootEventPath);
        treeDownrootSound = RuntimeManager.CreateInstance(treeDownrootEventPath);

        sr = GetComponent<SpriteRenderer>();

        treeUprootParticleSR = treeUprootParticles.GetComponent <SpriteRenderer>();
    }

    void Start()
    {
        
    }

    /// <summary>
    /// Places the parent at the player's ground position before anything is visible, shifted half a
    /// width away from a missing floor side.
    /// </summary>
    void OnEnable()
    {
        if (gameObject.activeSelf)
        {
            // Subscribes DisableGameObject to the respawn event one frame later, through the
            // AddListener coroutine.
            StartCoroutine(AddListener());
        }

        sr.enabled = false;

        float offSet = 0;

        // Horizontal rays from each side edge look for floor continuing beside the tree within
        // groundCheckDist.
        RaycastHit2D leftGround = Physics2D.Raycast(new Vector2(transform.position.x - myCollider.bounds.extents.x, transform.position.y), Vector2.left, groundCheckDist, ground_layer);
        RaycastHit2D rightGround = Physics2D.Raycast(new Vector2(transform.position.x + myCollider.bounds.extents.x, transform.position.y), Vector2.right, groundCheckDist, ground_layer);

        // Example with a half-width of 1: no floor on the left gives +1, which shifts the tree
        // right. When both sides are empty, the right check runs last and wins with -1.
        if (leftGround.collider == null)
        {
            offSet = myCollider.bounds.extents.x;
        }
        if (rightGround.collider == null)
        {
            offSet = -myCollider.bounds.extents.x;
        }

        if (player != null)
        {
            // Moving the parent, not this transform, requires a parent to exist.
            transform.parent.position = new Vector2(player.groundPos.x + offSet, player.groundPos.y);
        }

        Speed.y = 0;

        // Re-arms the short bounce window for this activation.
        bounce_timer = 0.1f;

        isDownroot = false;
        isUprooted = false;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        GameManager.instance.OnPlayerRespawnEvents.RemoveListener(DisableGameObject);

        isDownroot = false;
        isUprooted = false;

        sr.enabled = false;

        // The uproot sound is cut at once, while the downroot sound may fade out.
        treeUprootSound.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        treeDownrootSound.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
    }

    private void OnDestroy()
    {
        treeUprootSound.release();
        treeDownrootSound.release();
    }

    IEnumerator AddListener()
    {
        yield return null;
        GameManager.instance.OnPlayerRespawnEvents.AddListener(DisableGameObject);
    }
    /// <summary>
    /// Each frame syncs colors, swaps sprite and particles, then runs either the tracking phase or
    /// the launch check, followed by the uprooted countdown and one vertical move.
    /// </summary>
    void Update()
    {
        ColorMatcher();

        // The sprite shows only after tracking ends or once uprooted; before that, the particles
        // stand in for it.
        if (isUprooted || launchTimer <= 0)
        {
            sr.enabled = true;

            if(treeUprootParticles.activeSelf)
            {
                treeUprootParticles.SetActive(false);
            }
        }
        else
        {
            sr.enabled = false;

            if(!treeUprootParticles.activeSelf)
            {
                treeUprootParticles.SetActive(true);
            }
        }


        if (!GameManager.instance.isTimeFrozen)
        {
            bool isPaused;
            treeUprootSound.getPaused(out isPaused);
            if (isPaused)
            {
                treeUprootSound.setPaused(false);
            }

            treeDownrootSound.getPaused(out isPaused);
            if (isPaused)
            {
                treeDownrootSound.setPaused(false);
            }

            // Downward rays of length 1 start groundCheckDist beyond each side at the collider's
            // top edge. A null result means the floor ends on that side, which later blocks
            // horizontal motion toward it.
            RaycastHit2D leftGround = Physics2D.Raycast(new Vector2(transform.position.x - myCollider.bounds.extents.x - groundCheckDist, myCollider.bounds.center.y + myCollider.bounds.extents.y), Vector2.down, 1, ground_layer);
            RaycastHit2D rightGround = Physics2D.Raycast(new Vector2(transform.position.x + myCollider.bounds.extents.x + groundCheckDist, myCollider.bounds.center.y + myCollider.bounds.extents.y), Vector2.down, 1, ground_layer);

            if (launchTimer > 0)
            {
                launchTimer -= Time.deltaTime;

                checkValue = uprootTrackSpeed;

                Vector2 pos = Vector2.zero;

                // pos only marks that a side is open; vertical tracking below overwrites it and
                // tests it against zero.
                if (leftGround.collider == null)
                {
                    pos = transform.position;
                }
                else if (rightGround.collider == null)
                {
                    pos = transform.position;

                }

                //Horizontal Tracking
                if (currentHeldPos.x != player.groundPos.x && !isUprooted)
                {
                    // x snaps only on frames where the player stands on ground, and only when the
                    // tree is out of any solid or the player has just landed.
                    if (player.groundReached)
                    {
                        if (!CheckColAtPlace(Vector2.zero, solid_layer) || !playerWasGroundReached)
                        {
                            sr.enabled = false;
                            // Snaps to the nearest multiple of originalSpeed: groundPos.x 13.4
                            // with originalSpeed 4 gives Round(3.35)=3, so x becomes 12.
                            transform.parent.position = new Vector2(Mathf.Round(player.groundPos.x / originalSpeed) * originalSpeed, player.groundPos.y);
                            print("player.groundPos.x: " + player.groundPos.x);
                            print("transform.parent.position.x: " + transform.parent.position.x);
                        }
                        playerWasGroundReached = true;
                    }
                    else
                    {
                        playerWasGroundReached = false;
                    }
                }

                //Vertical Tracking
                if (currentHeldPos.y != player.groundPos.y)
                {
                    sr.enabled = false;

                    // The parent jumps straight to the player's new ground height, and the edge
                    // rays are recast so they describe the new height.
                    transform.parent.position = new Vector2(transform.parent.position.x, player.groundPos.y);

                    leftGround = Physics2D.Raycast(new Vector2(transform.position.x - myCollider.bounds.extents.x - groundCheckDist, myCollider.bounds.center.y + myCollider.bounds.extents.y), Vector2.down, 1, ground_layer);
                    rightGround = Physics2D.Raycast(new Vector2(transform.position.x + myCollider.bounds.extents.x + groundCheckDist, myCollider.bounds.center.y + myCollider.bounds.extents.y), Vector2.down, 1, ground_layer);

                    // True when the player's ground rose by more than 1, for example from a held y
                    // of 5 to 8 (5-8=-3).
                    if (currentHeldPos.y - player.groundPos.y < -1)
                    {
                        if (leftGround.collider == null)
                        {
                            // A missing left floor shifts the parent right by the full probe
                            // reach, and a missing right floor shifts it left, so the tree lands
                            // inward from the ledge.
                            checkValue = myCollider.bounds.extents.x + groundCheckDist + 1;
                            pos = transform.position;
                        }
                        else if (rightGround.collider == null)
                        {
                            checkValue = -myCollider.bounds.extents.x - groundCheckDist - 1;
                            pos = transform.position;
                        }

                        if (pos != Vector2.zero)
                        {
                            // Because checkValue is overwritten only in the two branches above,
                            // this check passes only when one of them set the shift.
                            if (Mathf.Abs(checkValue) == myCollider.bounds.extents.x + groundCheckDist + 1)
                            {
                                transform.parent.position = new Vector2(pos.x + checkValue, player.groundPos.y);
                            }
                        }
                    }

                    // Recording the handled position keeps this snap from repeating every frame.
                    currentHeldPos = player.groundPos;
                }

                checkValue = uprootTrackSpeed;

                // Outside chaseOffset the sign points toward the player; inside it the speed
                // becomes zero.
                if (Mathf.Abs(transform.parent.transform.position.x - player.groundPos.x) > chaseOffset)
                {
                    if (transform.parent.transform.position.x < player.groundPos.x)
                    {
                        checkValue *= 1;
                    }
                    if (transform.parent.transform.position.x > player.groundPos.x)
                    {
                        checkValue *= -1;
                    }
                }
                else
                {
                    // When floor is missing on both sides and the tree is idle, it teleports
                    // straight under the player instead of sliding.
                    if (leftGround.collider == null && rightGround.collider == null && Speed.y == 0 && !isUprooted)
                    {
                        sr.enabled = false;

                        transform.parent.transform.position = player.groundPos;
                    }

                    checkValue = 0;
                }

                // Never slides toward a side where the floor ends.
                if (leftGround.collider == null && checkValue < 0)
                {
                    checkValue = 0;
                }
                if (rightGround.collider == null && checkValue > 0)
                {
                    checkValue = 0;
                }


                // The move is converted to whole units by MoveHPlatform; the y stays pinned to
                // player.groundPos.y.
                MoveHPlatform(checkValue * Time.deltaTime);

                Debug.DrawRay(new Vector2(transform.position.x - myCollider.bounds.extents.x - groundCheckDist, myCollider.bounds.center.y + myCollider.bounds.extents.y), Vector2.down, Color.red);
                Debug.DrawRay(new Vector2(transform.position.x + myCollider.bounds.extents.x + groundCheckDist, myCollider.bounds.center.y + myCollider.bounds.extents.y), Vector2.down, Color.red);


                //Launch Entity
                if (Speed.y > 0 || isUprooted)
                {
                    // The probe box shrinks by an extra 1 on each side, so only actors well inside
                    // the tree's area count.
                    if(CheckColAtPlace(Vector2.zero, 1f, entities_layer))
                    {
                        if (EntitiesOnTop.Count > 0)
                        {
                            for ( int i = 0; i < EntitiesOnTop.Count; i++)
                            {
                                
                                // Each actor is placed on the top edge, truncated to integers:
                                // with top 10.0 and actor half-height 0.5, y becomes (int)10.5 =
                                // 10.
                                if ((Vector2)EntitiesOnTop[i].transform.position != new Vector2((int)EntitiesOnTop[i].transform.position.x, (int)(this.GetComponent<Collider2D>().bounds.center.y + this.GetComponent<Collider2D>().bounds.extents.y + EntitiesOnTop[i].GetComponent<Collider2D>().bounds.extents.y)))
                                {
                                    EntitiesOnTop[i].transform.position = new Vector2((int)EntitiesOnTop[i].transform.position.x, (int)(this.GetComponent<Collider2D>().bounds.center.y + this.GetComponent<Collider2D>().bounds.extents.y + EntitiesOnTop[i].GetComponent<Collider2D>().bounds.extents.y));
                                    
                                }
                                
                            }
                        }
                    }
                }
            }
            else
            {
                // The rise starts only while buried in solid_layer; the uproot sound starts once,
                // when the instance is stopped and the tree is not yet uprooted.
                if(CheckColAtPlace(Vector2.zero, solid_layer))
                {
                    Speed.y = originalSpeed;
                    treeUprootSound.getPlaybackState(out playbackState);
                    if (playbackState == PLAYBACK_STATE.STOPPED && !isUprooted)
                    {
                        RuntimeManager.AttachInstanceToGameObject(treeUprootSound, transform, GetComponent<Rigidbody2D>());
                        treeUprootSound.start();
                    }
                }
                else
                {
                    // Outside any solid and idle, the tree keeps teleporting under the player.
                    if (Speed.y == 0 && !isUprooted)
                    {
                        sr.enabled = false;
                        transform.parent.transform.position = player.groundPos;
                    }
                }
            }
            


            if (isUprooted)
            {
                if (uprootTimer > 0)
                {
                    uprootTimer -= Time.deltaTime;
                }
                else
                {
                    // Once uprootTimer runs out, Speed.y turns negative every frame; the downroot
                    // sound starts only on the first such frame because isDownroot is set right
                    // after.
                    Speed.y = -originalSpeed;
                    treeDownrootSound.getPlaybackState(out playbackState);
                    if (playbackState == PLAYBACK_STATE.STOPPED && !isDownroot)
                    {
                        RuntimeManager.AttachInstanceToGameObject(treeDownrootSound, transform, GetComponent<Rigidbody2D>());
                        treeDownrootSound.start();
                    }
                    isDownroot = true;
                }
            }
            // Returns true only when a bumper blocks a step, so a blocked frame ends the rise or
            // the sink.
            bool fall = MoveVPlatform(Speed.y * Time.deltaTime);

            if (fall)
            {
                Speed.y = 0;
                isUprooted = true;
                // Bounces happen only on blocked frames before sinking, while bounce_timer is
                // still positive.
                if (!isDownroot && bounce_timer > 0)
                {
                    EntitiesOnTop = GetEntitiesOnDir(Vector2.up, entities_layer);
                    if (EntitiesOnTop.Count > 0)
                    {
                        foreach (Actor a in EntitiesOnTop)
                        {
                            // Immobile Stage5Enemy actors, and the player while riding or on the
                            // yolk, keep their own vertical speed.
                            if (a.GetComponent<Stage5Enemy>() != null)
                            {
                                if (a.GetComponent<Stage5Enemy>().isImmobile)
                                {
                                    continue;
                                }
                            }

                            if (a.GetComponent<Player>() != null)
                            {
                                if (GameManager.instance.player.fsm.State == global::Player.States.Riding ||
                                    GameManager.instance.player.isOnYolk)
                                {
                                    continue;
                                }
                            }

                            if (!a.inWater)
                            {
                                a.Speed.y = bounceForce;
                            }

                            // In water, the overwrite flag is set along with the speed.
                            if (a.inWater)
                            {
                                a.isWaterSpeedOverwrite = true;
                                a.Speed.y = bounceForce;
                            }
                        }
                    }
                    bounce_timer -= Time.deltaTime;
                }

                // The block that ends the sinking schedules the bumper disable once.
                if (isDownroot && delayDisableIenum == null)
                {
                    delayDisableIenum = DelayDisableCoroutine();
                    StartCoroutine(delayDisableIenum);
                }
            }
        }
        else
        {
            // While time is frozen, both sounds are paused and no movement or timers advance.
            treeUprootSound.setPaused(true);
            treeDownrootSound.setPaused(true);
        }
    }

    /// <summary>
    /// After delayDisableDuration it deactivates bumperGO and clears the handle so a later sink can
    /// schedule again.
    /// </summary>
    IEnumerator DelayDisableCoroutine()
    {
        yield return new WaitForSeconds(delayDisableDuration);

        bumperGO.gameObject.SetActive(false);

        delayDisableIenum = null;
    }

    /// <summary>
    /// Respawn handler: zeroing uprootTimer makes an uprooted tree start sinking on its next
    /// Update, and the bumper is switched off at once.
    /// </summary>
    public void DisableGameObject()
    {
        if (!gameObject.activeSelf)
        {
            return;
        }

        uprootTimer = 0;

        bumperGO.gameObject.SetActive(false);

        delayDisableIenum = null;
    }





    /// <summary>
    /// Colors are chained: treeEnemy's sprite color goes to this sprite, then this sprite's color
    /// goes to the particles, so the particles follow in the same frame.
    /// </summary>
    void ColorMatcher()
    {
        if (treeEnemy != null)
        {
            if (sr.color != treeEnemy.sr.color)
            {
                sr.color = treeEnemy.sr.color;
            }
        }
        if (treeUprootParticleSR != null)
        {
            if (treeUprootParticleSR.color != sr.color)
            {
                treeUprootParticleSR.color = sr.color;
            }
        }
    }

    /// <summary>
    /// Collects distinct Actors in the probe area for dir, leaving out immobile ones and any whose
    /// isGhost differs from this one; with no hits it returns an empty list.
    /// </summary>
    List<Actor> GetEntitiesOnDir(Vector2 dir, LayerMask layer)
    {
        List<Actor> entities = new List<Actor>();

        Collider2D[] cols = CheckColsInDirAll(dir, layer);

        if (cols.Length > 0)
        {
            foreach (Collider2D c in cols)
            {
                var a = c.GetComponent<Actor>();
                if (a && !entities.Contains(a))
                {
                    if (a.isImmobile) { continue; }
                    if (a.isGhost != isGhost)
                    {
                        continue;
                    }
                    entities.Add(a);
                }
            }
        }
        return entities;
    }

    /// <summary>
    /// Example: a counter of 0.3 plus a move of 0.4 gives 0.7, which rounds to 1; the counter keeps
    /// -0.3 and one unit is moved.
    /// </summary>
    public bool MoveHPlatform(float moveH)
    {
        movementCounter.x += moveH;
        int moveHAmount = (int)Mathf.Round(movementCounter.x);
        if (moveHAmount != 0)
        {
            movementCounter.x -= moveHAmount;
            return MoveHExactPlatform(moveHAmount);
        }
        return false;
    }

    /// <summary>
    /// Steps the parent one unit at a time, with y pinned to the player's ground height; it
    /// performs no collision check and returns false in every case.
    /// </summary>
    public bool MoveHExactPlatform(int moveH)
    {
        int sign = (int)Mathf.Sign(moveH);

        while (moveH != 0)
        {
            moveH -= sign;

            transform.parent.position = new Vector2(transform.parent.transform.position.x + sign, player.groundPos.y);
        }
        return false;
    }

    /// <summary>
    /// Same accumulator scheme as MoveHPlatform for y, but it returns true when a bumper stops the
    /// step.
    /// </summary>
    public bool MoveVPlatform(float moveV)
    {
        movementCounter.y += moveV;
        int moveVAmount = (int)Mathf.Round(movementCounter.y);
        if (moveVAmount != 0)
        {
            movementCounter.y -= moveVAmount;
            return MoveVExactPlatform(moveVAmount);
        }
        return false;
    }

    /// <summary>
    /// Moves this transform, not the parent, one unit per step, checking for a bumper before each
    /// step and carrying actors on top while rising.
    /// </summary>
    public bool MoveVExactPlatform(int moveV)
    {
        int sign = (int)Mathf.Sign(moveV);


        while (moveV != 0)
        {
            // On a block, the leftover fraction is discarded so the next move starts fresh.
            bool CheckSolids = CheckColInDir(new Vector2(0, sign), ignoredColliders, bumper_layer);
            if (CheckSolids)
            {
                movementCounter.y = 0;
                return true;
            }

            // The list is gathered before the step so it reflects the actors on top at the old
            // position.
            EntitiesOnTop = GetEntitiesOnDir(Vector2.up, entities_layer);

            moveV -= sign;

            transform.position = new Vector2(transform.position.x, transform.position.y + sign);


            if (Speed.y > 0 && EntitiesOnTop.Count > 0)
            {
                foreach (Actor e in EntitiesOnTop)
                {
                    // Flying actors are carried on every upward step.
                    if (e.isFlying && sign < 0)
                    {
                        continue;
                    }

                    // Immobile Stage5Enemy actors and a riding or dashing player are left in
                    // place.
                    if (e.GetComponent<Stage5Enemy>() != null)
                    {
                        if (e.GetComponent<Stage5Enemy>().isImmobile)
                        {
                            continue;
                        }
                    }

                    if (e.GetComponent<global::Player>() != null)
                    {
                        if (e.GetComponent<global::Player>().fsm.State == global::Player.States.Riding)
                        {
                            continue;
                        }
                    }

                    if (e.GetComponent<global::Player>() != null)
                    {
                        if (e.GetComponent<global::Player>().fsm.State == global::Player.States.Dash)
                        {
                            continue;
                        }
                    }

                    // RhinoEnemy and Stage5Enemy move through their own MoveVPlatform; every other
                    // actor uses MoveVExact.
                    if (e.GetComponent<RhinoEnemy>() != null)
                    {
                        e.GetComponent<RhinoEnemy>().MoveVPlatform(sign);
                    }
                    else if(e.GetComponent<Stage5Enemy>() != null)
                    {
                        if (!e.GetComponent<Stage5Enemy>().isImmobile)
                        {
                            e.GetComponent<Stage5Enemy>().MoveVPlatform(sign);
                        }
                    }
                    else
                    {
                        e.MoveVExact(sign);
                    }

                    // Actors are marked grounded on every step except the last of this move.
                    if(moveV != 0)
                    {
                        e.onGround = true;
                    }
                    

                    // Actors in water also get the bounce speed each step, with the overwrite flag
                    // set.
                    if (e.inWater)
                    {
                        e.isWaterSpeedOverwrite = true;
                        e.Speed.y = bounceForce;
                    }
                }
            }
        }
        return false;
    }
    /// <summary>
    /// The box is the collider's bounds inset by 0.1 on every side and shifted by extraPos; it
    /// reports true if any collider on the layer other than this one overlaps.
    /// </summary>
    public bool CheckColAtPlace(Vector2 extraPos, LayerMask layer)
    {
        bool col = false;

        Vector2 topCorner = Vector2.zero;
        Vector2 bottomCorner = Vector2.zero;
        
        
        topCorner = new Vector2(myCollider.bounds.center.x - myCollider.bounds.extents.x + 0.1f, myCollider.bounds.center.y + myCollider.bounds.extents.y - 0.1f) + extraPos;
        bottomCorner = new Vector2(myCollider.bounds.center.x + myCollider.bounds.extents.x - 0.1f, myCollider.bounds.center.y - myCollider.bounds.extents.y + 0.1f) + extraPos;
        
        //place in collider
        if (Physics2D.OverlapArea(topCorner, bottomCorner, layer))
        {
            Collider2D[] cols = Physics2D.OverlapAreaAll(topCorner, bottomCorner, layer);
            if (cols.Length > 0)
            {
                foreach (Collider2D co in cols)
                {
                    if(co != myCollider)
                    {
                        col = true;
                        break;
                    }
                }
            }
        }
       

        return col;
    }

    /// <summary>
    /// Same as the other overload but inset by a further offset on each side; offset 1 with a 0.1
    /// margin trims 1.1 from each edge.
    /// </summary>
    public bool CheckColAtPlace(Vector2 extraPos, float offset, LayerMask layer)
    {
        bool col = false;

        Vector2 topCorner = Vector2.zero;
        Vector2 bottomCorner = Vector2.zero;

        topCorner = new Vector2(myCollider.bounds.center.x - myCollider.bounds.extents.x + 0.1f + offset, myCollider.bounds.center.y + myCollider.bounds.extents.y - 0.1f - offset) + extraPos;
        bottomCorner = new Vector2(myCollider.bounds.center.x + myCollider.bounds.extents.x - 0.1f - offset, myCollider.bounds.center.y - myCollider.bounds.extents.y + 0.1f + offset) + extraPos;

        //place in collider
        if (Physics2D.OverlapArea(topCorner, bottomCorner, layer))
        {
            Collider2D[] cols = Physics2D.OverlapAreaAll(topCorner, bottomCorner, layer);
            if (cols.Length > 0)
            {
                foreach (Collider2D co in cols)
                {
                    if (co != myCollider)
                    {
                        col = true;
                        break;
                    }
                }
            }
        }


        return col;
    }

    /// <summary>
    /// Probes a strip 0.5 deep just outside the edge facing dir, except upward, where the strip is
    /// 5.5 tall; any overlap on the layer counts.
    /// </summary>
    public bool CheckColInDir(Vector2 dir, LayerMask layer)
    {
        Vector2 topCorner = Vector2.zero;
        Vector2 bottomCorner = Vector2.zero;

        //above and below
        if (dir.x > 0)
        {
            topCorner = new Vector2(myCollider.bounds.center.x + myCollider.bounds.extents.x, myCollider.bounds.center.y + myCollider.bounds.extents.y - 0.1f);
            bottomCorner = new Vector2(myCollider.bounds.center.x + myCollider.bounds.extents.x + 0.5f, myCollider.bounds.center.y - myCollider.bounds.extents.y + 0.1f);
        }
        else if (dir.x < 0)
        {
            topCorner = new Vector2(myCollider.bounds.center.x - myCollider.bounds.extents.x - 0.5f, myCollider.bounds.center.y + myCollider.bounds.extents.y - 0.1f);
            bottomCorner = new Vector2(myCollider.bounds.center.x - myCollider.bounds.extents.x, myCollider.bounds.center.y - myCollider.bounds.extents.y + 0.1f);
        }
        else if (dir.y > 0)
        {

            topCorner = new Vector2(myCollider.bounds.center.x - myCollider.bounds.extents.x + 0.1f, myCollider.bounds.center.y + myCollider.bounds.extents.y + 5.5f);
            bottomCorner = new Vector2(myCollider.bounds.center.x + myCollider.bounds.extents.x - 0.1f, myCollider.bounds.center.y + myCollider.bounds.extents.y);

        }
        else if (dir.y < 0)
        {

            topCorner = new Vector2(myCollider.bounds.center.x - myCollider.bounds.extents.x + 0.1f, myCollider.bounds.center.y - myCollider.bounds.extents.y);
            bottomCorner = new Vector2(myCollider.bounds.center.x + myCollider.bounds.extents.x - 0.1f, myCollider.bounds.center.y - myCollider.bounds.extents.y - 0.5f);

        }



        //place in collider
        if (Physics2D.OverlapArea(topCorner, bottomCorner, layer))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Like the other overload, but the upward probe is 0.5 tall, a zero dir probes the inset
    /// bounds, and colliders are filtered against colException.
    /// </summary>
    public bool CheckColInDir(Vector2 dir, Collider2D[] colException, LayerMask layer)
    {
        Vector2 topCorner = Vector2.zero;
        Vector2 bottomCorner = Vector2.zero;

        //above and below
        if (dir.x > 0)
        {
            topCorner = new Vector2(myCollider.bounds.center.x + myCollider.bounds.extents.x, myCollider.bounds.center.y + myCollider.bounds.extents.y - 0.1f);
            bottomCorner = new Vector2(myCollider.bounds.center.x + myCollider.bounds.extents.x + 0.5f, myCollider.bounds.center.y - myCollider.bounds.extents.y + 0.1f);
        }
        else if (dir.x < 0)
        {
            topCorner = new Vector2(myCollider.bounds.center.x - myCollider.bounds.extents.x - 0.5f, myCollider.bounds.center.y + myCollider.bounds.extents.y - 0.1f);
            bottomCorner = new Vector2(myCollider.bounds.center.x - myCollider.bounds.extents.x, myCollider.bounds.center.y - myCollider.bounds.extents.y + 0.1f);
        }
        else if (dir.y > 0)
        {
            topCorner = new Vector2(myCollider.bounds.center.x - myCollider.bounds.extents.x + 0.1f, myCollider.bounds.center.y + myCollider.bounds.extents.y + 0.5f);
            bottomCorner = new Vector2(myCollider.bounds.center.x + myCollider.bounds.extents.x - 0.1f, myCollider.bounds.center.y + myCollider.bounds.extents.y);
        }
        else if (dir.y < 0)
        {
            topCorner = new Vector2(myCollider.bounds.center.x - myCollider.bounds.extents.x + 0.1f, myCollider.bounds.center.y - myCollider.bounds.extents.y);
            bottomCorner = new Vector2(myCollider.bounds.center.x + myCollider.bounds.extents.x - 0.1f, myCollider.bounds.center.y - myCollider.bounds.extents.y - 0.5f);
        }
        else if (dir.x == 0 && dir.y == 0)
        {
            topCorner = new Vector2(myCollider.bounds.center.x - myCollider.bounds.extents.x + 0.1f, myCollider.bounds.center.y + myCollider.bounds.extents.y - 0.1f);
            bottomCorner = new Vector2(myCollider.bounds.center.x + myCollider.bounds.extents.x - 0.1f, myCollider.bounds.center.y - myCollider.bounds.extents.y + 0.1f);
        }

        //place in collider
        if (Physics2D.OverlapArea(topCorner, bottomCorner, layer))
        {
            Collider2D[] cols = Physics2D.OverlapAreaAll(topCorner, bottomCorner, layer);
            if (cols.Length > 0)
            {
                foreach (Collider2D col in cols)
                {
                    int check = 0;

                    foreach (Collider2D colEx in colException)
                    {
                        // Matching this collider or the current exception ends the inner loop
                        // early, so check falls short and that collider cannot return true.
                        if (col == myCollider || col == colEx) { break; }

                        // A GhostActor collider that is not a Destructibles and has a different
                        // ghost state is skipped without counting, so it never blocks.
                        if (col.GetComponentInParent<GhostActor>() != null && col.GetComponent<Destructibles>() == null && col.GetComponentInParent<GhostActor>().isGhost != isGhost)
                        {
                            continue;
                        }

                        // When this tree is a ghost, ghost Destructibles are skipped the same way.
                        if (isGhost && col.GetComponent<Destructibles>() != null && col.GetComponent<Destructibles>().isGhost && isGhost)
                        {
                            continue;
                        }

                        check += 1;
                    }

                    // A collider blocks only if it passed against every exception entry; with an
                    // empty array, 0 equals 0, so any overlap, this tree's own collider included,
                    // returns true.
                    if (check == colException.Length)
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }


    /// <summary>
    /// Returns every collider in the same probe areas as the first CheckColInDir, so an upward
    /// query reaches 5.5 above the top edge; a zero dir leaves both corners at the origin.
    /// </summary>
    public Collider2D[] CheckColsInDirAll(Vector2 dir, LayerMask layer)
    {
        Vector2 topCorner = Vector2.zero;
        Vector2 bottomCorner = Vector2.zero;

        //above and below
        if (dir.x > 0)
        {
            topCorner = new Vector2(myCollider.bounds.center.x + myCollider.bounds.extents.x, myCollider.bounds.center.y + myCollider.bounds.extents.y - 0.1f);
            bottomCorner = new Vector2(myCollider.bounds.center.x + myCollider.bounds.extents.x + 0.5f, myCollider.bounds.center.y - myCollider.bounds.extents.y + 0.1f);
        }
        else if (dir.x < 0)
        {
            topCorner = new Vector2(myCollider.bounds.center.x - myCollider.bounds.extents.x - 0.5f, myCollider.bounds.center.y + myCollider.bounds.extents.y - 0.1f);
            bottomCorner = new Vector2(myCollider.bounds.center.x - myCollider.bounds.extents.x, myCollider.bounds.center.y - myCollider.bounds.extents.y + 0.1f);
        }
        else if (dir.y > 0)
        {

            topCorner = new Vector2(myCollider.bounds.center.x - myCollider.bounds.extents.x + 0.1f, myCollider.bounds.center.y + myCollider.bounds.extents.y + 5.5f);
            bottomCorner = new Vector2(myCollider.bounds.center.x + myCollider.bounds.extents.x - 0.1f, myCollider.bounds.center.y + myCollider.bounds.extents.y);

        }
        else if (dir.y < 0)
        {

            topCorner = new Vector2(myCollider.bounds.center.x - myCollider.bounds.extents.x + 0.1f, myCollider.bounds.center.y - myCollider.bounds.extents.y);
            bottomCorner = new Vector2(myCollider.bounds.center.x + myCollider.bounds.extents.x - 0.1f, myCollider.bounds.center.y - myCollider.bounds.extents.y - 0.5f);

        }

        return Physics2D.OverlapAreaAll(topCorner, bottomCorner, layer);
    }

    /// <summary>
    /// Reports Speed as it stands; only its y changes in this class.
    /// </summary>
    public Vector2 GetPlatformSpeed()
    {

        return Speed;
    }
}
