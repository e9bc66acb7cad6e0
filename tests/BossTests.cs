/*
 * Three facts build a boss, its trigger zones and its parts inside the Level scene callback, then
 * walk the player with axis and button input and check the boss's state machine, animator states,
 * positions and the recorded camera shakes. Run steps the host one frame at a time until a
 * condition holds or a frame limit passes. The host does not fire animation events, so each fact
 * passes a Clips callback that calls the boss's event methods when Ends sees a clip finishing.
 * Most objects are built inactive, filled with Set, and only then switched on, so their components
 * start with those fields in place. Each fact ends by asserting that the host logged no
 * exceptions.
 */
using System.Collections.Generic;
using System.Linq;
using FMOD.Studio;
using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;
using Xunit;

/// The bosses' jobs, in the level the start loads, with input pressed through Rewired.
public class BossTests : LevelTest
{
    /// Runs frames, letting the clips' events fire after each, until done or maxFrames.
    static void Run(int maxFrames, System.Func<bool> done = null, System.Action clips = null)
    {
        // The condition is checked before each frame, so a condition that is already true runs no
        // frame. Run(2, null, Clips) runs exactly two. Reaching maxFrames returns quietly, and the
        // assertions that follow catch a timeout.
        for (int i = 0; i < maxFrames && (done == null || !done()); i++)
        {
            EngineHost.RunFrames(1);
            // Clips run after the frame that moved the animators, so an event fires in the frame
            // its clip reaches its end.
            clips?.Invoke();
        }
    }

    /// <summary>
    /// Returns the component on an inactive trigger box. Callers Set its fields and then switch it
    /// on, so it wakes with them.
    /// </summary>
    static T Zone<T>(string name, Vector2 position, Vector2 size) where T : Component
    {
        var go = new GameObject(name);
        go.SetActive(false);
        go.transform.position = position;
        Box(go, size, true);
        return go.AddComponent<T>();
    }

    /// <summary>
    /// Reads only layer 0 of the animator.
    /// </summary>
    static bool Is(Animator anim, string state) => anim.GetCurrentAnimatorStateInfo(0).IsName(state);

    /// Whether a one-second clip reached its end this frame, where its end event fires.
    static bool Ends(Animator anim, string state)
    {
        AnimatorStateInfo info = anim.GetCurrentAnimatorStateInfo(0);
        // If a frame advances a one-second clip by 1/60 of its length, the window is one frame
        // wide and the event fires once per pass. For example, 0.99 then 1.0067 gives true, and
        // the next frame at 1.023 gives false.
        return info.IsName(state) && info.normalizedTime >= 1 && info.normalizedTime < 1 + 1 / 60f;
    }

    /// The Remnant as its prefab holds it: three arm locations (each arm under it with its animator
    /// and event bridge), their flowers, and two clap hands under one parent, one hand high apart.
    static RemnantBoss Remnant(Player player)
    {
        var go = new GameObject("Remnant Boss");
        // Kept inactive until the arrays and fields below are set.
        go.SetActive(false);
        go.transform.position = new Vector2(300, 0);
        var boss = go.AddComponent<RemnantBoss>();
        boss.armLocations = new Transform[3];
        var flowers = new Animator[3];
        for (int i = 0; i < 3; i++)
        {
            // The locations stand 32 apart: local y 0, 32 and 64.
            boss.armLocations[i] = Child("Arm Location " + i, go.transform, new Vector2(0, i * 32)).transform;
            var arm = Child("Arm", boss.armLocations[i], Vector2.zero);
            arm.AddComponent<Animator>();
            arm.AddComponent<RemnantBossArm>().Set("remnantBoss", boss);
            flowers[i] = Child("Flower " + i, boss.armLocations[i], Vector2.zero).AddComponent<Animator>();
        }
        // A root object at world (150, 0), not under the boss.
        var claps = Child("Clap Arms", null, new Vector2(150, 0));
        var hands = new Transform[2];
        for (int i = 0; i < 2; i++)
        {
            // Hands start at world (150, 16) and (190, 16). Hand 1's 16-high box then spans y 8 to
            // 24, below the clap reset zone at (190, 40), which spans y 36 to 44.
            var hand = Child("Clap Hand " + i, claps.transform, new Vector2(i * 40, 16));
            Box(hand, new Vector2(16, 16), true);
            hand.AddComponent<Animator>();
            hand.AddComponent<RemnantBossClap>().Set("remnantBoss", boss).Set("screenShakeName", "Clap");
            hands[i] = hand.transform;
        }
        boss.Set("flowerAnims", flowers).Set("clapArmsTF", hands).Set("player", player)
            .Set("armResetDelay", 0.5f).Set("armAttackDur", 1f).Set("originalClapAttackCD", 0.5f);
        // Switched on last, so the boss wakes with its arms, flowers and hands already set.
        go.SetActive(true);
        return boss;
    }

