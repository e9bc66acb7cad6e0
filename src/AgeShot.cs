/*
 * Drives a projectile that, on touching a collider, either ages or de-ages the target's stage ager
 * by shotPower or, when a Portal is assigned, moves the target to that portal's exit point and
 * relaunches it along the portal's direction. Unity's trigger callbacks feed CollisionCheck, which
 * runs a chain of early returns that filter out ground, the shooter, mismatched ghost state and
 * other special colliders. It then dispatches on what was touched: Vi, the player, helpless NPCs,
 * thrown shields, or anything carrying ShiftProperties. The flags isHit, isReflected, isThrown and
 * isEmittingParticle, together with the object's layer, carry state between callbacks during one
 * flight, and OnDisable resets the layer and most of these flags. ThrowProjectile and
 * ReflectProjectile switch the layer, which decides whether the player can be struck.
 */
using UnityEngine;
using Com.LuisPedroFonseca.ProCamera2D;

public class AgeShot : ProjectileShot
{
    /// <summary>
    /// Tint passed to the disable particle when the shot is a ghost; otherwise white is used.
    /// </summary>
    public Color   ghostColor;
    /// <summary>
    /// When set, the shot acts as a portal shot: targets are teleported to exitPoint instead of
    /// being aged, and portal particles replace the age ones.
    /// </summary>
    public Portal  portal;
    /// <summary>
    /// Chooses the direction of the slider change passed to AddToSlider and whether the age or
    /// de-age particle plays; only a true value triggers OldDieDeathZone on rhino and Stage5Enemy
    /// bodies.
    /// </summary>
    public bool    isAgeShot          = false;
    /// <summary>
    /// Also handed to Stage5Enemy.OldDieDeathZone on an age hit.
    /// </summary>
    public float   shotPower;                                                 // The amount that this shot adds to the ager

    [Header("Particles")]
    [SerializeField]
    private GameObject         ageParticlePrefab;
    [SerializeField]
    private GameObject         deAgeParticlePrefab;
    [SerializeField]
    private GameObject         portalParticlePrefab;
    [SerializeField]
    private GameObject         ageDisableParticle       = null;                       // Particle emitted when targeting something that this shot can age with
    [SerializeField]
    private GameObject         deAgeDisableParticle     = null;                       // Particle emitted when targeting something that this shot can de-age with
    [SerializeField]
    private GameObject         portalDisableParticle    = null;                       // Particle emitted when targeting a portal

    [SerializeField]
    private Transform          disableParticleTransform = null;
    

    void Awake()
    {
        // Base initialisation runs first; the collider is then cached and, if no sprite was
        // assigned in the inspector, the SpriteRenderer on the same object is used.
        base.Awake();
        myCollider = GetComponent<Collider2D>();

        if (projectileSprite == null && GetComponent<SpriteRenderer>() != null)
            projectileSprite = GetComponent<SpriteRenderer>();
    }

    // Start is called before the first frame update
    void Start()
    {

    }

    void OnDisable()
    {
        base.OnDisable();
        // Returning to the ignoreDefaults layer and clearing the owner, the reflected and thrown
        // flags and the ignored-collider list means the next enable starts a flight without the
        // previous one's state.
        base.gameObject.layer      = GameManager.instance.ignoreDefaults_layer_value;

        antibody = null;
        isReflected = false;
        isThrown    = false;
        ignoredColliders.Clear();
    }

    /// <summary>
    /// A thrown shot reuses the reflect path with no antibody, so it only moves to the enemy layer
    /// and skips the base reflect logic.
    /// </summary>
    public override void ThrowProjectile()
    {
        base.ThrowProjectile();
        ReflectProjectile(null);
    }

    public override void ReflectProjectile(Antibody _antibody)
    {
        // On this layer the check in CollisionCheck that skips the player and a whale carrying the
        // player no longer applies, so a thrown or reflected shot can hit them.
        gameObject.layer = GameManager.instance.enemyIgnoreDefaults_layer_value;
        // Passing null, as ThrowProjectile does, changes the layer only.
        if (_antibody != null)
        {
            base.ReflectProjectile(_antibody);
        }
    }

