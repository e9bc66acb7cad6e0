/*
 * Builds dart birds, glowbugs and whales piece by piece as their prefabs hold them and checks
 * their stage behaviours in the start's level. Enemy assembles the shared body, top platform, ager
 * and kill box on an inactive object. Each species helper then adds its own ranges and settings
 * before activating it, so the components wake only once fully configured. Animation events are
 * called by hand where the clips would fire them, and AgeOnce stands in for an age shot to move an
 * enemy up a stage.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// Dart bird, glowbug and whale jobs, each in the start's level with the enemy built as its prefab holds it.
public class EnemyTests_DartBirdGlowbugWhale : LevelTest
{
    static T Trigger<T>(string name, Transform parent, Vector2 localPosition, Vector2 size, bool active = true) where T : Component
    {
        // Each trigger starts inactive unless active is true.
        var go = Child(name, parent, localPosition, active);
        Box(go, size, true);
        return go.AddComponent<T>();
    }

    /// An enemy's body, sprite and animator, top platform and five-stage ager with its two meters.
    static T Enemy<T>(string name, Vector2 position, Vector2 size, FiveStageAger.AgeStage stage) where T : Stage5Enemy
    {
        // The body sits on the OneWay layer with the Enemy tag. Unity defers Awake on an inactive
        // object, so keeping it inactive until the species helper calls SetActive(true) lets every
        // field be set first.
        var go = new GameObject(name) { layer = LayerMask.NameToLayer("OneWay"), tag = "Enemy" };
        go.SetActive(false);
        go.transform.position = position;
        // A kinematic body is not moved by gravity or forces from the physics engine.
        go.AddComponent<Rigidbody2D>().isKinematic = true;
        go.AddComponent<BoxCollider2D>().size = size;
        var enemy = go.AddComponent<T>();
        var sprite = Child("Sprite", go.transform, Vector2.zero);
        sprite.AddComponent<SpriteRenderer>();
        enemy.animator = sprite.AddComponent<Animator>();
        enemy.SpriteHolder = sprite.transform;
        // For a 16-tall body the top sits at local y 7, and its 2-tall collider spans 6 to 8,
        // flush with the body's top edge.
        var top = Child("Top", go.transform, new Vector2(0, size.y / 2 - 1)).AddComponent<EnemyMovingPlatform>();
        top.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(size.x, 2);
        top.stage5Enemy = enemy;
        var ager = Child("Ager", go.transform, Vector2.zero).AddComponent<FiveStageAger>();
        ager.ageMeterSlider = Child("Age Meter", ager.transform, Vector2.zero).AddComponent<Slider>();
        ager.deAgeMeterSlider = Child("De-Age Meter", ager.transform, Vector2.zero).AddComponent<Slider>();
        // Both meters max at 10, so AgeOnce's full-meter add is 10.
        ager.Set("spriteHolder", sprite).Set("parentGameObject", go).Set("startStage", stage)
            .Set("ageMeterMaxValue", 10f).Set("deAgeMeterMaxValue", 10f);
        enemy.Set("topCollider", top).Set("fiveStageAger", ager)
            .Set("killBox", Trigger<KillBox>("Kill Box", go.transform, Vector2.zero, size + new Vector2(4, 0), false).GetComponent<Collider2D>());
        enemy.solid_layer = LayerMask.GetMask("Ground", "Solid");
        enemy.ground_layer = LayerMask.GetMask("Ground");
        enemy.bumper_layer = LayerMask.GetMask("Ground", "Solid");
        enemy.oneway_layer = LayerMask.GetMask("OneWay");
        enemy.water_layer = LayerMask.GetMask("Water");
        enemy.entities_layer = LayerMask.GetMask("Player");
        return enemy;
    }

    /// Ages the enemy one stage the way an age shot does (a full meter), and ends the stage's
    /// transition the way its animation's event does.
    static void AgeOnce(Stage5Enemy enemy)
    {
        // Adding the slider's maxValue fills the age meter in one go. Three frames then let the
        // stage change begin before the transition is ended.
        enemy.fiveStageAger.AddToSlider(enemy.fiveStageAger.ageMeterSlider.maxValue, true);
        EngineHost.RunFrames(3);
        enemy.AgeTransitionEndAnimCall();
    }

    /// A whale as its prefab holds it: the young one's air bubble (puffer range), the prime one's
    /// mount range and ride prompt, the old one's blowhole range, its fin trail.
    static WhaleEnemy Whale(Vector2 position, FiveStageAger.AgeStage stage)
    {
        var whale = Enemy<WhaleEnemy>("Whale", position, new Vector2(32, 16), stage);
        var t = whale.transform;
        whale.Set("pufferCollider", Trigger<WhalePufferRange>("Air Bubble", t, Vector2.zero, new Vector2(64, 64), false).gameObject)
            .Set("mountCollider", Trigger<WhaleMountRange>("Mount Range", t, Vector2.zero, new Vector2(64, 32), false).gameObject)
            .Set("ridePrompt", Child("Ride Prompt", t, new Vector2(0, 24), false))
            .Set("blowCollider", Trigger<WhaleBlowRange>("Blowhole Range", t, new Vector2(0, 20), new Vector2(32, 24), false).gameObject)
            .Set("finTrails", new[] { Child("Fin Trail", t, Vector2.zero, false).AddComponent<TrailRenderer>() })
            .Set("airBubbleCD", 1f);
        // The whale faces left, toward the player at the start.
        whale.Facing = Facings.Left;
        whale.ageSpeed = new[] { new Vector2(20, -20), new Vector2(0, -20), new Vector2(40, -20), new Vector2(0, -20) };
        whale.gameObject.SetActive(true);
        return whale;
    }

    /// The player prefab's chain of air bubbles, each starting the next as it pops.
    static AirBubbleController[] AirBubbles(Player player, int count)
    {
        var bubbles = new AirBubbleController[count];
        // The bubbles are built from last to first so that each one's next bubble already exists.
        // With count 3, bubble 2 gets null, bubble 1 links to 2 and bubble 0 links to 1.
        for (int i = count - 1; i >= 0; i--)
        {
            var go = Child("Air Bubble " + i, player.transform, new Vector2(0, 12), false);
            go.AddComponent<Animator>();
            bubbles[i] = go.AddComponent<AirBubbleController>().Set("player", player).Set("bubbleDuration", 0.5f)
                .Set("nextAirBubble", i + 1 < count ? bubbles[i + 1] : null);
        }
        player.Set("airBubbles", bubbles);
        return bubbles;
    }

    [Fact]
    public void A_young_whale_refills_the_diving_players_air_bubbles_and_aged_old_blows_the_player_out_of_the_water()
    {
        WhaleEnemy whale = null;
        Player player = Level(() =>
        {
            // The sea trigger spans x -40 to 160 and y 0 to 60.
            Box(Make<Transform>("Sea", new Vector2(60, 30)).gameObject, new Vector2(200, 60), true, "Water");
            whale = Whale(new Vector2(80, 30), FiveStageAger.AgeStage.Young);
        });
        var bubbles = AirBubbles(player, 3);
        var puffer = (GameObject)whale.Get("pufferCollider");

        RunUntil(() => player.isUnderWater);
        Assert.Equal(Player.States.Swimming, player.fsm.State);
        RunUntil(() => bubbles[0].GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Pop"));
        bubbles[0].PopNextBubble();   // the Pop clip's event
        // After bubble 0 pops, the counter drops from 3 to 2 and bubble 1 starts draining.
        Assert.Equal(2, player.Get("airBubble_ctr"));
        Assert.True(bubbles[1].GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Drain"));
        Assert.True(puffer.activeSelf);

        // Swimming right reaches the young whale's 64 by 64 air bubble, which spans x 48 to 112.
        // Touching it refills the counter to 3 and restarts the drain from bubble 0.
        Input.SetAxis("Horizontal", 1);
        RunUntil(() => !puffer.activeSelf);
        Input.SetAxis("Horizontal", 0);
        Assert.Equal(3, player.Get("airBubble_ctr"));
        Assert.True(bubbles[0].GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Drain"));
        // airBubbleCD is 1 s, and up to 90 frames allow the whale's bubble to come back.
        RunUntil(() => puffer.activeSelf, 90);
        Assert.True(puffer.activeSelf);   // the whale's own bubble grows back after its cooldown

        // Two stages up from Young reach Old.
        AgeOnce(whale);
        AgeOnce(whale);
        Assert.Equal(Stage5Enemy.States.Old, whale.fsm.State);
        Input.SetAxis("Vertical", 1);
        Input.SetAxis("Horizontal", 1);   // up over its blowhole
        // An upward speed above 300 marks the blowhole's launch.
        RunUntil(() => player.Speed.y > 300);
        Input.SetAxis("Vertical", 0);
        Input.SetAxis("Horizontal", 0);
        EngineHost.RunFrames(20);
        Assert.Equal(Player.States.Normal, player.fsm.State);
        Assert.True(player.transform.position.y > 100);   // high above the surface at 60
        Assert.Empty(EngineHost.Exceptions);
    }

    /// A glowbug as its prefab holds it: the worm's hit box and stand-on piece, the old one's attack
    /// range, shot timing and bomb (a shot that bursts into a fading blast) fired from below its body.
    static Glowbug Glowbug(Vector2 position, FiveStageAger.AgeStage stage)
    {
        var blast = new GameObject("Glowbug Blast");
        // The blast and the bomb are built inactive as templates, the bomb holding the blast and
        // the glowbug holding the bomb.
        blast.SetActive(false);
        blast.AddComponent<SpriteRenderer>();
        blast.AddComponent<Particle>();
        Box(blast, new Vector2(24, 24), true);
        blast.AddComponent<GlowbugBlast>();
        var bomb = new GameObject("Glowbug Bomb");
        bomb.SetActive(false);
        Box(bomb, new Vector2(4, 4), true);
        var shot = bomb.AddComponent<GlowbugBomb>();
        shot.projectileSprite = bomb.AddComponent<SpriteRenderer>();
        shot.glowBugBlastPrefab = blast;
        // shotCollision covers the ground, solid and player layers.
        shot.shotCollision = LayerMask.GetMask("Ground", "Solid", "Player");

        var glowbug = Enemy<Glowbug>("Glowbug", position, new Vector2(16, 16), stage);
        var t = glowbug.transform;
        var hitBox = Trigger<EnemyHitBox>("Hit Box", t, Vector2.zero, new Vector2(16, 16), false);
        hitBox.stage5Enemy = glowbug;
        glowbug.Set("wormSolidGO", Child("Worm Solid", t, Vector2.zero, false)).Set("wormHitBox", hitBox)
            .Set("playerLayer", (LayerMask)LayerMask.GetMask("Player")).Set("defaultEntities_layer", (LayerMask)LayerMask.GetMask("Player"))
            .Set("oldAttackRange", new Vector2(160, 100)).Set("bombSpawnPos", Child("Bomb Spawn", t, new Vector2(0, -12)).transform)
            .Set("bombPrefab", bomb).Set("shotCD", 0.5f).Set("shotSpeed", 120f).Set("shotDuration", 2f);
        glowbug.ageSpeed = new[] { new Vector2(0, 0), new Vector2(20, 0), new Vector2(40, 0), new Vector2(0, 0) };
        glowbug.gameObject.SetActive(true);
        return glowbug;
    }

    [Fact]
    public void An_old_glowbug_shoots_a_bomb_at_the_player_in_range_that_bursts_into_a_deadly_blast()
    {
        Glowbug glowbug = null;
        Player player = Level(() => glowbug = Glowbug(new Vector2(60, 40), FiveStageAger.AgeStage.Old));

        // The glowbug at (60, 40) has the player to its left, so it faces left as it shoots.
        RunUntil(() => glowbug.animator.GetCurrentAnimatorStateInfo(0).IsName("OldShoot"));
        Assert.Equal(Facings.Left, glowbug.Facing);
        glowbug.SpawnBombAnimCall();   // the OldShoot clip's event
        // The spawned bomb is read back from the private bombPool field.
        var bomb = (GameObject)glowbug.Get("bombPool");
        Assert.True(bomb.activeSelf);
        RunUntil(() => player.isDead, 120);
        GameObject blast = bomb.GetComponent<GlowbugBomb>().glowBugBlast;
        Assert.False(bomb.activeSelf);
        Assert.True(blast.activeSelf);
        // The blast sits within 8 units of x 0, near the player's position.
        Assert.InRange(blast.transform.position.x, -8, 8);
        Assert.Empty(EngineHost.Exceptions);
    }

    /// A dart bird as its prefab holds it: beak and targeting range in front of it (on the sprite,
    /// which turns with it), beak platform, exclamation mark, target box, charge and egg settings,
    /// and the yolk an egg leaves.
    static DartBird DartBird(Vector2 position, FiveStageAger.AgeStage stage, Facings facing)
    {
        var yolk = new GameObject("Yolk") { layer = LayerMask.NameToLayer("OneWay") };
        yolk.SetActive(false);
        yolk.AddComponent<BoxCollider2D>().size = new Vector2(24, 8);
        yolk.AddComponent<SpriteRenderer>();
        yolk.AddComponent<DartBirdYolk>().solid_layer = LayerMask.GetMask("Ground", "Solid");

        var bird = Enemy<DartBird>("Dart Bird", position, new Vector2(16, 16), stage);
        var t = bird.transform;
        // The beak and the targeting range hang off the sprite holder so they turn with the bird.
        // The beak spans local x 8 to 12, just past the 16-wide body, and the range spans 8 to
        // 108.
        var beak = Trigger<DartBirdBeak>("Beak", bird.SpriteHolder, new Vector2(10, 0), new Vector2(4, 4), false).Set("dartBird", bird);
        Trigger<DartBirdTargeting>("Targeting Range", bird.SpriteHolder, new Vector2(58, 0), new Vector2(100, 32)).Set("dartBird", bird);
        LayerMask walls = LayerMask.GetMask("Ground", "Solid");
        bird.Set("beakCollider", beak.GetComponent<Collider2D>()).Set("beakPlatform", Child("Beak Platform", t, Vector2.zero, false))
            .Set("exclamationMark", Child("Exclamation Mark", t, new Vector2(0, 16), false))
            .Set("targetBox", Child("Target Box", t, Vector2.zero, false).AddComponent<BoxCollider2D>())
            .Set("ignoredColliders", new[] { bird.topCollider.GetComponent<Collider2D>() })
            .Set("stuck_layer", walls).Set("chargeSpeed", 200f).Set("ChargeStartupDuration", 0.3f)
            .Set("crackEgg_layer", walls).Set("crackHeight", 24f).Set("yolkPrefab", yolk);
        bird.Facing = facing;
        bird.ageSpeed = new[] { new Vector2(0, 0), new Vector2(20, 0), new Vector2(0, 0), new Vector2(0, 0) };
        bird.gameObject.SetActive(true);
        return bird;
    }

    [Fact]
    public void An_egg_cracks_into_a_yolk_on_landing_and_prime_dart_birds_charge_the_player_in_range_and_die_beak_to_beak()
    {
        DartBird egg = null, left = null, right = null;
        Player player = Level(() =>
        {
            egg = DartBird(new Vector2(150, 60), FiveStageAger.AgeStage.Young, Facings.Left);
            // The two prime birds face each other from x -100 and 100.
            left = DartBird(new Vector2(-100, 8), FiveStageAger.AgeStage.Prime, Facings.Right);
            right = DartBird(new Vector2(100, 8), FiveStageAger.AgeStage.Prime, Facings.Left);
        });

        // yolkGO stays null until the egg cracks, so this waits for the landing.
        RunUntil(() => egg.Get("yolkGO") != null);
        var yolk = (GameObject)egg.Get("yolkGO");
        Assert.True(yolk.activeSelf);
        Assert.Equal((Vector2)egg.transform.position, (Vector2)yolk.transform.position);
        Assert.Equal(8, egg.transform.position.y);   // cracked as it landed
        Assert.True(egg.animator.GetCurrentAnimatorStateInfo(0).IsName("YoungCrack"));
        Assert.Equal(0, egg.Speed.x);

        RunUntil(() => player.isDead);
        Assert.True(left.isCharging && right.isCharging);
        Assert.True(left.animator.GetCurrentAnimatorStateInfo(0).IsName("PrimeDart"));
        // Within 30 more frames the left bird's object is deactivated.
        RunUntil(() => !left.gameObject.activeSelf, 30);
        Assert.True(left.isDead && right.isDead);   // their beaks met
        Assert.False(right.gameObject.activeSelf);
        Assert.Empty(EngineHost.Exceptions);
    }
}
