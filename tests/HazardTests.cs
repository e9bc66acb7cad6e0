/*
 * Builds lasers, an EMP plant with its bombs, and a pool of water in the started level, wiring
 * prefab fields by name before activating them. The laser test follows beam ends through BeamEnd,
 * which takes the line's far point through the laser's transform and rounds it. The EMP test reads
 * the plant's bomb pool and each bomb's blast, and the water test reads the spring heights array.
 * All three tests finish by asserting the engine logged no exceptions.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// Hazards in the level the start loads: lasers and what they cut, EMP plants and their bombs, water.
public class HazardTests : LevelTest
{
    /// A laser as its prefab holds it: the beam's line, the animator, the hit particle, and a small
    /// box an EMP blast can touch, off the layers the beam stops on.
    static Laser LaserAt(string name, Vector2 position, float angle, float scaleX)
    {
        // Built inactive so the laser starts up with every field set. The angle sets the beam
        // direction, and an x scale of -1 mirrors it, so a laser at angle 0 with -1 fires toward
        // negative x.
        var go = new GameObject(name);
        go.SetActive(false);
        go.transform.position = position;
        go.transform.rotation = Quaternion.Euler(0, 0, angle);
        go.transform.localScale = new Vector3(scaleX, 1, 1);
        go.AddComponent<BoxCollider2D>().size = new Vector2(8, 8);
        go.AddComponent<LineRenderer>();
        // The hit particle is a separate root object placed at the laser.
        var particle = Child("Laser Particle", null, position);
        particle.AddComponent<Animator>();
        var laser = go.AddComponent<Laser>().Set("animator", go.AddComponent<Animator>()).Set("laserParticle", particle)
            .Set("isOriginalLaser", true).Set("empDisableCD", 1f)
            .Set("laser_layer", (LayerMask)LayerMask.GetMask("Ground", "Solid", "Player", "Enemy", "Destructible"));
        go.SetActive(true);
        return laser;
    }

    static Vector2 BeamEnd(Laser laser)
    {
        LineRenderer line = laser.GetComponent<LineRenderer>();
        // Point 1 is the beam's far end; rounding to whole units lets exact Vector2 equality hold
        // despite float error.
        Vector2 end = line.transform.TransformPoint(line.GetPosition(1));
        return new Vector2(Mathf.Round(end.x), Mathf.Round(end.y));
    }

    [Fact]
    public void A_laser_cuts_a_platform_kills_the_player_stops_on_a_reflector_and_shuts_off_after_an_EMP()
    {
        Laser reflected = null, laser = null;
        Antibody antibody = null;
        LaserDestructiblePlatform platform = null;
        Player player = Level(() =>
        {
            reflected = LaserAt("Laser Left", new Vector2(190, 8), 0, -1);
            antibody = PlayerTests.PrimeAntibody(new Vector2(150, 8));
            // The reflector sits 10 right of the antibody at x 160; its 4-unit width puts its
            // right face at 162, where the left-firing beam ends.
            var reflector = Child("Reflector", antibody.transform, new Vector2(10, 0));
            Box(reflector, new Vector2(4, 16), false, "Enemy");
            reflector.AddComponent<Reflector>().Set("antibody", antibody);

            // Enemies leave on a respawn; then this wall stops the left beam.
            Box(Child("Wall", null, new Vector2(100, 10)), new Vector2(8, 20), false, "Solid");
            // The down laser at (60, 100) is turned -90 to fire down; the 8-high platform centred
            // at y 40 has its top at 44.
            laser = LaserAt("Laser Down", new Vector2(60, 100), -90, 1);
            var debris = Child("Debris", null, Vector2.zero, false);
            // The debris template stays inactive; two copies launch straight up at 60 for 1 s.
            debris.AddComponent<BoxCollider2D>().size = new Vector2(2, 2);
            debris.AddComponent<GravityObjects>().solid_layer = LayerMask.GetMask("Ground");
            var go = Child("Laser Platform", null, new Vector2(60, 40), false);
            Box(go, new Vector2(32, 8), false, "Destructible");
            go.AddComponent<Animator>();
            platform = go.AddComponent<LaserDestructiblePlatform>().Set("explosionPrefab", Child("Explosion", null, Vector2.zero, false))
                .Set("destructibleDebris", new List<GameObject> { debris }).Set("launchDirections", new[] { Vector2.up })
                .Set("minNumberOfDebrisSpawn", 2).Set("maxNumberOfDebrisSpawn", 2).Set("minLaunchSpeed", 60).Set("maxLaunchSpeed", 60)
                .Set("minLaunchDuration", 1).Set("maxLaunchDuration", 1).Set("timeUntilDestroyed", 0.5f);
            go.SetActive(true);
        });
        int deaths = 0;
        // Counts death events, to show the beam kills the player once.
        GameManager.instance.OnPlayerDeadEvents.AddListener(() => deaths++);

        EngineHost.RunFrames(5);
        Assert.Equal(new Vector2(162, 8), BeamEnd(reflected));   // on the reflector's face
        Assert.Equal(new Vector2(60, 44), BeamEnd(laser));   // on the platform
        Assert.True(platform.isHitByLaser);
        EngineHost.RunFrames(30);
        // After 30 frames the hit platform's collider is off, letting the beam through.
        Assert.False(platform.GetComponent<Collider2D>().enabled);
        EngineHost.RunFrames(40);
        Assert.Equal(new Vector2(60, 0), BeamEnd(laser));   // grown down to the floor
        Assert.False(antibody.isDead);

        // The 24 by 24 blast at (60, 96) spans y 84 to 108, covering the down laser's 8 by 8 box
        // at y 96 to 104.
        var blast = Child("EMP Blast", null, new Vector2(60, 96));
        Box(blast, new Vector2(24, 24), true);
        blast.AddComponent<EMPBlast>();
        EngineHost.RunFrames(2);
        Assert.False(laser.GetComponent<LineRenderer>().enabled);
        // 70 frames cover the 1 s empDisableCD with margin; after that the beam is back and still
        // reaches the floor.
        EngineHost.RunFrames(70);
        Assert.True(laser.GetComponent<LineRenderer>().enabled);
        Assert.Equal(new Vector2(60, 0), BeamEnd(laser));

        // Walking right carries the player into the down beam at x 60, so he dies between 50 and
        // 70.
        Input.SetAxis("Horizontal", 1);
        RunUntil(() => player.isDead);
        Input.SetAxis("Horizontal", 0);
        Assert.InRange(player.transform.position.x, 50, 70);
        Assert.Equal(1, deaths);
        RunUntil(() => !player.isDead);
        EngineHost.RunFrames(2);
        Assert.True(platform.GetComponent<Collider2D>().enabled);   // the respawn put the platform back
        Assert.Equal(new Vector2(60, 44), BeamEnd(laser));
        Assert.Empty(EngineHost.Exceptions);
    }

    /// The EMP bomb prefab: a small body with its own two-stage ager (young bombs run a fuse) and
    /// the blast it swaps itself for, a trigger that switches lasers off.
    static GameObject BombPrefab()
    {
        // Built inactive on the Interactable layer, so only copies made from it ever run.
        var go = new GameObject("EMP Bomb") { layer = LayerMask.NameToLayer("Interactable") };
        go.SetActive(false);
        go.AddComponent<BoxCollider2D>().size = new Vector2(6, 6);
        var bomb = go.AddComponent<EMPBomb>();
        // A Youngest two-stage ager runs the 0.5 s bombDuration fuse.
        bomb.twoStageAger = Ager(go, TwoStageAger.AgeStage.Youngest);
        bomb.solid_layer = LayerMask.GetMask("Ground", "Solid");
        bomb.oneway_layer = LayerMask.GetMask("OneWay");
        // The blast template is an inactive root object, a 24 by 24 trigger.
        var blast = Child("EMP Blast", null, Vector2.zero, false);
        Box(blast, new Vector2(24, 24), true);
        blast.AddComponent<EMPBlast>();
        bomb.Set("empBlastPrefab", blast).Set("bombDuration", 0.5f);
        return go;
    }

    [Fact]
    public void An_EMP_plant_drops_bombs_from_a_growing_pool_that_blast_on_their_fuse_or_on_landing()
    {
        EMPPlant plant = null;
        Player player = Level(() =>
        {
            // The plant stands at (60, 150) with its spawn point 8 below, so bombs appear at (60,
            // 142).
            var go = Child("EMP Plant", null, new Vector2(60, 150));
            go.SetActive(false);
            plant = go.AddComponent<EMPPlant>();
            plant.twoStageAger = Ager(go, TwoStageAger.AgeStage.Youngest);
            plant.Set("empBombPrefab", BombPrefab()).Set("empBombSpawnPos", Child("Spawn Pos", go.transform, new Vector2(0, -8)).transform);
            go.SetActive(true);
        });
        // The pool list is held by reference, so later drops show in the same list.
        var pool = (List<GameObject>)plant.Get("empBombPool");
        EMPBomb Bomb(int i) => pool[i].GetComponent<EMPBomb>();
        GameObject Blast(int i) => (GameObject)Bomb(i).Get("empBlast");

        plant.SendMessage("SpawnBombAnim");   // the plant's drop animation
        // Ten frames let the first bomb fall; it is still active when the second drop comes, so
        // the pool grows to two.
        EngineHost.RunFrames(10);
        plant.SendMessage("SpawnBombAnim");
        Assert.Equal(2, pool.Count);
        Assert.True(pool[0].activeSelf && pool[1].activeSelf);
        Assert.True(pool[0].transform.position.y < 142);   // falling

        // The 0.5 s fuse is about 30 frames; the bomb switches off as its blast appears.
        RunUntil(() => !pool[0].activeSelf, 60);
        Assert.True(Blast(0).activeSelf);
        Assert.InRange(Blast(0).transform.position.y, 40, 130);   // the fuse ran out in the air

        // Bomb 0 is inactive again, so this drop puts it back at the spawn point at y 142.
        plant.SendMessage("SpawnBombAnim");
        Assert.Equal(2, pool.Count);   // the spent bomb is dropped again
        Assert.True(pool[0].activeSelf);
        Assert.Equal(new Vector2(60, 142), (Vector2)pool[0].transform.position);
        Bomb(0).twoStageAger.AddToSlider(1, true);   // aged, its fuse stops
        // A 6-high bomb resting on the floor at y 0 centres at y 3, where its blast appears.
        RunUntil(() => !pool[0].activeSelf, 120);
        Assert.Equal(new Vector2(60, 3), (Vector2)Blast(0).transform.position);   // set off on landing
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void A_block_falling_into_water_splashes_the_springs_under_it_the_wave_spreads_and_settles()
    {
        DynamicWater water = null;
        PushBlock block = null;
        Level(() =>
        {
            // A 100 by 24 trigger centred at (100, 12) spans x 50 to 150 and y 0 to 24, so the
            // springs rest at a height of 24.
            water = Make<DynamicWater>("Water", new Vector2(100, 12));
            Box(water.gameObject, new Vector2(100, 24), true, "Water");
            // The line material has a null shader, and the mesh holder stays inactive.
            water.lineRendMat = new Material((Shader)null);
            water.waterMesh = new GameObject("Water Mesh", typeof(MeshFilter), typeof(MeshRenderer));
            water.waterMesh.SetActive(false);
            // The block starts above the water's middle; its solid_layer is only Ground, so the
            // Water trigger doesn't stop it.
            block = Make<PushBlock>("Block", new Vector2(100, 60));
            Box(block.gameObject, new Vector2(8, 8), false, "Solid");
            block.solid_layer = LayerMask.GetMask("Ground");
        });
        EngineHost.RunFrames(1);
        // The heights array is read by reference and updates in place each frame.
        var height = (float[])water.Get("yPosArr");
        var line = water.GetComponent<LineRenderer>();
        Assert.Equal(15, water.GetComponentsInChildren<WaterDetector>().Length);   // one trigger an edge
        // 16 springs give the 15 edges counted above.
        Assert.Equal(16, height.Length);

        // The block's bottom, 4 below its centre, passes the surface at 24 once the centre drops
        // below 28.
        RunUntil(() => block.transform.position.y < 28);
        EngineHost.RunFrames(5);
        Assert.True(height[8] < 23.5f);   // pushed down where the block fell in
        Assert.True(line.GetPosition(8).y < 23.5f);
        // Twenty frames later the disturbance has reached spring 14, next to the far end.
        EngineHost.RunFrames(20);
        Assert.True(System.Math.Abs(height[14] - 24) > 0.01f);   // the wave reached the far springs

        // 600 frames, ten seconds at 60 a second, let every spring settle within 0.1 of the rest
        // height of 24.
        EngineHost.RunFrames(600);
        Assert.All(height, y => Assert.InRange(y, 23.9f, 24.1f));
        Assert.Equal(4, block.transform.position.y);   // resting on the floor under the water
        Assert.Empty(EngineHost.Exceptions);
    }
}
