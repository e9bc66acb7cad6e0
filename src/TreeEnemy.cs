/*
 * Runs a stage-based enemy whose behaviour depends on its age stage. When Young it launches actors
 * that touch its top or sides. When Prime it fires pooled bark shots in a repeating pattern
 * sequence while the player is inside a rectangle. When Old it spawns an uproot attack at the
 * player's ground position after a cooldown. AgeChecker sets the layers, the top-collider target
 * and the center point for the new stage, then switches the fsm to the matching stage state; each
 * stage has its own Enter, Update and Exit methods. LateUpdate rebuilds the directional contact
 * lists each frame and then moves the body in whole-unit steps. Those lists are read by the Young
 * bounce checks and by the platform moves, which carry riders and push side contacts along.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
[RequireComponent(typeof(BoxCollider2D))]
public class TreeEnemy : Stage5Enemy
{
    /// <summary>
    /// Layer filter for the Prime and Old overlap-area range checks; the player must be on one of
    /// these layers to be detected.
    /// </summary>
    [Header("TreeEnemy Properties")]
    [SerializeField] private LayerMask playerLayer;
    /// <summary>
    /// Cached by Old_Update the first time the player is in range with a matching ghost flag;
    /// cleared whenever the player leaves range or the ghost flags differ.
    /// </summary>
    [SerializeField] private Player targetPlayer;

    //Young Variables
    [Header("TreeEnemy Young Properties")]
    [SerializeField] int bounceForceX;
    /// <summary>
    /// Player bounce speed is each force multiplied by the matching component of leftAngle or
    /// rightAngle; for example a force X of 20 with rightAngle (0.5, 1) gives Speed.x 10.
    /// </summary>
    [SerializeField] int bounceForceY;
    /// <summary>
    /// Used instead of the player forces for every non-player actor, vi included.
    /// </summary>
    [SerializeField] int creatureBounceForceX;
    [SerializeField] int creatureBounceForceY;
    /// <summary>
    /// The angle is picked by comparing the actor's x with the tree's x: strictly to the right uses
    /// rightAngle, otherwise leftAngle.
    /// </summary>
    [SerializeField] Vector2 leftAngle;
    [SerializeField] Vector2 rightAngle;
    /// <summary>
    /// A bounced actor is moved so that its currCenterPoint lands on this transform, keeping its
    /// own pivot-to-center offset.
    /// </summary>
    [SerializeField] private Transform leftBouncePos;
    /// <summary>
    /// Added to the placement only for actors that carry an Antibody component.
    /// </summary>
    [SerializeField] private Vector2 uniqueLeftBouncePosOffset;
    [SerializeField] private Transform rightBouncePos;
    [SerializeField] private Vector2 uniqueRightBouncePosOffset;

    //Prime Variables
    [Header("TreeEnemy Prime Properties")]
    
    //Bark Shooting Vairables
    [Header("Bark Shooting Variable")]
    [SerializeField] GameObject shotPrefab;
    /// <summary>
    /// Reused by taking the first inactive entry; BarkShot instantiates and appends a new shot only
    /// when every entry is active, so the list only grows.
    /// </summary>
    [SerializeField] List<GameObject> barkShotPool;

    //Bark Shooting Properties
    [Header("Bark Shooting Properties")]
    [SerializeField] Transform[] shotOrigin;
    /// <summary>
    /// The indices stored in each pattern's projectileOriginArray index this array, shotOrigin and
    /// shotRotation alike, so all three must be at least as long as the largest index used.
    /// </summary>
    [SerializeField] Animator[] treeShotPetalArray;
    /// <summary>
    /// Z rotation in degrees given to a shot leaving the origin with the same index.
    /// </summary>
    [SerializeField, Range(0, 360)] float[] shotRotation;
    /// <summary>
    /// shotDelay is the wait before the first volley and the value restored whenever the player
    /// leaves range; shotCD is the wait between later volleys.
    /// </summary>
    [SerializeField] float shotDelay;
    [SerializeField] float shotTimer;
    [SerializeField] float shotCD;
    [SerializeField] float shotSpeed;
    [SerializeField] float shotDuration;
    /// <summary>
    /// Each pattern lists the origin indices that fire together in one volley.
    /// </summary>
    [SerializeField] TreeShotPattern[] treeShotPatternArray;
    /// <summary>
    /// Order of pattern indices to fire; shotSequenceCtr walks it and wraps back to 0.
    /// </summary>
    [SerializeField] int[] shotSequence;
    [SerializeField] int shotSequenceCtr;
    /// <summary>
    /// Pattern index of the current volley, set by BarkShooting and read by BarkShot to map a
    /// position in the pattern to an origin.
    /// </summary>
    [SerializeField] int shotPattern;
    /// <summary>
    /// Converted into a new list for each shot that fires, so shots do not share one list instance.
    /// </summary>
    [SerializeField] Collider2D[] shotIgnoredColliders;

    //Old Varables
    [Header("Uproot Attack Variable")]
    [SerializeField] GameObject uprootPrefab;
    /// <summary>
    /// Created lazily under this transform on the first uproot. While it is active an attack is in
    /// progress, and the cooldown is held.
    /// </summary>
    [SerializeField] GameObject uprootPool;
    /// <summary>
    /// Child of uprootPool; its isGhost flag is copied from the tree on enable and whenever ghost
    /// mode is entered or left.
    /// </summary>
    [SerializeField] TreeEnemyUproot treeEnemyUproot;

    //Old Variables
    [Header("Uproot Attack Properties")]
    [SerializeField] float uprootTimer;
    [SerializeField] float uprootCD;
    [SerializeField] float uprootSpeed;
    /// <summary>
    /// These values are copied onto the uproot component on every spawn, so changes take effect on
    /// the next attack.
    /// </summary>
    [SerializeField] float uprootLaunchDelay;
    [SerializeField] float uprootDuration;
    [SerializeField] float uprootTrackSpeed;
    [SerializeField] float uprootBounceForce;

    /// <summary>
    /// Both attack rectangles are centred on transform position plus colliderOffset; the range
    /// vectors are full width and height, halved on each side.
    /// </summary>
    [Header("Collider Range")]
    [SerializeField] Vector2 colliderOffset;
    [SerializeField] Vector2 primeAttackRange;
    [SerializeField] Vector2 oldAttackRange;
    /// <summary>
    /// Filled by OverlapAreaNonAlloc; allocated in Awake with maxAttackRangeColliders slots, so any
    /// overlaps beyond that count are not reported.
    /// </summary>
    [SerializeField] Collider2D[] attackRangeColliders;
    [SerializeField] int maxAttackRangeColliders = 5;

    /// <summary>
    /// Rebuilt from scratch every LateUpdate; Young_Update and the platform moves read whatever the
    /// latest LateUpdate stored.
    /// </summary>
    [Header("Entity Check")]
    [SerializeField] public List<Actor> EntitiesOnBot = new List<Actor>();
    [SerializeField] public List<Actor> EntitiesOnRight = new List<Actor>();
    [SerializeField] public List<Actor> EntitiesOnLeft = new List<Actor>();
    /// <summary>
    /// Filled by a query with Vector2.zero, i.e. contacts at the current place rather than in a
    /// direction.
    /// </summary>
    [SerializeField] public List<Actor> EntitiesInside = new List<Actor>();

    [Header("Sound Properties")]
    [FMODUnity.EventRef]
    public string bushShotEventPath;
    /// <summary>
    /// The single FMOD instance: created in Awake, restarted on each volley, paused while time is
    /// frozen, stopped on disable and released on destroy.
    /// </summary>
    [SerializeField] FMOD.Studio.EventInstance bushShotSound;
    /// <summary>
    /// Scratch value written by getPlaybackState before each pause decision.
    /// </summary>
    FMOD.Studio.PLAYBACK_STATE playbackState;
    
    /// <summary>
    /// The length checks only log a warning; empty arrays still fail later when Prime indexes them.
    /// </summary>
    void Awake()
    {
        base.Awake();

        if (treeShotPatternArray.Length == 0) Debug.LogWarning("Tree Shot Pattern Array length needs to be more than one");
        if (shotSequence.Length == 0) Debug.LogWarning("Shot Sequence Array length needs to be more than one");

        // The instance is created once per component, so every volley and every pause acts on the
        // same sound.
        bushShotSound = FMODUnity.RuntimeManager.CreateInstance(bushShotEventPath);
        // Buffer size fixed here; changing maxAttackRangeColliders at runtime does not resize it.
        attackRangeColliders = new Collider2D[maxAttackRangeColliders];
    }

    void Start()
    {
        base.Start();
    }
    /// <summary>
    /// Resets the shooting and uproot timers and the sequence counter, so a re-enabled tree starts
    /// its attacks from the beginning.
    /// </summary>
    void OnEnable()
    {
        base.OnEnable();

        shotTimer = shotDelay;
        uprootTimer = uprootCD;
        shotSequenceCtr = 0;

        // Recovers the uproot component when the pool already exists but the reference was lost.
        if (treeEnemyUproot == null && uprootPool != null)
        {
            treeEnemyUproot = uprootPool.GetComponentInChildren<TreeEnemyUproot>();
        }

        if (treeEnemyUproot != null)
        {
            treeEnemyUproot.isGhost = isGhost;
        }

        // A Young tree puts both its body and its top collider on the glowbug layer; AgeChecker
        // and Young_Enter do the same.
        if (ageStage == FiveStageAger.AgeStage.Young)
        {
            gameObject.layer = GameManager.instance.glowbug_layer_value;
            topCollider.gameObject.layer = GameManager.instance.glowbug_layer_value;
        }
    }

    //when deactivated the script will stop the sound instance
    void OnDisable()
    {
        base.OnDisable();
        // IMMEDIATE cuts the shot sound off at once instead of letting it fade out.
        bushShotSound.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
    }
    //when destroyed the script will release the sound instance
    void OnDestroy()
    {
        // Releases the FMOD instance created in Awake; it is not used after this.
        bushShotSound.release();
    }

    void Update()
    {
        base.Update();
    }
    /// <summary>
    /// Refreshes the contact lists, applies gravity, then moves horizontally before vertically; the
    /// sprite is updated even while time is frozen.
    /// </summary>
    void LateUpdate()
    {
        base.LateUpdate();

        // Lists are filled before movement so the move methods carry and push the actors touching
        // the tree this frame.
        EntitiesOnTop = GetEntitiesOnDir(Vector2.up, entities_layer);       //entities on top of collider
        EntitiesOnBot = GetEntitiesOnDir(Vector2.down, entities_layer);       //entities on bot of collider
        EntitiesOnLeft = GetEntitiesOnDir(Vector2.left, entities_layer);      //entities on left of collider
        EntitiesOnRight = GetEntitiesOnDir(Vector2.right, entities_layer);      //entities on right of collider
        EntitiesInside = GetEntitiesOnDir(Vector2.zero, entities_layer);

        if (!GameManager.instance.isTimeFrozen)
        {
            // During a launch gravity is skipped and speed is left alone, so the launch velocity
            // set elsewhere is kept.
            if (!isInLaunch)
            {
                if (!onGround)
                {
                    // Speed.y moves toward MaxFall by at most Gravity times deltaTime per frame.
                    Speed.y = Calc.Approach(Speed.y, MaxFall, Gravity * Time.deltaTime);
                }
                else
                {
                    // A grounded, non-launched tree is held still on both axes.
                    Speed.x = Speed.y = 0f;
                }
            }

            bool hitSide = MoveHPlatform(Speed.x * Time.deltaTime);

            if (hitSide)
            {
                // A launched tree stops dead at a wall; otherwise a non-zero horizontal speed is
                // reversed.
                if (isLaunching || isInLaunch)
                {
                    Speed.x = 0f;
                }

                if (Speed.x != 0f)
                {
                    Speed.x *= -1f;
                }
            }

            // Upward speed is dropped, so the tree itself only ever moves down vertically.
            if (Speed.y > 0f) Speed.y = 0f;

            bool hitGround = MoveVPlatform(Speed.y * Time.deltaTime);
            if (hitGround)
            {
                Speed.y = 0f;
            }
        }

        UpdateSprite();
        // The root scale is forced back to one each frame; facing is shown only through
        // SpriteHolder's x scale.
        transform.localScale = Vector2.one;
    }

    void ResetProperties()
    {
        base.ResetProperties();
    }

    /// <summary>
    /// Facing cast to int becomes the x scale, e.g. -1 mirrors the sprite; the scale is written
    /// only when it differs.
    /// </summary>
    void UpdateSprite()
    {
        Vector3 scale = new Vector3((int)Facing, transform.localScale.y, transform.localScale.z);

        if (SpriteHolder.transform.localScale != scale)
        {
            SpriteHolder.transform.localScale = scale;
        }
    }

    #region STATES
    #region FiveStageAger
    /// <summary>
    /// Called when the age changes. It hides the kill and target boxes, resets properties and adds
    /// the destructible layer to bumper_layer. It then sets the layers and top-collider path for
    /// the new stage and switches the fsm state.
    /// </summary>
    protected override void AgeChecker()
    {
        if (debug) print(this.gameObject.name + " AgeChecker");

        //deactivate killbox and targetbox
        if (killBox != null)
            killBox.gameObject.SetActive(false);

        if (targetBox != null)
            targetBox.gameObject.SetActive(false);

        ResetProperties();
        // The OR adds the destructible layer bit, e.g. layer 12 sets bit 4096; repeating it on
        // later stage changes leaves the mask unchanged.
        bumper_layer = (int)bumper_layer | (1 << GameManager.instance.destructible_layer_value);

        // Non-young trees become solid ground with a one-way top; Young keeps both on the glowbug
        // layer so actors can touch it for bounces.
        if (ageStage != FiveStageAger.AgeStage.Young)
        {
            gameObject.layer = GameManager.instance.solid_layer_value;
        }
        else
        {
            gameObject.layer = GameManager.instance.glowbug_layer_value;
        }

        if (topCollider != null)
        {
            if (ageStage != FiveStageAger.AgeStage.Young)
            {
                topCollider.gameObject.layer = GameManager.instance.oneway_layer_value;
            }
            else
            {
                topCollider.gameObject.layer = GameManager.instance.glowbug_layer_value;
            }

            //adjusts platforms paths
            if (topColliderPosition.Length > (int)fiveStageAger.ageStage)
            {
                // Guarded by the length check above, so a stage without an entry keeps the top
                // collider's previous target.
                topCollider.targetPosition = topColliderPosition[(int)fiveStageAger.ageStage];
                topCollider.colliderSpeed = colliderPlatformSpeed;
            }
        }

        // With no center points the transform is used; a stage index past the array end keeps the
        // previous center point.
        if (centerPoints.Length == 0)
        {
            currCenterPoint = transform;
        }
        else if ((int)fiveStageAger.ageStage < centerPoints.Length)
        {
            currCenterPoint = centerPoints[(int)fiveStageAger.ageStage];
        }

        // Stage values 0 to 4 map to Infant, Young, Prime, Old and Death; a state is changed only
        // if it differs, so the same stage is not re-entered.
        switch ((int)fiveStageAger.ageStage)
        {
            //infant state
            case 0:
                if (fsm.State != States.Infant)
                    fsm.ChangeState(States.Infant);
                break;

            //young state
            case 1:
                if (fsm.State != States.Young)
                    fsm.ChangeState(States.Young);
                break;

            //prime state
            case 2:
                if (fsm.State != States.Prime)
                    fsm.ChangeState(States.Prime);
                break;

            //old state
            case 3:
                if (fsm.State != States.Old)
                    fsm.ChangeState(States.Old);
                break;

            //  death state
            case 4:
                if (fsm.State != States.Death)
                    fsm.ChangeState(States.Death);
                break;
        }

        // Young, Prime and Old updates return early while this flag is set.
        isInTransition = true;
        // ageStage is written after the state switch, so anything run during the switch still
        // reads the previous stage.
        ageStage = fiveStageAger.ageStage;
    }
    #endregion
    /// <summary>
    /// Mirrors the new ghost flag onto the uproot so the attack matches the tree's mode.
    /// </summary>
    protected override void EnterGhostMode()
    {
        base.EnterGhostMode();

        if (treeEnemyUproot != null)
        {
            treeEnemyUproot.isGhost = isGhost;
        }
    }

    public override void ExitGhostMode()
    {
        base.ExitGhostMode();

        if (treeEnemyUproot != null)
        {
            treeEnemyUproot.isGhost = isGhost;
        }
    }

    #region INFANT STATE
    /// <summary>
    /// The Infant stage has no behaviour of its own.
    /// </summary>
    private void Infant_Enter()
    {

    }

    private void Infant_Update()
    {

    }

    private void Infant_Exit()
    {

    }
    #endregion

    #region YOUNG STATE
    /// <summary>
    /// Same layer setup as a Young tree gets in OnEnable and AgeChecker.
    /// </summary>
    void Young_Enter()
    {
        gameObject.layer = GameManager.instance.glowbug_layer_value;
        topCollider.gameObject.layer = GameManager.instance.glowbug_layer_value;
    }

    /// <summary>
    /// Uses the lists from the last LateUpdate: the top check tests the current place shifted up,
    /// the side checks test in a direction, and each hit bounces every actor on that side.
    /// </summary>
    void Young_Update()
    {
        if (!GameManager.instance.isTimeFrozen)
        {
            if (isInTransition)
                return;

            //top
            if (CheckColAtPlace(Vector2.up, ignoredColliders, entities_layer))
            {
                BounceOff(EntitiesOnTop);
            }

            //left
            if (CheckColInDir(Vector2.left, ignoredColliders, entities_layer))
            {
                BounceOff(EntitiesOnLeft);
            }

            //right
            if (CheckColInDir(Vector2.right, ignoredColliders, entities_layer))
            {
                BounceOff(EntitiesOnRight);
            }
        }
    }

    /// <summary>
    /// Stops at the first actor that refuses a bounce, so later actors in the list wait until a
    /// later frame.
    /// </summary>
    void BounceOff(List<Actor> actorList)
    {
        foreach (Actor a in actorList)
        {
            if (!BounceOff(a))
                break;
        }
    }

    /// <summary>
    /// Returns false only for a Rhino or Stage5Enemy whose bounce buffer is set or which is
    /// immobile; true means the actor was bounced or was skipped on purpose (itself, or a player
    /// who is dashing, riding, unable to move or on a yolk). A bounced actor is ungrounded, given a
    /// side-based speed and moved to that side's bounce point, and the tree plays Bounce.
    /// </summary>
    public bool BounceOff(Actor a)
    {
        if (a == this)
            return true;

        // Both the player and vi are gated on the player's state, not on vi's own.
        if (a == GameManager.instance.player || (GameManager.instance.vi != null && a == GameManager.instance.vi))
        {
            if (GameManager.instance.player.fsm.State == Player.States.Dash || GameManager.instance.player.fsm.State == Player.States.Riding || !GameManager.instance.player.canMove
                || GameManager.instance.player.isOnYolk)
            {
                return true;
            }

            if (a == GameManager.instance.player)
            {
                GameManager.instance.player.isBounced = true;
            }
            else if (GameManager.instance.vi != null && a == GameManager.instance.vi)
            {
                GameManager.instance.vi.isBounced = true;
            }
        }

        //Checks for ememies to cancel launch dash
        if (a.GetComponent<EMPBomb>() != null)
        {
            // EMP bombs only get their launch flag set; their speed and placement follow below
            // like other actors.
            a.GetComponent<EMPBomb>().isLaunching = true;
        }

        if (a.GetComponent<RhinoEnemy>() != null)
        {
            // The buffer blocks a second bounce while it is set; returning false also stops the
            // list loop.
            if (!a.GetComponent<RhinoEnemy>().isBouncedBuffer)
            {
                a.GetComponent<RhinoEnemy>().isLaunching = true;
                a.GetComponent<RhinoEnemy>().isBounced = true;
                a.GetComponent<RhinoEnemy>().isBouncedBuffer = true;
                a.GetComponent<RhinoEnemy>().isStuck = false;
            }
            else
            {
                return false;
            }
        }

        if (a.GetComponent<Stage5Enemy>() != null)
        {
            // Immobile or already-buffered Stage5 enemies are refused the same way.
            if (!a.GetComponent<Stage5Enemy>().isImmobile && !a.GetComponent<Stage5Enemy>().isBouncedBuffer)
            {
                a.GetComponent<Stage5Enemy>().isLaunching = true;
                a.GetComponent<Stage5Enemy>().isBounced = true;
                a.GetComponent<Stage5Enemy>().isBouncedBuffer = true;
            }
            else
            {
                return false;
            }
        }

        // Sets the water override so the bounce speed is not replaced by water movement.
        if (a.inWater)
            a.isWaterSpeedOverwrite = true;

        a.onGround = false;

        // Equal x counts as the left side.
        if (a.transform.position.x > transform.position.x)
        {
            if (a == GameManager.instance.player)
            {
                //sets player speed
                a.Speed.x = bounceForceX * rightAngle.x;
                // The player is placed the same way as creatures below, but without the Antibody
                // offset.
                a.Speed.y = bounceForceY * rightAngle.y;

                //places r/l bounce pos
                a.transform.position = (Vector2)(rightBouncePos.position + (a.transform.position - a.currCenterPoint.position));

                //player shift buffer
                GameManager.instance.player.isBouncedLeft = false;
                // The position stored is 2 units above the new position, because subtracting (0,
                // -2) adds 2 to y.
                GameManager.instance.player.treeEnemyShiftBuffer = this;
                GameManager.instance.player.treeEnemyShiftBufferPos = a.transform.position - new Vector3(0, -2);
            }
            else
            {
                //sets creature speed
                a.Speed.x = creatureBounceForceX * rightAngle.x;
                // Creatures use the creature forces with the same side angles.
                a.Speed.y = creatureBounceForceY * rightAngle.y;

                if (a.GetComponent<Antibody>() != null)
                {
                    a.transform.position = (Vector2)(rightBouncePos.position + (a.transform.position - a.currCenterPoint.position) + (Vector3)uniqueRightBouncePosOffset);
                }
                else
                {
                    // New position = bounce point + (position - center point); e.g. position
                    // (0,0), center (0,1) and bounce point (5,5) give (5,4), putting the center
                    // exactly on (5,5).
                    a.transform.position = (Vector2)(rightBouncePos.position + (a.transform.position - a.currCenterPoint.position));
                }
                

                // isViLaunched is set only when vi itself bounced; vi's isBouncedLeft is written
                // whenever vi exists.
                if (GameManager.instance.vi != null)
                {
                    if (a == GameManager.instance.vi)
                    {
                        GameManager.instance.vi.isViLaunched = true;
                    }

                    GameManager.instance.vi.isBouncedLeft = false;
                }
            }
        }
        else
        {
            // Mirror of the right-side branch using leftAngle, leftBouncePos and isBouncedLeft
            // true.
            if (a == GameManager.instance.player)
            {
                //set speed
                a.Speed.x = bounceForceX * leftAngle.x;
                a.Speed.y = bounceForceY * leftAngle.y;

                //places r/l bounce pos
                a.transform.position = (Vector2)(leftBouncePos.position + (a.transform.position - a.currCenterPoint.position));

                //player shift buffer
                GameManager.instance.player.isBouncedLeft = true;
                GameManager.instance.player.treeEnemyShiftBuffer = this;
                GameManager.instance.player.treeEnemyShiftBufferPos = a.transform.position - new Vector3(0, -2);
            }
            else
            {
                a.Speed.x = creatureBounceForceX * leftAngle.x;
                a.Speed.y = creatureBounceForceY * leftAngle.y;

                if (a.GetComponent<Antibody>() != null)
                {
                    a.transform.position = (Vector2)(leftBouncePos.position + (a.transform.position - a.currCenterPoint.position) + (Vector3)uniqueLeftBouncePosOffset);
                }
                else
                {
                    a.transform.position = (Vector2)(leftBouncePos.position + (a.transform.position - a.currCenterPoint.position));
                }
                
                if (GameManager.instance.vi != null)
                {
                    if (a == GameManager.instance.vi)
                    {
                        GameManager.instance.vi.isViLaunched = true;
                    }

                    GameManager.instance.vi.isBouncedLeft = true;
                }
            }
        }

        // Runs after the yolk has been moved so the player is repositioned against its new place.
        if (a.GetComponent<DartBirdYolk>() != null)
        {
            a.GetComponent<DartBirdYolk>().RepositionPlayer(GameManager.instance.player);
        }

        if (animator.gameObject.activeSelf)
        {
            // Bounce is not restarted while it is already playing, so several bounces in a row do
            // not reset the animation.
            if (!animator.GetCurrentAnimatorStateInfo(0).IsName("Bounce"))
            {
                animator.Play("Bounce");
            }
        }

        return true;
    }

    void Young_Exit()
    {
        // Restores solid and one-way layers only if ageStage still reads Young when this runs.
        if (ageStage == FiveStageAger.AgeStage.Young)
        {
            gameObject.layer = GameManager.instance.solid_layer_value;
            topCollider.gameObject.layer = GameManager.instance.oneway_layer_value;
        }
    }
    #endregion

    #region BARKSHOOTING STATE
    //Activates TreeShots array gameobjects
    void Prime_Enter()
    {
        //Reset/Refresh all the data
        shotSequenceCtr = 0;
        shotTimer = shotDelay;

        // Reactivates petals that Prime_Exit switched off.
        for (int i = 0; i < treeShotPetalArray.Length; i++)
        {
            if (!treeShotPetalArray[i].gameObject.activeSelf)
            {
                treeShotPetalArray[i].gameObject.SetActive(true);
            }


            // Replays Idle only on a petal already in Idle, which restarts that clip.
            if (treeShotPetalArray[i].GetCurrentAnimatorStateInfo(0).IsName("Idle"))
            {
                treeShotPetalArray[i].Play("Idle");
            }
        }

        //Play the animation for entering the attack range
        for (int i = 0; i < shotSequence.Length; i++)
        {
            // Every origin used by any pattern in the sequence plays Active; e.g. sequence [1, 0]
            // with pattern 1 = [2, 3] and pattern 0 = [0] activates petals 2, 3 and 0, and other
            // petals stay as set above.
            for (int y = 0; y < treeShotPatternArray[shotSequence[i]].projectileOriginArray.Length; y++)
            {
                treeShotPetalArray[treeShotPatternArray[shotSequence[i]].projectileOriginArray[y]].Play("Active");
            }
        }
    }

    //Shoots a gameobject towards the player
    void Prime_Update()
    {
        //if time is freezed, play shottimer and pause shooting calls
        if (GameManager.instance.isTimeFrozen)
        {
            // On the first frozen frame the flag is set and the sound is paused; later frozen
            // frames return at once.
            if (!wasTimeFrozen)
            {
                wasTimeFrozen = true;
            }
            else
            {
                return;
            }

            bushShotSound.getPlaybackState(out playbackState);
            if (playbackState != FMOD.Studio.PLAYBACK_STATE.STOPPED)
            {
                bushShotSound.setPaused(true);
            }
            return;
        }

        //if shottimer is paused, resume playing shottimer
        if (wasTimeFrozen)
        {
            // The first unfrozen frame clears the flag and resumes the sound if it was paused.
            wasTimeFrozen = false;
            bushShotSound.getPaused(out bool isPaused);
            if (isPaused)
            {
                bushShotSound.setPaused(false);
            }
        }

        if (isInTransition) return;

        //Atack area
        Vector2 areaPos = (Vector2)transform.position + colliderOffset + new Vector2(-primeAttackRange.x / 2, -primeAttackRange.y / 2);
        // Corners of the range box; e.g. range (10, 6), offset (0, 2) and position (0, 0) give
        // (-5, -1) to (5, 5).
        Vector2 areaPos2 = (Vector2)transform.position + colliderOffset + new Vector2(primeAttackRange.x / 2, primeAttackRange.y / 2);

        bool playerInRange = false;

        //Gets the colliders on screen
        int numOfColliders = Physics2D.OverlapAreaNonAlloc(areaPos, areaPos2, attackRangeColliders, playerLayer);

        if (numOfColliders > 0)
        {
            // Walks the whole buffer and stops at the first slot holding the player's own
            // collider.
            for (int i = 0; i < maxAttackRangeColliders; i++)
            {
                if (attackRangeColliders[i] != null)
                {
                    playerInRange = attackRangeColliders[i].gameObject == GameManager.instance.player.gameObject;
                }

                if (playerInRange)
                {
                    break;
                }
            }
        }

        // Shooting needs the player in range and the tree and player in the same ghost mode;
        // otherwise the volley timer and sequence restart.
        if (playerInRange && isGhost == GameManager.instance.player.isGhost)
        {
            BarkShooting();
        }
        else
        {
            // Leaving range restarts at the first pattern with the full initial delay.
            shotTimer = shotDelay;
            shotSequenceCtr = 0;

            for (int i = 0; i < treeShotPetalArray.Length; i++)
            {
                if (!treeShotPetalArray[i].gameObject.activeSelf)
                {
                    treeShotPetalArray[i].gameObject.SetActive(true);
                }
            }

            //Play the animation for exiting the attack range
            for (int i = 0; i < shotSequence.Length; i++)
            {
                // Petals of all sequence patterns return to Active unless they are already in it.
                for (int y = 0; y < treeShotPatternArray[shotSequence[i]].projectileOriginArray.Length; y++)
                {
                    if(!treeShotPetalArray[treeShotPatternArray[shotSequence[i]].projectileOriginArray[y]].GetCurrentAnimatorStateInfo(0).IsName("Active"))
                    {
                        treeShotPetalArray[treeShotPatternArray[shotSequence[i]].projectileOriginArray[y]].Play("Active");
                    }
                }
            }
        }
    }

    //Deactivates TreeShots array gameobjects
    void Prime_Exit()
    {
        // Switches off every petal; Prime_Enter switches them back on.
        for (int i = 0; i < treeShotPetalArray.Length; i++)
        {
            treeShotPetalArray[i].gameObject.SetActive(false);
        }
    }

    //Shoots shots within a CD on time according to shotSequence
    public void BarkShooting()
    {
        // While shotTimer is positive it counts down and primes the next pattern's petals. At zero
        // or below it plays Shoot and the sound, fires one shot per origin in the pattern,
        // restarts the timer with shotCD and advances the sequence.
        if (!GameManager.instance.isTimeFrozen)
        {
            //Shoot a shot after delay time is expired
            if (shotTimer > 0f)
            {
                // NextFire is played on each petal of the pending pattern unless it is already in
                // NextFire or Fire.
                shotTimer -= Time.deltaTime;

                //Plays the entering the shooting range animation
                shotPattern = shotSequence[shotSequenceCtr];

                for (int i = 0; i < treeShotPatternArray[shotPattern].projectileOriginArray.Length; i++)
                {
                    if (!treeShotPetalArray[treeShotPatternArray[shotPattern].projectileOriginArray[i]].GetCurrentAnimatorStateInfo(0).IsName("NextFire")) 
                    {
                        if (!treeShotPetalArray[treeShotPatternArray[shotPattern].projectileOriginArray[i]].GetCurrentAnimatorStateInfo(0).IsName("Fire"))
                        {
                            treeShotPetalArray[treeShotPatternArray[shotPattern].projectileOriginArray[i]].Play("NextFire");
                        }
                    }
                    
                }
            }
            else
            {
                //Plays the shooting state animation
                if (animator.gameObject.activeSelf)
                {
                    // Shoot starts only if it is not already playing.
                    if (!animator.GetCurrentAnimatorStateInfo(0).IsName("Shoot"))
                    {
                        animator.Play("Shoot");
                    }
                }

                //Play the sound for shooting
                FMODUnity.RuntimeManager.AttachInstanceToGameObject(bushShotSound, transform, GetComponent<Rigidbody2D>());
                bushShotSound.start();

                // After the first volley, shotCD rather than shotDelay sets the spacing.
                shotTimer = shotCD;

                //Goes through the shot sequence
                if (shotSequenceCtr >= shotSequence.Length)
                {
                    Debug.LogWarning("Shot Sequence length to small");
                }
                // The warning above only logs; the index is still read.
                shotPattern = shotSequence[shotSequenceCtr];

                if (treeShotPatternArray[shotPattern].projectileOriginArray.Length == 0)
                {
                    Debug.LogWarning($"Projectile Origin Array {shotPattern} length needs to be more than one");
                }

                //goes through the direction according to the shot pattern
                for (int i = 0; i < treeShotPatternArray[shotPattern].projectileOriginArray.Length; i++)
                {
                    //Shoot a projectile
                    BarkShot(i);

                    // BarkShot gets the position inside the pattern and looks up the origin index
                    // itself.
                    treeShotPetalArray[treeShotPatternArray[shotPattern].projectileOriginArray[i]].Play("Fire");
                }
                // The counter wraps, e.g. for three entries it runs 0, 1, 2, 0.
                if (shotSequenceCtr < shotSequence.Length - 1)
                {
                    shotSequenceCtr++;
                }
                else
                {
                    shotSequenceCtr = 0;
                }
            }
        }
        else
        {
            //if the bubbletime is activated, pause the shooting sound
            bushShotSound.getPlaybackState(out playbackState);
            // Pauses only a sound that is playing or starting; a stopped instance is left alone.
            if (playbackState != FMOD.Studio.PLAYBACK_STATE.STOPPED)
                bushShotSound.setPaused(true);
        }
    }

    /// <summary>
    /// Takes a pooled shot and sets its owner, ghost mode, speed, duration, ignored colliders,
    /// colour, collision mask, rotation and position from origin val of the current pattern, then
    /// activates it.
    /// </summary>
    public void BarkShot(int val)
    {
        GameObject pool = barkShotPool.Find(g => !g.activeSelf);

        if (pool == null)
        {
            if (enemySpawner != null)
            {
                // New shots are parented under the spawner when there is one, otherwise placed at
                // the scene root.
                pool = Instantiate(shotPrefab, enemySpawner.transform);
            }
            else
            {
                pool = Instantiate(shotPrefab);
            }

            // Added to the pool at once, so this shot is reused once it deactivates.
            barkShotPool.Add(pool);
        }

        TreeEnemyShot shot;

        if (pool.GetComponent<TreeEnemyShot>() != null)
        {
            shot = pool.GetComponent<TreeEnemyShot>();
        }
        else
        {
            print("TreeEnemyShot doesnt exist within gameObj");
            // A pooled object without a TreeEnemyShot is left inactive and no shot fires for that
            // origin.
            return;
        }

        shot.treeEnemy = this;
        shot.isGhost = isGhost;
        shot.shotSpeed = shotSpeed;
        shot.shotDuration = shotDuration;
        shot.ignoredColliders = shotIgnoredColliders.ToList();

        // Ghost shots drop the deathGround bit from their collision mask; normal shots add it.
        // E.g. deathGround layer 9 is bit 512.
        if (shot.isGhost)
        {
            shot.projectileSprite.color = ghostColor;
            shot.shotCollision = (int)shot.shotCollision & ~(1 << GameManager.instance.deathGround_layer_value);
        }
        else
        {
            shot.projectileSprite.color = Color.white;
            shot.shotCollision = (int)shot.shotCollision | (1 << GameManager.instance.deathGround_layer_value);
        }

        // Maps the position within the pattern to an origin index, e.g. pattern [2, 5] with val 1
        // gives origin 5.
        int currShotOrigin = treeShotPatternArray[shotPattern].projectileOriginArray[val];

        // The message is only printed; the lookups below still use this index.
        if (currShotOrigin >= shotOrigin.Length)
        {
            print($"Shot Origin {currShotOrigin} does not exists in TreeShotPatternArray {shotPattern}, Projectile Origin Array {val}");
        }
        pool.transform.rotation = Quaternion.Euler(0, 0, shotRotation[currShotOrigin]);
        pool.transform.position = shotOrigin[currShotOrigin].transform.position;

        pool.SetActive(true);
    }
    #endregion

    #region UPROOT STATE
    //Sets uprootTimer to uprootCD
    void Old_Enter()
    {
        // Entering Old always starts with a full cooldown.
        uprootTimer = uprootCD;
    }

    //Spawns uproot attack on player
    void Old_Update()
    {
        // Frozen time and stage transitions skip the attack and leave the timer and uproot as they
        // are.
        if (GameManager.instance.isTimeFrozen)
            return;

        if (isInTransition)
            return;

        //Atack area
        Vector2 areaPos = (Vector2)transform.position + colliderOffset + new Vector2(-oldAttackRange.x / 2, -oldAttackRange.y / 2);
        // Same rectangle maths as Prime, using oldAttackRange.
        Vector2 areaPos2 = (Vector2)transform.position + colliderOffset + new Vector2(oldAttackRange.x / 2, oldAttackRange.y / 2);

        bool playerInRange = false;

        //Gets the colliders on screen
        int numOfColliders = Physics2D.OverlapAreaNonAlloc(areaPos, areaPos2, attackRangeColliders, playerLayer);
        if (numOfColliders > 0)
        {
            for (int i = 0; i < maxAttackRangeColliders; i++)
            {
                if (attackRangeColliders[i] != null)
                {
                    playerInRange = attackRangeColliders[i].gameObject == GameManager.instance.player.gameObject;
                }

                if (playerInRange)
                {
                    break;
                }
            }
        }

        //if player is detected, attack player
        if (playerInRange)
        {
            // Only a same-mode player is attacked; a ghost mismatch is handled like being out of
            // range.
            if(isGhost == GameManager.instance.player.isGhost)
            {
                // The player is cached once and kept until range or mode is lost.
                if (targetPlayer == null)
                {
                    targetPlayer = GameManager.instance.player;
                }
                UprootAttack(targetPlayer);
            }
            else
            {
                //Animator interaction
                if (animator.gameObject.activeSelf)
                {
                    if (!animator.GetCurrentAnimatorStateInfo(0).IsName("Old"))
                    {
                        animator.Play("Old");
                    }
                }

                // Out of reach: the cooldown restarts and any active uproot is disabled.
                uprootTimer = uprootCD;

                if (treeEnemyUproot != null)
                {
                    treeEnemyUproot.DisableGameObject();
                }

                targetPlayer = null;
            }
        }
        else
        {
            //Animator interaction
            if (animator.gameObject.activeSelf)
            {
                if (!animator.GetCurrentAnimatorStateInfo(0).IsName("Old"))
                {
                    animator.Play("Old");
                }
            }

            uprootTimer = uprootCD;

            if (treeEnemyUproot != null)
            {
                treeEnemyUproot.DisableGameObject();
            }

            targetPlayer = null;
        }
    }

    //Deactivates uproot gameObj
    void Old_Exit()
    {
        // Leaving Old removes any active uproot.
        if (treeEnemyUproot != null)
        {
            treeEnemyUproot.DisableGameObject();
        }
    }

    /// <summary>
    /// Does nothing for a null or airborne player. While the cooldown runs it counts down (holding
    /// while the pool is active) and shows Old. Once it expires it plays Uproot, spawns the attack
    /// and restarts the cooldown.
    /// </summary>
    void UprootAttack(Player player)
    {
        if (player == null)
            return;

        //dont attack once player has left the ground
        if (!player.groundReached)
            return;
        
        // Frozen time leaves the timer untouched.
        if (!GameManager.instance.isTimeFrozen)
        {
            //if the attackCD has not finished
            if (uprootTimer > 0f)
            {
                //if the uproot is currently attacking then dont reset cd, continue shooting
                if (uprootPool != null)
                {
                    // An active pool means an uproot is still running, so the cooldown waits until
                    // it ends.
                    if (uprootPool.activeSelf)
                    {
                        return;
                    }
                }

                //cd counter
                uprootTimer -= Time.deltaTime;

                //Animator interaction
                if (animator.gameObject.activeSelf)
                {
                    // Old plays during the wait unless it is already playing.
                    if (!animator.GetCurrentAnimatorStateInfo(0).IsName("Old"))
                    {
                        animator.Play("Old");
                    }
                }
            }
            else
            {
                //Animator interaction
                if (animator.gameObject.activeSelf)
                {
                    //wait before first uproot spawns
                    if (!animator.GetCurrentAnimatorStateInfo(0).IsName("Uproot"))
                    {
                        // Right after this the uproot is spawned and uprootTimer returns to
                        // uprootCD, so every attack is followed by a full cooldown.
                        animator.Play("Uproot");

                    }
                }

                //when pool hasnt been instantiated, spawn a pool
                UprootSpawn(player);

                //this enemy is ready to shoot again
                uprootTimer = uprootCD;
            }
        }
    }

    /// <summary>
    /// Creates the pool on first use, copies the tuning values onto its uproot, moves the pool to
    /// the player's ground position and activates it.
    /// </summary>
    void UprootSpawn(Player player)
    {
        // The ignored colliders are passed only when the pool is created, not on later spawns.
        if (uprootPool == null)
        {
            uprootPool = Instantiate(uprootPrefab, transform);
            uprootPool.GetComponentInChildren<TreeEnemyUproot>().ignoredColliders = ignoredColliders;
        }

        // Keeps the cached reference in step with a newly created pool.
        if (treeEnemyUproot == null)
        {
            treeEnemyUproot = uprootPool.GetComponentInChildren<TreeEnemyUproot>();
        }

        TreeEnemyUproot uproot;

        if (uprootPool.GetComponentInChildren<TreeEnemyUproot>() != null)
        {
            uproot = uprootPool.GetComponentInChildren<TreeEnemyUproot>();
        }
        else
        {
            print("TreeEnemyUproot doesnt exist");
            return;
        }

        // These fields are reset on every spawn, so each attack starts its timers from their full
        // values.
        uproot.treeEnemy = this;
        uproot.originalSpeed = uprootSpeed;
        uproot.uprootTimer = uprootDuration;
        uproot.launchTimer = uprootLaunchDelay;
        uproot.uprootTrackSpeed = uprootTrackSpeed;
        uproot.bounceForce = uprootBounceForce;
        uproot.player = player;

        // The pool's root is placed at the player's ground position and the child is put back at
        // its original local offset.
        uproot.transform.parent.position = player.groundPos;
        uproot.transform.localPosition = uproot.originalPosition;
        uprootPool.SetActive(true);
    }
    #endregion

    #region DEATH STATE
    void Death_Enter()
    {
        // Death behaviour comes entirely from the base class.
        base.Death_Enter();
    }

    void Death_Update()
    {
        base.Death_Update();
    }

    /// <summary>
    /// Leaving Death does nothing here.
    /// </summary>
    void Death_Exit()
    {
        
    }
    #endregion
    #endregion

    #region FUNCTIONS
    /// <summary>
    /// Does not move the tree. It puts the tree on the one-way layer and calls UpdateSlider(-1) on
    /// the fiveStageAger of the ShiftProperties found in a parent, or otherwise in a child, then
    /// ends at once.
    /// </summary>
    public override IEnumerator LaunchTarget(Vector2 DashDir, float waitTime)
    {
        if (debug) print("LaunchTarget");

        if (gameObject.layer != GameManager.instance.oneway_layer_value)
            gameObject.layer = GameManager.instance.oneway_layer_value;

        // A ShiftProperties on a parent takes precedence; children are searched only when no
        // parent has one.
        if (GetComponentInParent<ShiftProperties>() != null)
        {
            if (GetComponentInParent<ShiftProperties>().fiveStageAger != null)
            {
                GetComponentInParent<ShiftProperties>().fiveStageAger.UpdateSlider(-1);
            }
        }
        else if (GetComponentInChildren<ShiftProperties>().fiveStageAger != null)
        {
            GetComponentInChildren<ShiftProperties>().fiveStageAger.UpdateSlider(-1);
        }
        yield break;
    }

    /// <summary>
    /// Fractions build up in movementCounter until they round to a whole step. E.g. 0.3 per frame
    /// gives 0, then 0.6 rounds to 1 leaving -0.4. Mathf.Round sends halves to even, so 0.5 gives
    /// 0.
    /// </summary>
    public override bool MoveHPlatform(float moveH)
    {
        movementCounter.x += moveH;
        int num = (int)Mathf.Round(movementCounter.x);

        if (num != 0)
        {
            movementCounter.x -= num;
            return MoveHExactPlatform(num);
        }

        return false;
    }

    /// <summary>
    /// Vertical version of the same sub-unit accumulation.
    /// </summary>
    public override bool MoveVPlatform(float moveV)
    {
        movementCounter.y += moveV;

        int num = (int)Mathf.Round(movementCounter.y);

        if (num != 0)
        {
            movementCounter.y -= num;
            return MoveVExactPlatform(num);
        }

        return false;
    }

    /// <summary>
    /// Moves one unit per loop. Each step can first climb or drop one unit to follow a one-unit
    /// slope, then stops at a bumper hit unless stuck. Otherwise it shifts the tree and carries
    /// riders and side contacts along. Returns true only when stopped by a hit.
    /// </summary>
    public override bool MoveHExactPlatform(int moveH)
    {
        //Get direction of movement
        int sign = (int)Mathf.Sign(moveH);

        while (moveH != 0)
        {
            //Check player move up
            if (CheckColAtPlace(Vector2.right * sign, ignoredColliders, solid_layer) && !CheckColAtPlace(Vector2.right * sign + Vector2.up, ignoredColliders, solid_layer))
            {
                // Blocked ahead but clear one unit up: the tree climbs a unit and lifts its
                // riders; a dashing player is not lifted.
                transform.position = new Vector2(transform.position.x, transform.position.y + 1);
                foreach (Actor a in EntitiesOnTop)
                {
                    if (a.GetComponent<Player>() != null)
                    {
                        if (a.GetComponent<Player>().fsm.State == Player.States.Dash)
                            continue;
                    }
                    a.MoveVExact(1);
                }
            }

            //Check player move down
            if (!CheckColAtPlace(Vector2.right * sign, ignoredColliders, solid_layer) && !CheckColAtPlace(Vector2.right * sign + Vector2.down, ignoredColliders, solid_layer) &&
                CheckColAtPlace(Vector2.right * sign + Vector2.down * 2, ignoredColliders, solid_layer))
            {
                // Clear ahead and one unit below, but ground two units below: the tree steps down
                // one unit to stay on the slope, taking its riders.
                transform.position = new Vector2(transform.position.x, transform.position.y - 1);
                foreach (Actor a in EntitiesOnTop)
                {
                    if (a.GetComponent<Player>() != null)
                    {
                        if (a.GetComponent<Player>().fsm.State == Player.States.Dash)
                            continue;
                    }
                    a.MoveVExact(-1);
                }
            }
            //Get collider at right or left depending on sign
            //Checks for solid collision
            bool hit = CheckColInDir(Vector2.right * sign, ignoredColliders, bumper_layer);

            //Move player to right or left
            if (hit)
            {
                // When isStuck is set a hit does not stop the step, and the tree moves through.
                if (!isStuck)
                {
                    movementCounter.x = 0;
                    return true;
                }
            }
            {
                // Each pass consumes one unit of moveH in the move direction.
                moveH -= sign;
                transform.position = new Vector2(transform.position.x + sign, transform.position.y);

                //when player has collisions on top one-way, check on bot second, if not move nomrally since there's no platform
                if (EntitiesOnTop.Count > 0)
                {
                    foreach (Actor a in EntitiesOnTop)
                    {
                        // With anything below the tree, each top rider moves once if a bottom
                        // entity is not itself.
                        if (EntitiesOnBot.Count > 0)
                        {
                            foreach (Actor b in EntitiesOnBot)
                            {
                                if (a != b)
                                {
                                    if (!a.inWater)
                                    {
                                        // The continue applies to the inner loop, so a dashing
                                        // player is skipped for every bottom entry and never
                                        // moved.
                                        if (a.GetComponent<Player>() != null)
                                        {
                                            if (a.GetComponent<Player>().fsm.State == Player.States.Dash)
                                                continue;
                                        }
                                        a.MoveHExact(sign);
                                    }
                                    break;
                                }
                            }
                        }
                        else
                        {
                            if (!a.inWater)
                            {
                                if (a.GetComponent<Player>() != null)
                                {
                                    if (a.GetComponent<Player>().fsm.State == Player.States.Dash)
                                        continue;
                                }
                                a.MoveHExact(sign);
                            }
                        }
                    }
                }

                //move left entities
                if (sign < 0)
                {
                    // Only contacts on the leading side are pushed: left contacts when moving
                    // left, right contacts when moving right. Dashing players are excluded.
                    if (EntitiesOnLeft.Count > 0)
                    {
                        foreach (Actor a in EntitiesOnLeft)
                        {
                            if (a.GetComponent<Player>() != null)
                            {
                                if (a.GetComponent<Player>().fsm.State == Player.States.Dash)
                                    continue;
                            }
                            a.MoveHExact(sign);
                        }
                    }
                }
                //move right entities
                else if (sign > 0)
                {
                    if (EntitiesOnRight.Count > 0)
                    {
                        foreach (Actor a in EntitiesOnRight)
                        {
                            if (a.GetComponent<Player>() != null)
                            {
                                if (a.GetComponent<Player>().fsm.State == Player.States.Dash)
                                    continue;
                            }
                            a.MoveHExact(sign);
                        }
                    }
                }
            }
        }

        // The full distance was covered without a stopping hit.
        return false;
    }

    /// <summary>
    /// Moves one unit per loop, upward checking for solid contact above and downward using
    /// OnGround. Riders and, when descending, bottom contacts follow each step. Returns true when
    /// stopped by a hit and not stuck.
    /// </summary>
    public override bool MoveVExactPlatform(int moveV)
    {
        //Get direction of movement
        int sign = (int)Mathf.Sign(moveV);

        while (moveV != 0)
        {
            //Checks for solid collision
            bool hit = (sign > 0) ? CheckColAtPlace(Vector2.up * sign, ignoredColliders, solid_layer) : OnGround();

            //Move squid up/down
            if (hit)
            {
                // As horizontally, isStuck lets the move continue through a hit.
                if (!isStuck)
                {
                    movementCounter.y = 0;
                    return true;
                }
            }
            {
                moveV -= sign;
                transform.position = new Vector2(transform.position.x, transform.position.y + sign);

                //when player has collisions below, dont move above entities
                if (EntitiesOnTop.Count > 0)
                {
                    foreach (Actor a in EntitiesOnTop)
                    {
                        // Flying riders are not pulled down with a descending tree.
                        if (a.isFlying && sign < 0)
                            continue;

                        if (a.GetComponent<Player>() != null)
                        {
                            if (a.GetComponent<Player>().fsm.State == Player.States.Dash)
                                continue;
                        }

                        // As in the horizontal move, a rider moves once if another entity is
                        // below.
                        if (EntitiesOnBot.Count > 0)
                        {
                            foreach (Actor a1 in EntitiesOnBot)
                            {
                                if (a != a1)
                                {
                                    a.MoveVExact(sign);
                                    break;
                                }
                            }
                        }
                        else
                        {
                            a.MoveVExact(sign);
                        }
                    }
                }

                //move down entities when sign is negative
                if (sign < 0 && EntitiesOnBot.Count > 0)
                {
                    // When descending, actors below are pushed down each step; dashing players are
                    // left in place.
                    foreach (Actor a in EntitiesOnBot)
                    {
                        if (a.GetComponent<Player>() != null)
                        {
                            if (a.GetComponent<Player>().fsm.State == Player.States.Dash)
                                continue;
                        }

                        a.MoveVExact(sign);
                    }
                }
            }
        }


        return false;
    }
    #endregion

    /// <summary>
    /// In play mode it outlines only the current stage's range in red, Prime or Old. In the editor
    /// it outlines the Prime range in blue and the Old range in yellow.
    /// </summary>
    void OnDrawGizmosSelected()
    {
        if (Application.isPlaying)
        {
            if (ageStage == FiveStageAger.AgeStage.Prime)
            {
                Gizmos.color = Color.red;
                Vector2 area1 = (Vector2)transform.position + colliderOffset + new Vector2(-primeAttackRange.x / 2, -primeAttackRange.y / 2);
                Vector2 area2 = (Vector2)transform.position + colliderOffset + new Vector2(primeAttackRange.x / 2, primeAttackRange.y / 2);
                // The four lines trace the rectangle corner to corner: up the left edge, across
                // the top, down the right edge, back along the bottom.
                Gizmos.DrawLine(area1, new Vector3(area1.x, area2.y));
                Gizmos.DrawLine(new Vector3(area1.x, area2.y), area2);
                Gizmos.DrawLine(area2, new Vector3(area2.x, area1.y));
                Gizmos.DrawLine(new Vector3(area2.x, area1.y), area1);
            }

            if (ageStage == FiveStageAger.AgeStage.Old)
            {
                Gizmos.color = Color.red;
                Vector2 area1 = (Vector2)transform.position + colliderOffset + new Vector2(-oldAttackRange.x / 2, -oldAttackRange.y / 2);
                Vector2 area2 = (Vector2)transform.position + colliderOffset + new Vector2(oldAttackRange.x / 2, oldAttackRange.y / 2);
                Gizmos.DrawLine(area1, new Vector3(area1.x, area2.y));
                Gizmos.DrawLine(new Vector3(area1.x, area2.y), area2);
                Gizmos.DrawLine(area2, new Vector3(area2.x, area1.y));
                Gizmos.DrawLine(new Vector3(area2.x, area1.y), area1);
            }
        }
        else
        {
            Gizmos.color = Color.blue;
            Vector2 area1 = (Vector2)transform.position + colliderOffset + new Vector2(-primeAttackRange.x / 2, -primeAttackRange.y / 2);
            Vector2 area2 = (Vector2)transform.position + colliderOffset + new Vector2(primeAttackRange.x / 2, primeAttackRange.y / 2);
            Gizmos.DrawLine(area1, new Vector3(area1.x, area2.y));
            Gizmos.DrawLine(new Vector3(area1.x, area2.y), area2);
            Gizmos.DrawLine(area2, new Vector3(area2.x, area1.y));
            Gizmos.DrawLine(new Vector3(area2.x, area1.y), area1);

            Gizmos.color = Color.yellow;
            area1 = (Vector2)transform.position + colliderOffset + new Vector2(-oldAttackRange.x / 2, -oldAttackRange.y / 2);
            area2 = (Vector2)transform.position + colliderOffset + new Vector2(oldAttackRange.x / 2, oldAttackRange.y / 2);
            Gizmos.DrawLine(area1, new Vector3(area1.x, area2.y));
            Gizmos.DrawLine(new Vector3(area1.x, area2.y), area2);
            Gizmos.DrawLine(area2, new Vector3(area2.x, area1.y));
            Gizmos.DrawLine(new Vector3(area2.x, area1.y), area1);
        }
    }
}
