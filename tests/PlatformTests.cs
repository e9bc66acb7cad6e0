/*
 * Tests platforms in the level the start loads: crumbling tiles that crack, break and reset as a
 * group; an elevator that lifts the player to a moving plant platform whose direction follows the
 * plant's age; and a young rhino that eats a ripe bush, making it young and lowering its vine
 * platform. Builders assemble each object as its prefab holds it, inactive until every field is
 * set. Clips plays the tile animator's states and sends its clip events after each frame. Asserted
 * positions are exact world units, so the sizes and offsets in the builders determine the expected
 * numbers.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// Platforms from the level the start loads: crumbling floors, elevators and plant platforms.
public class PlatformTests : LevelTest
{
    /// A crumbling tile as its prefab holds it: sprite, animator and a solid box that the player
    /// touches and that finds its neighbours on the same layer.
    static CrumblingFloor Tile(string name, Vector2 position)
    {
        // Left inactive; the caller activates it once it is parented under the manager, so the
        // tile starts up already in place.
        var go = new GameObject(name) { layer = LayerMask.NameToLayer("Solid") };
        go.SetActive(false);
        go.transform.position = position;
        go.AddComponent<BoxCollider2D>().size = new Vector2(16, 16);
        go.AddComponent<SpriteRenderer>();
        go.AddComponent<Animator>();
        // 16-unit tiles at y 8 and y 24 stack into one column from y 0 to 32, spanning x 32 to 48.
        return go.AddComponent<CrumblingFloor>().Set("interact_layers", (LayerMask)LayerMask.GetMask("Player"))
            .Set("crumble_layer", (LayerMask)LayerMask.GetMask("Solid"));
    }

    /// The tile's animator controller as its clips run it: Cracking calls CrumbleAnim and rests in
    /// Cracked; IsBreaking leads to Breaking, which calls BreakAnim and DisableCollider.
    static void Clips(CrumblingFloor[] tiles)
    {
        foreach (CrumblingFloor tile in tiles)
        {
            Animator anim = tile.GetComponent<Animator>();
            if (anim.GetCurrentAnimatorStateInfo(0).IsName("Cracking"))
            {
                anim.Play("Cracked");
                tile.SendMessage("CrumbleAnim");
            }
            else if (anim.GetBool("IsBreaking") && !anim.GetCurrentAnimatorStateInfo(0).IsName("Breaking"))
            {
                // Runs once per break, because tiles already in Breaking are skipped.
                anim.Play("Breaking");
                tile.SendMessage("BreakAnim");
                tile.SendMessage("DisableCollider");
            }
        }
    }

    [Fact]
    public void Crumbling_floors_crack_when_touched_break_on_the_next_touch_and_reset_together()
    {
        CrumblingFloor[] tiles = null;
        Player player = Level(() =>
        {
            // The tiles update before their manager, as the manager's list must lag the tiles by a frame.
            tiles = new[] { Tile("Tile Low", new Vector2(40, 8)), Tile("Tile High", new Vector2(40, 24)) };
            var manager = new GameObject("Crumbling Floors").AddComponent<CrumblingFloorManager>();
            foreach (CrumblingFloor tile in tiles) { tile.transform.SetParent(manager.transform); tile.gameObject.SetActive(true); }
        });
        // True only when every tile's base layer is in the named state.
        System.Func<string, bool> all = state => tiles.All(t => t.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName(state));
        // Advances one frame at a time so Clips runs after every frame, as the clip events would.
        void Run(int frames) { for (int i = 0; i < frames; i++) { EngineHost.RunFrames(1); Clips(tiles); } }

        // Touching only the low tile cracks both, since each tile finds its neighbours on the
        // Solid layer.
        Input.SetAxis("Horizontal", 1);
        Run(40);
        Assert.Equal(28, player.transform.position.x);   // against the low tile
        Assert.True(all("Cracked"));
        // Stepping back and idling through the grace time with no contact leaves the tiles
        // cracked, not broken.
        Input.SetAxis("Horizontal", -1);
        Run(10);
        Input.SetAxis("Horizontal", 0);
        Run(60);   // the crack's grace time
        Assert.True(all("Cracked"));

        // A second touch on the cracked tiles breaks both and turns their colliders off, so the
        // player gets past x 48, the tiles' right edge.
        Input.SetAxis("Horizontal", 1);
        Run(60);
        Assert.True(all("Breaking"));
        Assert.True(tiles.All(t => !t.GetComponent<Collider2D>().enabled));
        Assert.True(player.transform.position.x > 48);   // through where the tiles stood
        Input.SetAxis("Horizontal", 0);

        // Left alone, both tiles return to Idle and their colliders come back on together.
        Run(300);
        Assert.True(all("Idle"));
        Assert.True(tiles.All(t => t.GetComponent<Collider2D>().enabled));
        Assert.Empty(EngineHost.Exceptions);
    }

    /// <summary>
    /// A plain box collider on a named layer, used for the elevator, the plant platform, their
    /// stops and the firefly.
    /// </summary>
    static BoxCollider2D Block(string name, Vector2 position, Vector2 size, string layer)
    {
        var go = new GameObject(name) { layer = LayerMask.NameToLayer(layer) };
        go.transform.position = position;
        var box = go.AddComponent<BoxCollider2D>();
        box.size = size;
        return box;
    }

    [Fact]
    public void An_elevator_lifts_the_player_to_a_plant_platform_that_carries_her_the_way_its_age_sets()
    {
        ElevatorPlatform elevator = null;
        GameObject prompt = null;
        MovingPlantPlat plat = null;
        TwoStageAger ager = null;
        Actor firefly = null;
        Player player = Level(() =>
        {
            // The 32 by 8 elevator centred at y -4 has its top at 0; the 4 by 4 stop centred at
            // (50, 44) has its bottom at 42, so the elevator halts at y 38 with its top at 42,
            // where the player stands at 50 and the firefly at 44.
            elevator = Block("Elevator", new Vector2(36, -4), new Vector2(32, 8), "Ground").gameObject.AddComponent<ElevatorPlatform>();
            elevator.gameObject.AddComponent<Animator>();
            prompt = Child("Prompt", elevator.transform, new Vector2(0, 24), false);
            elevator.Set("prompt", prompt).Set("isStartGoingUp", true);
            elevator.bumper_layer = LayerMask.GetMask("Bumper");
            // Both masks are Player, the firefly's layer too, so it is detected and carried like
            // the player.
            elevator.entities_layer = elevator.entitiesDetect_layer = LayerMask.GetMask("Player");
            Block("Elevator Stop", new Vector2(50, 44), new Vector2(4, 4), "Bumper");
            // A firefly resting on it flies, and is pushed up all the same.
            firefly = Block("Firefly", new Vector2(24, 2), new Vector2(4, 4), "Player").gameObject.AddComponent<Actor>();
            firefly.isFlying = true;

            // An old plant holds its platform back against the left stop; young, it grows right.
            var plant = new GameObject("Plant");
            plant.SetActive(false);
            ager = Ager(plant, TwoStageAger.AgeStage.Oldest);
            // The platform's top at 42 matches the raised elevator's, so the player walks straight
            // across; its left end at 56 meets the left stop's right edge, 54.5 + 1.5.
            plat = Block("Plant Platform", new Vector2(72, 38), new Vector2(32, 8), "Ground").gameObject.AddComponent<MovingPlantPlat>();
            plat.plantScript = ager.gameObject;
            plat.Speed = new Vector2(30, 0);
            plat.bumper_layer = LayerMask.GetMask("Bumper");
            plat.entities_layer = LayerMask.GetMask("Player");
            Block("Plant Stop Left", new Vector2(54.5f, 36), new Vector2(3, 4), "Bumper");
            // The right stop's left edge is at 120, so the platform halts when its centre reaches
            // 104, which is 32 units from 72.
            Block("Plant Stop Right", new Vector2(121, 38), new Vector2(2, 8), "Bumper");
            plant.SetActive(true);
        });

        // The prompt shows once the player stands on the elevator.
        Input.SetAxis("Horizontal", 1);
        RunUntil(() => player.transform.position.x >= 34);
        Input.SetAxis("Horizontal", 0);
        EngineHost.RunFrames(20);
        Assert.True(prompt.activeSelf);
        Input.Press("Interact");
        EngineHost.RunFrames(1);
        Input.Release("Interact");
        // Interacting takes movement away for the ride, and it comes back when the elevator stops.
        Assert.False(player.canMove);
        RunUntil(() => player.canMove);
        Assert.Equal(new Vector2(36, 38), (Vector2)elevator.transform.position);   // stopped under its bumper
        Assert.Equal(50, player.transform.position.y);   // carried along, standing on top
        Assert.Equal(44, firefly.transform.position.y);
        Assert.Equal(new Vector2(72, 38), (Vector2)plat.transform.position);

        Input.SetAxis("Horizontal", 1);
        RunUntil(() => player.transform.position.x >= 70);
        Input.SetAxis("Horizontal", 0);
        EngineHost.RunFrames(20);
        float x = player.transform.position.x;
        plat.move = true;   // switched on only now, as a scene event would
        ager.AddToSlider(1, false);   // a de-age shot makes the plant young
        // The 32-unit move gets at most 120 frames; the player on top is carried the same 32
        // units, checked below.
        RunUntil(() => plat.transform.position.x == 104, 120);
        Assert.Equal(TwoStageAger.AgeStage.Youngest, ager.ageStage);
        Assert.Equal(x + 32, player.transform.position.x);
        Assert.Equal(50, player.transform.position.y);

        // Aging the plant again turns the platform back left, carrying the player back by the same
        // distance, on whole-unit positions.
        ager.AddToSlider(1, true);
        EngineHost.RunFrames(30);
        Assert.True(plat.transform.position.x < 104);
        Assert.Equal(plat.transform.position.x, Mathf.Round(plat.transform.position.x));
        Assert.Equal(x + 32 - (104 - plat.transform.position.x), player.transform.position.x);
        Assert.Empty(EngineHost.Exceptions);
    }

    /// A young rhino as its prefab holds it, facing left: body, sprite and animator, five-stage
    /// ager, top platform, target and kill boxes, and the range it spots food with.
    static RhinoEnemy YoungRhino(Vector2 position)
    {
        // Tagged Enemy and left inactive until every field and child exists.
        var go = new GameObject("Rhino") { tag = "Enemy" };
        go.SetActive(false);
        go.transform.position = position;
        go.AddComponent<Rigidbody2D>().isKinematic = true;
        go.AddComponent<BoxCollider2D>().size = new Vector2(24, 16);
        var rhino = go.AddComponent<RhinoEnemy>();
        var sprite = Child("Sprite", go.transform, Vector2.zero);
        sprite.AddComponent<SpriteRenderer>();
        rhino.animator = sprite.AddComponent<Animator>();
        rhino.animator.layerNames.AddRange(new[] { "Infant", "Young", "Prime", "Old", "Death" });
        rhino.SpriteHolder = sprite.transform;
        // Faces left, toward the side where its spotting range sits.
        rhino.Facing = Facings.Left;
        rhino.youngSpeed = 10;
        rhino.hungerSpeed = 40;
        rhino.fiveStageAger = Child("Ager", go.transform, Vector2.zero).AddComponent<FiveStageAger>()
            .Set("spriteHolder", sprite).Set("parentGameObject", go).Set("startStage", FiveStageAger.AgeStage.Young);
        // A 2-unit slab 7 up, whose top meets the 16-high body's top edge at 8; it is also listed
        // in ignoredColliders.
        rhino.topCollider = Child("Top", go.transform, new Vector2(0, 7)).AddComponent<EnemyMovingPlatform>();
        var top = rhino.topCollider.gameObject.AddComponent<BoxCollider2D>();
        top.size = new Vector2(24, 2);
        rhino.Set("ignoredColliders", new Collider2D[] { top }).Set("targetBox", Child("Target Box", go.transform, Vector2.zero).AddComponent<BoxCollider2D>())
            .Set("killBox", Child("Kill Box", go.transform, Vector2.zero, false).AddComponent<BoxCollider2D>());
        // A 64 by 16 trigger centred 40 units to the left, covering x offsets -72 to -8 from the
        // rhino.
        var range = Child("Range", go.transform, new Vector2(-40, 0));
        Box(range, new Vector2(64, 16), true);
        range.AddComponent<RhinoTargeting>();
        rhino.solid_layer = LayerMask.GetMask("Ground", "Solid");
        rhino.ground_layer = LayerMask.GetMask("Ground");
        rhino.oneway_layer = LayerMask.GetMask("OneWay");
        rhino.entities_layer = LayerMask.GetMask("Player");
        go.SetActive(true);
        return rhino;
    }

    [Fact]
    public void A_young_rhino_eats_a_ripe_plant_which_grows_young_again_and_lowers_its_vine_platform()
    {
        RhinoEnemy rhino = null;
        GameObject bush = null;
        TwoStageAger ager = null;
        Transform vine = null;
        Level(() =>
        {
            // With the rhino at x 150, its range spans 78 to 142, so the bush at 100 lies inside
            // it.
            rhino = YoungRhino(new Vector2(150, 8));
            bush = new GameObject("Bush") { tag = "Interactable" };
            bush.SetActive(false);
            bush.transform.position = new Vector2(100, 8);
            Box(bush, new Vector2(8, 16), true);
            // The bush starts Oldest, the ripe stage; being eaten makes it Youngest.
            ager = Ager(bush, TwoStageAger.AgeStage.Oldest);
            bush.AddComponent<PlantFood>().twoStageAger = ager;
            var vinePlatform = bush.AddComponent<PlantPlatform>();
            vinePlatform.plantScript = ager.gameObject;
            vinePlatform.moveSpeed = 40;
            // The vine starts at the old marker, 100 up, and moves at speed 40 toward the young
            // marker at 60 once the plant is young.
            vine = vinePlatform.currentPosition = Child("Vine", bush.transform, new Vector2(0, 100)).transform;
            vinePlatform.youngTransform = Child("Vine Young", bush.transform, new Vector2(0, 60)).transform;
            vinePlatform.oldTransform = Child("Vine Old", bush.transform, new Vector2(0, 100)).transform;
            bush.SetActive(true);
        });
        EngineHost.RunFrames(3);
        rhino.AgeTransitionEndAnimCall();   // the rhino's young transition clip ends
        // Within 60 frames of the transition ending the rhino gets hungry, with the bush as its
        // food target.
        RunUntil(() => rhino.isHungry, 60);
        Assert.Same(bush, rhino.foodTarget);
        EngineHost.RunFrames(30);
        Assert.Equal(100, vine.localPosition.y);   // held up while the plant is old
        RunUntil(() => rhino.isEating, 120);
        // It eats right beside the bush, within 20 units to its right.
        Assert.InRange(rhino.transform.position.x, 100, 120);
        Assert.Equal(TwoStageAger.AgeStage.Youngest, ager.ageStage);
        Assert.False(rhino.isHungry);
        // Gives the vine time to move the 40 units from 100 down to 60.
        EngineHost.RunFrames(70);
        Assert.Equal(60, vine.localPosition.y);
        Assert.Empty(EngineHost.Exceptions);
    }
}
