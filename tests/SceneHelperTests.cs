/*
 * Puts small animation and sprite helpers on bare GameObjects and checks their effect after a few
 * frames. The effects checked are animator states, renderer sorting and colour, object layers,
 * spawned particles and time scale. Playing reads only the base layer's current state name.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class SceneHelperTests : EngineTest
{
    static bool Playing(Animator animator, string state) => animator.GetCurrentAnimatorStateInfo(0).IsName(state);

    [Fact]
    public void Animation_helpers_play_on_enable_with_a_start_offset_once_on_the_players_overlap_and_flinch_while_the_player_is_inside()
    {
        Animator torch = null, door = null, grass = null, plant = null;
        CameraTests.LoadRoom(p =>
        {
            torch = new GameObject("Torch").AddComponent<Animator>();
            // The torch's own animator, found without the inspector.
            torch.gameObject.AddComponent<AnimationEvent>().Set("animationName", "Burn").Set("isOnGameObjEnabled", true);
            door = new GameObject("Door").AddComponent<Animator>();
            // A 20 by 20 zone at (30, 12) that plays Open on the door when the player enters, and
            // only once.
            var zone = CameraTests.Zone<AnimationEvent>(new Vector2(30, 12), new Vector2(20, 20), ("animationName", "Open"), ("animator", door), ("isOnPlayerTriggered", true));
            // A crate standing in the door's zone first doesn't use it up.
            var crate = new GameObject("Crate");
            crate.transform.position = new Vector2(30, 12);
            // A solid box, not a trigger, inside the door's zone.
            Box(crate, new Vector2(4, 4), false);
            plant = new GameObject("Plant").AddComponent<Animator>();
            // The same zone sets the plant's Flinch parameter for as long as the player is inside.
            zone.gameObject.AddComponent<FlinchStopper>().animObj = plant;
        });
        grass = new GameObject("Grass").AddComponent<Animator>();
        grass.gameObject.AddComponent<AnimationStartOffsetController>().Set("animationName", "Sway").Set("startOffsetValue", 0.25f);
        EngineHost.RunFrames(1);

        Assert.True(Playing(torch, "Burn"));
        Assert.True(Playing(grass, "Sway"));
        // Sway starts a quarter of the way through, and the range allows for one frame of advance.
        Assert.InRange(grass.GetCurrentAnimatorStateInfo(0).normalizedTime, 0.25f, 0.27f);
        Assert.False(Playing(door, "Open"));

        // Walking right brings the player into the zone.
        CameraTests.Walk(1, 20);
        Assert.True(Playing(door, "Open"));
        Assert.True(plant.GetBool("Flinch"));
        // Once only: the door stays in the state it was put in while the player stays.
        door.Play("Closed");
        EngineHost.RunFrames(5);
        Assert.True(Playing(door, "Closed"));

        // Walking on takes the player out of the zone, which clears Flinch.
        CameraTests.Walk(1, 40);
        Assert.False(plant.GetBool("Flinch"));
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void Sprite_helpers_set_sorting_layers_and_ghost_tints_and_particles_spawn_on_their_timer_outside_launch_mode()
    {
        GameManager gameManager = Boot.Start();
        var sprite = new GameObject("Foreground Vines");
        sprite.SetActive(false);
        var renderer = sprite.AddComponent<SpriteRenderer>();
        sprite.AddComponent<SetSpriteRendererProperties>().Set("sortingLayer", "Foreground").Set("orderInLayer", 3);
        sprite.AddComponent<ChangeLayerScript>().Set("affectedGameObj", sprite).Set("newLayerName", "Ghost");
        // The sorting layer, order and Ghost layer are applied when the object is activated.
        sprite.SetActive(true);
        Assert.Equal(("Foreground", 3), (renderer.sortingLayerName, renderer.sortingOrder));
        Assert.Equal(LayerMask.NameToLayer("Ghost"), sprite.layer);

        var ghost = Make<GhostActor>("Enemy").Set("ghostColor", Color.cyan);
        var tint = new GameObject("Enemy Parts");
        tint.SetActive(false);
        // ExternalGhostSprite tints the listed renderers with the actor's ghost colour while
        // isGhost is set, and back to white when it is not.
        tint.AddComponent<ExternalGhostSprite>().Set("ghostActor", ghost).Set("affectedSprites", new[] { renderer });
        tint.SetActive(true);

        var spark = new GameObject("Spark");
        var emitter = new GameObject("Emitter");
        emitter.SetActive(false);
        emitter.AddComponent<ConstantParticle>().Set("particlePrefab", spark).Set("particleSpawnLocation", emitter.transform)
            .Set("particleAmount", 3).Set("spawnRate", 0.5f).Set("distance", 1f);
        emitter.SetActive(true);
        int Sparks() => Object.FindObjectsOfType<Transform>().Count(t => t.name == "Spark(Clone)");

        ghost.isGhost = true;
        EngineHost.RunFrames(1);
        Assert.Equal(Color.cyan, renderer.color);
        // The first burst comes on the first frame; 32 frames later a second 0.5 s period has
        // passed, which gives 6.
        Assert.Equal(3, Sparks());
        ghost.isGhost = false;
        EngineHost.RunFrames(32);
        Assert.Equal(Color.white, renderer.color);
        Assert.Equal(6, Sparks());
        // In launch mode no more sparks spawn, so the count stays at 6.
        gameManager.playerIsInLaunchMode = true;
        EngineHost.RunFrames(60);
        Assert.Equal(6, Sparks());

        new GameObject("Timescale").AddComponent<TimescaleScript>();
        Time.timeScale = 0.5f;
        EngineHost.RunFrames(1);
        // TimescaleScript puts the time scale back to 1 within a frame.
        Assert.Equal(1f, Time.timeScale);
        Assert.Empty(EngineHost.Exceptions);
    }
}
