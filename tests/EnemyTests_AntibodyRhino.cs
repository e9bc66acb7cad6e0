/*
 * Tests the antibody and the rhino, each placed at a fixed age in the level the start loads. It
 * covers the old antibody's shield throw, the prime antibody's reflection of an age shot, and the
 * prime rhino's charge and walking speed. Level builds the scene inside its callback and returns
 * the player. Animation events are called by hand at the points where the clips would fire them.
 */
using UnityEngine;
using Xunit;

/// The antibody and the rhino at one age each, in the level the start loads.
public class AntibodyRhinoTests : AgingLevelTest
{
    [Fact]
    public void An_old_antibody_throws_its_shield_at_the_player_in_range_and_the_shield_breaks_on_a_wall()
    {
        Antibody antibody = null;
        Player player = Level(() =>
        {
            antibody = Antibody(new Vector2(100, 8), FiveStageAger.AgeStage.Old);
            // A solid wall spanning x -84 to -76 stands left of the player for the thrown shield
            // to hit.
            Box(Make<Transform>("Wall", new Vector2(-80, 40)).gameObject, new Vector2(8, 80), false, "Solid");
        });
        Assert.Equal(Stage5Enemy.States.Old, antibody.fsm.State);
        EngineHost.RunFrames(60);
        Assert.True(antibody.animator.GetCurrentAnimatorStateInfo(0).IsName("Old"));   // the player is out of range

        Input.SetAxis("Horizontal", 1);
        // Walking right to x 24 brings the player into the throw range that the first 60 frames
        // showed the player was outside.
        RunUntil(() => player.transform.position.x >= 24);
        Input.SetAxis("Horizontal", 0);
        RunUntil(() => antibody.animator.GetCurrentAnimatorStateInfo(0).IsName("OldShieldThrow"), 60);
        Assert.True(antibody.animator.GetCurrentAnimatorStateInfo(0).IsName("OldShieldThrow"));
        // The throw animation's events take the shield out, then let it go.
        antibody.ThrowShieldAnimCall();
        var shield = Object.FindObjectOfType<AntibodyShieldThrow>();
        Assert.Same(antibody.transform, shield.transform.parent);
        antibody.LaunchShieldAnimCall();
        Assert.Null(shield.transform.parent);
        // The negative x speed sends the shield left, toward the player standing between the
        // antibody and the wall.
        Assert.Equal(-120, shield.Speed.x);

        RunUntil(() => !shield.gameObject.activeSelf, 120);
        Assert.InRange(shield.transform.position.x, -69, -66);   // flew past the player to the wall and broke there
        // Unity names an instantiated copy after its source plus "(Clone)", so this is the break
        // effect spawned from an object named Shield Break.
        Assert.Equal("Shield Break(Clone)", Object.FindObjectOfType<Particle>().name);
        Assert.False(player.isDead);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void A_prime_antibodys_shield_sends_the_players_age_shot_back_at_them()
    {
        Antibody antibody = null;
        Player player = Level(() => antibody = Antibody(new Vector2(100, 8), FiveStageAger.AgeStage.Prime));

        AimAt(player, antibody.transform.position);
        Shoot("Age");
        EngineHost.RunFrames(1);
        AgeShot shot = Object.FindObjectOfType<AgeShot>();
        // The wait ends once the shot is flagged reflected and its right vector points left, back
        // at the player.
        RunUntil(() => shot.isReflected && shot.transform.right.x < 0, 60);
        Assert.True(antibody.animator.GetCurrentAnimatorStateInfo(0).IsName("PrimeShieldBash"));
        RunUntil(() => player.isDead, 60);
        Assert.True(player.isDead);
        // The antibody is still Prime after reflecting the shot.
        Assert.Equal(Stage5Enemy.States.Prime, antibody.fsm.State);
        Assert.Empty(EngineHost.Exceptions);
    }

    /// A breakable rock wall as its prefab holds it: a trigger on the destructible layer with its
    /// sprite, and the debris it scatters when broken.
    static Destructibles Rock(Vector2 position)
    {
        var go = new GameObject("Rock Wall");
        go.transform.position = position;
        Box(go, new Vector2(8, 16), true, "Destructible");
        go.AddComponent<SpriteRenderer>();
        var debris = Prefab("Rubble");
        debris.AddComponent<SpriteRenderer>();
        Box(debris, new Vector2(2, 2));
        debris.AddComponent<GravityObjects>().solid_layer = LayerMask.GetMask("Ground");
        // Count, speed and duration each have equal min and max, and there is one launch
        // direction. Each break therefore spawns exactly two pieces flying up and left at 60 for
        // 1.
        return go.AddComponent<Destructibles>().Set("destructibleDebris", new System.Collections.Generic.List<GameObject> { debris })
            .Set("minNumberOfDebrisSpawn", 2).Set("maxNumberOfDebrisSpawn", 2).Set("launchDirections", new[] { new Vector2(-1, 1) })
            .Set("minLaunchSpeed", 60).Set("maxLaunchSpeed", 60).Set("minLaunchDuration", 1).Set("maxLaunchDuration", 1);
    }

    [Fact]
    public void A_prime_rhino_charges_the_player_it_sees_smashing_a_rock_wall_on_the_way()
    {
        RhinoEnemy rhino = null;
        Destructibles rock = null;
        Player player = Level(() =>
        {
            rhino = Rhino(new Vector2(100, 8), FiveStageAger.AgeStage.Prime);
            rock = Rock(new Vector2(60, 8));
        });
        Assert.Equal(RhinoEnemy.States.Prime, rhino.fsm.State);
        // Charging up starts right away with zero speed.
        Assert.True(rhino.isChargingUp);   // the player stands in its sight
        Assert.Equal(0, rhino.Speed.x);

        RunUntil(() => rhino.isCharging, 60);
        EngineHost.RunFrames(1);
        // One frame after the charge begins, the rhino moves left at 150.
        Assert.Equal(-150, rhino.Speed.x);
        RunUntil(() => player.isDead, 60);
        Assert.True(player.isDead);
        // The rock's disabled collider shows that the charge broke it on the way.
        Assert.False(rock.GetComponent<Collider2D>().enabled);
        EngineHost.RunFrames(30);
        var rubble = Object.FindObjectsOfType<GravityObjects>();
        Assert.Equal(2, rubble.Length);
        Assert.All(rubble, r => Assert.True(r.transform.position.x < 55));   // scattered the way it was launched
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void A_prime_rhino_out_of_sight_walks_at_its_speed_easing_down_from_faster_and_snapping_up_from_slower()
    {
        RhinoEnemy rhino = null;
        Level(() => rhino = Rhino(new Vector2(-100, 8), FiveStageAger.AgeStage.Prime));
        rhino.youngSpeed = 5;
        rhino.primeSpeed = 30;
        rhino.Speed.x = -60;
        EngineHost.RunFrames(1);
        // At -60 the rhino walks faster than primeSpeed 30, so it eases down at 400 per second.
        // Over one 1/60 s frame that is about 6.67, which leaves about -53.33.
        Assert.Equal(-60 + 400 / 60f, rhino.Speed.x, 2);
        rhino.Speed.x = -10;
        EngineHost.RunFrames(1);
        // At -10 it walks slower than 30, so it snaps straight to -30 in a single frame.
        Assert.Equal(-30, rhino.Speed.x);
        Assert.Empty(EngineHost.Exceptions);
    }
}