    /// The Remnant's controllers as their clips run them: an arm's Extend calls ExtendArm at its
    /// end and holds; Retract calls RetractArm and goes Idle; a clap hand's Extend shakes the
    /// screen and calls AddClapCounter at its end.
    static void RemnantClips(RemnantBoss boss)
    {
        foreach (Transform location in boss.armLocations)
        {
            // The arm is the location's first child; the flower was added after it.
            Animator arm = location.GetChild(0).GetComponent<Animator>();
            if (Ends(arm, "Extend")) arm.GetComponent<RemnantBossArm>().ExtendArm();
            // The clip itself does nothing afterwards, so Idle is played here as the prefab's
            // Retract would move on.
            if (Ends(arm, "Retract")) { arm.GetComponent<RemnantBossArm>().RetractArm(); arm.Play("Idle"); }
        }
        // Only active clap hands are found.
        foreach (RemnantBossClap hand in Object.FindObjectsOfType<RemnantBossClap>())
            if (Ends(hand.GetComponent<Animator>(), "Extend")) { hand.ScreenShake(); hand.AddClapCounter(); }
    }

    [Fact]
    public void The_Remnant_blooms_and_extends_arms_in_stage_1_claps_in_stage_2_and_resets_its_stage_on_respawn()
    {
        RemnantBoss boss = null;
        GameObject clapReset = null;
        Player player = Level(() =>
        {
            boss = Remnant(GameManager.instance.player);
            // The stage 1 zone stands at x 40, the stage 2 zone at x 120, and the shift zone at x
            // -40, so walking right meets the stages in order.
            Zone<RemnantBossHandler>("Stage 1", new Vector2(40, 8), new Vector2(8, 16)).Set("remnantBoss", boss).Set("isFirstHandler", true)
                .Set("setStageNum", 1).gameObject.SetActive(true);
            Zone<RemnantBossHandler>("Stage 2", new Vector2(120, 8), new Vector2(8, 16)).Set("remnantBoss", boss)
                .Set("setStageNum", 2).Set("clapAttackCD", 2f).gameObject.SetActive(true);
            // The object is kept so the fact can check later that respawning switches this zone
            // off.
            clapReset = Zone<RemnantBossClapReset>("Clap Reset", new Vector2(190, 40), new Vector2(8, 8)).Set("remnantBoss", boss).gameObject;
            clapReset.SetActive(true);
            Zone<RemnantBossShift>("Shift Zone", new Vector2(-40, 8), new Vector2(16, 16)).Set("launchForce", 300f)
                .Set("allowedShiftDirection", new[] { false, false, true, false, false, false, false, false })
                .Set("remnantBossAnim", boss.gameObject.AddComponent<Animator>()).gameObject.SetActive(true);
        });
        // Each arm's animator, read from the first child of its location.
        Animator[] arms = boss.armLocations.Select(l => l.GetChild(0).GetComponent<Animator>()).ToArray();
        Animator[] flowers = (Animator[])boss.Get("flowerAnims");
        void Clips() => RemnantClips(boss);

        Input.SetAxis("Horizontal", 1);
        // Walks right until the stage 1 zone is met.
        Run(120, () => boss.currBossStage == 1, Clips);
        Input.SetAxis("Horizontal", 0);
        Run(2, null, Clips);
        // A flower blooms within two frames of stage 1.
        int first = System.Array.FindIndex(flowers, f => Is(f, "Bloom"));
        Assert.NotEqual(-1, first);
        Run(40, null, Clips);   // the reset delay
        Assert.True(Is(arms[first], "Extend"));
        Assert.True(Is(flowers[first], "Close"));
        // 62 frames cover the one-second Extend clip plus a margin, so its end calls ExtendArm.
        Run(62, null, Clips);   // the arm reaches out; the next flower blooms while it holds
        int next = System.Array.FindIndex(flowers, f => Is(f, "Bloom"));
        Assert.NotEqual(first, next);
        Assert.InRange(next, 0, 2);
        // Another clip length on, the first arm retracts while the arm under the next flower
        // extends.
        Run(62, null, Clips);
        Assert.True(Is(arms[first], "Retract"));
        Assert.True(Is(arms[next], "Extend"));

        Input.SetAxis("Horizontal", 1);
        // Walks on to the stage 2 zone at x 120.
        Run(120, () => boss.currBossStage == 2, Clips);
        Input.SetAxis("Horizontal", 0);
        Transform[] hands = (Transform[])boss.Get("clapArmsTF");
        Run(2, null, Clips);
        // Hand 0 extends first in stage 2.
        Assert.True(Is(hands[0].GetComponent<Animator>(), "Extend"));
        Run(10, null, Clips);
        // Stage 2 leaves no arm extending and no flower blooming.
        Assert.True(arms.All(a => !Is(a, "Extend")));
        Assert.True(flowers.All(f => !Is(f, "Bloom")));
        // The hand's Extend end shakes with the "Clap" preset, which the shake stub records in
        // ShakesPlayed.
        Run(60, () => ProCamera2DShake.Instance.ShakesPlayed.Contains("Clap"), Clips);
        Run(3, null, Clips);
        // At y 32, hand 1's box spans 24 to 40 and overlaps the reset zone's 36 to 44. Before this
        // it did not.
        Assert.Equal(32, hands[1].position.y);   // stacked one hand above the first
        // The value matches originalClapAttackCD, not the 2 that the stage 2 zone set.
        Assert.Equal(0.5f, boss.Get("clapAttack_CD"));   // its hand reached the reset zone
        Run(200, () => Is(hands[1].GetComponent<Animator>(), "Extend"), Clips);

        // Respawning must undo the clap: hand 1 goes back to y 16, hand 0 goes to Empty and the
        // reset zone is switched off, while the stage stays at 2.
        player.Die();
        Run(60, () => !player.isDead, Clips);
        Assert.Equal(16, hands[1].position.y);
        Assert.Equal(2, boss.currBossStage);
        Assert.True(Is(hands[0].GetComponent<Animator>(), "Empty"));
        Assert.False(clapReset.activeSelf);

        // In its shift zone, time stopped, the player shifts; only Up launches, and it de-ages the boss.
        Input.SetAxis("Horizontal", -1);
        // Walks left toward the shift zone at x -40; the walk stops once canShift turns false.
        Run(60, () => !player.canShift);
        Input.SetAxis("Horizontal", 0);
        // Time is stopped for the frame before Shift is pressed and the frame it is pressed, then
        // started again after the release.
        Time.timeScale = 0;
        Run(1);
        Input.Press("Shift");
        Run(1);
        Input.Release("Shift");
        Time.timeScale = 1;
        Run(2);
        Assert.Equal(Player.States.LaunchMode, player.fsm.State);
        // Index 1 is false in the shift zone's allowedShiftDirection, and it reaches the player's
        // shift here.
        Assert.False(player.playerShift.allowedDirection[1]);
        Input.SetAxis("Vertical", 1);
        Input.Press("Jump");
        Run(2);
        Input.Release("Jump");
        Input.SetAxis("Vertical", 0);
        Assert.Equal(Player.States.Normal, player.fsm.State);
        // Checked above 250 rather than equal to the zone's launchForce of 300.
        Assert.True(player.Speed.y > 250);
        Assert.True(Is(boss.GetComponent<Animator>(), "DeAge"));
        // After the launch, every direction is allowed again.
        Assert.True(player.playerShift.allowedDirection.All(d => d));
        Assert.Empty(EngineHost.Exceptions);
    }

