/*
 * Rideable sliding platform. The player boards it through DartBirdYolkMount. Each LateUpdate it
 * applies steering or coasting and gravity, then moves whole units through MoveHPlatform and
 * MoveVPlatform, carrying the actors in EntitiesOnTop along. Mount and Mount(null) hand control
 * between player and yolk: the player's own sideways movement is frozen while riding, and the
 * slide speed is passed back on dismount. SetWallRun counts bashes and disables the yolk after
 * shieldbashMaxBash of them within one reset window. A ghost yolk expires on a timer, and a player
 * respawn disables the yolk once its listener is added.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rewired;
using MonsterLove.StateMachine;

public class DartBirdYolk : Actor, ITeleportable, IPlatform
{
    [SerializeField] private bool debug = false;
    [HeaderAttribute("Movement Variables")]
    public float Gravity = 900;
    public float MaxFall = -160;

    [HeaderAttribute("Yolk Properties")]
    [SerializeField] float slideMaxSpeed;
    [SerializeField] float slideAccel;
    [SerializeField] float slideReduce;
    [SerializeField] float slideInitialSpeed;
    /// <summary>
    /// Current slide direction, taken from the sign of Speed.x. It keeps the yolk sliding when no
    /// horizontal input is held.
    /// </summary>
    [SerializeField] Facings facings;
    /// <summary>
    /// Rider's horizontal offset from the yolk. Mount records it and RepositionPlayer applies it;
    /// it is zeroed on enable and on dismount.
    /// </summary>
    [SerializeField] int playerOffsetX = 0;
    public DartBird dartBird;
    public Player player;

    [SerializeField] private SpriteRenderer sr;

    [HeaderAttribute("LayerMasks")]
    public LayerMask ground_layer;
    public LayerMask entities_layer;

    [HeaderAttribute("Collider")]
    [SerializeField] protected Collider2D[] ignoredColliders;

    [HeaderAttribute("Stuckfix")]
    [SerializeField] public bool isStuck = false;
    [HeaderAttribute("StuckFix Properties")]
    [SerializeField] private float stuckfixCheckDist = 0.1f;
    
    [SerializeField] private float stuckPushValue;

    
    [HeaderAttribute("Wall Run Properties")]
    public bool isWallRunning = false;
    public bool isVerticalRun = false;
    /// <summary>
    /// Antibodies already counted in the current bash window, so a repeated hit from the same one
    /// does not restart the forget timer.
    /// </summary>
    public List<Antibody> antibodyList;
    /// <summary>
    /// Number of SetWallRun(true) calls within one window that disables the yolk; ShieldBashReset
    /// zeroes the count when the window ends.
    /// </summary>
    public int shieldbashMaxBash = 3;
    public int shieldbash_ctr = 0;
    public float shieldbash_ctr_resetTimer = 0.5f;
    public float shieldbash_forgetAntibody_resetTimer = 0.5f;
    public float shieldbash_timer = 0;

    [SerializeField] bool wasTimeFrozen;

    [SerializeField] protected RaycastHit2D[] stuckfixRaycast_array;

    private Vector2 topLeft;
    private Vector2 topRight;
    private Vector2 botLeft;
    private Vector2 botRight;

    [HeaderAttribute("Entity Check")]
    [SerializeField] public List<Actor> EntitiesOnTop = new List<Actor>();
    [SerializeField] public List<Actor> EntitiesOnBot = new List<Actor>();

    /// <summary>
    /// Holds the pending ShieldBashReset so it can be stopped and restarted, keeping at most one
    /// reset pending from SetWallRun.
    /// </summary>
    private IEnumerator shieldBashResetIenum;

    [SerializeField] private GameObject disableParticle;
    /// <summary>
    /// Caches the collider and sprite renderer that OnEnable and the movers use, after base.Awake
    /// has run.
    /// </summary>
    private void Awake()
    {
        base.Awake();

        myCollider = GetComponent<Collider2D>();

        sr = GetComponent<SpriteRenderer>();

        stuckfixRaycast_array = new RaycastHit2D[5];
    }

    /// <summary>
    /// Subscribes DisableSelf to player respawns one frame later, clears leftover speed, tints the
    /// sprite and fits solid_layer to the ghost state.
    /// </summary>
    private void OnEnable()
    {
        if(gameObject.activeSelf) StartCoroutine(AddListener());

        Speed = Vector2.zero;

        sr.color = isGhost == true ? ghostColor : Color.white;

        // Layer n maps to bit 1 << n. A ghost yolk clears the death-ground and UI bits so it
        // passes through them. A normal yolk sets them again, so a clearing left by an earlier
        // ghost enable does not persist.
        if(isGhost)
        {
            solid_layer &= ~(1 << GameManager.instance.deathGround_layer_value);
            solid_layer &= ~(1 << GameManager.instance.ui_layer_value);
        }
        else
        {
            //add deathground and ui layer back when changed to normal
            solid_layer |= 1 << GameManager.instance.deathGround_layer_value;
            solid_layer |= 1 << GameManager.instance.ui_layer_value;
        }

        playerOffsetX = 0;
    }

    /// <summary>
    /// Unsubscribes and dismounts any rider, so deactivating the yolk by any path returns control
    /// and the slide speed to the player.
    /// </summary>
    protected override void OnDisable()
    {
        base.OnDisable();

        GameManager.instance.OnPlayerRespawnEvents.RemoveListener(DisableSelf);

        Mount(null);

        gameObject.SetActive(false);
    }

    /// <summary>
    /// Because of the one-frame delay, a respawn event raised in the same frame as enabling does
    /// not reach this yolk.
    /// </summary>
    private IEnumerator AddListener()
    {
        yield return null;

        GameManager.instance.OnPlayerRespawnEvents.AddListener(DisableSelf);
    }

    private IEnumerator RemoveListener()
    {
        yield return null;

        GameManager.instance.OnPlayerRespawnEvents.RemoveListener(DisableSelf);
    }

    private void LateUpdate()
    {
        // Paused time stops everything. Frozen time stops only an unridden yolk, so a ridden yolk
        // keeps sliding during a freeze.
        if(Time.timeScale == 0 || (GameManager.instance.isTimeFrozen && player == null)) return;

        if(player != null)
        {
            // Dashing, wall running or swimming throws the rider off; DartBirdYolkMount applies
            // the same rule from the trigger side.
            if(GameManager.instance.player.fsm.State == Player.States.Dash
                || GameManager.instance.player.fsm.State == Player.States.WallRun
                || GameManager.instance.player.fsm.State == Player.States.Swimming
            )
            {
                Mount(null);
            }
        }

        // A ghost yolk outside a death zone counts ghostDeath_timer down; at zero or below it
        // turns normal and disables itself. Inside a death zone the timer pauses.
        if(isGhost && !isInDeathZone)
        {
            if(ghostDeath_timer > 0) ghostDeath_timer -= Time.deltaTime;
            else
            {
                isGhost = false;
                DisableSelf();
            } 
        }

        if(player != null)
        {
            // A rider whose ghost state no longer matches the yolk's is dropped.
            if(player.isGhost != isGhost) Mount(null);
        }

        // Ground, water and the rider list are refreshed before moving, so the carry loops use
        // this frame's riders.
        wasOnGround = onGround;
        onGround = OnGround();

        inWater = InWater();

        EntitiesOnTop = GetEntitiesOnDir(Vector2.up, entities_layer);

        if(player != null)
        {
            // A ducking rider for which CheckColInDirWhenDucking reports no collision is returned
            // to Normal with an overwrite transition.
            if(player.fsm.State == Player.States.Ducking
                && player.CheckColInDirWhenDucking() == false)
            {
                player.fsm.ChangeState(Player.States.Normal, StateTransition.Overwrite);
            }
            // Input is rounded and only its sign is used. Held input steers toward that side, up
            // to slideMaxSpeed, and turns the rider to face it.
            float dir = Mathf.RoundToInt(GameManager.RwGetAxisRaw("Horizontal"));
            if(dir < 0) 
            {
                Speed.x = Calc.Approach(Speed.x, -slideMaxSpeed, slideAccel * Time.deltaTime);
                player.Facing = Facings.Left;
            }

            if(dir > 0) 
            {
                Speed.x = Calc.Approach(Speed.x, slideMaxSpeed, slideAccel * Time.deltaTime);
                player.Facing = Facings.Right;
            }

            if(dir == 0)
            {
                if(player != null) player.Facing = facings;

                // Without input the yolk keeps sliding toward facings, with the sign taken from
                // the integer value of facings. It is pushed toward slideMaxSpeed only while
                // slower than that, so a faster slide is not slowed here.
                if(Mathf.Abs(Speed.x) < slideMaxSpeed)
                {
                    Speed.x = Calc.Approach(Speed.x, (int)facings * slideMaxSpeed, slideAccel * Time.deltaTime);
                }
            }

            // At zero speed facings is left unchanged, so it keeps the last direction.
            if(Speed.x < 0) facings = Facings.Left;
            if(Speed.x > 0) facings = Facings.Right;

            if(player != null)
            {
                player.animator.Play("Slide", 0);
                player.animator.Play("Slide", 1);
                if(player.animator2.enabled)
                {
                    player.animator2.Play("Slide", 0);
                    player.animator2.Play("Slide", 1);
                }

                // The rider's sideways speed and input are zeroed and canMove cleared every frame,
                // so only the yolk moves it sideways; Mount(null) restores canMove.
                Vector2 _speed = player.Speed;
                _speed.x = 0;
                player.Speed = _speed;
                player.moveX = 0;
                player.canMove = false;
            }
        }
        else
        {
            // Unridden, the yolk coasts toward zero using slideReduce.
            Speed.x = Calc.Approach(Speed.x, 0, slideReduce * Time.deltaTime);
        }

        // Gravity pulls Speed.y toward MaxFall (-160 by default) only while the yolk is airborne
        // and not wall running.
        if(isWallRunning == false && onGround == false)
        {
            Speed.y = Calc.Approach(Speed.y, MaxFall, Gravity * Time.deltaTime);
        }

        // While stuck, a multiplier of 0 cancels this frame's intended movement and leaves
        // StuckFix to move the yolk.
        int multiplier = 0;
        if(!isStuck) multiplier = 1;

        bool _moveX = MoveHPlatform(Speed.x * multiplier * Time.deltaTime);
        // A horizontal hit stops a ridden yolk's sideways speed and ends any wall run; an unridden
        // yolk keeps its Speed.x after the hit.
        if(_moveX)
        {
            if(player != null)
            {
                Vector2 _speed = Speed;
                _speed.x = 0;
                Speed = _speed;
            }

            if(isWallRunning)
            {
                SetWallRun(false, false, null);

                Vector2 _speed = Speed;
                _speed.x = 0;
                Speed = _speed;
            }
        }

        bool _moveY = MoveVPlatform(Speed.y * multiplier * Time.deltaTime);
        // A vertical hit clears Speed.y only when it also ends a wall run.
        if(_moveY)
        {
            if(isWallRunning)
            {
                SetWallRun(false, false, null);

                Vector2 _speed = Speed;
                _speed.y = 0;
                Speed = _speed;
            }
        }

        // StuckFix runs last, so it sees the position after this frame's movement.
        StuckFix();
    }

    /// <summary>
    /// Mount(player) seats the rider, marks it isOnYolk, clears its speed and starts the slide.
    /// Mount(null) releases any rider, giving it the yolk's Speed.x and restoring canMove; it does
    /// nothing when the yolk is unridden.
    /// </summary>
    public void Mount(Player _player)
    {
        if(_player != null)
        {
            player = _player;
            player.isOnYolk = true;
            RepositionPlayer(player);
            player.Speed = Vector2.zero;
            player.moveX = 0;
            // SetSpeed reads player.Facing, so player must already be assigned here.
            SetSpeed(slideInitialSpeed);
            // Measured after RepositionPlayer has placed the rider, so it records the offset that
            // placement used.
            playerOffsetX = (int)(_player.transform.position.x - transform.position.x); 
        }
        else if(player != null)
        {
            player.isOnYolk = false;
            player.Speed.x = Speed.x;
            player.canMove = true;
            player = null;
            playerOffsetX = 0;
        }
    }

    /// <summary>
    /// Puts the rider's collider bottom on the yolk's collider top. Example: yolk top at y 10,
    /// rider extents.y 8 and offset.y 2 place the transform at 16, the collider center at 18 and
    /// its bottom at 10.
    /// </summary>
    public void RepositionPlayer(Player _player)
    {
        if(_player != null)
            _player.transform.position = new Vector2(transform.position.x + playerOffsetX, 
                                                    myCollider.bounds.center.y +  myCollider.bounds.extents.y + _player.myCollider.bounds.extents.y - _player.myCollider.offset.y);
    }

    /// <summary>
    /// Requires a non-null player. Speed.x becomes val signed toward the rider's facing and facings
    /// copies that facing; for example val 120 facing Left gives -120.
    /// </summary>
    public void SetSpeed(float val)
    {
        //set speed
        Speed.x = player.Facing == Facings.Right ? val : -val;
        facings = player.Facing;
    }

    public void DisableSelf()
    {
        // This guard makes repeat calls emit only one particle; deactivation then triggers
        // OnDisable, which dismounts.
        if(!gameObject.activeSelf) return;

        if(disableParticle != null)
        {
            // The particle fades from the yolk's tint to the same color at alpha 0.
            Color newColor = isGhost == true ? ghostColor : Color.white;

            GameObject _particle = GameManager.instance.Emit(disableParticle, transform.position);
            _particle.GetComponent<Particle>().startingColor = newColor;
            _particle.GetComponent<Particle>().finalColor = new Color(newColor.r, newColor.g, newColor.b, 0);
        }

        gameObject.SetActive(false);
    }

    /// <summary>
    /// Checks for solid_layer colliders below, skipping ignoredColliders.
    /// </summary>
    private bool OnGround()
    {
        if(ignoredColliders.Length > 0)
            return CheckColInDir(Vector2.down, ignoredColliders, solid_layer);
        else
            return CheckColInDir(Vector2.down, ignoredColliders, solid_layer);
    }

    /// <summary>
    /// Skipped while time or the yolk is frozen, immobile or grabbed. When the yolk overlaps
    /// solid_layer in place, it sets isStuck and nudges at stuckPushValue per second toward the
    /// first free side, trying left, right, down, then up. With all four sides blocked it disables
    /// itself; with no overlap it clears isStuck.
    /// </summary>
    private void StuckFix()
    {
        if((GameManager.instance.isTimeFrozen) 
            || isIonFrozen || isImmobile || isGrabbed) return;

        if (CheckColInDir(Vector2.zero, ignoredColliders, solid_layer))
        {
            // isStuck makes the exact movers skip their collision stop, so the nudge can carry the
            // yolk out through the overlap.
            isStuck = true;

            if (!CheckColInDir(Vector2.left, ignoredColliders, solid_layer))
            {
                if (debug) print("StuckFix ground empty left");
                MoveHPlatform(-stuckPushValue * Time.deltaTime);
            }
            else if (!CheckColInDir(Vector2.right, ignoredColliders, solid_layer))
            {
                if (debug) print("StuckFix ground empty right");
                MoveHPlatform(stuckPushValue * Time.deltaTime);

            }
            else if (!CheckColInDir(Vector2.down, ignoredColliders, solid_layer))
            {
                if (debug) print("StuckFix ground empty down");
                    MoveVPlatform(-stuckPushValue * Time.deltaTime);
            }
            else if (!CheckColInDir(Vector2.up, ignoredColliders, solid_layer))
            {
                if (debug) print("StuckFix ground empty up");
                    MoveVPlatform(stuckPushValue * Time.deltaTime);
            }
            else
            {
                if (debug) print("StuckFix ground Die");
                DisableSelf();
            }

        }
        else if (CheckColInDir(Vector2.zero, ignoredColliders, solid_layer))
        {
            isStuck = true;

            if (CheckColInDir(Vector2.left, ignoredColliders, solid_layer))
            {
                if (debug) print("StuckFix solid left");
                MoveHPlatform(stuckPushValue * Time.deltaTime);
            }

            else if (CheckColInDir(Vector2.right, ignoredColliders, solid_layer))
            {
                if (debug) print("StuckFix solid right");
                MoveHPlatform(-stuckPushValue * Time.deltaTime);
            }

            else if (CheckColInDir(Vector2.down, ignoredColliders, solid_layer))
            {
                if (debug) print("StuckFix solid down");
                    MoveVPlatform(stuckPushValue * Time.deltaTime);
            }

            else if (CheckColInDir(Vector2.up, ignoredColliders, solid_layer))
            {
                if (debug) print("StuckFix solid up");
                    MoveVPlatform(-stuckPushValue * Time.deltaTime);
            }
        }
        else
        {
            isStuck = false;
        }
    }

    /// <summary>
    /// Collects each distinct Actor among the colliders found in dir on layer. It skips immobile
    /// actors and those whose ghost state differs from the yolk's. With no hits it returns a new
    /// empty list.
    /// </summary>
    private List<Actor> GetEntitiesOnDir(Vector2 dir, LayerMask layer)
    {
        List<Actor> entities = new List<Actor>();

        Collider2D[] entityCols;
        entityCols = CheckColsInDirAll(dir, ignoredColliders, layer);

        if(entityCols.Length > 0)
        {
            foreach(Collider2D col in entityCols)
            {
                Actor actor = col.GetComponent<Actor>();
                if(actor)
                    if(!entities.Contains(actor))
                    {
                        if(actor.isImmobile) continue;
                        if(actor.isGhost != isGhost) continue;

                        entities.Add(actor);
                    }
            }
        }

        return entities;
    }

    /// <summary>
    /// SetWallRun(false) ends the wall run and forgets counted antibodies but keeps shieldbash_ctr.
    /// Each true call increments shieldbash_ctr, and a new antibody also restarts the forget timer.
    /// Reaching shieldbashMaxBash zeroes the count and disables the yolk. With defaults, three true
    /// calls within 0.5 s of the last new antibody give counts 1, 2 and 3, and the third disables
    /// it.
    /// </summary>
    public void SetWallRun(bool val, bool _isVerticalRun, Antibody _antibody)
    {
        bool hasAntibody = false;

        if(val == false)
        {
            isWallRunning = val;

            antibodyList.Clear();

            return;
        }
        
        for(int i = 0; i < antibodyList.Count; i++)
        {
            if(antibodyList[i] == _antibody)
            {
                hasAntibody = true;
                break;
            }
        }

        if(!hasAntibody)
        {
            if(shieldBashResetIenum != null)
            {
                StopCoroutine(shieldBashResetIenum);
            }

            shieldBashResetIenum = ShieldBashReset();
            StartCoroutine(shieldBashResetIenum);
        }

        shieldbash_ctr++;

        if(shieldbash_ctr >= shieldbashMaxBash)
        {
            shieldbash_ctr = 0;
            DisableSelf();
        }

        isWallRunning = val;

        if(isWallRunning) isVerticalRun = _isVerticalRun;

        if(!hasAntibody)
            antibodyList.Add(_antibody);
    }

    /// <summary>
    /// Runs shieldbash_forgetAntibody_resetTimer seconds after the latest new antibody, then clears
    /// both the list and the count.
    /// </summary>
    private IEnumerator ShieldBashReset()
    {
        yield return new WaitForSeconds(shieldbash_forgetAntibody_resetTimer);
        
        antibodyList.Clear();
        shieldbash_ctr = 0;
    }

    /// <summary>
    /// Gives platform users the yolk's current speed.
    /// </summary>
    public Vector2 GetPlatformSpeed()
    {
        return Speed;
    }

    /// <summary>
    /// Moves moveH whole units, one per loop, stepping one unit up or down to follow uneven ground,
    /// and returns true when a wall stops it. Example: moveH -3 gives dir -1 and up to three
    /// one-unit moves left, each checking for a step first.
    /// </summary>
    public bool MoveHExactPlatform(int moveH)
    {
        int dir = (int)Mathf.Sign(moveH);
        
        while(moveH != 0)
        {
            // check for step up
            // automove up a block if there'd be a collision otherwise
            if (CheckColAtPlace(Vector2.right * dir, ignoredColliders, solid_layer) && (!CheckColAtPlace(Vector2.right * dir + Vector2.up, ignoredColliders, solid_layer)))
            {
                transform.position = new Vector2(transform.position.x, transform.position.y + 1);

                foreach(Actor actor in EntitiesOnTop)
                {
                    actor.MoveVExact(1);
                }
            }

            // automove down a block if there'd be a collision otherwise
            if(!CheckColAtPlace(Vector2.right * dir, ignoredColliders, solid_layer) && ( !CheckColAtPlace(Vector2.right * dir + Vector2.down, ignoredColliders, solid_layer) ) && (CheckColAtPlace(Vector2.right * dir + Vector2.down * 2, ignoredColliders, solid_layer)) )
            {
                // Reached when the next column and the space below it are free but two units below
                // is solid, so the yolk follows a one-unit drop instead of going airborne; riders
                // are lowered with it.
                transform.position = new Vector2(transform.position.x, transform.position.y - 1);

                foreach(Actor actor in EntitiesOnTop)
                {
                    actor.MoveVExact(-1);
                }
            }

            //check for collision
            bool collision = CheckColInDir(Vector2.right * dir, ignoredColliders, solid_layer);
            // While stuck, collisions do not stop the move. Otherwise the leftover fraction is
            // dropped and the hit is reported.
            if(collision && !isStuck)
            {
                movementCounter.x = 0;
                return true;
            }

            moveH -= dir;
            transform.position = new Vector2(transform.position.x + dir, transform.position.y);

            // Riders in water are not carried. When EntitiesOnBot is not empty, a rider moves
            // once, on the first bottom entry that differs from it, and does not move if every
            // entry is that rider.
            if(EntitiesOnTop.Count > 0)
            {
                foreach(Actor actor in EntitiesOnTop)
                {
                    if(EntitiesOnBot.Count > 0)
                    {
                        foreach(Actor BOT in EntitiesOnBot)
                        {
                            if(actor != BOT && !actor.inWater) { actor.MoveHExact(dir); break; }
                        }
                    }
                    else if(!actor.inWater) actor.MoveHExact(dir);
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Adds fractional movement to movementCounter.x and moves only the rounded whole part, keeping
    /// the remainder. For example, 0.3 then 0.4 makes 0.7, which moves 1 unit and leaves -0.3.
    /// </summary>
    public bool MoveHPlatform(float moveH)
    {
        movementCounter.x += moveH;
        int moveX = (int)Mathf.Round(movementCounter.x);
        if(moveX != 0)
        {
            movementCounter.x -= moveX;
            return MoveHExactPlatform(moveX);
        }
        return false;
    }

    /// <summary>
    /// Vertical counterpart of MoveHExactPlatform without steps. Upward moves check the space above
    /// and downward moves use OnGround; a hit while not stuck clears the fraction and returns true.
    /// </summary>
    public bool MoveVExactPlatform(int moveV)
    {
        int dir = (int)Mathf.Sign(moveV);
        
        while(moveV != 0)
        {
            //check for collision
            bool collision = dir > 0 ? CheckColAtPlace(Vector2.up * dir, ignoredColliders, solid_layer) : OnGround();
            if(collision && !isStuck)
            {
                movementCounter.y = 0;
                return true;
            }

            moveV -= dir;
            transform.position = new Vector2(transform.position.x, transform.position.y + dir);

            // Riders are carried by the same EntitiesOnBot rule as in MoveHExactPlatform, after
            // the inline skips below.
            if(EntitiesOnTop.Count > 0)
            {
                foreach(Actor _actor in EntitiesOnTop)
                {
                    if(_actor.isFlying && dir < 0) continue; // ignore flying objects, like birds
                    if( (_actor.GetComponent<Player>() != null) && (_actor.GetComponent<Player>().fsm.State == Player.States.Dash)) continue; // DASH FIX

                    if(EntitiesOnBot.Count > 0)
                    {
                        foreach(Actor actor in EntitiesOnBot)
                        {
                            if(_actor != actor && !_actor.inWater) { _actor.MoveVExact(dir); break; }
                        }
                    }
                    else if(!_actor.inWater) _actor.MoveVExact(dir);
                }
            }
            
            // On the way down, actors in EntitiesOnBot are pushed down with the yolk too, except a
            // dashing player.
            if(dir < 0 && EntitiesOnBot.Count > 0)
            {
                foreach(Actor actor in EntitiesOnBot)
                {
                    if( (actor.GetComponent<Player>() != null) && (actor.GetComponent<Player>().fsm.State == Player.States.Dash)) continue;

                    actor.MoveVExact(dir);
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Same fractional accumulation as MoveHPlatform, on movementCounter.y.
    /// </summary>
    public bool MoveVPlatform(float moveV)
    {
        movementCounter.y += moveV;
        int moveY = (int)Mathf.Round(movementCounter.y);
        if(moveY != 0)
        {
            movementCounter.y -= moveY;
            return MoveVExactPlatform(moveY);
        }

        return false;
    }

    /// <summary>
    /// Shifts every current rider by the same delta before moving the yolk, so riders keep their
    /// place on it. Example: moving from (0,0) to (5,2) takes a rider at (1,8) to (6,10).
    /// </summary>
    public void Teleport(Vector2 newPos)
    {
        Vector2 oldPos = transform.position;

        if(EntitiesOnTop.Count > 0)
        {
            for (int i = 0; i < EntitiesOnTop.Count; i++)
            {
                EntitiesOnTop[i].transform.position = new Vector2(EntitiesOnTop[i].transform.position.x + (newPos.x - oldPos.x),
                                                            EntitiesOnTop[i].transform.position.y + (newPos.y - oldPos.y));
            }
        }

        transform.position = newPos;
    }
}
