/*
 * Checks spawners in a level built by Level's callback, where objects are made inactive,
 * configured through Set on their fields, then activated. Pools are read by reference from each
 * spawner's spawnedList, so asserts see the live list the spawner fills and reuses. Both tests end
 * by walking the player left into a KillBox at x -40 and waiting for the respawn, to check what
 * the respawn restores.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// Spawners in the level the start loads: enemy spawners and their plant roots, meteor showers,
/// and objects put back on a respawn.
public class SpawnerTests : LevelTest
{
    [Fact]
    public void An_enemy_spawner_refills_its_pool_until_its_root_loses_ground_and_a_respawn_restarts_it()
    {
        EnemySpawner spawner = null;
        GameObject ground = null;
        Player player = Level(() =>
        {
            var go = Child("Spawner Plant", null, new Vector2(100, 8), false);
            go.AddComponent<Animator>();
            var prefab = Child("Enemy", null, Vector2.zero, false);
            prefab.AddComponent<SpawnProperties>();
            // One enemy at most, spawned on start and refilled after 0.5 s; the killed enemy is
            // expected to be reactivated, so the pool stays at one entry.
            spawner = go.AddComponent<EnemySpawner>().Set("spawnPrefab", prefab).Set("spawnTimer", 0.5f).Set("spawnLimit", 1).Set("spawnOnStart", true);
            ground = Child("Ground Under Root", null, new Vector2(100, 40));
            Box(ground, new Vector2(8, 8), false, "Solid");
            var root = Child("Root", go.transform, new Vector2(0, 40));
            // The root checks the Solid layer; while the ground box under it is active, the
            // spawner keeps spawning.
            root.AddComponent<PlantRoot>().Set("myCollider", Box(root, new Vector2(4, 8), true)).Set("direction", 3)
                .Set("solid_layer", (LayerMask)LayerMask.GetMask("Solid"));
            go.SetActive(true);
            // Another spawner of the same enemy, switched on after the first.
            var other = Child("Other Spawner", null, new Vector2(300, 8), false);
            other.AddComponent<Animator>();
            // Shares the prefab, so the test can check that the first spawner's enemy stays tagged
            // with its own spawner.
            other.AddComponent<EnemySpawner>().Set("spawnPrefab", prefab).Set("spawnTimer", 0.5f).Set("spawnLimit", 1);
            other.SetActive(true);
            Box(Make<KillBox>("Spikes", new Vector2(-40, 4)).gameObject, new Vector2(8, 8), true);
        });
        var pool = (List<GameObject>)spawner.Get("spawnedList");
        EngineHost.RunFrames(2);
        Assert.Single(pool);
        GameObject enemy = pool[0];
        Assert.True(enemy.activeSelf);
        Assert.Same(spawner, enemy.GetComponent<SpawnProperties>().spawner);
        Assert.Equal(new Vector2(100, 8), (Vector2)enemy.transform.position);

        // Moved away before being disabled, so its return to (100, 8) shows the spawner put it
        // back.
        enemy.transform.position = new Vector2(60, 8);
        enemy.SetActive(false);   // killed
        EngineHost.RunFrames(10);
        Assert.True(spawner.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Respawn"));
        EngineHost.RunFrames(30);
        Assert.Single(pool);
        Assert.True(enemy.activeSelf);   // the same enemy, back at the spawner
        Assert.Equal(new Vector2(100, 8), (Vector2)enemy.transform.position);

        enemy.SetActive(false);
        // With the ground gone, the spawner is expected to stop and leave its pooled enemy
        // inactive.
        ground.SetActive(false);   // the root's ground is gone
        EngineHost.RunFrames(60);
        Assert.False(spawner.isSpawning);
        Assert.False(enemy.activeSelf);

        // The player walks into the spikes; the respawn is expected to restart the spawner at
        // once.
        Input.SetAxis("Horizontal", -1);
        RunUntil(() => player.isDead);
        Input.SetAxis("Horizontal", 0);
        RunUntil(() => !player.isDead);
        EngineHost.RunFrames(2);
        Assert.True(enemy.activeSelf);   // a respawn spawns at once
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void A_meteor_shower_drops_pooled_meteors_straight_down_and_a_respawn_puts_a_bullet_back_on_its_path()
    {
        AnimSpawnScript shower = null;
        MoveFromToScript bullet = null;
        Player player = Level(() =>
        {
            // Placed 10 to the right of the shower at (50, 150); with a start X of ±20, the first
            // meteor's x is expected in 40 to 81.
            var go = Child("Meteor Spawner", Child("Meteor Shower", null, new Vector2(50, 150)).transform, new Vector2(10, 0), false);
            go.AddComponent<Animator>();
            var meteor = Child("Meteor", null, Vector2.zero, false);
            meteor.AddComponent<MoveFromToScript>().Set("isDisabledOnEndPos", true);
            shower = go.AddComponent<AnimSpawnScript>().Set("spawnPrefabs", new[] { meteor });
            // Min and max speed are both 100 and both end Y values are -150, so each meteor falls
            // at a fixed speed and only its x varies.
            go.AddComponent<MeteorManager>().Set("minSpeed", 100f).Set("maxSpeed", 100f).Set("spawnRandomX", true).Set("minStartPosX", -20f)
                .Set("maxStartPosX", 20f).Set("endRandomY", true).Set("minEndPosY", -150f).Set("maxEndPosY", -150f);
            go.SetActive(true);

            // Time based over 2 s from x 100 to -100, so it moves about 100 units a second.
            bullet = Child("Bullet", null, new Vector2(100, 60), false).AddComponent<MoveFromToScript>().Set("isTimeBased", true).Set("timeToReachEnd", 2f);
            bullet.startPos = new Vector2(100, 60);
            bullet.endPos = new Vector2(-100, 60);
            bullet.gameObject.SetActive(true);
            Make<BulletInitializer>("Bullet Reset").Set("gameObjects", new[] { bullet.gameObject });
            Box(Make<KillBox>("Spikes", new Vector2(-40, 4)).gameObject, new Vector2(8, 8), true);
        });
        var pool = (List<GameObject>)shower.Get("spawnedList");

        shower.SendMessage("SpawnEntityAnimCall");   // the shower's animation drops one
        // At 60 frames a second, 20 frames at speed 100 bring the first meteor about 33 down from
        // y 150, about 117, hence the 110 to 120 range.
        EngineHost.RunFrames(20);
        shower.SendMessage("SpawnEntityAnimCall");
        Assert.Equal(2, pool.Count);
        Vector2 first = pool[0].transform.position;
        Assert.InRange(first.x, 40, 81);
        Assert.InRange(first.y, 110, 120);
        Assert.True(pool[1].activeSelf && pool[1].transform.position.y > 145);

        // A fall of 150 ends near y 0, where isDisabledOnEndPos turns the meteor off.
        RunUntil(() => !pool[0].activeSelf, 120);
        Assert.Equal(first.x, pool[0].transform.position.x);   // straight down
        Assert.InRange(pool[0].transform.position.y, 0, 1);
        // The third drop reuses the inactive first meteor instead of adding to the pool.
        shower.SendMessage("SpawnEntityAnimCall");
        Assert.Equal(2, pool.Count);   // the landed meteor falls again
        Assert.True(pool[0].activeSelf);

        Input.SetAxis("Horizontal", -1);
        RunUntil(() => player.isDead);
        Input.SetAxis("Horizontal", 0);
        // By the time of the death, the bullet has passed x 60.
        Assert.True(bullet.transform.position.x < 60);
        RunUntil(() => !player.isDead);
        EngineHost.RunFrames(2);
        // Two frames after the respawn put it back at its start, it has moved about 3 units, hence
        // 95 to 100.
        Assert.InRange(bullet.transform.position.x, 95, 100);   // back at the start of its path
        Assert.Empty(EngineHost.Exceptions);
    }
}