    /// The Vestige as its prefab holds it: a trigger body with its animator, and its laser, off.
    static VestigeBoss Vestige(Transform spawn)
    {
        var go = new GameObject("Vestige Boss");
        go.SetActive(false);
        // The body is a 16 by 32 trigger.
        Box(go, new Vector2(16, 32), true);
        var boss = go.AddComponent<VestigeBoss>();
        boss.bossSpawnPosition = spawn;
        boss.floatingEventPath = "event:/Vestige/Floating";
        // The laser child starts switched off; the laser sweep turns it on.
        boss.Set("animator", go.AddComponent<Animator>()).Set("laserGO", Child("Laser", go.transform, Vector2.zero, false))
            .Set("chargeSpeed", 200f).Set("chargeCD", 1f).Set("laserSetupSpeed", 200f);
        go.SetActive(true);
        return boss;
    }

    static GameObject Mine(Vector2 position)
    {
        // Mines stay inactive with their 0.5 s timeToActivate until the mines handler switches
        // them on.
        var mine = Zone<VestigeBossMines>("Mine", position, new Vector2(16, 8)).Set("timeToActivate", 0.5f).gameObject;
        mine.AddComponent<Animator>();
        return mine;
    }

    /// <summary>
    /// A root transform, used as a target position.
    /// </summary>
    static Transform Point(string name, float x, float y) => Child(name, null, new Vector2(x, y)).transform;

