/*
 * Each test builds a small level through Level, whose setup lambda places the objects that test
 * needs. It then drives the player with simulated axes and button presses and steps the engine
 * with EngineHost.RunFrames or RunUntil, checking states, positions and flags between steps. The
 * static builders (Vi, Hidden, Whale, Yolk, PrimeAntibody) create a GameObject inactive, add and
 * wire its components with Set calls, and activate it last. Unity runs Awake and OnEnable only on
 * activation, so those methods see the references already filled. Every test ends by asserting
 * EngineHost.Exceptions is empty, so an exception in any stepped frame fails it.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;
using Xunit;

/// The player's own jobs, from the level the start loads, with input pressed through Rewired.
public class PlayerTests : LevelTest
{
    [Fact]
    public void The_player_ducks_runs_jumps_falls_into_water_swims_and_jumps_out()
    {
        // Declared outside the setup lambda so the object the lambda builds can still be inspected
        // after Level returns; the same pattern holds for the other captured locals below.
        DynamicWater water = null;
        Player player = Level(() =>
        {
            water = Make<DynamicWater>("Water", new Vector2(110, 12));
            // A trigger box 100 wide and 24 high around the water's position (110, 12); the player
            // falls into it after the jump further on.
            Box(water.gameObject, new Vector2(100, 24), true, "Water");
            // DynamicWater is handed a material and a mesh object of its own; the mesh object is
            // kept inactive.
            water.lineRendMat = new Material((Shader)null);
            water.waterMesh = new GameObject("Water Mesh", typeof(MeshFilter), typeof(MeshRenderer));
            water.waterMesh.SetActive(false);
        });
        // The standing collider height is taken before any input, so the duck and stand checks
        // compare against it: ducking must halve it and standing up must restore it.
        float height = player.myCollider.bounds.size.y;

        // Holding down for two frames enters Ducking; releasing the axis for two more frames
        // returns to Normal.
        Input.SetAxis("Vertical", -1);
        EngineHost.RunFrames(2);
        Assert.Equal(Player.States.Ducking, player.fsm.State);
        Assert.Equal(height / 2, player.myCollider.bounds.size.y);
        Input.SetAxis("Vertical", 0);
        EngineHost.RunFrames(2);
        Assert.Equal(Player.States.Normal, player.fsm.State);
        Assert.Equal(height, player.myCollider.bounds.size.y);

        Input.SetAxis("Horizontal", 1);
        // RunUntil keeps stepping frames while right is held, so the player is running by the time
        // x reaches 45.
        RunUntil(() => player.transform.position.x >= 45);
        Assert.True(player.animator.GetCurrentAnimatorStateInfo(0).IsName("Run"));
        // Jump is pressed while still running right; ten frames later the player must be off the
        // ground and still rising.
        Input.Press("Jump");
        EngineHost.RunFrames(10);
        Assert.False(player.onGround);
        Assert.True(player.Speed.y > 0);
        // Right and Jump stay held until the state becomes Swimming, which is reached by landing
        // in the water box.
        RunUntil(() => player.fsm.State == Player.States.Swimming);
        Input.Release("Jump");
        Input.SetAxis("Horizontal", 0);
        // velArr holds the surface velocities, so a nonzero entry shows the entry disturbed the
        // surface.
        Assert.Contains((float[])water.Get("velArr"), v => v != 0);   // the surface splashed where the player fell in

        // Holding down for 30 frames dives below the surface; holding up until isUnderWater clears
        // brings the player back up, still Swimming.
        Input.SetAxis("Vertical", -1);
        EngineHost.RunFrames(30);
        Assert.True(player.isUnderWater);
        Input.SetAxis("Vertical", 1);
        RunUntil(() => !player.isUnderWater);
        Assert.Equal(Player.States.Swimming, player.fsm.State);

        // Jumping from the surface must leave the water within ten frames, returning to Normal
        // with inWater cleared.
        Input.Press("Jump");
        EngineHost.RunFrames(10);
        Assert.Equal(Player.States.Normal, player.fsm.State);
        Assert.False(player.inWater);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void A_player_killed_by_a_hazard_respawns_at_the_last_checkpoint_and_the_level_resets()
    {
        Transform boulder = null;
        Player player = Level(() =>
        {
            // The checkpoint and its revive trigger sit at (60, 8), between the start and the
            // spikes, so the run passes through the trigger first.
            var checkpoint = Make<Checkpoint>("Checkpoint 1", new Vector2(60, 8));
            Box(Make<CheckpointReviveTrigger>("Revive Trigger", new Vector2(60, 8), checkpoint.transform).gameObject, new Vector2(8, 16), true);
            Trigger<KillBox>("Spikes", new Vector2(100, 4), new Vector2(8, 8));
            // The boulder starts at (150, 8), and the BulletInitializer is given it as the object
            // to put back.
            boulder = Make<Transform>("Boulder", new Vector2(150, 8));
            Make<BulletInitializer>("Boulder Reset").Set("gameObjects", new[] { boulder.gameObject });
        });
        GameManager gameManager = GameManager.instance;
        int deaths = 0, respawns = 0;
        // Counters on the manager's events check that death and respawn each fire exactly once.
        gameManager.OnPlayerDeadEvents.AddListener(() => deaths++);
        gameManager.OnPlayerRespawnEvents.AddListener(() => respawns++);
        // Two frames let the level start; only then is the boulder moved to 170, so finding it
        // back at 150 after the respawn shows the reset ran.
        EngineHost.RunFrames(2);
        boulder.position = new Vector2(170, 8);

        Input.SetAxis("Horizontal", 1);
        // Passing x 80 means the player has crossed the revive trigger, so the spawn point must
        // now be the checkpoint's (60, 8).
        RunUntil(() => player.transform.position.x >= 80);
        // Shift is pressed just before the spikes so the death happens with time frozen; the state
        // is then checked to show the death unfroze it.
        Input.Press("Shift");   // time is frozen as the player runs into the spikes
        RunUntil(() => player.isDead);
        Input.SetAxis("Horizontal", 0);
        Assert.Equal(Player.States.Respawn, player.fsm.State);
        Assert.False(gameManager.isTimeFrozen);
        Assert.Equal(1, deaths);
        // The death is also counted in the area record under deathCounter.
        Assert.Equal(1, gameManager.areaRecordManager.Get("deathCounter"));
        Assert.Equal(new Vector2(60, 8), gameManager.SpawnPosVec2);

        // Sixty frames give the Respawn state time to finish, after which the player stands at the
        // checkpoint again.
        EngineHost.RunFrames(60);
        Assert.Equal(1, respawns);
        Assert.False(player.isDead);
        Assert.Equal(Player.States.Normal, player.fsm.State);
        Assert.Equal(new Vector2(60, 8), (Vector2)player.transform.position);
        Assert.Equal(new Vector2(150, 8), (Vector2)boulder.position);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void Dying_inside_a_death_zone_leaves_a_ghost_that_dies_once_it_leaves_the_zone()
    {
        Player player = Level(() =>
        {
            // A 60-by-40 death zone around (60, 20); its right edge is near x 90, which the ghost
            // must pass before it dies.
            Trigger<DeathZone>("Death Zone", new Vector2(60, 20), new Vector2(60, 40));
            // Solid ground under the DeathGround name with spikes on top of it, so walking right
            // is blocked and jumping lands on the spikes.
            Box(Make<Transform>("Death Ground", new Vector2(50, 2)).gameObject, new Vector2(8, 4), false, "DeathGround");
            Trigger<KillBox>("Spikes", new Vector2(50, 8), new Vector2(6, 8));
        });
        // Death ground stops the living player; he dies on the spikes on top of it.
        Input.SetAxis("Horizontal", 1);
        EngineHost.RunFrames(60);
        // Sixty frames of walking right end with the player held at x 42 by the death ground.
        Assert.Equal(42, player.transform.position.x);
        Input.Press("Jump");
        // Dying on the spikes inside the zone makes the player a ghost; he is neither dead nor out
        // of the Normal state.
        RunUntil(() => player.isGhost);
        Input.Release("Jump");
        Assert.False(player.isDead);
        Assert.Equal(Player.States.Normal, player.fsm.State);

        // The ghost keeps walking right and only dies once outside the zone, hence the check that
        // x is past 90.
        RunUntil(() => player.isDead);
        Input.SetAxis("Horizontal", 0);
        Assert.True(player.transform.position.x > 90);
        EngineHost.RunFrames(60);
        Assert.False(player.isGhost);
        // No checkpoint was touched, so after 60 frames the respawn puts him at (0, 8) and the
        // ghost flag is cleared.
        Assert.Equal(new Vector2(0, 8), (Vector2)player.transform.position);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void Shift_freezes_time_in_grayscale_and_launches_the_player_as_a_dash_from_a_target()
    {
        ShiftProperties target = null;
        Animator waterfall = null;
        Player player = Level(() =>
        {
            // Touching this trigger gives the player the shift ability through its playerCanShift
            // field.
            Trigger<ShiftAbilityEvent>("Shift Ability", new Vector2(20, 8), new Vector2(4, 16)).Set("playerCanShift", true);
            // The crate is the shift target the player later stands inside; its mainBody points at
            // its own object.
            target = Trigger<ShiftProperties>("Crate", new Vector2(40, 8), new Vector2(16, 16));
            target.mainBody = target.gameObject;
            // The waterfall's Animator, under a ShiftController, is how the freeze is observed:
            // its speed must be 0 while frozen and 1 afterwards.
            waterfall = Make<Animator>("Waterfall", new Vector2(100, 8));
            waterfall.gameObject.AddComponent<ShiftController>();
        });
        GameManager gameManager = GameManager.instance;
        var grayscale = gameManager.mainCamera.GetComponent<GrayscaleLayers>();
        // Cleared first so canShift being true after the trigger proves the trigger granted it.
        player.canShift = false;

        Input.SetAxis("Horizontal", 1);
        RunUntil(() => player.transform.position.x >= 24);
        Input.SetAxis("Horizontal", 0);
        Assert.True(player.canShift);
        // Holding Shift for 90 frames away from any target freezes time with the grayscale layers
        // and camera on.
        Input.Press("Shift");
        EngineHost.RunFrames(90);
        Input.Release("Shift");
        Assert.True(gameManager.isTimeFrozen);
        Assert.True(grayscale.enabled);
        Assert.True(gameManager.grayscaleCamera.activeSelf);
        Assert.InRange(grayscale.rampOffset, -0.02f, 0.02f);
        // After the start delay the ramp offset must stay within ±0.02 but not be exactly zero.
        Assert.NotEqual(0, grayscale.rampOffset);   // the ramp wavers once the start delay is over
        Assert.Equal(0, waterfall.speed);
        // A single-frame tap of Shift ends the freeze and turns the grayscale off again.
        Input.Press("Shift");
        EngineHost.RunFrames(1);
        Input.Release("Shift");
        Assert.False(gameManager.isTimeFrozen);
        Assert.False(grayscale.enabled);
        Assert.False(gameManager.grayscaleCamera.activeSelf);
        // Thirty frames pass before the next shift, which also lets the waterfall return to speed
        // 1.
        EngineHost.RunFrames(30);   // the shift cools down
        Assert.Equal(1, waterfall.speed);

        Input.SetAxis("Horizontal", 1);
        // Stopping at x 36 leaves the player inside the crate's 16-wide box around x 40, so the
        // next Shift finds a target.
        RunUntil(() => player.transform.position.x >= 36);
        Input.SetAxis("Horizontal", 0);
        // Shifting over a target freezes time and enters LaunchMode instead of a plain freeze.
        Input.Press("Shift");
        EngineHost.RunFrames(2);
        Input.Release("Shift");
        Assert.True(gameManager.isTimeFrozen);
        Assert.Equal(Player.States.LaunchMode, player.fsm.State);

        // Right held while Jump is pressed picks the launch direction; one frame later the player
        // is dashing right and time runs again.
        Input.SetAxis("Horizontal", 1);
        Input.Press("Jump");
        EngineHost.RunFrames(1);
        Assert.Equal(Player.States.Dash, player.fsm.State);
        Assert.Equal(Vector2.right, player.DashDir);
        Assert.False(gameManager.isTimeFrozen);

        // Over the next 20 frames the dash must carry the player more than 30 units and end back
        // in Normal, with grayscale still off.
        float x = player.transform.position.x;
        EngineHost.RunFrames(20);
        Assert.Equal(Player.States.Normal, player.fsm.State);
        Assert.True(player.transform.position.x > x + 30);
        Assert.False(grayscale.enabled);
        Assert.Empty(EngineHost.Exceptions);
    }

    /// The companion as her prefab holds her: a Player marked isVi with a sprite, her launch trigger
    /// (prompt and aim arrows) and the collider an age shot sends her through a portal by; her body
    /// is on the entities layer, which age shots pass.
    static Player Vi(Vector2 position)
    {
        // Her body goes on the Entities layer, and the object stays inactive until every child and
        // field below is wired.
        var go = new GameObject("Vi") { layer = LayerMask.NameToLayer("Entities") };
        go.SetActive(false);
        go.transform.position = position;
        go.AddComponent<BoxCollider2D>().size = new Vector2(8, 16);
        var vi = go.AddComponent<Player>();
        vi.isVi = true;
        // The Animator sits on the Sprite child, not on the body.
        vi.animator = Make<SpriteRenderer>("Sprite", position, go.transform).gameObject.AddComponent<Animator>();
        // One mask serves as both solid and ground layer for her.
        vi.solid_layer = vi.ground_layer = LayerMask.GetMask("Ground", "Solid");
        // The launch trigger is 24 wide against her 8-wide body, so the player can reach it from
        // either side; its prompt and arrows start hidden.
        var launch = Make<BoxCollider2D>("Launch Trigger", position, go.transform);
        launch.size = new Vector2(24, 16);
        launch.gameObject.AddComponent<ViLaunchTrigger>().Set("vi", vi).Set("prompt", Hidden("Prompt", launch.transform))
            .Set("arrowLeft", Hidden("Arrow Left", launch.transform)).Set("arrowRight", Hidden("Arrow Right", launch.transform));
        // The teleport collider is an 8-by-16 trigger the size of her body, marked Interactable
        // and pointed back at her.
        Box(Make<ViTeleportCollider>("Teleport Collider", position, go.transform).gameObject, new Vector2(8, 16), true, "Interactable").GetComponent<ViTeleportCollider>().vi = vi;
        go.SetActive(true);
        return vi;
    }

    static GameObject Hidden(string name, Transform parent)
    {
        var go = new GameObject(name);
        // worldPositionStays false keeps the child at its parent's origin; a null parent leaves it
        // at the scene root, which the Lamp and Bridge objects use.
        go.transform.SetParent(parent, false);
        go.SetActive(false);
        return go;
    }

    [Fact]
    public void The_player_tosses_Vi_to_a_spawner_then_shoots_her_through_a_portal_from_a_totem()
    {
        Player vi = null;
        Portal portal = null;
        Player player = Level(() =>
        {
            vi = Vi(new Vector2(40, 8));
            // The spawner at x 150 is where the tossed Vi is expected to come to rest.
            Trigger<ViSpawner>("Vi Spawner", new Vector2(150, 8), new Vector2(4, 16)).Set("vi", vi);
            // The portal's exit is at (-60, 40) facing up with force 100; an age shot that sends
            // her through it puts her at x -60, moving upward.
            portal = Make<Portal>("Portal", new Vector2(-60, 40));
            portal.gameObject.AddComponent<Animator>();
            portal.exitPoint = Make<Transform>("Exit", new Vector2(-60, 40), portal.transform);
            portal.portalDirection = Portal.PortalDirection.Up;
            portal.exitForce = 100;
            // Walking past this totem at x 20 hands the portal to the player's age shooter.
            Trigger<PortalTotem>("Totem", new Vector2(20, 8), new Vector2(4, 16)).Set("portal", portal).gameObject.AddComponent<Animator>();
        });
        // Vi registers herself with the GameManager once active.
        Assert.Same(vi, GameManager.instance.vi);

        Input.SetAxis("Horizontal", 1);
        // Walking right past the totem reaches Vi's launch trigger, which shows the spinning
        // prompt.
        RunUntil(() => player.isSpinningPrompt);
        Input.SetAxis("Horizontal", 0);
        Assert.Same(portal, player.playerAgeShooter.portal);
        // One frame of Interact starts the spin and takes movement away from the player.
        Input.Press("Interact");
        EngineHost.RunFrames(1);
        Input.Release("Interact");
        Assert.True(player.isSpinning);
        Assert.False(player.canMove);

        // Right is held for a frame before Jump so the toss goes right; Vi enters Dash and the
        // player can move again.
        Input.SetAxis("Horizontal", 1);
        EngineHost.RunFrames(1);
        Input.Press("Jump");
        EngineHost.RunFrames(1);
        Input.SetAxis("Horizontal", 0);
        Assert.Equal(Player.States.Dash, vi.fsm.State);
        Assert.True(player.canMove);
        // Once her launch ends and ten more frames pass, she must be stopped within 140 to 152,
        // around the spawner.
        RunUntil(() => !vi.isViLaunched);
        EngineHost.RunFrames(10);
        Assert.Equal(0, vi.Speed.x);
        Assert.InRange(vi.transform.position.x, 140, 152);

        // The camera follows the player; the mouse aims to the right of the player, at Vi.
        Camera.main.transform.position = new Vector3(player.transform.position.x, player.transform.position.y, -10);
        Rewired.ReInput.controllers.Mouse.screenPosition = new Vector2(Screen.width, Screen.height / 2);
        // Age is held for five frames to fire the shot.
        Input.Press("Age");
        EngineHost.RunFrames(5);
        Input.Release("Age");
        // The 60 passed here bounds the wait for Vi to appear left of x 0.
        RunUntil(() => vi.transform.position.x < 0, 60);
        Assert.Equal(-60, vi.transform.position.x);
        Assert.True(vi.isViLaunched);
        Assert.True(vi.Speed.y > 0);   // launched out of the portal's exit, upward
        // The portal is used up by the teleport and cleared from the shooter.
        Assert.Null(player.playerAgeShooter.portal);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void Zones_override_abilities_switch_objects_on_touch_and_teleport_the_player()
    {
        GameObject door = null, lamp = null, bridge = null;
        Player player = Level(() =>
        {
            // The door starts active while the lamp and bridge start hidden, so each switch's
            // effect shows as a flip.
            door = new GameObject("Door");
            lamp = Hidden("Lamp", null);
            bridge = Hidden("Bridge", null);
            // The dialogue system is wired while inactive, then enabled so it starts with its
            // voices and dialogue box set.
            var dialogue = new GameObject("Dialogue System");
            dialogue.SetActive(false);
            dialogue.AddComponent<DialogueSystem>().Set("dialogueVoices", ScriptableObject.CreateInstance<DialogueVoices>())
                .Set("dialogueBox", Hidden("Dialogue Box", dialogue.transform));
            dialogue.SetActive(true);
            // A 20-wide zone around x 30 that sets playerCanShift and playerCanWalk to false.
            Trigger<PlayerDisabler>("No Shift Zone", new Vector2(30, 8), new Vector2(20, 16)).Set("playerCanShift", false).Set("playerCanWalk", false);
            // This zone writes its start properties into the dialogue system: movement, shooting
            // and an acceleration of 500, with playerCanShift expected to read false.
            Trigger<PlayerDisabler>("Cutscene Zone", new Vector2(45, 8), new Vector2(4, 16)).Set("alterDialogueSystemStart", true)
                .Set("playerDisablerStart", new PlayerDisablerProperties { playerCanMove = true, playerCanShoot = true, playerAccelValue = 500 });
            var portal = Make<Portal>("Portal", new Vector2(0, 60));
            // As in the portal test, passing this totem at x 50 gives the shooter a portal; the
            // disabler at x 70 takes it away again.
            Trigger<PortalTotem>("Totem", new Vector2(50, 8), new Vector2(4, 16)).Set("portal", portal).gameObject.AddComponent<Animator>();
            Trigger<PlayerPortalDisabler>("Portal Disabler", new Vector2(70, 8), new Vector2(4, 16)).Set("particlePrefab", new GameObject("Sparks"));
            // Entering this trigger at x 90 turns the door off and the lamp on.
            Trigger<OnPlayerTouchGOEvent>("Door Switch", new Vector2(90, 8), new Vector2(4, 16)).Set("onEnter", true)
                .Set("enterDisableGO", new[] { door }).Set("enterEnableGO", new[] { lamp });
            // Entering at x 100 starts a 0.5 second delay before the bridge is activated, so the
            // bridge is still off right after.
            Trigger<DelayActivate>("Bridge Switch", new Vector2(100, 8), new Vector2(4, 16)).Set("delayDuration", 0.5f)
                .Set("activateGameObject", true).Set("delayedGameObject", bridge);
            // At x 120 the player is teleported to (-100, 8) after a 0.2 second delay with 0.1
            // second fades.
            Trigger<TeleportTrigger>("Teleport", new Vector2(120, 8), new Vector2(4, 16)).Set("teleportPos", new Vector2(-100, 8))
                .Set("delayDuration", 0.2f).Set("fadeInDuration", 0.1f).Set("fadeOutDuration", 0.1f);
        });

        Input.SetAxis("Horizontal", 1);
        RunUntil(() => player.transform.position.x >= 30);
        Assert.False(player.canShift);
        // Reaching x 60 means both the cutscene zone at 45 and the totem at 50 are behind the
        // player.
        RunUntil(() => player.transform.position.x >= 60);
        Assert.True(DialogueSystem.instance.playerCanMoveStart);
        Assert.False(DialogueSystem.instance.playerCanShiftStart);
        Assert.Equal(500, DialogueSystem.instance.playerAccelValueStart);
        Assert.NotNull(player.playerAgeShooter.portal);
        RunUntil(() => player.transform.position.x >= 100);
        Assert.Null(player.playerAgeShooter.portal);
        Assert.False(door.activeSelf);
        Assert.True(lamp.activeSelf);
        Assert.False(bridge.activeSelf);

        // Input is released at x 116, and the 120 passed here bounds the wait for the teleport to
        // land him left of x 0.
        RunUntil(() => player.transform.position.x >= 116);
        Input.SetAxis("Horizontal", 0);
        RunUntil(() => player.transform.position.x < 0, 120);
        // He must land between -100 and -95.
        Assert.InRange(player.transform.position.x, -100, -95);
        // Thirty more frames let the bridge's delay run out; movement is back, but shifting stays
        // off since the no-shift zone.
        EngineHost.RunFrames(30);
        Assert.True(bridge.activeSelf);
        Assert.True(player.canMove);
        Assert.False(player.canShift);
        Assert.Empty(EngineHost.Exceptions);
    }

    /// A prime whale as its prefab holds it: body, sprite and animator, top platform, five-stage
    /// ager, fin trail, mount range, ride prompt and ride anchors, and its ride speeds.
    static WhaleEnemy Whale(Vector2 position)
    {
        // The body is on the OneWay layer and tagged Enemy, and it stays inactive until the rig
        // below is complete.
        var go = new GameObject("Whale") { layer = LayerMask.NameToLayer("OneWay"), tag = "Enemy" };
        go.SetActive(false);
        go.transform.position = position;
        // A kinematic Rigidbody2D, so physics forces don't move the whale.
        go.AddComponent<Rigidbody2D>().isKinematic = true;
        go.AddComponent<BoxCollider2D>().size = new Vector2(32, 16);
        var whale = go.AddComponent<WhaleEnemy>();
        var sprite = Child("Sprite", go.transform, Vector2.zero);
        sprite.AddComponent<SpriteRenderer>();
        whale.animator = sprite.AddComponent<Animator>();
        whale.SpriteHolder = sprite.transform;
        // A 32-by-2 platform seven units up on the 32-by-16 body, linked back to the whale as its
        // stage5Enemy.
        var top = Child("Top", go.transform, new Vector2(0, 7)).AddComponent<EnemyMovingPlatform>();
        top.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(32, 2);
        top.stage5Enemy = whale;
        var ager = Child("Ager", go.transform, Vector2.zero).AddComponent<FiveStageAger>();
        // The ager starts at Prime, the stage this whale is built for.
        ager.Set("spriteHolder", sprite).Set("parentGameObject", go).Set("startStage", FiveStageAger.AgeStage.Prime);
        // The mount range is a 64-by-32 box, twice the body, created inactive.
        var range = Child("Mount Range", go.transform, Vector2.zero, false);
        range.AddComponent<BoxCollider2D>().size = new Vector2(64, 32);
        range.AddComponent<WhaleMountRange>();
        // The ride prompt sits 24 above and starts hidden; its turning on is what the riding tests
        // wait for.
        whale.Set("topCollider", top).Set("fiveStageAger", ager).Set("mountCollider", range)
            .Set("finTrails", new[] { Child("Fin Trail", go.transform, Vector2.zero, false).AddComponent<TrailRenderer>() })
            .Set("ridePrompt", Child("Ride Prompt", go.transform, new Vector2(0, 24), false))
            .Set("playerRidePos", Child("Ride Pos", go.transform, new Vector2(0, 16)).transform)
            .Set("playerWaterfallRidePos", Child("Waterfall Ride Pos", go.transform, new Vector2(0, 16)).transform)
            .Set("rideSpeedX", 100f).Set("rideSpeedY", 60f).Set("rideSpeedAccelX", 400f).Set("rideSpeedAccelY", 400f)
            .Set("rideSpeedReduceX", 400f).Set("rideSpeedReduceY", 400f);
        whale.solid_layer = LayerMask.GetMask("Ground", "Solid");
        whale.ground_layer = LayerMask.GetMask("Ground");
        whale.oneway_layer = LayerMask.GetMask("OneWay");
        whale.water_layer = LayerMask.GetMask("Water");
        whale.entities_layer = LayerMask.GetMask("Player", "Enemy");
        // Four speed vectors, each with a downward y of -20.
        whale.ageSpeed = new[] { new Vector2(20, -20), new Vector2(30, -20), new Vector2(40, -20), new Vector2(20, -20) };
        go.SetActive(true);
        return whale;
    }

    /// A dart bird's yolk as its prefab holds it: a one-way sliding body and the mount trigger on it.
    static DartBirdYolk Yolk(Vector2 position)
    {
        // The yolk is also on the OneWay layer and stays inactive until wired.
        var go = new GameObject("Yolk") { layer = LayerMask.NameToLayer("OneWay") };
        go.SetActive(false);
        go.transform.position = position;
        go.AddComponent<BoxCollider2D>().size = new Vector2(24, 8);
        go.AddComponent<SpriteRenderer>();
        var yolk = go.AddComponent<DartBirdYolk>();
        // A single mask serves as both solid and ground layer, and only the Player layer counts as
        // an entity for it.
        yolk.solid_layer = yolk.ground_layer = LayerMask.GetMask("Ground", "Solid");
        yolk.entities_layer = LayerMask.GetMask("Player");
        // Slide values for the yolk: it starts at 60 and is capped at 120, with 300 for both
        // speeding up and slowing down.
        yolk.Set("slideMaxSpeed", 120f).Set("slideAccel", 300f).Set("slideReduce", 300f).Set("slideInitialSpeed", 60f);
        // The mount trigger sits 8 above the body's centre, over its top, and is pointed back at
        // the yolk.
        var mount = Child("Mount", go.transform, new Vector2(0, 8));
        Box(mount, new Vector2(24, 8), true);
        mount.AddComponent<DartBirdYolkMount>().Set("dartBirdYolk", yolk);
        go.SetActive(true);
        return yolk;
    }

    [Fact]
    public void The_player_slides_on_a_yolk_then_rides_a_whale_shoots_from_it_and_jumps_off()
    {
        DartBirdYolk yolk = null;
        WhaleEnemy whale = null;
        Player player = Level(() =>
        {
            // The yolk lies left of the start, so the player walks left to reach it; the sea and
            // whale lie to the right.
            yolk = Yolk(new Vector2(-40, 4));
            Box(Make<Transform>("Sea", new Vector2(200, 15)).gameObject, new Vector2(100, 30), true, "Water");
            whale = Whale(new Vector2(175, 20));
        });

        Input.SetAxis("Horizontal", -1);
        // Once he is on the yolk, it holds him as its player.
        RunUntil(() => player.isOnYolk);
        Assert.Same(player, yolk.player);
        float x = player.transform.position.x;
        EngineHost.RunFrames(20);
        // Over 20 frames he must move more than 20 units left with no input, since he can't move
        // himself while on it.
        Assert.True(player.transform.position.x < x - 20);   // carried by the sliding yolk
        Assert.False(player.canMove);
        Input.SetAxis("Horizontal", 0);
        // A one-frame Jump gets him off; the yolk lets him go and control comes back.
        Input.Press("Jump");
        EngineHost.RunFrames(1);
        Input.Release("Jump");
        RunUntil(() => !player.isOnYolk);
        Assert.Null(yolk.player);
        Assert.True(player.canMove);

        Input.SetAxis("Horizontal", 1);
        // Walking right until the whale's ride prompt shows, which also makes the whale his target
        // mount.
        RunUntil(() => whale.ridePrompt.activeSelf);
        Input.SetAxis("Horizontal", 0);
        Assert.Same(whale, player.targetMount);
        // Three frames of Interact mount him: Riding state, parented to the whale and playing
        // Ride.
        Input.Press("Interact");
        EngineHost.RunFrames(3);
        Input.Release("Interact");
        Assert.Equal(Player.States.Riding, player.fsm.State);
        Assert.Same(whale, player.whaleEnemy);
        Assert.Same(whale.transform, player.transform.parent);
        Assert.True(player.animator.GetCurrentAnimatorStateInfo(0).IsName("Ride"));

        // Twenty frames of right input must move the whale more than 10, with the rider kept
        // exactly 16 above its centre.
        x = whale.transform.position.x;
        Input.SetAxis("Horizontal", 1);
        EngineHost.RunFrames(20);
        Input.SetAxis("Horizontal", 0);
        Assert.True(whale.transform.position.x > x + 10);
        Assert.Equal((Vector2)whale.transform.position + new Vector2(0, 16), (Vector2)player.transform.position);

        // The camera is centred on the rider and the mouse set to the right edge at mid-height, so
        // the shot aims right.
        Camera.main.transform.position = new Vector3(player.transform.position.x, player.transform.position.y, -10);
        Rewired.ReInput.controllers.Mouse.screenPosition = new Vector2(Screen.width, Screen.height / 2);
        Input.Press("Age");
        EngineHost.RunFrames(5);
        Input.Release("Age");
        EngineHost.RunFrames(1);
        // The shot is found by type, one frame after Age is released.
        AgeShot shot = Object.FindObjectOfType<AgeShot>();
        Assert.NotNull(shot);
        x = shot.transform.position.x;
        EngineHost.RunFrames(5);
        // More than 20 units in five frames shows it flying off right, while the rider stays
        // parented.
        Assert.True(shot.transform.position.x > x + 20);   // flying off to the right
        Assert.Same(whale.transform, player.transform.parent);

        // Jumping dismounts him: Normal state, no parent, the whale's player cleared and upward
        // speed.
        Input.Press("Jump");
        EngineHost.RunFrames(3);
        Assert.Equal(Player.States.Normal, player.fsm.State);
        Assert.Null(player.transform.parent);
        Assert.Null(whale.player);
        Assert.True(player.Speed.y > 0);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void A_player_with_the_riding_shooter_mounts_a_whale_ages_a_plant_from_it_and_jumps_off()
    {
        WhaleEnemy whale = null;
        TwoStageAger plant = null;
        Player player = Level(() =>
        {
            Box(Make<Transform>("Sea", new Vector2(200, 15)).gameObject, new Vector2(100, 30), true, "Water");
            whale = Whale(new Vector2(175, 20));
            // A young plant from AgingTests sits up and right of the whale, where the shot is
            // aimed.
            plant = AgingTests.Plant(new Vector2(240, 40), TwoStageAger.AgeStage.Youngest);
        });
        // The prefab variant: PlayerAgeShooter stays on (Player, whale and cursor read it) but unchecked,
        // and PlayerAgeShooterRiding holds the same bow, origin, line and shot.
        PlayerAgeShooter shooter = player.playerAgeShooter;
        // The player is deactivated so the riding shooter can be added and filled before it
        // starts.
        player.gameObject.SetActive(false);
        // The original shooter is disabled but kept, since other code reads it; its listed fields
        // are copied onto the riding shooter.
        shooter.enabled = false;
        var riding = player.gameObject.AddComponent<PlayerAgeShooterRiding>();
        foreach (string field in new[] { "bowAndArmsGO", "projectileOrigin", "bowArmsArrowWidthTop", "bowArmsArrowWidthBot", "line_layer", "lineRenderer", "ageProjectile", "projectileSpeed", "projectileDuration", "projectileMaxPower" })
            riding.Set(field, shooter.Get(field));
        riding.bowAndArmsAnim = shooter.bowAndArmsAnim;
        player.gameObject.SetActive(true);

        Input.SetAxis("Horizontal", 1);
        RunUntil(() => whale.ridePrompt.activeSelf);
        Input.SetAxis("Horizontal", 0);
        Input.Press("Interact");
        EngineHost.RunFrames(3);
        Input.Release("Interact");
        Assert.Equal(Player.States.Riding, player.fsm.State);

        Camera.main.transform.position = new Vector3(player.transform.position.x, player.transform.position.y, -10);
        // The mouse is placed on the plant's screen point, so the shot aims straight at it.
        Rewired.ReInput.controllers.Mouse.screenPosition = Camera.main.WorldToScreenPoint(plant.transform.position);
        Input.Press("Age");
        EngineHost.RunFrames(5);
        Input.Release("Age");
        EngineHost.RunFrames(1);
        AgeShot shot = Object.FindObjectOfType<AgeShot>();
        // The shot must start at the riding shooter's riding origin, not at the original shooter's
        // origin.
        Assert.Equal((Vector2)riding.Get("projectileOriginRidingPosition"), (Vector2)shot.transform.position);   // left from the rider on the whale
        // The 60 passed here bounds the wait for the plant to reach its oldest stage; the player
        // stays on the whale throughout.
        RunUntil(() => plant.ageStage == TwoStageAger.AgeStage.Oldest, 60);
        Assert.Equal(TwoStageAger.AgeStage.Oldest, plant.ageStage);
        Assert.Same(whale.transform, player.transform.parent);

        Input.Press("Jump");
        EngineHost.RunFrames(3);
        Assert.Equal(Player.States.Normal, player.fsm.State);
        Assert.Null(player.transform.parent);
        Assert.Empty(EngineHost.Exceptions);
    }

    /// A prime antibody as its prefab holds it, facing left: body, sprite and animator, five-stage
    /// ager, prime shield with its bash range, young shield and range (off while prime), target box.
    internal static Antibody PrimeAntibody(Vector2 position)
    {
        // Tagged Enemy and left inactive until the shields and ranges below are wired.
        var go = new GameObject("Antibody") { tag = "Enemy" };
        go.SetActive(false);
        go.transform.position = position;
        go.AddComponent<Rigidbody2D>().isKinematic = true;
        go.AddComponent<BoxCollider2D>().size = new Vector2(16, 16);
        var antibody = go.AddComponent<Antibody>();
        var sprite = Child("Sprite", go.transform, Vector2.zero);
        sprite.AddComponent<SpriteRenderer>();
        antibody.animator = sprite.AddComponent<Animator>();
        antibody.SpriteHolder = sprite.transform;
        // Facing left matches the shield and its range, both placed on the left side (x -10 and
        // -14).
        antibody.Facing = Facings.Left;
        var ager = Child("Ager", go.transform, Vector2.zero).AddComponent<FiveStageAger>();
        ager.Set("spriteHolder", sprite).Set("parentGameObject", go).Set("startStage", FiveStageAger.AgeStage.Prime);
        // The prime shield is a 4-by-16 platform linked back to the antibody as its stage5Enemy.
        var shield = Child("Prime Shield", go.transform, new Vector2(-10, 0)).AddComponent<EnemyMovingPlatform>();
        shield.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(4, 16);
        shield.stage5Enemy = antibody;
        // The bash range is an 8-by-16 trigger just outside the shield and starts inactive.
        var range = Child("Prime Shield Range", go.transform, new Vector2(-14, 0), false);
        Box(range, new Vector2(8, 16), true);
        range.AddComponent<AntibodyShieldRange>().antibody = antibody;
        // The young shield, young range and target box are created inactive because the antibody
        // starts prime.
        antibody.Set("fiveStageAger", ager).Set("primeShieldCol2D", shield).Set("primeShieldRange", range)
            .Set("youngShieldCol2D", Child("Young Shield", go.transform, Vector2.zero, false).AddComponent<BoxCollider2D>())
            .Set("youngShieldRange", Child("Young Shield Range", go.transform, Vector2.zero, false))
            .Set("targetBox", Child("Target Box", go.transform, Vector2.zero, false).AddComponent<BoxCollider2D>());
        antibody.solid_layer = LayerMask.GetMask("Ground", "Solid");
        antibody.ground_layer = LayerMask.GetMask("Ground");
        antibody.oneway_layer = LayerMask.GetMask("OneWay");
        antibody.entities_layer = LayerMask.GetMask("Player");
        go.SetActive(true);
        return antibody;
    }

    [Fact]
    public void A_shield_bash_sends_the_player_on_a_wall_run_until_a_wall_stops_it()
    {
        Antibody antibody = null;
        Player player = Level(() =>
        {
            // The antibody at x 60 faces left toward the player, and a tall solid wall stands at x
            // -80 behind the start.
            antibody = PrimeAntibody(new Vector2(60, 8));
            Box(Make<Transform>("Wall", new Vector2(-80, 40)).gameObject, new Vector2(8, 80), false, "Solid");
        });

        Input.SetAxis("Horizontal", 1);
        // Walking right into the shield must start a WallRun within 60 frames.
        RunUntil(() => player.fsm.State == Player.States.WallRun, 60);
        Input.SetAxis("Horizontal", 0);
        // The bash records the antibody on the player and sends him left, so his x speed is
        // negative.
        Assert.Same(antibody, player.antibody);
        Assert.True(player.Speed.x < 0);
        EngineHost.RunFrames(10);
        // Ten frames later the run is still going.
        Assert.Equal(Player.States.WallRun, player.fsm.State);

        // The run must end within 60 frames, back in Normal and stopped at x -72 against the wall.
        RunUntil(() => player.fsm.State != Player.States.WallRun, 60);
        Assert.Equal(Player.States.Normal, player.fsm.State);
        Assert.Equal(-72, player.transform.position.x);   // stopped against the wall
        Assert.Empty(EngineHost.Exceptions);
    }
}
