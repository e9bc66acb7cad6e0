using UnityEngine;
using UnityStandardAssets.ImageEffects;
using Xunit;

/// The player's own jobs, from the level the start loads, with input pressed through Rewired.
public class PlayerTests : EngineTest
{
    static Rewired.Player Input => Rewired.ReInput.players.GetPlayer(0);

    /// The start's level, loaded through GameManager, with the test's own objects built into it.
    static Player Level(System.Action scene = null)
    {
        GameManager gameManager = Boot.Start();
        EngineHost.RunFrames(10);
        gameManager.LoadScene(1);
        EngineHost.RunFrames(60);
        if (scene != null) EngineHost.BuildScene(scene);
        return gameManager.player;
    }

    static void RunUntil(System.Func<bool> done, int maxFrames = 300)
    {
        for (int i = 0; i < maxFrames && !done(); i++) EngineHost.RunFrames(1);
    }

    static T Trigger<T>(string name, Vector2 position, Vector2 size) where T : Component
    {
        T component = Make<T>(name, position);
        Box(component.gameObject, size, true);
        return component;
    }

    [Fact]
    public void The_player_ducks_runs_jumps_falls_into_water_swims_and_jumps_out()
    {
        DynamicWater water = null;
        Player player = Level(() =>
        {
            water = Make<DynamicWater>("Water", new Vector2(110, 12));
            Box(water.gameObject, new Vector2(100, 24), true, "Water");
            water.lineRendMat = new Material((Shader)null);
            water.waterMesh = new GameObject("Water Mesh", typeof(MeshFilter), typeof(MeshRenderer));
            water.waterMesh.SetActive(false);
        });
        float height = player.myCollider.bounds.size.y;

        Input.SetAxis("Vertical", -1);
        EngineHost.RunFrames(2);
        Assert.Equal(Player.States.Ducking, player.fsm.State);
        Assert.Equal(height / 2, player.myCollider.bounds.size.y);
        Input.SetAxis("Vertical", 0);
        EngineHost.RunFrames(2);
        Assert.Equal(Player.States.Normal, player.fsm.State);
        Assert.Equal(height, player.myCollider.bounds.size.y);

        Input.SetAxis("Horizontal", 1);
        RunUntil(() => player.transform.position.x >= 45);
        Assert.True(player.animator.GetCurrentAnimatorStateInfo(0).IsName("Run"));
        Input.Press("Jump");
        EngineHost.RunFrames(10);
        Assert.False(player.onGround);
        Assert.True(player.Speed.y > 0);
        RunUntil(() => player.fsm.State == Player.States.Swimming);
        Input.Release("Jump");
        Input.SetAxis("Horizontal", 0);
        Assert.Contains((float[])water.Get("velArr"), v => v != 0);   // the surface splashed where the player fell in

        Input.SetAxis("Vertical", -1);
        EngineHost.RunFrames(30);
        Assert.True(player.isUnderWater);
        Input.SetAxis("Vertical", 1);
        RunUntil(() => !player.isUnderWater);
        Assert.Equal(Player.States.Swimming, player.fsm.State);

        Input.Press("Jump");
        EngineHost.RunFrames(10);
        Assert.Equal(Player.States.Normal, player.fsm.State);
        Assert.False(player.inWater);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void A_player_killed_by_a_hazard_respawns_at_the_last_checkpoint_and_the_level_resets()
    {
        var boulder = new GameObject("Boulder");
        Player player = Level(() =>
        {
            var checkpoint = Make<Checkpoint>("Checkpoint 1", new Vector2(60, 8));
            Box(Make<CheckpointReviveTrigger>("Revive Trigger", new Vector2(60, 8), checkpoint.transform).gameObject, new Vector2(8, 16), true);
            Trigger<KillBox>("Spikes", new Vector2(100, 4), new Vector2(8, 8));
            boulder.transform.position = new Vector2(150, 8);
            Make<BulletInitializer>("Boulder Reset").Set("gameObjects", new[] { boulder });
        });
        GameManager gameManager = GameManager.instance;
        int deaths = 0, respawns = 0;
        gameManager.OnPlayerDeadEvents.AddListener(() => deaths++);
        gameManager.OnPlayerRespawnEvents.AddListener(() => respawns++);
        EngineHost.RunFrames(2);
        boulder.transform.position = new Vector2(170, 8);

        Input.SetAxis("Horizontal", 1);
        RunUntil(() => player.isDead);
        Input.SetAxis("Horizontal", 0);
        Assert.Equal(Player.States.Respawn, player.fsm.State);
        Assert.Equal(1, deaths);
        Assert.Equal(1, gameManager.areaRecordManager.Get("deathCounter"));
        Assert.Equal(new Vector2(60, 8), gameManager.SpawnPosVec2);

        EngineHost.RunFrames(60);
        Assert.Equal(1, respawns);
        Assert.False(player.isDead);
        Assert.Equal(Player.States.Normal, player.fsm.State);
        Assert.Equal(new Vector2(60, 8), (Vector2)player.transform.position);
        Assert.Equal(new Vector2(150, 8), (Vector2)boulder.transform.position);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void Dying_inside_a_death_zone_leaves_a_ghost_that_dies_once_it_leaves_the_zone()
    {
        Player player = Level(() =>
        {
            Trigger<DeathZone>("Death Zone", new Vector2(60, 20), new Vector2(60, 40));
            Trigger<KillBox>("Spikes", new Vector2(50, 4), new Vector2(8, 8));
        });
        Input.SetAxis("Horizontal", 1);
        RunUntil(() => player.isGhost);
        Assert.False(player.isDead);
        Assert.Equal(Player.States.Normal, player.fsm.State);

        RunUntil(() => player.isDead);
        Input.SetAxis("Horizontal", 0);
        Assert.True(player.transform.position.x > 90);
        EngineHost.RunFrames(60);
        Assert.False(player.isGhost);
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
            Trigger<ShiftAbilityEvent>("Shift Ability", new Vector2(20, 8), new Vector2(4, 16)).Set("playerCanShift", true);
            target = Trigger<ShiftProperties>("Crate", new Vector2(40, 8), new Vector2(16, 16));
            target.mainBody = target.gameObject;
            waterfall = Make<Animator>("Waterfall", new Vector2(100, 8));
            waterfall.gameObject.AddComponent<ShiftController>();
        });
        GameManager gameManager = GameManager.instance;
        var grayscale = gameManager.mainCamera.GetComponent<GrayscaleLayers>();
        player.canShift = false;

        Input.SetAxis("Horizontal", 1);
        RunUntil(() => player.transform.position.x >= 36);
        Input.SetAxis("Horizontal", 0);
        Assert.True(player.canShift);
        Input.Press("Shift");
        EngineHost.RunFrames(2);
        Input.Release("Shift");
        Assert.True(gameManager.isTimeFrozen);
        Assert.True(grayscale.enabled);
        Assert.True(gameManager.grayscaleCamera.activeSelf);
        Assert.Equal(0, waterfall.speed);
        Assert.Equal(Player.States.LaunchMode, player.fsm.State);

        Input.SetAxis("Horizontal", 1);
        Input.Press("Jump");
        EngineHost.RunFrames(1);
        Assert.Equal(Player.States.Dash, player.fsm.State);
        Assert.Equal(Vector2.right, player.DashDir);
        Assert.False(gameManager.isTimeFrozen);

        float x = player.transform.position.x;
        EngineHost.RunFrames(20);
        Assert.Equal(Player.States.Normal, player.fsm.State);
        Assert.True(player.transform.position.x > x + 30);
        Assert.False(grayscale.enabled);
        Assert.False(gameManager.grayscaleCamera.activeSelf);
        Assert.Equal(1, waterfall.speed);
        Assert.Empty(EngineHost.Exceptions);
    }