    [Fact]
    public void The_Vestige_charges_plunges_mines_resets_on_respawn_then_sweeps_its_laser_and_charges_again()
    {
        VestigeBoss boss = null;
        GameObject[] mines = null;
        Player player = Level(() =>
        {
            boss = Vestige(Point("Boss Spawn", 100, 16));
            // Meeting this zone at x 20 moves the boss's spawn to (120, 16), which is checked
            // after the respawn.
            Zone<VestigeBossPlayerSpawnTrigger>("Boss Spawn Zone", new Vector2(20, 8), new Vector2(4, 16)).Set("vestigeBoss", boss)
                .Set("newBossSpawnPosition", Point("Boss Spawn 2", 120, 16)).gameObject.SetActive(true);
            var charge = Zone<VestigeBossPlayerChargeTrigger>("Charge Zone", new Vector2(40, 8), new Vector2(4, 16)).Set("vestigeBoss", boss)
                .Set("playerWayPointCount", 1);
            charge.gameObject.AddComponent<VestigeBossChargeHandler>().chargeWayPoints = new List<Transform> { Point("Way Point 0", 150, 16), Point("Way Point 1", 250, 16) };
            charge.gameObject.SetActive(true);
            // Mines lie at x 60 and 80 on the player's path.
            mines = new[] { Mine(new Vector2(60, 4)), Mine(new Vector2(80, 4)) };
            var handler = new GameObject("Mines").AddComponent<VestigeBossMinesHandler>().Set("vestigeBossMinesGO", mines).Set("secondsBetweenSetup", 0.2f);
            Zone<VestigeBossMinesTrigger>("Mines Zone", new Vector2(250, 16), new Vector2(8, 32)).Set("vestigeBossMinesHandler", handler).gameObject.SetActive(true);
            // Walking left meets the laser start at x -40 before the laser end at x -70.
            Zone<VestigeBossPlayerLaserTrigger>("Laser Start", new Vector2(-40, 8), new Vector2(4, 16)).Set("vestigeBoss", boss).Set("isStartingTrigger", true)
                .Set("teleportedPos", Point("Laser Fall", -100, 60)).Set("laserStartPos", Point("Laser Start Pos", -100, 16))
                .Set("laserEndPos", Point("Laser End Pos", 100, 16)).Set("timeToMove", 1f).gameObject.SetActive(true);
            Zone<VestigeBossPlayerLaserTrigger>("Laser End", new Vector2(-70, 8), new Vector2(4, 16)).Set("vestigeBoss", boss)
                .Set("startChargePos", Point("Charge Start", 100, 16)).gameObject.SetActive(true);
        });
        Animator anim = boss.GetComponent<Animator>();
        // The FMOD instance for the floating event, whose playback state is read during the
        // charge.
        EventInstance floating = (EventInstance)boss.Get("floatingSound");
        // The clips' events: the plunge sets the mines up, the blast starts the sweep.
        void Clips()
        {
            if (Ends(anim, "SwordPlunge")) boss.SetupMinesAnimCall();
            if (Ends(anim, "LaserBlast")) boss.LaserAttackAnimCall();
        }

        Input.SetAxis("Horizontal", 1);
        // Walks right through the spawn zone at x 20 into the charge zone at x 40.
        Run(60, () => boss.fsm.State == VestigeBoss.States.Charge, Clips);
        Input.SetAxis("Horizontal", 0);
        Run(3, null, Clips);
        Assert.True(Is(anim, "Charge"));
        floating.getPlaybackState(out PLAYBACK_STATE state);
        Assert.Equal(PLAYBACK_STATE.PLAYING, state);
        Run(120, () => boss.fsm.State == VestigeBoss.States.Mines, Clips);
        // The mines zone spans x 246 to 254. The boss's 16-wide body reaches it once its centre
        // passes x 238.
        Assert.InRange(boss.transform.position.x, 230, 250);   // stopped where it met the mines zone
        Assert.True(Is(anim, "SwordPlunge"));
        // The SwordPlunge end calls SetupMinesAnimCall, and the handler then switches the mines on
        // 0.2 s apart.
        Run(90, null, Clips);
        Assert.True(mines.All(m => m.activeSelf));

        Input.SetAxis("Horizontal", 1);
        // The mine at x 60 spans x 52 to 68, so the player stops inside its reach.
        Run(60, () => player.transform.position.x >= 56, Clips);
        Input.SetAxis("Horizontal", 0);
        Run(40, () => player.isDead, Clips);
        Assert.True(Is(mines[0].GetComponent<Animator>(), "ReadyUp"));
        Assert.True(player.isDead);
        // Respawning puts the boss back in Normal at the spawn set by the spawn zone and switches
        // the mines off.
        Run(60, () => !player.isDead, Clips);
        Assert.Equal(VestigeBoss.States.Normal, boss.fsm.State);
        Assert.Equal(new Vector2(120, 16), (Vector2)boss.transform.position);
        Assert.True(mines.All(m => !m.activeSelf));

        Input.SetAxis("Horizontal", -1);
        Run(60, () => Is(anim, "LaserFall"), Clips);
        Input.SetAxis("Horizontal", 0);
        // The boss waits at laserStartPos, not at the teleport point (-100, 60).
        Run(60, () => boss.fsm.State == VestigeBoss.States.Laser, Clips);
        Assert.Equal(new Vector2(-100, 16), (Vector2)boss.transform.position);
        // The LaserBlast end calls LaserAttackAnimCall, which switches the laser on and starts the
        // sweep toward laserEndPos at x 100.
        Run(62, null, Clips);
        Assert.True(((GameObject)boss.Get("laserGO")).activeSelf);
        Assert.True(boss.transform.position.x > -100);   // sweeping toward its end
        Input.SetAxis("Horizontal", -1);
        // Walks left on to the laser end zone at x -70, which sends the boss to Charge.
        Run(60, () => boss.fsm.State == VestigeBoss.States.Charge, Clips);
        Input.SetAxis("Horizontal", 0);
        Assert.False(((GameObject)boss.Get("laserGO")).activeSelf);
        Run(30, null, Clips);
        Assert.True(boss.transform.position.x > 100);   // charging from the sweep's end to its first way point
        Assert.Empty(EngineHost.Exceptions);
    }

