/*
 * Builds a tree, a spider and a chaser, plus patrolling spikes, a helpless NPC, a gust and a
 * decoration plant, as inactive GameObjects whose fields are filled by name through chained Set
 * calls. Only then are they switched on, so their start-up code runs against a finished setup.
 * Each test loads a level around them, advances time with RunFrames and RunUntil, and steers the
 * player through Input axes. Animation events are stood in for by sending their names with
 * SendMessage. Stage changes are forced through UpdateSlider on the ager: positive values age and
 * negative values de-age. Every test ends by asserting the engine logged no exceptions.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// The tree, spider and chaser jobs and their small kin, each in the start's level with the
/// enemy built as its prefab holds it.
public class TreeSpiderChaserEnemyTests : LevelTest
{
    /// Prefab assets are live in no scene: they wait under an inactive holder until instantiated.
    static GameObject Prefab(string name)
    {
        // The holder is never activated, so anything under it stays inactive in the hierarchy and
        // runs no Awake, OnEnable or Update until a copy is instantiated from it.
        var holder = new GameObject("Prefabs");
        holder.SetActive(false);
        return Child(name, holder.transform, Vector2.zero);
    }

    /// A five-stage enemy's prefab, left inactive for the caller to finish: body, sprite holder
    /// with its animator, and the ager with both meters.
    static T Enemy<T>(string name, Vector2 position, Vector2 size, FiveStageAger.AgeStage stage) where T : Stage5Enemy
    {
        // Deactivated before any component is added, so the start-up of the enemy and its ager
        // waits until the caller has filled every field and calls SetActive(true).
        var go = new GameObject(name) { tag = "Enemy" };
        go.SetActive(false);
        go.transform.position = position;
        // Kinematic, so the physics engine's gravity and collisions don't move the body.
        go.AddComponent<Rigidbody2D>().isKinematic = true;
        go.AddComponent<BoxCollider2D>().size = size;
        var enemy = go.AddComponent<T>();
        var sprite = Child("Sprite", go.transform, Vector2.zero);
        sprite.AddComponent<SpriteRenderer>();
        // The animator lives on the sprite child rather than the root, and the enemy keeps
        // references to both.
        enemy.animator = sprite.AddComponent<Animator>();
        enemy.SpriteHolder = sprite.transform;
        var ager = Child("Ager", go.transform, Vector2.zero).AddComponent<FiveStageAger>();
        ager.ageMeterSlider = Child("Age Meter", ager.transform, Vector2.zero).AddComponent<Slider>();
        ager.deAgeMeterSlider = Child("De-Age Meter", ager.transform, Vector2.zero).AddComponent<Slider>();
        // The ager is pointed at both the sprite child and the root, and both meters top out at
        // 100; startStage decides the stage the enemy shows on its first frames, as the Old tree
        // in the first test asserts.
        ager.Set("spriteHolder", sprite).Set("parentGameObject", go).Set("startStage", stage)
            .Set("ageMeterMaxValue", 100f).Set("deAgeMeterMaxValue", 100f);
        enemy.fiveStageAger = ager;
        // Solid includes Ground, so ground counts as both floor and wall; entities_layer covers
        // only the Player layer.
        enemy.solid_layer = LayerMask.GetMask("Ground", "Solid");
        enemy.ground_layer = LayerMask.GetMask("Ground");
        enemy.oneway_layer = LayerMask.GetMask("OneWay");
        enemy.entities_layer = LayerMask.GetMask("Player");
        return enemy;
    }

    /// A tree as its prefab holds it: one petal and shot origin firing left at the player's
    /// height, the bark shot and uproot prefabs, and the prime and old attack ranges.
    static TreeEnemy Tree(Vector2 position, FiveStageAger.AgeStage stage)
    {
        // A 16 by 32 body centred at y 16 spans y 0 to 32.
        TreeEnemy tree = Enemy<TreeEnemy>("Tree", position, new Vector2(16, 32), stage);
        // TreeShotPattern is looked up by name in the game's assembly and made through reflection;
        // projectileOriginArray {0} points it at shot origin 0.
        var pattern = Activator.CreateInstance(typeof(TreeEnemy).Assembly.GetType("TreeShotPattern"));
        pattern.Set("projectileOriginArray", new[] { 0 });
        // The one-element array is created with the pattern's runtime type, so the
        // treeShotPatternArray field gets an array of that exact element type; an object[] would
        // be rejected by a reflective field assignment.
        var patterns = Array.CreateInstance(pattern.GetType(), 1);
        patterns.SetValue(pattern, 0);

        // The bark shot is a 4 by 2 trigger that collides with the Player, Ground and Solid
        // layers.
        var shot = Prefab("Bark Shot");
        Box(shot, new Vector2(4, 2), true);
        shot.AddComponent<SpriteRenderer>();
        var barkShot = shot.AddComponent<TreeEnemyShot>();
        barkShot.shotCollision = LayerMask.GetMask("Player", "Ground", "Solid");
        barkShot.shotTimer = 2f;   // the first enable takes it as the flight time

        var uprootPool = Prefab("Uproot");
        // Relative to the pool object, the 32-high root at -16 spans y -32 to 0, and the 16-high
        // Bumper cap at 24 spans 16 to 32.
        var uproot = Child("Root", uprootPool.transform, new Vector2(0, -16));
        uproot.AddComponent<Rigidbody2D>().isKinematic = true;
        Box(uproot, new Vector2(16, 32), false, "Solid").gameObject.AddComponent<SpriteRenderer>();
        // The particles child starts inactive; bumperGO is the pool root, which also holds the
        // cap.
        var rise = uproot.AddComponent<TreeEnemyUproot>().Set("treeUprootParticles", Child("Particles", uproot.transform, Vector2.zero, false))
            .Set("bumperGO", uprootPool.transform).Set("ground_layer", (LayerMask)LayerMask.GetMask("Ground"));
        rise.solid_layer = LayerMask.GetMask("Ground");   // it rises while still in the ground
        rise.bumper_layer = LayerMask.GetMask("Ground", "Bumper");   // up to its cap; sinking stops on the ground
        rise.entities_layer = LayerMask.GetMask("Player");
        Box(Child("Cap", uprootPool.transform, new Vector2(0, 24)), new Vector2(16, 16), false, "Bumper");

        // Petal and shot origin both sit at (-10, -8) from the tree, so with the tree at (100, 16)
        // shots start at (90, 8). A rotation of 180 sends them toward negative x, and shotSequence
        // holds only pattern 0.
        tree.Set("playerLayer", (LayerMask)LayerMask.GetMask("Player"))
            .Set("shotPrefab", shot).Set("shotOrigin", new[] { Child("Shot Origin", tree.transform, new Vector2(-10, -8)).transform })
            .Set("treeShotPetalArray", new[] { Child("Petal", tree.transform, new Vector2(-10, -8)).AddComponent<Animator>() })
            .Set("shotRotation", new[] { 180f }).Set("treeShotPatternArray", patterns).Set("shotSequence", new[] { 0 })
            .Set("shotDelay", 0.5f).Set("shotCD", 1f).Set("shotSpeed", 120f).Set("shotDuration", 2f)
            .Set("uprootPrefab", uprootPool).Set("uprootCD", 0.5f).Set("uprootSpeed", 60f).Set("uprootLaunchDelay", 0.5f)
            .Set("uprootDuration", 0.5f).Set("uprootTrackSpeed", 100f).Set("uprootBounceForce", 150f)
            .Set("primeAttackRange", new Vector2(240, 64)).Set("oldAttackRange", new Vector2(240, 64));
        // Activating last runs the tree's start-up with every field above already in place.
        tree.gameObject.SetActive(true);
        return tree;
    }

    [Fact]
    public void An_old_tree_uproots_the_ground_under_the_player_and_de_aged_to_prime_shoots_him_down()
    {
        TreeEnemy tree = null;
        Player player = Level(() => tree = Tree(new Vector2(100, 16), FiveStageAger.AgeStage.Old));
        // Two frames let the ager apply the Old start stage before the state is read.
        EngineHost.RunFrames(2);
        Assert.Equal(Stage5Enemy.States.Old, tree.fsm.State);

        // Walking right and stopping at x 40 leaves the player 60 units short of the tree at x
        // 100, where the old tree starts uprooting.
        Input.SetAxis("Horizontal", 1);
        RunUntil(() => player.transform.position.x >= 40);
        Input.SetAxis("Horizontal", 0);
        TreeEnemyUproot uproot = null;
        // GetComponentInChildren looks only at active children of the tree, so the loop waits
        // until the tree has spawned an uproot under itself.
        RunUntil(() => (uproot = tree.GetComponentInChildren<TreeEnemyUproot>()) != null);
        // Upward speed marks the bounce given by uprootBounceForce.
        RunUntil(() => player.Speed.y > 0);
        Assert.True(player.transform.position.y > 20);   // carried up, then bounced off the top
        // Within 8 units is half the uproot's 16-unit width, so the player is standing over it.
        Assert.InRange(uproot.transform.position.x, player.transform.position.x - 8, player.transform.position.x + 8);
        // Waiting for the uproot to switch off ends the attack before the stage is changed.
        RunUntil(() => !uproot.gameObject.activeInHierarchy);

        tree.fiveStageAger.UpdateSlider(-1);   // a de-age shot filled the meter
        // One frame lets the ager act on the full de-age meter, stepping Old down one stage to
        // Prime.
        EngineHost.RunFrames(1);
        Assert.Equal(Stage5Enemy.States.Prime, tree.fsm.State);
        tree.SendMessage("AgeTransitionEndAnimCall");   // the stage clip's end event
        // The 70-frame cap allows for the 0.5 s shot delay (30 frames at 60 a second), plus about
        // 25 frames for a 120-speed shot to cover roughly 50 units from the origin at x 90 to a
        // player near x 40.
        RunUntil(() => player.isDead, 70);   // the first volley hits
        // A single pooled bark shot shows the volley that killed the player needed only one shot.
        Assert.Single((System.Collections.Generic.List<GameObject>)tree.Get("barkShotPool"));
        Assert.Empty(EngineHost.Exceptions);
    }

    /// A spider as its prefab holds it, hanging upside down from a ceiling: web string, grab
    /// limits, the scorpion grab (off until old), the web prefab, its ranges and speeds.
    static SpiderEnemy Spider(Vector2 position, FiveStageAger.AgeStage stage, Transform nest)
    {
        SpiderEnemy spider = Enemy<SpiderEnemy>("Spider", position, new Vector2(16, 16), stage);
        // The y scale of -1 turns the spider upside down; centred at y 72 and 16 high, its top
        // meets y 80, the underside of the test's ceiling.
        spider.transform.localScale = new Vector3(1, -1, 1);
        var web = Prefab("Web Shot");
        Box(web, new Vector2(4, 4), true);
        web.AddComponent<SpriteRenderer>();
        var webShot = web.AddComponent<WebShot>();
        webShot.shotCollision = LayerMask.GetMask("Player", "Ground", "Solid");
        webShot.shotTimer = 2f;
        // Web string and scorpion grab start inactive; the grab is a 24 by 16 trigger on the
        // Interactable layer.
        var webString = Child("Web String", spider.transform, Vector2.zero, false);
        webString.AddComponent<SpriteRenderer>();
        webString.AddComponent<Animator>();
        var grab = Child("Scorpion Grab", spider.transform, Vector2.zero, false);
        Box(grab, new Vector2(24, 16), true, "Interactable");
        grab.AddComponent<SpiderScorpionGrab>();
        // Max Grab and Max Ghost Grab both sit at the spider's centre. The young range is 200 by
        // 160, while the prime range is 16 by 72 and shifted 36 down by primeRangeOffset.
        spider.Set("playerLayer", (LayerMask)LayerMask.GetMask("Player")).Set("spiderNestGO", nest).Set("webShotPrefab", web)
            .Set("spiderWebstring", webString).Set("scorpionGrabCollider", grab)
            .Set("maxGrabPosition", Child("Max Grab", spider.transform, Vector2.zero).transform)
            .Set("maxGhostGrabPosition", Child("Max Ghost Grab", spider.transform, Vector2.zero).transform)
            .Set("shotStartDelay", 0.5f).Set("shotCD", 2f).Set("shotSpeed", 200f).Set("shotDuration", 2f)
            .Set("youngAttackRange", new Vector2(200, 160)).Set("primeRangeOffset", new Vector2(0, -36)).Set("primeAttackRange", new Vector2(16, 72))
            .Set("primeColliderGrabOffset", new Vector2(0, -10)).Set("primeGrabRange", new Vector2(16, 4))
            .Set("retractSpeed", 60f).Set("fallGrabSpeed", 120f).Set("pullGrabSpeed", 60f);
        spider.gameObject.SetActive(true);
        return spider;
    }

    [Fact]
    public void A_young_spider_webs_the_player_and_grown_prime_drops_on_him_and_hauls_him_to_its_nest()
    {
        SpiderEnemy spider = null;
        Player player = Level(() =>
        {
            // The ceiling centred at (60, 90), 20 high on the Ground layer, spans y 80 to 100,
            // directly above the spider.
            Box(Make<Transform>("Ceiling", new Vector2(60, 90)).gameObject, new Vector2(200, 20), false, "Ground");
            var nest = Make<SpiderNest>("Nest", new Vector2(150, 8));
            Box(nest.gameObject, new Vector2(16, 16), true);
            spider = Spider(new Vector2(60, 72), FiveStageAger.AgeStage.Young, nest.transform);
            // The nest is linked back to the spider, and its 0.5 s timeUntilKilled is what the
            // final death waits on.
            nest.Set("spiderEnemy", spider).Set("timeUntilKilled", 0.5f);
        });
        // The loop waits for the animator to reach YoungSpit; the web is then launched by sending
        // the spit clip's event by hand.
        RunUntil(() => spider.animator.GetCurrentAnimatorStateInfo(0).IsName("YoungSpit"));
        spider.SendMessage("SpawnWebAnimCall");   // the spit clip's event
        RunUntil(() => player.isWebbed, 60);

        spider.fiveStageAger.UpdateSlider(1);   // an age shot filled the meter
        // One frame lets the full age meter step Young up to Prime.
        EngineHost.RunFrames(1);
        Assert.Equal(Stage5Enemy.States.Prime, spider.fsm.State);
        spider.SendMessage("AgeTransitionEndAnimCall");
        // The test waits for the web to wear off before walking the player.
        RunUntil(() => !player.isWebbed, 120);
        Input.SetAxis("Horizontal", 1);
        // Stopping at x 56 puts the player 4 units from the spider's x 60, inside the 16-unit
        // width of the prime attack range.
        RunUntil(() => player.transform.position.x >= 56);
        Input.SetAxis("Horizontal", 0);
        RunUntil(() => player.fsm.State == Player.States.Grabbed, 60);
        // After the grab the spider hauls the player up, then plays PrimeWebSpin.
        RunUntil(() => spider.animator.GetCurrentAnimatorStateInfo(0).IsName("PrimeWebSpin"), 120);
        Assert.True(player.transform.position.y > 40);   // hauled up under the spider
        spider.SendMessage("GrabTeleportAnimCall");   // the spin clip's event
        // The spin event puts the player exactly on the nest at (150, 8) and releases him back to
        // Normal.
        Assert.Equal(new Vector2(150, 8), (Vector2)player.transform.position);
        Assert.Equal(Player.States.Normal, player.fsm.State);
        // The nest's 0.5 s timer is 30 frames at 60 a second, so the cap of 40 leaves a small
        // margin.
        RunUntil(() => player.isDead, 40);
        Assert.Empty(EngineHost.Exceptions);
    }

    /// The chaser as its prefab holds it: a trigger body that runs on the ground, its animated
    /// whole body, two parts that scatter on a crash, the darkness and its kill box, the places it
    /// reforms at after the player respawns.
    static Chaser Chaser(Vector2 position, Player player, PandoraDarkness darkness, params Transform[] reformLocations)
    {
        var go = new GameObject("Chaser");
        // Built inactive, like the enemies, so the chaser's start-up sees every field.
        go.SetActive(false);
        go.transform.position = position;
        go.AddComponent<Rigidbody2D>().isKinematic = true;
        Box(go, new Vector2(16, 32), true);
        // The root's own sprite starts hidden; the test reads its enabled flag to tell a scattered
        // chaser from a reformed one.
        go.AddComponent<SpriteRenderer>().enabled = false;
        var chaser = go.AddComponent<Chaser>();
        chaser.solid_layer = LayerMask.GetMask("Ground", "Solid");
        chaser.reformLocations = reformLocations;
        var body = Child("Body", go.transform, Vector2.zero);
        body.AddComponent<SpriteRenderer>();
        // Two parts sit 0 and 8 above the centre on IgnoreDefaults, hidden and trailed, each
        // falling with GravityObjects against the chaser's solid layers; these are what scatter on
        // a crash.
        var parts = new Transform[2];
        for (int i = 0; i < parts.Length; i++)
        {
            var part = Child("Part " + i, go.transform, new Vector2(0, 8 * i));
            Box(part, new Vector2(4, 4), false, "IgnoreDefaults");
            part.AddComponent<SpriteRenderer>().enabled = false;
            part.AddComponent<TrailRenderer>();
            part.AddComponent<GravityObjects>().solid_layer = chaser.solid_layer;
            parts[i] = part.transform;
        }
        // The kill box is a child of the darkness so it moves with it, and the test finds it again
        // through the darkness's children.
        var killBox = Child("Kill Box", darkness.transform, Vector2.zero).AddComponent<KillBox>();
        // Launches go up-left or up-right at 100 to 150 for 0.1 to 0.2 s, and reforming takes 0.4
        // s. The first chase starts after a 1 s delay.
        chaser.Set("animator", body.AddComponent<Animator>()).Set("enemyBody", body).Set("enemyParts", parts).Set("player", player)
            .Set("darkness", darkness).Set("darknessKillBox", killBox).Set("initialStartChaseDelay", 1f).Set("maxDistanceApart", 400)
            .Set("launchDirections", new[] { new Vector2(-1, 1), new Vector2(1, 1) }).Set("minLaunchSpeed", 100).Set("maxLaunchSpeed", 150)
            .Set("minLaunchDuration", 0.1f).Set("maxLaunchDuration", 0.2f).Set("reformTime", 0.4f);
        go.SetActive(true);
        return chaser;
    }

    [Fact]
    public void After_a_dialogue_the_chaser_reforms_past_a_wall_where_the_player_checked_in_stops_at_its_trigger_and_resets_when_the_darkness_kills_him()
    {
        Chaser chaser = null;
        PandoraDarkness darkness = null;
        GameObject invisibleWall = null;
        Transform reform = null;
        Player player = Level(() =>
        {
            // The wall centred at x -30 and 8 wide spans -34 to -26, between the chaser's start at
            // -60 and the reform point at 0.
            Box(Make<Transform>("Wall", new Vector2(-30, 20)).gameObject, new Vector2(8, 40), false, "Solid");
            darkness = Trigger<PandoraDarkness>("Darkness", new Vector2(-60, 40), new Vector2(16, 80));
            darkness.Set("followTarget", GameManager.instance.player.transform);
            reform = Make<Transform>("Reform Location", new Vector2(0, 16));
            // The reform list holds the start point at index 0 and the Reform Location at index 1.
            chaser = Chaser(new Vector2(-60, 16), GameManager.instance.player, darkness, Make<Transform>("Start", new Vector2(-60, 16)), reform);
            // The checkpoint and the reform-position trigger overlap at x 60, so one crossing
            // fires both.
            Trigger<ChaserCheckpoints>("Chaser Checkpoint", new Vector2(60, 8), new Vector2(4, 16)).Set("chaseEnemy", chaser).Set("newReformLocation", reform);
            Trigger<ChaserNewReformPosition>("Reform Position", new Vector2(60, 8), new Vector2(4, 16)).Set("chaser", chaser).Set("reformPositionValue", 1);
            // The invisible wall starts inactive; the stop trigger centred at x 50 is what turns
            // it on.
            invisibleWall = Child("Invisible Wall", null, new Vector2(50, 20), false);
            Trigger<ChaserStopTrigger>("Chaser Stop", new Vector2(50, 16), new Vector2(8, 32)).Set("invisibleWallGO", invisibleWall);
        });
        Input.SetAxis("Horizontal", 1);
        // Walking to x 90 crosses the stop trigger at 50 and both checkpoint triggers at 60.
        RunUntil(() => player.transform.position.x >= 90);
        Input.SetAxis("Horizontal", 0);
        EngineHost.RunFrames(30);
        Assert.Same(reform, chaser.reformLocation);
        Assert.Equal(1, chaser.resetReformLocationCtr);
        Assert.Equal(player.transform.position.x - 60, darkness.transform.position.x);   // trailing the player

        DialogueSystem dialogue = DialogueSystem.instance;
        dialogue.level = "Intro Pandora";
        // The chained assignment sets both scene and number to 1.
        dialogue.scene = dialogue.number = 1;
        dialogue.StartDialogue();
        // Each pass holds Interact for one frame and then waits 30. The cap of ten passes bounds
        // the loop if the dialogue never closes.
        for (int i = 0; i < 10 && dialogue.isInDialogueScene; i++)
        {
            Input.Press("Interact");
            EngineHost.RunFrames(1);
            Input.Release("Interact");
            EngineHost.RunFrames(30);
        }
        // The chaser is still idle straight after the dialogue; the 1 s initialStartChaseDelay
        // fits within the next 60 frames.
        Assert.Equal(0, chaser.Speed.x);
        RunUntil(() => chaser.Speed.x > 0, 60);
        Assert.Equal("LowRumble", Com.LuisPedroFonseca.ProCamera2D.ProCamera2DShake.Instance.ConstantShakePlaying);
        Assert.False(chaser.GetComponent<SpriteRenderer>().enabled);
        RunUntil(() => chaser.GetComponent<SpriteRenderer>().enabled, 60);   // shattered against the wall
        // The 16-wide chaser stops with its right edge against the wall's left face at -34, so its
        // centre sits at -34 - 8 = -42.
        Assert.Equal(-42, chaser.transform.position.x);
        RunUntil(() => chaser.Speed.x > 0, 120);
        // The chaser reformed at the Reform Location the checkpoint set, not at its start point.
        Assert.Equal(new Vector2(0, 16), (Vector2)chaser.transform.position);
        // The stop trigger spans x 46 to 54; reaching it switches the invisible wall on.
        RunUntil(() => invisibleWall.activeSelf, 60);
        EngineHost.RunFrames(30);
        Assert.Equal(0, chaser.Speed.x);
        Assert.True(chaser.GetComponent<SpriteRenderer>().enabled);

        Input.SetAxis("Horizontal", -1);
        // Walking left takes the player back into the darkness trailing 60 units behind him.
        RunUntil(() => player.isDead, 60);
        Input.SetAxis("Horizontal", 0);
        // The kill box is off while the player is dead.
        Assert.False(darkness.GetComponentInChildren<KillBox>(true).gameObject.activeSelf);
        RunUntil(() => !player.isDead, 60);
        EngineHost.RunFrames(2);
        Assert.Equal(new Vector2(0, 16), (Vector2)chaser.transform.position);   // back where the player last checked in
        // The darkness is back at its starting x of -60.
        Assert.Equal(-60, darkness.transform.position.x);
        Assert.True(darkness.GetComponentInChildren<KillBox>().gameObject.activeSelf);
        RunUntil(() => chaser.Speed.x > 0, 90);   // chasing again
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void Patrolling_spikes_kill_an_enemy_by_its_hit_box_a_gust_drives_a_helpless_NPC_down_and_a_plant_follows_its_ager()
    {
        PatrolMovement spikes = null;
        Stage5Enemy enemy = null;
        NPCHelpless npc = null;
        GustShot gust = null;
        DecorationPlant plant = null;
        Level(() =>
        {
            // An 8 by 8 KillBox trigger patrols between x 120 and 170 at speed 60, starting toward
            // 170.
            spikes = Trigger<KillBox>("Spikes", new Vector2(120, 4), new Vector2(8, 8)).gameObject.AddComponent<PatrolMovement>();
            spikes.Set("posA", new Vector2(120, 4)).Set("posB", new Vector2(170, 4)).Set("speed", 60f).Set("dir", 1f);
            // The hit box centred at x 166 and 16 wide spans 158 to 174, so the spikes reach it on
            // their way to their far end.
            enemy = Enemy<Stage5Enemy>("Enemy", new Vector2(166, 8), new Vector2(16, 16), FiveStageAger.AgeStage.Prime);
            Box(Child("Hit Box", enemy.transform, Vector2.zero), new Vector2(16, 16), true).gameObject.AddComponent<EnemyHitBox>().stage5Enemy = enemy;
            enemy.gameObject.SetActive(true);

            npc = Make<NPCHelpless>("Helpless", new Vector2(-100, 60));
            Box(npc.gameObject, new Vector2(8, 16), false, "Entities");
            npc.solid_layer = LayerMask.GetMask("Ground", "Solid");
            npc.Facing = Facings.Right;
            npc.Speed.x = 60;
            // The DartBird sits on an inactive object, so the gust has a bird to refer to but that
            // bird never runs.
            var bird = new GameObject("Dart Bird");
            bird.SetActive(false);
            gust = Trigger<GustShot>("Gust", new Vector2(-100, 100), new Vector2(16, 8));   // as the bird spawns it: aimed down
            // A -90 turn about z points the gust's x axis down toward the NPC 40 units below.
            gust.transform.rotation = Quaternion.Euler(0, 0, -90);
            gust.Set("ground_layer", (LayerMask)LayerMask.GetMask("Ground")).Set("shotDuration", 2f).Set("gustSpeed", 200f).Set("dartBird", bird.AddComponent<DartBird>());
            gust.shotSpeed = 300;
            // The gust stops on the Entities layer, where the NPC's box is, and on the ground.
            gust.shotCollision = LayerMask.GetMask("Entities", "Ground");

            // The plant's ager gets no startStage; the first assertion shows it begins as Infant.
            plant = new GameObject("Plant").AddComponent<DecorationPlant>();
            plant.animator = plant.gameObject.AddComponent<Animator>();
            var ager = Child("Ager", plant.transform, Vector2.zero).AddComponent<FiveStageAger>();
            ager.ageMeterSlider = ager.gameObject.AddComponent<Slider>();
            ager.deAgeMeterSlider = Child("De-Age Meter", ager.transform, Vector2.zero).AddComponent<Slider>();
            ager.Set("spriteHolder", plant.gameObject).Set("parentGameObject", plant.gameObject).Set("ageMeterMaxValue", 100f).Set("deAgeMeterMaxValue", 100f);
            plant.fiveStageAger = ager;
        });
        EngineHost.RunFrames(2);
        Assert.Equal(DecorationPlant.States.Infant, plant.fsm.State);

        RunUntil(() => npc.Speed.y < npc.MaxFall, 30);   // driven down faster than it falls
        RunUntil(() => !gust.gameObject.activeSelf, 30);   // spent on the ground
        // The NPC lands and keeps sliding until its horizontal speed reaches zero.
        RunUntil(() => npc.onGround && npc.Speed.x == 0, 60);
        Assert.Equal(1, npc.transform.localScale.x);   // still facing the way it slid

        RunUntil(() => !enemy.gameObject.activeSelf, 120);
        Assert.True(enemy.isDead);
        // The spikes reach 170, the far end of their patrol.
        RunUntil(() => spikes.transform.position.x >= 170, 60);
        EngineHost.RunFrames(5);
        Assert.True(spikes.transform.position.x < 170);   // turned back at its end

        // Stage steps follow the sign and size of the value: +1 takes Infant to Young, and +3 from
        // Young lands on Death.
        plant.fiveStageAger.UpdateSlider(1);
        EngineHost.RunFrames(1);
        Assert.Equal(DecorationPlant.States.Young, plant.fsm.State);
        plant.fiveStageAger.UpdateSlider(3);
        EngineHost.RunFrames(1);
        Assert.Equal(DecorationPlant.States.Death, plant.fsm.State);
        // The dead plant is moved to the IgnoreDefaults layer.
        Assert.Equal(LayerMask.NameToLayer("IgnoreDefaults"), plant.gameObject.layer);
        plant.fiveStageAger.UpdateSlider(-1);
        EngineHost.RunFrames(1);
        Assert.Equal(DecorationPlant.States.Death, plant.fsm.State);   // the dead plant no longer follows
        Assert.Empty(EngineHost.Exceptions);
    }
}