    /// The companion as her prefab holds her: a Player marked isVi with a sprite, her launch trigger
    /// (prompt and aim arrows) and the collider an age shot sends her through a portal by.
    static Player Vi(Vector2 position)
    {
        var go = new GameObject("Vi") { layer = LayerMask.NameToLayer("Player") };
        go.SetActive(false);
        go.transform.position = position;
        go.AddComponent<BoxCollider2D>().size = new Vector2(8, 16);
        var vi = go.AddComponent<Player>();
        vi.isVi = true;
        vi.animator = Make<SpriteRenderer>("Sprite", position, go.transform).gameObject.AddComponent<Animator>();
        vi.solid_layer = vi.ground_layer = LayerMask.GetMask("Ground", "Solid");
        var launch = Make<BoxCollider2D>("Launch Trigger", position, go.transform);
        launch.size = new Vector2(24, 16);
        launch.gameObject.AddComponent<ViLaunchTrigger>().Set("vi", vi).Set("prompt", Hidden("Prompt", launch.transform))
            .Set("arrowLeft", Hidden("Arrow Left", launch.transform)).Set("arrowRight", Hidden("Arrow Right", launch.transform));
        Box(Make<ViTeleportCollider>("Teleport Collider", position, go.transform).gameObject, new Vector2(8, 16), true, "Interactable").GetComponent<ViTeleportCollider>().vi = vi;
        go.SetActive(true);
        return vi;
    }