    // Check if the projectile hit something
    void CollisionCheck(Collider2D collision)
    {
        // Each test below ends the check for this collider without effect; once isHit is set,
        // later OnTriggerStay2D calls stop here, so a target is not processed twice.
        if (isHit || collision.gameObject.layer == GameManager.instance.ground_layer_value)
            return;

        // Ghost shots pass over death ground instead of being stopped by it.
        if (isGhost && collision.gameObject.layer == GameManager.instance.deathGround_layer_value)
            return;

        // If the collider's layer is not part of the shot's collision mask
        if ((shotCollision & (1 << collision.gameObject.layer)) == 0)
            return;

        // Besides the layer-mask test above, the shot only continues when CheckColInDir with a
        // zero offset reports an overlap on shotCollision; otherwise nothing happens for this
        // collider.
        if (CheckColInDir(Vector2.zero, shotCollision))
        {
            if (collision.GetComponent<Antibody>() != null && antibody == collision.GetComponent<Antibody>())                         // Makes it so that an enemy can not hit themself with an age shot
                return;

            // A ghost shot passes through ghost destructibles.
            if (isGhost && collision.GetComponent<Destructibles>() != null && collision.GetComponent<Destructibles>().isGhost)
                return;

            // Grab colliders are ignored entirely.
            if (collision.GetComponent<SpiderScorpionGrab>() != null)
                return;

            // While the shot is not on the enemy layer set by ThrowProjectile or
            // ReflectProjectile, it ignores the player and any whale that has a rider.
            if (gameObject.layer != GameManager.instance.enemyIgnoreDefaults_layer_value)
            {
                if (collision.gameObject.layer == GameManager.instance.player_layer_value && collision.gameObject == GameManager.instance.player.gameObject)
                    return;

                if (collision.GetComponent<WhaleEnemy>() != null && collision.GetComponent<WhaleEnemy>().player != null)
                    return;
            }

            // Logs every collider that got past the filters above.
            print("AgeShot: " + collision.gameObject.name);

            // If the vi gets hit, then she is launched through the portal
            if (collision.GetComponent<ViTeleportCollider>() != null)
            {
                // Without a portal the shot passes through Vi untouched. With one, Vi is moved to
                // the exit and relaunched; processing then continues into the checks below rather
                // than returning. A thrown shot leaves isHit false here.
                if (portal != null)
                {
                    if (!isThrown)
                        isHit = true;
                    GameManager.instance.vi.isViLaunched = true;
                    GameManager.instance.vi.transform.position = portal.exitPoint.position;
                    portal.animator.Play("Activated", -1, 0f);

                    Player vi = GameManager.instance.vi;
                    // Exit speed is the larger of Vi's speed on her running axis and
                    // portal.exitForce. Example: running horizontally at Speed.x = -3 with
                    // exitForce 8 gives 8, and an Up portal then sends her out at Speed (0, 8) in
                    // vertical-run mode.
                    float agerVelocity = 0;
                    if (vi.isVerticalRun)
                        agerVelocity = Mathf.Abs(vi.Speed.y);
                    else
                        agerVelocity = Mathf.Abs(vi.Speed.x);

                    if (agerVelocity < portal.exitForce)
                        agerVelocity = portal.exitForce;

                    // Each direction zeroes the other axis and sets isVerticalRun to match, so the
                    // exit speed lies entirely along the portal axis; only Left sets facing to
                    // Left.
                    switch (portal.portalDirection)
                    {
                        case Portal.PortalDirection.Up:
                            vi.Facing = Facings.Right;
                            vi.isVerticalRun = true;
                            vi.Speed.x = 0;
                            vi.Speed.y = agerVelocity;
                            break;
                        case Portal.PortalDirection.Down:
                            vi.Facing = Facings.Right;
                            vi.isVerticalRun = true;
                            vi.Speed.x = 0;
                            vi.Speed.y = -agerVelocity;
                            break;
                        case Portal.PortalDirection.Left:
                            vi.Facing = Facings.Left;
                            vi.isVerticalRun = false;
                            vi.Speed.y = 0;
                            vi.Speed.x = -agerVelocity;
                            break;
                        case Portal.PortalDirection.Right:
                            vi.Facing = Facings.Right;
                            vi.isVerticalRun = false;
                            vi.Speed.y = 0;
                            vi.Speed.x = agerVelocity;
                            break;
                    }
                }
                else
                    return;
            }

            // Shield-range triggers mark the shot reflected and GustShot colliders are ignored,
            // all without disabling the shot.
            if (collision.gameObject.layer == GameManager.instance.interactable_layer_value)
            {
                if (collision.GetComponent<AntibodyShieldRange>() != null || collision.GetComponent<AntibodyYoungShieldRange>() != null)
                {
                    // isReflected stays set until OnDisable, so for the rest of this flight the
                    // final step of the check no longer disables the shot.
                    isReflected = true;
                    return;
                }

                if (collision.GetComponent<SpiderScorpionGrab>() != null)
                {
                    isThrown = true;
                    return;
                }

                if (collision.GetComponent<GustShot>() != null)
                {
                    return;
                }
            }

            // If it is a helpless npc and hits a portal
            if (collision.GetComponent<NPCHelpless>() != null && portal != null)
            {
                // A helpless NPC is teleported through the ITeleportable on its parent, the portal
                // animation restarts, and the shot is deactivated directly rather than through
                // DisableWithParticle.
                collision.GetComponentInParent<ITeleportable>().Teleport(portal.exitPoint.position);

                // The NPC keeps the magnitude of its horizontal speed, aimed along the portal; for
                // Up and Down only Speed.y is set, so Speed.x keeps its value. Example: Speed.x =
                // -4 through a Down portal gives Speed.y = -4.
                float exitVelocity = Mathf.Abs(collision.GetComponent<NPCHelpless>().Speed.x);
                switch (portal.portalDirection)
                {
                    case Portal.PortalDirection.Up:
                        collision.GetComponent<NPCHelpless>().Speed.y = exitVelocity;
                        break;
                    case Portal.PortalDirection.Down:
                        collision.GetComponent<NPCHelpless>().Speed.y = -exitVelocity;
                        break;
                    case Portal.PortalDirection.Left:
                        collision.GetComponent<NPCHelpless>().Speed.x = -exitVelocity;
                        break;
                    case Portal.PortalDirection.Right:
                        collision.GetComponent<NPCHelpless>().Speed.x = exitVelocity;
                        break;
                }
                portal.animator.Play("Activated", -1, 0f);

                if (portalParticlePrefab != null)
                {
                    isEmittingParticle = true;
                    GameManager.instance.Emit(portalParticlePrefab, transform.position);
                }
                gameObject.SetActive(false);
                return;
            }

            // If it is an enemy that doesn't make contact wile moving still
            if (collision.GetComponent<EnemyMovingPlatform>() != null)
            {
                // Ghost and non-ghost platform enemies only react to shots of the same kind, and a
                // whale carrying the player is skipped; other platform enemies fall through to the
                // checks below.
                if (collision.GetComponent<EnemyMovingPlatform>().isGhost != isGhost)
                    return;

                // If it is the Whale, return because it doesn't count anymore
                if (collision.GetComponent<EnemyMovingPlatform>().stage5Enemy != null && collision.GetComponent<EnemyMovingPlatform>().stage5Enemy.GetComponent<WhaleEnemy>()
                    && collision.GetComponent<EnemyMovingPlatform>().stage5Enemy.GetComponent<WhaleEnemy>().player != null)
                    return;
            }

            // A thrown shield in a different ghost state is ignored.
            if (collision.GetComponent<AntibodyShieldThrow>() != null && isGhost != collision.GetComponent<AntibodyShieldThrow>().isGhost)
                return;

            if (collision.GetComponent<AntibodyShieldThrow>() != null && portal != null)
            {
                // The shield is teleported to the exit and keeps the magnitude of its horizontal
                // speed for Left and Right portals, while Up and Down leave its speed as it was;
                // the shot then ends through DisableWithParticle.
                isReflected = true;
                collision.GetComponentInParent<ITeleportable>().Teleport(portal.exitPoint.position);

                float exitVelocity = Mathf.Abs(collision.GetComponentInParent<AntibodyShieldThrow>().Speed.x);
                switch (portal.portalDirection)
                {
                    case Portal.PortalDirection.Up:
                    case Portal.PortalDirection.Down:
                        break;
                    case Portal.PortalDirection.Left:
                        collision.GetComponentInParent<AntibodyShieldThrow>().Speed.x = -exitVelocity;
                        break;
                    case Portal.PortalDirection.Right:
                        collision.GetComponentInParent<AntibodyShieldThrow>().Speed.x = exitVelocity;
                        break;
                }
                portal.animator.Play("Activated", -1, 0f);

                print("Disable AgeShot: " + collision.gameObject.name);
                DisableWithParticle();
                return;
            }

            // Checks if it is the player and then it de-ages them and increments time stops
            Stage5Enemy stage5Enemy = null;
            // A player who isn't riding, or any hit without a portal, is handled here; a riding
            // player struck by a portal shot instead hands the ridden whale to the ShiftProperties
            // branch below through stage5Enemy.
            if (collision.gameObject == GameManager.instance.player.gameObject)
            {
                if (GameManager.instance.player.fsm.State != Player.States.Riding || portal == null)
                {
                    // Thrown shots leave isHit false here, so later contacts are still processed.
                    if (!isThrown)
                        isHit = true;
                    if (portal != null)
                    {
                        // The parent is moved when there is one, so the whole hierarchy lands at
                        // the exit point rather than just the colliding child.
                        if (collision.transform.parent != null)
                            collision.transform.parent.transform.position = portal.exitPoint.position;
                        else
                            collision.transform.position                  = portal.exitPoint.position;
                        portal.animator.Play("Activated", -1, 0f);

                        if (collision.gameObject == GameManager.instance.player.gameObject)
                        {
                            Player player = GameManager.instance.player;
                            // Exit speed is found as for Vi: the larger of the speed on the
                            // current running axis and exitForce, applied along the portal
                            // direction with the other axis zeroed.
                            float agerVelocity = 0;
                            if (player.isVerticalRun)
                                agerVelocity = Mathf.Abs(player.Speed.y);
                            else
                                agerVelocity = Mathf.Abs(player.Speed.x);

                            if (agerVelocity < portal.exitForce)
                                agerVelocity = portal.exitForce;

                            switch (portal.portalDirection)
                            {
                                case Portal.PortalDirection.Up:
                                    player.Facing = Facings.Right;
                                    player.isVerticalRun = true;
                                    player.Speed.x = 0;
                                    player.Speed.y = agerVelocity;
                                    break;
                                case Portal.PortalDirection.Down:
                                    player.Facing = Facings.Right;
                                    player.isVerticalRun = true;
                                    player.Speed.x = 0;
                                    player.Speed.y = -agerVelocity;
                                    break;
                                case Portal.PortalDirection.Left:
                                    player.Facing = Facings.Left;
                                    player.isVerticalRun = false;
                                    player.Speed.y = 0;
                                    player.Speed.x = -agerVelocity;
                                    break;
                                case Portal.PortalDirection.Right:
                                    player.Facing = Facings.Right;
                                    player.isVerticalRun = false;
                                    player.Speed.y = 0;
                                    player.Speed.x = agerVelocity;
                                    break;
                            }
                        }
                    }
                    else
                    {
                        // Without a portal the shot is lethal: a ghost player is flagged as hit by
                        // an age shot and leaves ghost mode after a delay, and any other player
                        // dies.
                        isHit = true;
                        GameManager.instance.Emit(ageParticlePrefab, this.transform.position);
                        if (GameManager.instance.player.isGhost)
                        {
                            GameManager.instance.player.isAgeShot = true;
                            GameManager.instance.player.DelayExitGhostMode();
                        }
                        else
                            GameManager.instance.player.Die();
                    }
                }
                else
                    stage5Enemy = GameManager.instance.player.whaleEnemy;
            }

            // Checks if it is a Baby Enemy
            // Increments that enemies transformation amount or de-ages it
            ShiftProperties shiftProperties = collision.GetComponent<ShiftProperties>();
            // A whale ridden by the player takes the hit through its own ShiftProperties instead
            // of the player's collider.
            if (stage5Enemy != null)
                shiftProperties = stage5Enemy.GetComponent<ShiftProperties>();

            if (shiftProperties != null)
            {
                if (shiftProperties.fiveStageAger != null)
                {
                    // Colliders in ignoredColliders, ion-frozen bodies and bodies in a different
                    // ghost state are skipped before the shot counts as a hit.
                    foreach(Collider2D i in ignoredColliders)
                    {
                        if (i == collision)
                            return;
                    }

                    if (shiftProperties.mainBody.GetComponent<Actor>() != null && shiftProperties.mainBody.GetComponent<Actor>().isIonFrozen)
                        return;

                    if (shiftProperties.mainBody.GetComponent<GhostActor>() != null && shiftProperties.mainBody.GetComponent<GhostActor>().isGhost != isGhost)
                        return;

                    // The mask test is repeated here; for example, layer 9 needs bit 1 << 9 = 512
                    // set in shotCollision.
                    if ((shotCollision & (1 << collision.gameObject.layer)) == 0)
                        return;

                    // From here the shot counts as hit, so the trigger callbacks ignore it
                    // afterwards, even if one of the returns below fires.
                    isHit = true;
                    // If there is no portal, age or de-age them
                    if (portal == null)
                    {
                        // The Stage5Enemy recorded as antibody is not aged or de-aged by this
                        // shot.
                        if (shiftProperties.mainBody.GetComponent<Stage5Enemy>() != null && shiftProperties.mainBody.GetComponent<Stage5Enemy>() == antibody)
                            return;

                        // An age shot first calls OldDieDeathZone on rhino and Stage5Enemy bodies,
                        // the latter with shotPower; then the ager's slider changes by shotPower
                        // in the direction given by isAgeShot.
                        if (isAgeShot)
                        {
                            if (shiftProperties.mainBody.GetComponent<RhinoEnemy>() != null)
                                shiftProperties.mainBody.GetComponent<RhinoEnemy>().OldDieDeathZone();

                            if (shiftProperties.mainBody.GetComponent<Stage5Enemy>() != null)
                                shiftProperties.mainBody.GetComponent<Stage5Enemy>().OldDieDeathZone(shotPower);
                        }
                        shiftProperties.fiveStageAger.AddToSlider(shotPower, isAgeShot);
                    }
                    // Move through portal
                    else if (!shiftProperties.isImmobile)
                    {
                        // Immobile targets are not moved by portal shots. A mobile target is
                        // teleported to the exit through its ITeleportable, and a Glowbug on a
                        // Stage5Enemy is first returned to its original parent and unstuck from
                        // the player.
                        RhinoEnemy Vrhino = null;
                        if (shiftProperties != null)
                        {
                            if (shiftProperties.mainBody.GetComponent<Stage5Enemy>() != null)
                            {
                                stage5Enemy = shiftProperties.mainBody.GetComponent<Stage5Enemy>();
                                Glowbug bug = stage5Enemy.GetComponent<Glowbug>();
                                if (bug != null)
                                {
                                    if (bug.transform.parent != bug.originalParentTF)
                                        bug.transform.parent = bug.originalParentTF;
                                    bug.PlayerUnStick(bug.stickPlayer);
                                }
                            }

                            if (shiftProperties.mainBody.GetComponent<RhinoEnemy>() != null)
                                Vrhino = shiftProperties.mainBody.GetComponent<RhinoEnemy>();
                            if (shiftProperties.mainBody.GetComponent<ITeleportable>() != null)
                            {
                                shiftProperties.mainBody.GetComponent<ITeleportable>().Teleport(portal.exitPoint.position);
                                portal.animator.Play("Activated", -1, 0f);
                            }
                        }

                        // agerVelocity is shared by the Stage5Enemy and rhino blocks; each fills
                        // it from its own speed.
                        Vector2 agerVelocity = Vector2.zero;
                        if (stage5Enemy != null)
                        {
                            // The launch flags, and the water-speed override when in water, are
                            // set before the new speed is written.
                            stage5Enemy.isPortalLaunch = true;
                            stage5Enemy.isLaunching = true;
                            if (stage5Enemy.inWater)
                                stage5Enemy.isWaterSpeedOverwrite = true;

                            // A wall runner keeps only the speed on its running axis; otherwise
                            // both axes are taken as magnitudes.
                            if (stage5Enemy.isWallRunning)
                            {
                                if (stage5Enemy.isVerticalRun)
                                    agerVelocity.y = Mathf.Abs(stage5Enemy.Speed.y);
                                else
                                    agerVelocity.x = Mathf.Abs(stage5Enemy.Speed.x);
                            }
                            else
                            {
                                agerVelocity.x = Mathf.Abs(stage5Enemy.Speed.x);
                                agerVelocity.y = Mathf.Abs(stage5Enemy.Speed.y);
                            }

                            // Any axis below exitForce is raised to it. The values are already
                            // non-negative and Unity's Mathf.Sign returns 1 for 0, so the result
                            // is +exitForce; e.g. Speed (-2, 0) with exitForce 6 becomes (6, 6).
                            if (Mathf.Abs(agerVelocity.x) < portal.exitForce)
                                agerVelocity.x = portal.exitForce * Mathf.Sign(agerVelocity.x);
                            if (Mathf.Abs(agerVelocity.y) < portal.exitForce)
                                agerVelocity.y = portal.exitForce * Mathf.Sign(agerVelocity.y);

                            // Up always sets the vertical speed. For Down, Left and Right a wall
                            // runner only has isVerticalRun switched and keeps its speed, while
                            // other enemies get the exit speed along the portal axis with the
                            // other axis zeroed; Left and Right also set facing.
                            switch (portal.portalDirection)
                            {
                                case Portal.PortalDirection.Up:
                                    if (stage5Enemy.isWallRunning)
                                        stage5Enemy.isVerticalRun = true;
                                    stage5Enemy.Speed.x = 0;
                                    stage5Enemy.Speed.y = agerVelocity.y;
                                    break;
                                case Portal.PortalDirection.Down:
                                    if (stage5Enemy.isWallRunning)
                                        stage5Enemy.isVerticalRun = true;
                                    else
                                    {
                                        stage5Enemy.Speed.x = 0;
                                        stage5Enemy.Speed.y = -agerVelocity.y;
                                    }
                                    break;
                                case Portal.PortalDirection.Left:
                                    stage5Enemy.Facing = Facings.Left;
                                    if (stage5Enemy.isWallRunning)
                                        stage5Enemy.isVerticalRun = false;
                                    else
                                    {
                                        stage5Enemy.Speed.y = 0;
                                        stage5Enemy.Speed.x = -agerVelocity.x;
                                    }
                                    break;
                                case Portal.PortalDirection.Right:
                                    stage5Enemy.Facing = Facings.Right;
                                    if (stage5Enemy.isWallRunning)
                                        stage5Enemy.isVerticalRun = false;
                                    else
                                    {
                                        stage5Enemy.Speed.y = 0;
                                        stage5Enemy.Speed.x = agerVelocity.x;
                                    }
                                    break;
                            }
                        }

                        // The rhino follows the same steps, but every direction writes a speed
                        // whether or not it is wall running, and while time is frozen the values
                        // go to previousSpeed instead of Speed.
                        if (Vrhino != null)
                        {
                            Vrhino.isPortalLaunch = true;
                            Vrhino.isLaunching = true;
                            if (Vrhino.inWater)
                                Vrhino.isWaterSpeedOverwrite = true;

                            if (Vrhino.isWallRunning)
                            {
                                if (Vrhino.isVerticalRun)
                                    agerVelocity.y = Mathf.Abs(Vrhino.Speed.y);
                                else
                                    agerVelocity.x = Mathf.Abs(Vrhino.Speed.x);
                            }
                            else
                            {
                                agerVelocity.x = Mathf.Abs(Vrhino.Speed.x);
                                agerVelocity.y = Mathf.Abs(Vrhino.Speed.y);
                            }

                            if (Mathf.Abs(agerVelocity.x) < portal.exitForce)
                                agerVelocity.x = portal.exitForce * Mathf.Sign(agerVelocity.x);
                            if (Mathf.Abs(agerVelocity.y) < portal.exitForce)
                                agerVelocity.y = portal.exitForce * Mathf.Sign(agerVelocity.y);

                            switch (portal.portalDirection)
                            {
                                case Portal.PortalDirection.Up:
                                    if (Vrhino.isWallRunning)
                                        Vrhino.isVerticalRun = true;
                                    if (GameManager.instance.isTimeFrozen)
                                    {
                                        Vrhino.previousSpeed.x = 0;
                                        Vrhino.previousSpeed.y = agerVelocity.y;
                                    }
                                    else
                                    {
                                        Vrhino.Speed.x = 0;
                                        Vrhino.Speed.y = agerVelocity.y;
                                    }
                                    break;
                                case Portal.PortalDirection.Down:
                                    if (Vrhino.isWallRunning)
                                        Vrhino.isVerticalRun = true;
                                    if (GameManager.instance.isTimeFrozen)
                                    {
                                        Vrhino.previousSpeed.x = 0;
                                        Vrhino.previousSpeed.y = -agerVelocity.y;
                                    }
                                    else
                                    {
                                        Vrhino.Speed.x = 0;
                                        Vrhino.Speed.y = -agerVelocity.y;
                                    }
                                    break;
                                case Portal.PortalDirection.Left:
                                    Vrhino.Facing = Facings.Left;
                                    if (Vrhino.isWallRunning)
                                        Vrhino.isVerticalRun = false;
                                    if (GameManager.instance.isTimeFrozen)
                                    {
                                        Vrhino.previousSpeed.y = 0;
                                        Vrhino.previousSpeed.x = -agerVelocity.x;
                                    }
                                    else
                                    {
                                        Vrhino.Speed.y = 0;
                                        Vrhino.Speed.x = -agerVelocity.x;
                                    }
                                    break;
                                case Portal.PortalDirection.Right:
                                    Vrhino.Facing = Facings.Right;
                                    if (Vrhino.isWallRunning)
                                        Vrhino.isVerticalRun = false;
                                    if (GameManager.instance.isTimeFrozen)
                                    {
                                        Vrhino.previousSpeed.y = 0;
                                        Vrhino.previousSpeed.x = agerVelocity.x;
                                    }
                                    else
                                    {
                                        Vrhino.Speed.y = 0;
                                        Vrhino.Speed.x = agerVelocity.x;
                                    }
                                    break;
                            }
                        }
                    }
                }
                // Two-stage agers follow the same rule: with no portal the slider changes by
                // shotPower; with a portal a mobile target is teleported and relaunched.
                if (shiftProperties.twoStageAger != null)
                {
                    isHit = true;
                    if (portal == null)
                    {
                        shiftProperties.twoStageAger.AddToSlider(shotPower, isAgeShot);
                    }
                    else if (shiftProperties != null && !shiftProperties.isImmobile)
                    {
                        if (shiftProperties.mainBody.GetComponent<ITeleportable>() != null)
                        {
                            shiftProperties.mainBody.GetComponent<ITeleportable>().Teleport(portal.exitPoint.position);
                            portal.animator.Play("Activated", -1, 0f);
                        }

                        // The main body is expected to carry an EMPBomb. Its exit speed is the
                        // larger of its running-axis speed and exitForce, and a wall-running bomb
                        // also switches isVerticalRun to the portal axis.
                        EMPBomb bomb = shiftProperties.mainBody.GetComponent<EMPBomb>();
                        float agerVelocity;
                        if (bomb.isVerticalRun)
                            agerVelocity = Mathf.Abs(bomb.Speed.y);
                        else
                            agerVelocity = Mathf.Abs(bomb.Speed.x);

                        if (agerVelocity < portal.exitForce)
                            agerVelocity = portal.exitForce;

                        switch (portal.portalDirection)
                        {
                            case Portal.PortalDirection.Up:
                                if (bomb.isWallRunning)
                                    bomb.isVerticalRun = true;
                                bomb.Speed.x = 0;
                                bomb.Speed.y = agerVelocity;
                                break;
                            case Portal.PortalDirection.Down:
                                if (bomb.isWallRunning)
                                    bomb.isVerticalRun = true;
                                bomb.Speed.x = 0;
                                bomb.Speed.y = -agerVelocity;
                                break;
                            case Portal.PortalDirection.Left:
                                if (bomb.isWallRunning)
                                    bomb.isVerticalRun = false;
                                bomb.Speed.y = 0;
                                bomb.Speed.x = -agerVelocity;
                                break;
                            case Portal.PortalDirection.Right:
                                if (bomb.isWallRunning)
                                    bomb.isVerticalRun = false;
                                bomb.Speed.y = 0;
                                bomb.Speed.x = agerVelocity;
                                break;
                        }
                    }
                }

                // Any running shake is stopped so the projectile shake starts fresh; the shake and
                // frame freeze happen for every collider with ShiftProperties that reaches this
                // point, whether or not it has an ager.
                ProCamera2DShake.Instance.StopShaking();
                ProCamera2DShake.Instance.Shake("ProjectileShake");
                GameManager.instance.FreezeFrames(freezeDuration);

                // Once isEmittingParticle is set, no further hit particle is emitted here; the
                // same flag is passed to DisableWithParticle.
                if (!isEmittingParticle)
                {
                    if (portal == null)
                    {
                        if (isAgeShot)
                        {
                            if (ageParticlePrefab != null)
                            {
                                isEmittingParticle = true;
                                GameManager.instance.Emit(ageParticlePrefab, this.transform.position);
                            }
                        }
                        else
                        {
                            if (deAgeParticlePrefab != null)
                            {
                                isEmittingParticle = true;
                                GameManager.instance.Emit(deAgeParticlePrefab, this.transform.position);
                            }
                        }
                    }
                    else if (portalParticlePrefab != null)
                    {
                        isEmittingParticle = true;
                        GameManager.instance.Emit(portalParticlePrefab, this.transform.position);
                    }
                }
            }

            // A thrown shot ignores colliders in ignoredColliders instead of being disabled by
            // them.
            if (isThrown)
            {
                foreach (Collider2D i in ignoredColliders)
                {
                    if (collision == i)
                        return;
                }
            }

            // A reflected shot stays active. Otherwise a shot that hit something is simply
            // deactivated, while one that got here without a hit ends through DisableWithParticle.
            if (!isReflected)
            {
                print("Disable AgeShot: " + collision.gameObject.name);
                if (!isHit)
                {
                    DisableWithParticle();
                } else {
                    this.gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    ///  This function disables the projectile and works with the particles
    /// </summary>
    public void DisableWithParticle()
    {
        // Portal shots use portalDisableParticle, and other shots use the age or de-age disable
        // particle according to isAgeShot; the ghost colour tints it for ghost shots.
        base.DisableWithParticle(portal == null? (isAgeShot? ageDisableParticle : deAgeDisableParticle) : portalDisableParticle , disableParticleTransform, isEmittingParticle, isGhost? ghostColor : Color.white);
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        // No contacts are handled while time is frozen; because OnTriggerStay2D runs the same
        // check, a shot still overlapping a target when time resumes is processed then.
        if (GameManager.instance.isTimeFrozen)
            return;

        CollisionCheck(collision);
    }

    void OnTriggerStay2D(Collider2D collision)
    {
        if (GameManager.instance.isTimeFrozen)
            return;

        CollisionCheck(collision);
    }
}