    static GameObject Part(string name, Transform parent, Vector2 localPosition, Vector2 size, bool active = true)
    {
        // A child trigger box, switched on unless active is false.
        var go = Child(name, parent, localPosition, active);
        Box(go, size, true);
        return go;
    }

    /// The Spectre as its prefab holds it: a body, Gluttony's suck range and mouth, Greed's reach
    /// with its grab point, and Pride's push; each sin's parts are switched on by its animation.
    static SpectreBoss Spectre(Vector2 position)
    {
        var go = new GameObject("Spectre Boss") { tag = "Enemy" };
        go.SetActive(false);
        go.transform.position = position;
        // The body is a 32 by 32 trigger on the Enemy layer.
        Box(go, new Vector2(32, 32), true, "Enemy");
        var boss = go.AddComponent<SpectreBoss>();
        boss.suckSpeed = new Vector2(60, 60);
        boss.suckProjectileSpeed = 80;
        // The grab point sits on the body's own origin, so held things end at the boss's position
        // (200, 40).
        boss.Set("startState", SpectreBoss.States.Gluttony).Set("grabPoint", Child("Grab Point", go.transform, Vector2.zero).transform)
            .Set("pushSpeed", 200f).Set("stunDuration", 1f).Set("shotCD", 0.5f).Set("shotSpeed", 120f).Set("shotDuration", 3f);
        var suck = Child("Suck", go.transform, Vector2.zero);
        // A 70-unit trigger circle. Its two handlers share it, and turning it off is what lets a
        // sucked player go.
        var range = suck.AddComponent<CircleCollider2D>();
        range.radius = 70;
        range.isTrigger = true;
        suck.AddComponent<GluttonySuckCollider>().Set("spectreBoss", boss);
        suck.AddComponent<GluttonyTriggerCollider>().Set("spectreBoss", boss);
        Part("Mouth", go.transform, Vector2.zero, new Vector2(16, 16)).AddComponent<GluttonyEatCollider>().Set("spectreBoss", boss);
        // Greed's reach starts off, below the body; Sin switches it on.
        Part("Greed", go.transform, new Vector2(0, -24), new Vector2(48, 48), false).AddComponent<GreedCollider>().Set("spectreBoss", boss);
        go.SetActive(true);
        return boss;
    }

