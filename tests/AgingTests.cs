/*
 * Tests aging in a level that the start loads. Each test builds its objects inside the Level
 * callback and keeps them in locals. It then drives the player with pressed inputs, axes and frame
 * steps, and checks age stages, shots, positions and sprites. Plant and Creature wire the same
 * ager into ShiftProperties, so a shot that hits the body reaches that ager. Every test ends by
 * checking that the engine host logged no exceptions.
 */
using UnityEngine;
using Xunit;

/// The player's age shots, the age cursor and what they age, in the level the start loads.
public class AgingTests : AgingLevelTest
{
    /// A ripening plant as its prefab holds it: an interactable trigger with its sprite, a two-stage
    /// ager and the shift properties that hand it to a shot.
    internal static TwoStageAger Plant(Vector2 position, TwoStageAger.AgeStage stage)
    {
        var go = new GameObject("Plant") { tag = "Interactable" };
        go.transform.position = position;
        Box(go, new Vector2(8, 16), true, "Interactable");
        var ager = Ager(go, stage);
        // ShiftProperties holds both the ager and the body object, and PlantFood gets the same
        // ager instance. A hit through any of these components therefore changes one shared stage.
        var properties = go.AddComponent<ShiftProperties>();
        properties.twoStageAger = ager;
        properties.mainBody = go;
        go.AddComponent<PlantFood>().twoStageAger = ager;
        // Callers get the ager, not the GameObject; the tests reach the body through the ager's
        // transform and parentGameObject.
        return ager;
    }

    /// A five-stage creature: a body on the enemy layer with its sprite, ager and shift properties.
    static FiveStageAger Creature(Vector2 position, FiveStageAger.AgeStage stage)
    {
        var go = new GameObject("Creature") { tag = "Enemy" };
        go.transform.position = position;
        Box(go, new Vector2(16, 16), true, "Enemy");
        // The sprite sits on its own child with a renderer and an Animator. StageAger receives
        // both the body and this child.
        var sprite = Child("Sprite", go.transform, Vector2.zero);
        sprite.AddComponent<SpriteRenderer>();
        sprite.AddComponent<Animator>();
        var ager = StageAger(go, sprite, stage);
        var properties = go.AddComponent<ShiftProperties>();
        // Only fiveStageAger is filled in, and twoStageAger stays unset, unlike the plant.
        properties.fiveStageAger = ager;
        properties.mainBody = go;
        return ager;
    }