    static GameObject Hidden(string name, Transform parent)
    {
        var go = new GameObject(name);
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
            Trigger<ViSpawner>("Vi Spawner", new Vector2(150, 8), new Vector2(4, 16)).Set("vi", vi);
            portal = Make<Portal>("Portal", new Vector2(-60, 40));
            portal.gameObject.AddComponent<Animator>();
            portal.exitPoint = Make<Transform>("Exit", new Vector2(-60, 40), portal.transform);
            portal.portalDirection = Portal.PortalDirection.Up;
            portal.exitForce = 100;
            Trigger<PortalTotem>("Totem", new Vector2(20, 8), new Vector2(4, 16)).Set("portal", portal).gameObject.AddComponent<Animator>();
        });
        Assert.Same(vi, GameManager.instance.vi);

        Input.SetAxis("Horizontal", 1);
        RunUntil(() => player.isSpinningPrompt);
        Input.SetAxis("Horizontal", 0);
        Assert.Same(portal, player.playerAgeShooter.portal);
        Input.Press("Interact");
        EngineHost.RunFrames(1);
        Input.Release("Interact");
        Assert.True(player.isSpinning);
        Assert.False(player.canMove);

        Input.SetAxis("Horizontal", 1);
        EngineHost.RunFrames(1);
        Input.Press("Jump");
        EngineHost.RunFrames(1);
        Input.SetAxis("Horizontal", 0);
        Assert.Equal(Player.States.Dash, vi.fsm.State);
        Assert.True(player.canMove);
        RunUntil(() => !vi.isViLaunched);
        EngineHost.RunFrames(10);
        Assert.Equal(0, vi.Speed.x);
        Assert.InRange(vi.transform.position.x, 140, 152);

        // The camera follows the player; the mouse aims to the right of the player, at Vi.
        Camera.main.transform.position = new Vector3(player.transform.position.x, player.transform.position.y, -10);
        Rewired.ReInput.controllers.Mouse.screenPosition = new Vector2(Screen.width, Screen.height / 2);
        Input.Press("Age");
        EngineHost.RunFrames(5);
        Input.Release("Age");
        RunUntil(() => vi.transform.position.x < 0, 60);
        Assert.Equal(-60, vi.transform.position.x);
        Assert.True(vi.isViLaunched);
        Assert.True(vi.Speed.y > 0);   // launched out of the portal's exit, upward
        Assert.Null(player.playerAgeShooter.portal);
        Assert.Empty(EngineHost.Exceptions);
    }
}