    /// A shot as its pool makes it: a small trigger sprite, switched off until fired.
    static T Shot<T>(string name, LayerMask hits, float speed) where T : ProjectileShot
    {
        var go = new GameObject(name);
        // Kept inactive until Fire positions and aims it.
        go.SetActive(false);
        go.AddComponent<SpriteRenderer>();
        Box(go, new Vector2(4, 4), true);
        T shot = go.AddComponent<T>();
        shot.shotCollision = hits;
        shot.shotSpeed = speed;
        // The same three-second timer for every shot built here.
        shot.shotTimer = 3;
        return shot;
    }

    static void Fire(ProjectileShot shot, Vector2 from, Vector2 to)
    {
        shot.transform.position = from;
        // Turns the shot toward its target. Firing from (260, 100) to (0, 100) gives Atan2(0,
        // -260), which is 180 degrees, facing left.
        shot.transform.rotation = Quaternion.Euler(0, 0, Mathf.Atan2(to.y - from.y, to.x - from.x) * Mathf.Rad2Deg);
        // Switched on last, so it starts from this position and rotation.
        shot.gameObject.SetActive(true);
    }

    [Fact]
    public void The_Spectre_eats_what_it_sucks_is_stunned_by_a_glowbug_bomb_grabs_shoots_and_teleports_to_push()
    {
        SpectreBoss boss = null;
        GlowbugBomb bomb = null;
        EnvyShot envy = null;
        Player player = Level(() =>
        {
            boss = Spectre(new Vector2(200, 40));
            var blast = new GameObject("Glowbug Blast");
            blast.SetActive(false);
            blast.AddComponent<SpriteRenderer>();
            Box(blast, new Vector2(24, 24), true);
            blast.AddComponent<Particle>();
            blast.AddComponent<GlowbugBlast>();
            bomb = Shot<GlowbugBomb>("Glowbug Bomb", LayerMask.GetMask("Ground", "Solid", "Player"), 60);
            bomb.glowBugBlastPrefab = blast;
            envy = Shot<EnvyShot>("Envy Shot", LayerMask.GetMask("Ground", "Solid", "Player"), 120);
            envy.spectreBoss = boss;
            // The Envy shot is set as the boss's shot prefab; the boss's envyShotPool starts
            // empty.
            boss.Set("shotPrefab", envy.gameObject);
            // The Pride trigger is a root object at x 60, not one of the boss's parts, so Sin
            // leaves it alone.
            Part("Pride", null, new Vector2(60, 8), new Vector2(8, 16)).AddComponent<PrideTeleportTrigger>().Set("spectreBoss", boss).Set("pushDirection", Vector2.left)
                .Set("teleportPos", Child("Pride Teleport", null, new Vector2(80, 40)).transform);
            // A solid wall at x -60, 8 wide, so its right face is at x -56.
            Box(Child("Wall", null, new Vector2(-60, 20)), new Vector2(8, 40), false, "Solid");
        });
        // The sin the boss is in and the parts its animation shows for it.
        void Sin(SpectreBoss.States sin, params string[] parts)
        {
            // Changes the boss's state and shows only the named parts, as that sin's animation
            // would. Parts not named are switched off.
            boss.fsm.ChangeState(sin);
            foreach (string name in new[] { "Suck", "Mouth", "Greed" })
                boss.transform.Find(name).gameObject.SetActive(parts.Contains(name));
        }

        // Gluttony pulls the walking player in and eats them, facing left by its flipped scale too.
        boss.Facing = Facings.Left;
        // The boss faces left by both its Facing and a flipped scale.
        boss.transform.localScale = new Vector3(-1, 1, 1);
        Input.SetAxis("Horizontal", 1);
        Run(120, () => player.isSucked);
        Input.SetAxis("Horizontal", 0);
        Run(2);
        // A pull toward the boss, which stands to the right of the player and above him, so both
        // speed components are positive.
        Assert.True(player.Speed.x > 0 && player.Speed.y > 0);
        boss.Facing = Facings.Right;
        boss.transform.localScale = Vector3.one;
        // Turned off with the player inside, the suck lets go of him.
        GameObject suck = boss.transform.Find("Suck").gameObject;
        // No frame runs between switching the suck off and the check, so switching off alone lets
        // go of the player.
        suck.SetActive(false);
        Assert.False(player.isSucked);
        suck.SetActive(true);
        Run(120, () => player.isDead);
        // The player is eaten and dies near the boss's x of 200.
        Assert.InRange(player.transform.position.x, 180, 220);
        Run(60, () => !player.isDead);

        // A glowbug's bomb is sucked into its mouth and stuns it till the blast and its stun are over.
        Fire(bomb, new Vector2(260, 100), new Vector2(0, 100));
        // The bomb flies left at y 100 into the suck range.
        Run(120, () => boss.fsm.State == SpectreBoss.States.Stunned);
        Assert.False(bomb.gameObject.activeSelf);
        Assert.True(bomb.glowBugBlast.activeSelf);
        // After 60 frames the boss is still stunned. By 120 frames, after the blast and the 1 s
        // stunDuration, it is back in Gluttony.
        Run(60);
        Assert.Equal(SpectreBoss.States.Stunned, boss.fsm.State);
        Run(60);
        Assert.Equal(SpectreBoss.States.Gluttony, boss.fsm.State);

        // Greed holds one thing at a time at its grab point: a shot until it times out, then the
        // player until the player's hold time is out.
        Sin(SpectreBoss.States.Greed, "Greed");
        // The shot is fired along y 16 toward the boss at x 200.
        Fire(envy, new Vector2(120, 16), new Vector2(200, 16));
        // A shot speed of 0 marks the shot as grabbed.
        Run(60, () => envy.shotSpeed == 0);
        Run(2);
        Assert.Equal(new Vector2(200, 40), (Vector2)envy.transform.position);
        // Greed holds only one thing at a time, so the player is grabbed only after the shot is
        // gone.
        Run(180, () => !envy.gameObject.activeSelf);
        Input.SetAxis("Horizontal", 1);
        Run(120, () => player.fsm.State == Player.States.Grabbed);
        Input.SetAxis("Horizontal", 0);
        Run(60);
        Assert.Equal(new Vector2(200, 40), (Vector2)player.transform.position);
        Run(90, () => player.fsm.State != Player.States.Grabbed);
        Run(30);
        Assert.Equal(Player.States.Normal, player.fsm.State);
        // Released, the player is back in Normal and lands at y 8.
        Assert.Equal(8, player.transform.position.y);

        // Envy fires shot after shot from the boss at the player; the first passes through the
        // boss and kills him. Frozen time holds the shooting, and the other sins fire none.
        var shots = (List<GameObject>)boss.Get("envyShotPool");
        Assert.Empty(shots);
        Sin(SpectreBoss.States.Envy);
        // With no parts shown, Envy fires from its pool at the player.
        Run(120, () => player.isDead);
        Assert.True(player.isDead);
        Assert.Contains("ProjectileShake", ProCamera2DShake.Instance.ShakesPlayed);
        // The one shot fired so far is switched off after it kills the player.
        Assert.False(Assert.Single(shots).activeSelf);
        Run(60, () => !player.isDead);
        Run(60);
        Assert.True(shots.Count(g => g.activeSelf) >= 2);
        GameManager.instance.isTimeFrozen = true;
        // The count and positions are kept so the fact can check that frozen time neither moves
        // shots nor adds any.
        int fired = shots.Count;
        Vector3[] at = shots.Select(g => g.transform.position).ToArray();
        Run(60);
        Assert.Equal(at, shots.Select(g => g.transform.position));
        GameManager.instance.isTimeFrozen = false;
        Sin(SpectreBoss.States.Pride);
        // Pride fires no new shot, so the pool count stays where Envy left it while its shots run
        // out.
        Run(300, () => shots.All(g => !g.activeSelf) && !player.isDead);
        Assert.Equal(fired, shots.Count);

        // Pride appears beside the player who steps on its trigger and pushes them off to the wall.
        Input.SetAxis("Horizontal", 1);
        // Walks right onto the Pride trigger at x 60.
        Run(60, () => player.fsm.State == Player.States.SpectrePush);
        Input.SetAxis("Horizontal", 0);
        // The boss appears at the trigger's teleportPos.
        Assert.Equal(new Vector2(80, 40), (Vector2)boss.transform.position);
        // The push is the boss's pushSpeed of 200 along the trigger's pushDirection of left.
        Assert.Equal(-200, player.Speed.x);
        Run(60, () => player.fsm.State != Player.States.SpectrePush);
        Assert.Equal(Player.States.Normal, player.fsm.State);
        // The push ends with the player at x -52, a few units right of the wall's face at x -56.
        Assert.Equal(-52, player.transform.position.x);
        Assert.Equal(fired, shots.Count);
        Assert.Empty(EngineHost.Exceptions);
    }
}