    [Fact]
    public void An_age_shot_ripens_a_plant_and_a_de_age_shot_makes_a_creature_younger()
    {
        // These stay null until the build callback runs, and they are read only after Level
        // returns.
        TwoStageAger plant = null;
        FiveStageAger creature = null;
        Player player = Level(() =>
        {
            plant = Plant(new Vector2(60, 8), TwoStageAger.AgeStage.Youngest);
            creature = Creature(new Vector2(-60, 8), FiveStageAger.AgeStage.Prime);
        });

        // A draw let go while webbed fires nothing once the web is gone.
        AimAt(player, plant.transform.position);
        Input.Press("Age");
        EngineHost.RunFrames(5);
        // The draw has been held for five frames before the web lands. The release comes one frame
        // into the web, and the 70 frames afterwards must outlast it, as the isWebbed check
        // requires.
        player.Webbed();
        player.ResetWebbedHangTime();
        EngineHost.RunFrames(1);
        Input.Release("Age");
        EngineHost.RunFrames(70);
        Assert.False(player.isWebbed);
        Assert.Null(Object.FindObjectOfType<AgeShot>());
        Assert.Equal(TwoStageAger.AgeStage.Youngest, plant.ageStage);

        // The aim set before the webbed attempt still points at the plant, so this shot needs no
        // new AimAt.
        Shoot("Age");
        RunUntil(() => plant.ageStage == TwoStageAger.AgeStage.Oldest, 60);
        Assert.Equal(TwoStageAger.AgeStage.Oldest, plant.ageStage);
        Assert.Null(Object.FindObjectOfType<AgeShot>());   // the shot was spent on the plant

        EngineHost.RunFrames(30);
        // The creature is at x -60, opposite the plant at x 60. Turning to aim at it is therefore
        // expected to leave the player facing left, as asserted below.
        AimAt(player, creature.transform.position);
        Shoot("DeAge");
        // The wait is for any change from Prime, and the check is for Young. Together they show
        // that a de-age shot moves one stage down rather than skipping stages.
        RunUntil(() => creature.ageStage != FiveStageAger.AgeStage.Prime, 60);
        Assert.Equal(FiveStageAger.AgeStage.Young, creature.ageStage);
        Assert.Equal(Facings.Left, player.Facing);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void With_a_controller_the_bow_snaps_onto_a_plants_aim_point_a_little_off_the_stick()
    {
        TwoStageAger plant = null;
        Player player = Level(() =>
        {
            plant = Plant(new Vector2(100, 8), TwoStageAger.AgeStage.Youngest);
            // The handler gets the plant's ager through its twoStageAger field, which gives the
            // plant an aim point for the controller to snap to.
            plant.parentGameObject.AddComponent<CenterPointHandler>().Set("twoStageAger", plant);
        });
        // Marking the joystick as the last active controller is expected to set isUsingController
        // after one frame, as the next assert confirms.
        Rewired.ReInput.controllers.lastActiveControllerType = Rewired.ControllerType.Joystick;
        EngineHost.RunFrames(1);
        Assert.True(GameManager.instance.isUsingController);

        // The stick points 10 degrees up; the bow turns in 15 degree steps, which alone would fly over the plant.
        Input.SetAxis("Aim X", Mathf.Cos(10 * Mathf.Deg2Rad));
        Input.SetAxis("Aim Y", Mathf.Sin(10 * Mathf.Deg2Rad));
        // Holding the Age axis at 1 for five frames and dropping it to 0 is the controller's
        // version of the Press and Release used elsewhere.
        Input.SetAxis("Age", 1);
        EngineHost.RunFrames(5);
        Input.SetAxis("Age", 0);
        RunUntil(() => plant.ageStage == TwoStageAger.AgeStage.Oldest, 60);
        Assert.Equal(TwoStageAger.AgeStage.Oldest, plant.ageStage);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void A_shot_fired_with_a_totems_portal_sends_a_sleeping_rhino_out_of_the_portals_exit()
    {
        RhinoEnemy rhino = null;
        Player player = Level(() =>
        {
            rhino = Rhino(new Vector2(100, 8), FiveStageAger.AgeStage.Old);
            var portal = Make<Portal>("Portal", new Vector2(-60, 60));
            portal.gameObject.AddComponent<Animator>();
            portal.exitPoint = Make<Transform>("Exit", new Vector2(-60, 60), portal.transform);
            portal.portalDirection = Portal.PortalDirection.Right;
            portal.exitForce = 100;
            var totem = Make<PortalTotem>("Totem");
            Box(totem.gameObject, new Vector2(4, 16), true);
            totem.Set("portal", portal).gameObject.AddComponent<Animator>();
        });
        // The test never assigns the portal to the shooter. It is expected to come from the totem
        // during the level's load.
        Assert.NotNull(player.playerAgeShooter.portal);

        AimAt(player, rhino.transform.position);
        Shoot("Age");
        // The rhino starts at x 100. A negative x means it has left through the exit at x -60
        // rather than moving there by itself.
        RunUntil(() => rhino.transform.position.x < 0, 60);
        // -60 is the exit point, and the 2-unit margin allows for the movement since it came out.
        Assert.InRange(rhino.transform.position.x, -60, -58);   // out of the exit, and moving on
        Assert.Equal(60, rhino.transform.position.y);
        // 100 matches portal.exitForce, and Right matches portal.portalDirection.
        Assert.Equal(100, rhino.Speed.x);
        Assert.Equal(Facings.Right, rhino.Facing);
        RunUntil(() => rhino.onGround, 120);
        Assert.True(rhino.transform.position.x > -40);   // launched to the right until it landed
        // The rhino is still at its starting stage Old, so the shot moved it without aging it.
        Assert.Equal(FiveStageAger.AgeStage.Old, rhino.ageStage);
        Assert.Empty(EngineHost.Exceptions);
    }

    /// <summary>
    /// The names end in 0, 1 and 2 so the cursor test can tell from the sprite's name which frame
    /// the cursor shows.
    /// </summary>
    static Sprite[] Sprites(string name) => new[] { new Sprite { name = name + " 0" }, new Sprite { name = name + " 1" }, new Sprite { name = name + " 2" } };

    [Fact]
    public void The_age_cursor_held_over_a_plants_age_area_ripens_it()
    {
        TwoStageAger plant = null;
        AgeCursor cursor = null;
        Player player = Level(() =>
        {
            new GameObject("Audio Manager").AddComponent<AudioManager>().fmodSounds = new[] { new FMODSound { name = "CursorClick", eventPath = "event:/UI/CursorClick" } };
            // Set returns the ager, so the plant is created and its ageMeter_increment_value is
            // changed in one chain.
            plant = Plant(new Vector2(60, 8), TwoStageAger.AgeStage.Youngest).Set("ageMeter_increment_value", 2f);
            // The age area is a child of the plant's parent object. AgeMeter points at the ager's
            // GameObject, and shiftProperties points at the component Plant put on that parent.
            var area = Child("Age Area", plant.parentGameObject.transform, Vector2.zero);
            area.tag = "AgeAoe";
            Box(area, new Vector2(24, 24), true);
            var aoe = area.AddComponent<AgeAoe>();
            aoe.AgeMeter = plant.gameObject;
            aoe.shiftProperties = plant.parentGameObject.GetComponent<ShiftProperties>();
            cursor = Make<AgeCursor>("Age Cursor");
            cursor.tag = "Cursor";
            Box(cursor.gameObject, new Vector2(2, 2), true);
            cursor.gameObject.AddComponent<SpriteRenderer>();
            cursor.gameObject.AddComponent<Animator>();
            // cursorSpriteOpen and cursorSpriteClose each get three named frames, and
            // lockedOnMaxDistance is set to 12.
            cursor.Set("cursorSpriteOpen", Sprites("Open")).Set("cursorSpriteClose", Sprites("Closed")).Set("lockedOnMaxDistance", 12f);
        });
        player.canShoot = false;   // the cursor ages here, not the bow

        // The point (60, 10) is 2 units above the plant at (60, 8). That puts it inside the
        // 24-unit age area and within the 12-unit lock distance, so the plant is expected to be
        // ready and the cursor to show "Open 1".
        AimAt(player, new Vector2(60, 10));
        EngineHost.RunFrames(3);
        Assert.True(plant.readyToAge);
        Assert.Equal("Open 1", cursor.GetComponent<SpriteRenderer>().sprite.name);

        Input.Press("Age");
        RunUntil(() => plant.ageStage == TwoStageAger.AgeStage.Oldest, 120);
        Assert.Equal(TwoStageAger.AgeStage.Oldest, plant.ageStage);
        Input.Release("Age");
        EngineHost.RunFrames(1);
        // After the release, tickUp is expected to be false, so aging does not keep ticking once
        // Age is let go.
        Assert.False(plant.tickUp);

        // The point (120, 10) is 60 units from the plant, outside the area and the lock distance.
        // Readiness clears and the cursor falls back to "Open 0".
        AimAt(player, new Vector2(120, 10));
        EngineHost.RunFrames(3);
        Assert.False(plant.readyToAge);
        Assert.Equal("Open 0", cursor.GetComponent<SpriteRenderer>().sprite.name);
        Assert.Empty(EngineHost.Exceptions);
    }
}
