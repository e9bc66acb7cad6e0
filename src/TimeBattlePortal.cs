/*
 * Moves the player, the recorded replay character, the vi character and portal-capable objects to
 * new positions while they stay inside this trigger collider. OnTriggerStay2D tests the
 * overlapping object against several cases in turn: a thrown shield, the live player,
 * GameManager's vi, the record trigger's recordedPlayer, and finally objects carrying
 * ShiftProperties. If this portal is the one stored as the player's viTimeBattlePortal, objects go
 * to the player's viPortal exit point and are relaunched along its portalDirection at no less than
 * its exitForce. Otherwise they are placed at teleportPos or viTeleportPos. hasViTeleported gates
 * the player when isViRequired and is cleared on respawn, while Update completes the delayed
 * recordedPlayer move that OnTriggerStay2D arms.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class TimeBattlePortal : MonoBehaviour
{
    /// <summary>
    /// Optional; when assigned, its isActivated flag is cleared every time the player passes the vi
    /// requirement check at this portal, whichever destination applies.
    /// </summary>
    [SerializeField] TimeBattleManager timeBattleManager;
    /// <summary>
    /// Optional source of the recordedPlayer that this portal hides or moves after a short delay;
    /// when null, the whole recorded-player branch is skipped.
    /// </summary>
    [SerializeField] TimeBattleRecordTrigger timeBattleRecordTrigger;
    /// <summary>
    /// Destination for the player when this is not the player's own viTimeBattlePortal, for the
    /// recorded player, and for vi when viTeleportPos is unassigned.
    /// </summary>
    [SerializeField] public Transform teleportPos;
    /// <summary>
    /// Destination for vi at a portal that is not the player's own; falls back to teleportPos when
    /// null.
    /// </summary>
    [SerializeField] Transform viTeleportPos;
    /// <summary>
    /// Reassigned in Awake from this GameObject, so any inspector value is replaced; plays Close
    /// when the recorded player arrives.
    /// </summary>
    [SerializeField] Animator animator;
    /// <summary>
    /// Also reassigned in Awake from this GameObject, as required by RequireComponent.
    /// </summary>
    [SerializeField] public Collider2D collider2d;

    [Header("Player ViPortal Requirement")]
    [SerializeField] bool isPlayersPortal;
    /// <summary>
    /// When the player enters this portal while it is not their own, the player's current
    /// viTimeBattlePortal object is deactivated before the player is moved.
    /// </summary>
    [SerializeField] bool willDisableViPortal;

    [Header("Vi Properties")]
    [SerializeField] bool isViDisabled;
    /// <summary>
    /// Keeps the portal active without isPlayersPortal, and makes vi stop horizontally and clear
    /// isViLaunched when it arrives here.
    /// </summary>
    [SerializeField] bool isTimePortal;
    /// <summary>
    /// Armed by OnTriggerStay2D when the recorded player arrives and cleared by Update after the
    /// move. While true, later overlaps by the recorded player are ignored.
    /// </summary>
    bool isTeleportVi;
    /// <summary>
    /// Countdown in seconds for the delayed recorded-player move. It is set to 0.01 on arming, so
    /// the move happens in a later Update once frame time has used it up.
    /// </summary>
    [SerializeField] float timer;

    [Header("Vi Requirement")]
    [SerializeField] bool isViRequired;
    /// <summary>
    /// Set when vi reaches this portal while it is not the player's own and isViRequired is on;
    /// cleared on each player respawn.
    /// </summary>
    [SerializeField] bool hasViTeleported;


    /// <summary>
    /// Caches components from the same GameObject. A portal that is neither a time portal nor a
    /// player portal deactivates itself here and handles no triggers until something reactivates
    /// it.
    /// </summary>
    private void Awake()
    {
        animator = GetComponent<Animator>();
        collider2d = GetComponent<Collider2D>();

        if (!isTimePortal && !isPlayersPortal)
        {
            gameObject.SetActive(false);
        }
    }

    void OnEnable()
    {
        // StartCoroutine cannot run on an inactive object, so registration is only attempted while
        // the object itself is active.
        if (gameObject.activeSelf)
        {
            // AddListener subscribes ResetTriggered one frame later; OnDisable removes the same
            // handler, so each enable and disable pair adds and removes it once.
            StartCoroutine(AddListener());
        }
    }

    void OnDisable()
    {
        // Skips unsubscribing when no GameManager instance exists.
        if (GameManager.instance != null)
            GameManager.instance.OnPlayerRespawnEvents.RemoveListener(ResetTriggered);
    }

    IEnumerator AddListener()
    {
        // Waits one frame before touching GameManager.instance.
        yield return null;
        GameManager.instance.OnPlayerRespawnEvents.AddListener(ResetTriggered);
    }

    IEnumerator RemoveListener()
    {
        // Same one-frame delay as AddListener, used here for unsubscribing.
        yield return null;
        GameManager.instance.OnPlayerRespawnEvents.RemoveListener(ResetTriggered);
    }

    /// <summary>
    /// Runs on each player respawn. A player-owned portal closes itself, which also unsubscribes it
    /// through OnDisable. The vi passage credit is cleared, so isViRequired portals lock again.
    /// </summary>
    void ResetTriggered()
    {
        if (isPlayersPortal)
        {
            gameObject.SetActive(false);
        }

        hasViTeleported = false;
    }

    private void Update()
    {
        // Completes the delayed teleport armed in OnTriggerStay2D. Example: with timer 0.01 at 60
        // fps, the first frame takes it to about -0.007 and the next frame moves the recorded
        // player to teleportPos.
        if (isTeleportVi)
        {
            if (timer > 0)
            {
                timer -= Time.deltaTime;
            }
            else
            {
                timeBattleRecordTrigger.recordedPlayer.transform.position = teleportPos.position;
                isTeleportVi = false;
            }
        }
    }

    /// <summary>
    /// Runs every physics step while something overlaps, so each branch either moves the object out
    /// of the trigger or guards against repeating. The shield case, the recorded-player cases and
    /// non-player portals return early; the player and vi cases fall through to the later checks.
    /// </summary>
    private void OnTriggerStay2D(Collider2D collision)
    {
        if (!gameObject.activeSelf)
            return;

        // A thrown shield is always sent to the player's viPortal exit, whichever portal it
        // touched and whatever isPlayersPortal says.
        if (collision.GetComponent<AntibodyShieldThrow>() != null)
        {
            collision.GetComponentInParent<ITeleportable>().Teleport(GameManager.instance.player.viPortal.exitPoint.position);

            // Only the horizontal speed is redirected: its size is kept and its sign follows a
            // Left or Right exit, while Up and Down leave Speed as it is. Example: Speed.x of 5
            // leaving through a Left exit becomes -5.
            float speedHorizontal = Mathf.Abs(collision.GetComponentInParent<AntibodyShieldThrow>().Speed.x);

            switch (GameManager.instance.player.viPortal.portalDirection)
            {
                case Portal.PortalDirection.Up:
                case Portal.PortalDirection.Down:
                    break;
                case Portal.PortalDirection.Left:
                    collision.GetComponentInParent<AntibodyShieldThrow>().Speed.x = -speedHorizontal;
                    break;
                case Portal.PortalDirection.Right:
                    collision.GetComponentInParent<AntibodyShieldThrow>().Speed.x = speedHorizontal;
                    break;
                default:
                    break;
            }

            // Normalized time 0 restarts the exit portal's Activated animation from its first
            // frame on every pass.
            GameManager.instance.player.viPortal.animator.Play("Activated", -1, 0);

            return;
        }

        // Filled either from the player's whaleEnemy while riding or from a collided Stage5Enemy.
        // The relaunch code further down uses it only when the collided object has a mobile
        // ShiftProperties.
        Stage5Enemy whaleGhost = null;

        // Only a living player who is not in ghost form triggers the player branches.
        if (GameManager.instance.player != null && collision.gameObject == GameManager.instance.player.gameObject && !GameManager.instance.player.isGhost && !GameManager.instance.player.isDead)
        {
            // && binds tighter than ||, so this reads (isViRequired && hasViTeleported) ||
            // !isViRequired: pass when no vi is needed, or when vi has already come through.
            if (isViRequired && hasViTeleported || !isViRequired)
            {
                // If this is the player's own portal, the player exits at viPortal. Otherwise the
                // player is pulled back to this portal's teleportPos.
                if (GameManager.instance.player.viTimeBattlePortal == this)
                {
                    // The player is carried only while EntitiesOnBot is empty; otherwise nothing
                    // is moved on this step.
                    if (collision.gameObject == GameManager.instance.player.gameObject && GameManager.instance.player.EntitiesOnBot.Count == 0)
                    {
                        // In the Riding state the player is not moved; the player's whaleEnemy is
                        // picked up for the relaunch code below instead.
                        if (GameManager.instance.player.fsm.State != Player.States.Riding)
                        {
                            // When the player has a parent, the parent is moved instead, so the
                            // whole hierarchy keeps its relative layout.
                            if (collision.transform.parent != null)
                            {
                                collision.transform.parent.position = GameManager.instance.player.viPortal.exitPoint.position;
                            }
                            else
                            {
                                collision.transform.position = GameManager.instance.player.viPortal.exitPoint.position; //Teleport
                            }

                            GameManager.instance.player.viPortal.animator.Play("Activated", -1, 0);

                            if (collision.gameObject == GameManager.instance.player.gameObject)
                            {
                                Player player = GameManager.instance.player;
                                float speed = 0f;

                                // Keeps only the size of the speed along the current run axis; the
                                // direction is reassigned from portalDirection below.
                                if (player.isVerticalRun)
                                {
                                    speed = Mathf.Abs(player.Speed.y);
                                }
                                else
                                {
                                    speed = Mathf.Abs(player.Speed.x);
                                }

                                //Workaround here
                                if (speed < GameManager.instance.player.viPortal.exitForce)
                                {
                                    // Floors the exit speed: with exitForce 10, a run speed of 3
                                    // is raised to 10, while 14 passes unchanged.
                                    speed = GameManager.instance.player.viPortal.exitForce;
                                }

                                // The exit direction sets the axis, sign and facing. Up and Down
                                // switch to a vertical run facing right; Left and Right switch to
                                // a horizontal run.
                                switch (GameManager.instance.player.viPortal.portalDirection)
                                {
                                    case Portal.PortalDirection.Up:
                                        player.Facing = Facings.Right;
                                        player.isVerticalRun = true;
                                        player.Speed.x = 0;
                                        player.Speed.y = speed;
                                        break;
                                    case Portal.PortalDirection.Down:
                                        player.Facing = Facings.Right;
                                        player.isVerticalRun = true;
                                        player.Speed.x = 0;
                                        player.Speed.y = -speed;
                                        break;
                                    case Portal.PortalDirection.Left:
                                        player.Facing = Facings.Left;
                                        player.isVerticalRun = false;
                                        player.Speed.y = 0;
                                        player.Speed.x = -speed;
                                        break;
                                    case Portal.PortalDirection.Right:
                                        player.Facing = Facings.Right;
                                        player.isVerticalRun = false;
                                        player.Speed.y = 0;
                                        player.Speed.x = speed;
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                        else
                        {
                            whaleGhost = GameManager.instance.player.whaleEnemy;
                        }
                    }
                }
                else
                {
                    // The player is entering a portal that is not their own. Their own portal is
                    // closed if configured, then the player is placed at teleportPos with zero
                    // speed and forced back to Normal.
                    if (willDisableViPortal)
                    {
                        GameManager.instance.player.viTimeBattlePortal.gameObject.SetActive(false);
                    }

                    GameManager.instance.player.transform.position = teleportPos.position;
                    GameManager.instance.player.Speed = Vector2.zero;

                    if (GameManager.instance.player.fsm.State != Player.States.Normal)
                    {
                        // Overwrite switches to Normal immediately instead of waiting for the
                        // current state's exit routine.
                        GameManager.instance.player.fsm.ChangeState(Player.States.Normal, MonsterLove.StateMachine.StateTransition.Overwrite);
                    }
                }

                // Reached on every player step that passes the vi requirement check, even when an
                // inner check moved nothing.
                if (timeBattleManager != null)
                {
                    timeBattleManager.isActivated = false;
                }
            }
        }

        // Vi is handled apart from the player. It uses the same viTimeBattlePortal test to pick
        // its destination but ignores isViRequired.
        if (GameManager.instance.vi != null && collision.gameObject == GameManager.instance.vi.gameObject)
        {
            if (GameManager.instance.player.viTimeBattlePortal == this)
            {
                if (GameManager.instance.vi.EntitiesOnBot.Count == 0)
                {
                    float speed = 0f;

                    // Same speed scheme as for the player: the size on the run axis, floored at
                    // exitForce below.
                    if (GameManager.instance.vi.isVerticalRun)
                    {
                        speed = Mathf.Abs(GameManager.instance.vi.Speed.y);
                    }
                    else
                    {
                        speed = Mathf.Abs(GameManager.instance.vi.Speed.x);
                    }

                    //Workaround here
                    if (speed < GameManager.instance.player.viPortal.exitForce)
                    {
                        speed = GameManager.instance.player.viPortal.exitForce;
                    }

                    // Same direction mapping as for the player, plus isViLaunched, which Down
                    // clears and the other three directions set.
                    switch (GameManager.instance.player.viPortal.portalDirection)
                    {
                        case Portal.PortalDirection.Up:
                            GameManager.instance.vi.Facing = Facings.Right;
                            GameManager.instance.vi.isVerticalRun = true;
                            GameManager.instance.vi.Speed.x = 0;
                            GameManager.instance.vi.Speed.y = speed;
                            GameManager.instance.vi.isViLaunched = true;
                            break;
                        case Portal.PortalDirection.Down:
                            GameManager.instance.vi.Facing = Facings.Right;
                            GameManager.instance.vi.isVerticalRun = true;
                            GameManager.instance.vi.Speed.x = 0;
                            GameManager.instance.vi.Speed.y = -speed;
                            GameManager.instance.vi.isViLaunched = false;
                            break;
                        case Portal.PortalDirection.Left:
                            GameManager.instance.vi.Facing = Facings.Left;
                            GameManager.instance.vi.isVerticalRun = false;
                            GameManager.instance.vi.Speed.y = 0;
                            GameManager.instance.vi.Speed.x = -speed;
                            GameManager.instance.vi.isViLaunched = true;
                            break;
                        case Portal.PortalDirection.Right:
                            GameManager.instance.vi.Facing = Facings.Right;
                            GameManager.instance.vi.isVerticalRun = false;
                            GameManager.instance.vi.Speed.y = 0;
                            GameManager.instance.vi.Speed.x = speed;
                            GameManager.instance.vi.isViLaunched = true;
                            break;
                        default:
                            break;
                    }

                    // Vi is moved after its speed is set, so it leaves the exit point already
                    // heading in the exit direction.
                    GameManager.instance.vi.transform.position = GameManager.instance.player.viPortal.exitPoint.position; //Teleport
                    print("Vi teleported to " + GameManager.instance.vi.transform.position);
                }
            }
            else
            {
                // At a portal that is not the player's own, vi is reset to Normal, stopped
                // horizontally at time portals, credited for isViRequired, and placed at
                // viTeleportPos or teleportPos.
                if (GameManager.instance.vi.fsm.State != Player.States.Normal)
                    GameManager.instance.vi.fsm.ChangeState(Player.States.Normal);
                if(isTimePortal)
                {
                    GameManager.instance.vi.Speed.x = 0;
                    GameManager.instance.vi.isViLaunched = false;
                }

                if(isViRequired)
                {
                    // This credit lets the player through this portal on a later step;
                    // ResetTriggered clears it.
                    hasViTeleported = true;
                }
                GameManager.instance.vi.transform.position = viTeleportPos != null ? viTeleportPos.position : teleportPos.position;
            }
        }

        if (timeBattleRecordTrigger != null)
        {
            // The recorded player either vanishes here or is moved to teleportPos by Update after
            // the short timer runs out.
            if (collision.transform == timeBattleRecordTrigger.recordedPlayer.transform)
            {
                if (isViDisabled)
                {
                    timeBattleRecordTrigger.recordedPlayer.gameObject.SetActive(false);
                    return;
                }
                else
                {
                    // While a delayed move is pending, repeated stay events do nothing, so the
                    // timer and the Close animation are not restarted every physics step.
                    if (isTeleportVi)
                    {
                        return;
                    }
                    isTeleportVi = true;
                    timer = 0.01f;
                    animator.Play("Close");
                }
            }
        }

        // Only player-owned portals carry enemies and other shiftable objects through to the
        // viPortal exit.
        if (!isPlayersPortal)
            return;

        // ShiftProperties is read from the collider's own object, while the enemy or bomb
        // components sit on its mainBody.
        ShiftProperties collidedObject = collision.GetComponent<ShiftProperties>();

        if (collidedObject != null)
        {
            // Immobile shiftable objects are neither moved nor relaunched.
            if (!collidedObject.isImmobile)
            {
                RhinoEnemy rhino = null;
                if (collidedObject != null)
                {
                    // A Stage5Enemy that has a Glowbug is returned to its original parent and
                    // unstuck from its stickPlayer before it is teleported.
                    if (collidedObject.mainBody.GetComponent<Stage5Enemy>() != null)
                    {
                        whaleGhost = collidedObject.mainBody.GetComponent<Stage5Enemy>();

                        Glowbug glowbug = whaleGhost.GetComponent<Glowbug>();
                        if (glowbug != null)
                        {
                            if (glowbug.transform.parent != glowbug.originalParentTF)
                            {
                                glowbug.transform.parent = glowbug.originalParentTF;
                            }
                            glowbug.PlayerUnStick(glowbug.stickPlayer);
                        }
                    }

                    if (collidedObject.mainBody.GetComponent<RhinoEnemy>() != null)
                    {
                        rhino = collidedObject.mainBody.GetComponent<RhinoEnemy>();
                    }

                    // Any ITeleportable mainBody is moved to the exit; the blocks below then set
                    // the launch speed.
                    if (collidedObject.mainBody.GetComponent<ITeleportable>() != null)
                    {
                        collidedObject.mainBody.GetComponent<ITeleportable>().Teleport(GameManager.instance.player.viPortal.exitPoint.position);
                        GameManager.instance.player.viPortal.animator.Play("Activated", -1, 0);
                    }
                }

                // Holds speed sizes per axis. For wall runners only the run axis is read and the
                // other stays zero until the exitForce floor raises it.
                Vector2 speedVector = Vector2.zero;
                if (whaleGhost != null)
                {
                    whaleGhost.isPortalLaunch = true;
                    whaleGhost.isLaunching = true; //launch would desync ai states
                    if (whaleGhost.inWater)
                    {
                        whaleGhost.isWaterSpeedOverwrite = true;
                    }

                    // Wall runners keep only their run-axis speed; other enemies keep both axes as
                    // sizes.
                    if (whaleGhost.isWallRunning)
                    {
                        if (whaleGhost.isVerticalRun)
                        {
                            speedVector.y = Mathf.Abs(whaleGhost.Speed.y);
                        }
                        else
                        {
                            speedVector.x = Mathf.Abs(whaleGhost.Speed.x);
                        }
                    }
                    else
                    {
                        speedVector.x = Mathf.Abs(whaleGhost.Speed.x);
                        speedVector.y = Mathf.Abs(whaleGhost.Speed.y);
                    }

                    //Workaround here
                    if (Mathf.Abs(speedVector.x) < GameManager.instance.player.viPortal.exitForce)
                    {
                        // Mathf.Sign returns 1 for 0, and both components are non-negative here,
                        // so each axis ends at least at exitForce. Example: exitForce 10 and speed
                        // (4, 0) become (10, 10).
                        speedVector.x = GameManager.instance.player.viPortal.exitForce * Mathf.Sign(speedVector.x);
                    }
                    if (Mathf.Abs(speedVector.y) < GameManager.instance.player.viPortal.exitForce)
                    {
                        speedVector.y = GameManager.instance.player.viPortal.exitForce * Mathf.Sign(speedVector.y);
                    }

                    // The exit direction sets the sign and axis. For wall runners only Up writes a
                    // speed; Down, Left and Right change only isVerticalRun and keep the wall
                    // runner's current speed.
                    switch (GameManager.instance.player.viPortal.portalDirection)
                    {
                        case Portal.PortalDirection.Up:
                            if (whaleGhost.isWallRunning)
                            {
                                whaleGhost.isVerticalRun = true;
                            }

                            whaleGhost.Speed.x = 0;
                            whaleGhost.Speed.y = speedVector.y;
                            break;
                        case Portal.PortalDirection.Down:
                            if (whaleGhost.isWallRunning)
                            {
                                whaleGhost.isVerticalRun = true;
                            }
                            else
                            {
                                whaleGhost.Speed.x = 0;
                                whaleGhost.Speed.y = -speedVector.y;
                            }
                            break;
                        case Portal.PortalDirection.Left:
                            whaleGhost.Facing = Facings.Left;
                            if (whaleGhost.isWallRunning)
                            {
                                whaleGhost.isVerticalRun = false;
                            }
                            else
                            {
                                whaleGhost.Speed.y = 0;
                                whaleGhost.Speed.x = -speedVector.x;
                            }
                            break;
                        case Portal.PortalDirection.Right:
                            whaleGhost.Facing = Facings.Right;
                            if (whaleGhost.isWallRunning)
                            {
                                whaleGhost.isVerticalRun = false;
                            }
                            else
                            {
                                whaleGhost.Speed.y = 0;
                                whaleGhost.Speed.x = speedVector.x;
                            }
                            break;
                        default:
                            break;
                    }
                }

                // Same speed scheme as the whale, but every direction writes a speed even for wall
                // runners. While GameManager.isTimeFrozen is set, the speed goes into
                // previousSpeed instead of Speed.
                if (rhino != null)
                {
                    rhino.isPortalLaunch = true;
                    rhino.isLaunching = true; //launch would desync ai states
                    if (rhino.inWater)
                    {
                        rhino.isWaterSpeedOverwrite = true;
                    }

                    if (rhino.isWallRunning)
                    {
                        if (rhino.isVerticalRun)
                        {
                            speedVector.y = Mathf.Abs(rhino.Speed.y);
                        }
                        else
                        {
                            speedVector.x = Mathf.Abs(rhino.Speed.x);
                        }
                    }
                    else
                    {
                        speedVector.x = Mathf.Abs(rhino.Speed.x);
                        speedVector.y = Mathf.Abs(rhino.Speed.y);
                    }

                    //Workaround here
                    if (Mathf.Abs(speedVector.x) < GameManager.instance.player.viPortal.exitForce)
                    {
                        speedVector.x = GameManager.instance.player.viPortal.exitForce * Mathf.Sign(speedVector.x);
                    }
                    if (Mathf.Abs(speedVector.y) < GameManager.instance.player.viPortal.exitForce)
                    {
                        speedVector.y = GameManager.instance.player.viPortal.exitForce * Mathf.Sign(speedVector.y);
                    }

                    switch (GameManager.instance.player.viPortal.portalDirection)
                    {
                        case Portal.PortalDirection.Up:
                            if (rhino.isWallRunning)
                            {
                                rhino.isVerticalRun = true;
                            }

                            if (GameManager.instance.isTimeFrozen)
                            {
                                rhino.previousSpeed.x = 0;
                                rhino.previousSpeed.y = speedVector.y;
                            }
                            else
                            {
                                rhino.Speed.x = 0;
                                rhino.Speed.y = speedVector.y;
                            }
                            break;
                        case Portal.PortalDirection.Down:
                            if (rhino.isWallRunning)
                            {
                                rhino.isVerticalRun = true;
                            }
                            if (GameManager.instance.isTimeFrozen)
                            {
                                rhino.previousSpeed.x = 0;
                                rhino.previousSpeed.y = -speedVector.y;
                            }
                            else
                            {
                                rhino.Speed.x = 0;
                                rhino.Speed.y = -speedVector.y;
                            }
                            break;
                        case Portal.PortalDirection.Left:
                            rhino.Facing = Facings.Left;

                            if (rhino.isWallRunning)
                            {
                                rhino.isVerticalRun = false;
                            }

                            if (GameManager.instance.isTimeFrozen)
                            {
                                rhino.previousSpeed.y = 0;
                                rhino.previousSpeed.x = -speedVector.x;
                            }
                            else
                            {
                                rhino.Speed.y = 0;
                                rhino.Speed.x = -speedVector.x;
                            }
                            break;
                        case Portal.PortalDirection.Right:
                            rhino.Facing = Facings.Right;

                            if (rhino.isWallRunning)
                            {
                                rhino.isVerticalRun = false;
                            }
                            if (GameManager.instance.isTimeFrozen)
                            {
                                rhino.previousSpeed.y = 0;
                                rhino.previousSpeed.x = speedVector.x;
                            }
                            else
                            {
                                rhino.Speed.y = 0;
                                rhino.Speed.x = speedVector.x;
                            }
                            break;
                        default:
                            break;
                    }
                }
            }

            // Objects with a twoStageAger are treated as an EMPBomb: teleported, then relaunched
            // along the exit direction at the floored run-axis speed.
            if (collidedObject.twoStageAger != null && collidedObject != null && !collidedObject.isImmobile)
            {
                if (collidedObject.mainBody.GetComponent<ITeleportable>() != null)
                {
                    collidedObject.mainBody.GetComponent<ITeleportable>().Teleport(GameManager.instance.player.viPortal.exitPoint.position);
                    GameManager.instance.player.viPortal.animator.Play("Activated", -1, 0);
                }

                // Requires an EMPBomb on mainBody; its Speed and run flags are read directly.
                EMPBomb bomb = collidedObject.mainBody.GetComponent<EMPBomb>();
                float speed = 0;
                if (bomb.isVerticalRun)
                {
                    speed = Mathf.Abs(bomb.Speed.y);
                }
                else
                {
                    speed = Mathf.Abs(bomb.Speed.x);
                }

                //Workaround here
                if (speed < GameManager.instance.player.viPortal.exitForce)
                {
                    // Floors the bomb's exit speed the same way: with exitForce 10, a speed of 6
                    // becomes 10.
                    speed = GameManager.instance.player.viPortal.exitForce;
                }

                // Unlike the enemies, the bomb's speed is written for every direction, and
                // isVerticalRun is also updated when it is wall running.
                switch (GameManager.instance.player.viPortal.portalDirection)
                {
                    case Portal.PortalDirection.Up:
                        if (bomb.isWallRunning)
                        {
                            bomb.isVerticalRun = true;
                        }
                        bomb.Speed.x = 0;
                        bomb.Speed.y = speed;
                        break;
                    case Portal.PortalDirection.Down:
                        if (bomb.isWallRunning)
                        {
                            bomb.isVerticalRun = true;
                        }
                        bomb.Speed.x = 0;
                        bomb.Speed.y = -speed;
                        break;
                    case Portal.PortalDirection.Left:
                        if (bomb.isWallRunning)
                        {
                            bomb.isVerticalRun = false;
                        }
                        bomb.Speed.y = 0;
                        bomb.Speed.x = -speed;
                        break;
                    case Portal.PortalDirection.Right:
                        if (bomb.isWallRunning)
                        {
                            bomb.isVerticalRun = false;
                        }
                        bomb.Speed.y = 0;
                        bomb.Speed.x = speed;
                        break;
                    default:
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Deactivates this portal, which also unsubscribes it from the respawn event through
    /// OnDisable.
    /// </summary>
    void DisableSelf()
    {
        gameObject.SetActive(false);
    }
}
