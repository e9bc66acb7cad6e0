/*
 * Tests time battles in a level built by Level's callback. Manager makes the countdown with a
 * hidden slider, and StartZone puts the trigger that picks a duration preset at the spawn point.
 * Body and TimePortal build companion bodies and portals as their prefabs hold them. A battle
 * starts when the player leaves the start zone; the timer drains the slider and kills the player
 * at zero, and the respawn resets timer and portals. The recorder writes a companion's positions,
 * speeds and input to JSON, and the replay trigger plays such a track on an inactive body offset
 * from the level.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// Time battles in the start's level: the countdown, its portals, the companion's recorded track
/// and the portals the replayed companion opens.
public class TimeBattleTests : LevelTest
{
    /// The countdown on its hidden slider: presets of 1 to 5 s, the last half second draining twice as fast.
    static TimeBattleManager Manager()
    {
        var slider = Make<Slider>("Time Slider");
        slider.gameObject.SetActive(false);
        // The presets are picked by TimeBattleDuration: the tests expect Short to give 2 s and
        // Medium 3 s.
        return Make<TimeBattleManager>("Time Battle Manager").Set("slider", slider).Set("timeBattleDurationValues", new float[] { 1, 2, 3, 4, 5 })
            .Set("clutchTimerValue", 0.5f).Set("clutchTimerMultiplier", 2f);
    }

    /// The zone at the spawn point that sets the timer (and the exit of the player's portal) and starts it once left.
    static TimeBattleTrigger StartZone(TimeBattleManager manager, TimeBattleManager.TimeBattleDuration preset, Portal exit = null)
        => Trigger<TimeBattleTrigger>("Time Battle Start", new Vector2(0, 8), new Vector2(16, 16))
            .Set("timeBattleManager", manager).Set("timerDurationPreset", preset).Set("targetViExitPortal", exit);

    /// A companion body as its prefab holds it (left inactive): a Player with a sprite and animator.
    static Player Body(string name, Vector2 position, bool isVi)
    {
        // Inactive from the start, so the Player component added below does not wake until isVi,
        // animator and the masks are set.
        var go = new GameObject(name) { layer = LayerMask.NameToLayer("Player") };
        go.SetActive(false);
        go.transform.position = position;
        go.AddComponent<BoxCollider2D>().size = new Vector2(8, 16);
        var body = go.AddComponent<Player>();
        body.isVi = isVi;
        // The animator sits on a child sprite, so tests read states from body.animator rather than
        // from the body's own object.
        body.animator = Make<SpriteRenderer>("Sprite", position, go.transform).gameObject.AddComponent<Animator>();
        body.solid_layer = body.ground_layer = LayerMask.GetMask("Ground", "Solid");
        return body;
    }

    /// A portal as its prefab holds it: trigger box and animator, then the portal (which requires a collider).
    static TimeBattlePortal TimePortal(string name, Vector2 position, Vector2 teleportPos)
    {
        // Yields an object with the trigger box and Animator; the landing point is a separate
        // Transform at teleportPos.
        GameObject go = Trigger<Animator>(name, position, new Vector2(8, 16)).gameObject;
        return go.AddComponent<TimeBattlePortal>().Set("teleportPos", Make<Transform>(name + " Exit", teleportPos));
    }

    [Fact]
    public void The_start_zone_sets_the_timer_starts_it_when_left_the_player_dies_at_zero_and_respawning_resets_it()
    {
        TimeBattleManager manager = null;
        // Short preset: 2 s on the clock.
        Player player = Level(() => StartZone(manager = Manager(), TimeBattleManager.TimeBattleDuration.Short));
        var slider = (Slider)manager.Get("slider");
        EngineHost.RunFrames(2);
        Assert.True(slider.gameObject.activeSelf);
        // The zone shows the slider and loads 2 into it before the timer starts.
        Assert.Equal(2, slider.value);
        Assert.False(manager.isTimeStarted);

        Input.SetAxis("Horizontal", 1);
        RunUntil(() => manager.isTimeStarted);
        Input.SetAxis("Horizontal", 0);
        // Traced: the first 1.5 s drain at normal rate down to 0.5, then 0.15 s at double rate
        // drains 0.3, leaving 0.2, inside 0.1 to 0.3.
        EngineHost.RunFrames(99);   // 1.65 s
        Assert.False(player.isDead);
        Assert.InRange(slider.value, 0.1f, 0.3f);   // the last half second drains twice as fast
        // At double rate the last 0.2 takes 0.1 s, 6 frames; 12 frames leave a margin.
        EngineHost.RunFrames(12);
        Assert.True(player.isDead);

        // 40 frames for the respawn, after which the timer is back at the preset and stopped until
        // the zone is left again.
        EngineHost.RunFrames(40);
        Assert.False(player.isDead);
        Assert.Equal(2, manager.timer);
        Assert.Equal(2, slider.value);
        Assert.False(manager.isTimeStarted);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void A_portal_needing_Vi_lets_the_player_through_once_she_passed_and_the_players_portal_launches_from_the_exit()
    {
        TimeBattleManager manager = null;
        TimeBattlePortal timePortal = null, playersPortal = null;
        Portal exit = null;
        Player vi = null;
        Player player = Level(() =>
        {
            manager = Manager();
            // The exit the start zone hands to the player's portal; exitForce 150 launches the
            // player out of it.
            exit = Make<Portal>("Exit Portal", new Vector2(150, 40));
            exit.gameObject.AddComponent<Animator>();
            exit.exitPoint = exit.transform;
            exit.exitForce = 150;
            StartZone(manager, TimeBattleManager.TimeBattleDuration.VeryLong, exit);
            // Vi starts behind the player, so the player reaches the portal first.
            vi = Body("Vi", new Vector2(-40, 8), true);
            vi.gameObject.SetActive(true);
            // Needs Vi: the player is held until she arrives, then both go through, the player to
            // -100 and Vi to her own landing at -60.
            timePortal = TimePortal("Time Portal", new Vector2(40, 8), new Vector2(-100, 8)).Set("isTimePortal", true).Set("isViRequired", true)
                .Set("viTeleportPos", Make<Transform>("Vi Landing", new Vector2(-60, 8))).Set("timeBattleManager", manager);
            playersPortal = TimePortal("Players Portal", new Vector2(-120, 8), Vector2.zero).Set("isPlayersPortal", true);
        });
        player.viTimeBattlePortal = playersPortal;   // the scene hands the player its own portal

        Input.SetAxis("Horizontal", 1);
        // The player walks into the portal at x 40 and is expected to stay on this side of it.
        RunUntil(() => player.transform.position.x >= 36);
        Input.SetAxis("Horizontal", 0);
        EngineHost.RunFrames(5);
        Assert.True(player.transform.position.x > 30);   // not through before Vi
        Assert.True(manager.isActivated);

        vi.transform.position = new Vector2(40, 8);   // Vi reaches the portal
        EngineHost.RunFrames(3);
        Assert.Equal(new Vector2(-60, 8), (Vector2)vi.transform.position);
        Assert.Equal(new Vector2(-100, 8), (Vector2)player.transform.position);
        // The teleport also zeroes the player's speed and ends the manager's activation.
        Assert.Equal(Vector2.zero, player.Speed);
        Assert.False(manager.isActivated);

        Input.SetAxis("Horizontal", -1);
        // Walking left from -100 into the player's portal at -120 brings the player out of the
        // exit at (150, 40).
        RunUntil(() => player.transform.position.x > 100, 60);
        Input.SetAxis("Horizontal", 0);
        Assert.Same(exit, player.viPortal);
        Assert.True(player.transform.position.y >= 40);
        Assert.True(player.Speed.y > 100);   // launched up out of the exit
        Assert.True(exit.animator.GetCurrentAnimatorStateInfo(0).IsName("Activated"));

        // Death and 40 frames of respawn close the player's own portal.
        player.Die();
        EngineHost.RunFrames(40);
        Assert.False(playersPortal.gameObject.activeSelf);   // the player's own portal closes on respawn
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void The_record_controller_records_the_companion_to_json_and_replays_the_track()
    {
        // dataPath is swapped for the test folder so the recorder writes its JSON there; the
        // original is put back near the end.
        string appData = Application.dataPath;
        Application.dataPath = dataPath;
        Directory.CreateDirectory(Path.Combine(dataPath, "Ageless", "TimeBattle Data"));
        Player vi = null;
        TimeBattleRecordController recorder = null;
        Level(() =>
        {
            vi = Body("Vi", new Vector2(40, 8), true);
            vi.gameObject.SetActive(true);
            recorder = Make<TimeBattleRecordController>("Recorder").Set("recordedTF", vi.transform).Set("dataName", "Track");
        });
        EngineHost.RunFrames(2);

        // While F1 is held, one sample is recorded per frame as Vi walks right; F2 then writes
        // Track.json.
        UnityEngine.Input.Press(KeyCode.F1);   // recording hands the body to the input
        Input.SetAxis("Horizontal", 1);
        EngineHost.RunFrames(30);
        UnityEngine.Input.Release(KeyCode.F1);
        Input.SetAxis("Horizontal", 0);
        UnityEngine.Input.Press(KeyCode.F2);
        EngineHost.RunFrames(1);
        UnityEngine.Input.Release(KeyCode.F2);
        string json = File.ReadAllText(Path.Combine(dataPath, "Ageless", "TimeBattle Data", "Track.json"));
        var track = JsonUtility.FromJson<TimeBattleViData>(json);
        // 30 frames held give 30 samples: the first at Vi's start (40, 8), the last with input (1,
        // 0).
        Assert.Equal(30, track.vec2List.Count);
        Assert.Equal(new Vector2(40, 8), track.vec2List[0]);
        Assert.True(track.vec2List[29].x > 70);
        Assert.Equal(new Vector2(1, 0), track.playerMove[29]);

        // F3 replays from the TextAsset: Vi is put on the first sample and loses control.
        recorder.Set("timeBattleViDataFile", new TextAsset(json));
        UnityEngine.Input.Press(KeyCode.F3);
        EngineHost.RunFrames(1);
        UnityEngine.Input.Release(KeyCode.F3);
        Assert.Equal(track.vec2List[0], (Vector2)vi.transform.position);
        Assert.False(vi.canMove);
        // 29 more frames reach the 30th sample, with the recorded moveX replayed as well.
        EngineHost.RunFrames(29);
        Assert.Equal(track.vec2List[29], (Vector2)vi.transform.position);
        Assert.Equal(1, vi.moveX);   // the recorded input too
        // Two frames after the track ends, control is back and recording is off.
        EngineHost.RunFrames(2);
        Assert.True(vi.canMove);
        Assert.False(vi.isRecording);
        Application.dataPath = appData;
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void Leaving_the_start_replays_Vis_track_who_opens_a_portal_for_the_player_and_respawning_closes_it()
    {
        const float Off = 30000;   // the trigger's default offset of the replay
        var track = new TimeBattleViData { vec2List = new List<Vector2>(), speed = new List<Vector2>(), playerMove = new List<Vector2>() };
        // Adds one frame of track at y 8; playerMove x is 1 while moving and 0 while standing.
        void Sample(float x, float speed)
        {
            track.vec2List.Add(new Vector2(x, 8));
            track.speed.Add(new Vector2(speed, 0));
            track.playerMove.Add(new Vector2(speed > 0 ? 1 : 0, 0));
        }
        // 5 moving samples, 20 standing at x 60, then 10 walking from 200 to 236: 35 frames in
        // all.
        for (int i = 0; i < 5; i++) Sample(10 * i, 90);
        for (int i = 0; i < 20; i++) Sample(60, 0);   // Vi stands still in the portal spot
        for (int i = 0; i < 10; i++) Sample(200 + 4 * i, 90);   // and walks out of the exit

        TimeBattleManager manager = null;
        Player recorded = null;
        TimeBattlePortal portal = null;
        TimeBattleViPortalExit portalExit = null;
        Player player = Level(() =>
        {
            manager = Manager();
            StartZone(manager, TimeBattleManager.TimeBattleDuration.Medium);
            // Built with isVi false; the test expects the replay to set it.
            recorded = Body("Recorded Vi", Vector2.zero, false);
            var replay = Trigger<TimeBattleRecordTrigger>("Replay Start", new Vector2(0, 8), new Vector2(16, 16))
                .Set("timeBattleManager", manager).Set("recordedPlayer", recorded).Set("timeBattleViDataFile", new TextAsset(JsonUtility.ToJson(track)));
            portal = TimePortal("Vi Portal", new Vector2(80, 8), new Vector2(-100, 8));
            // The exit and the portal spot sit at Off plus the track's x, where the replayed body
            // actually walks.
            portalExit = Trigger<TimeBattleViPortalExit>("Vi Portal Exit", new Vector2(Off + 200, 8), new Vector2(16, 16)).Set("timeBattleRecordTrigger", replay);
            portalExit.gameObject.AddComponent<Animator>();
            // Vi standing at Off + 60 is expected to open the portal at x 80; both portal
            // durations are a short 0.1 s.
            Trigger<TimeBattleViPortalTrigger>("Vi Portal Spot", new Vector2(Off + 60, 8), new Vector2(8, 16)).Set("timeBattleRecordTrigger", replay)
                .Set("portal", portal.gameObject).Set("portalExit", portalExit).Set("portalDuration", 0.1f).Set("exitPortalDuration", 0.1f);
        });
        EngineHost.RunFrames(2);
        Assert.False(recorded.gameObject.activeSelf);
        Assert.False(portal.gameObject.activeSelf);
        Assert.False(portalExit.gameObject.activeSelf);

        Input.SetAxis("Horizontal", 1);
        // Leaving the start zone activates the replay body and starts the Medium, 3 s timer
        // together.
        RunUntil(() => recorded.gameObject.activeSelf);
        Assert.True(manager.isTimeStarted);
        Assert.True(recorded.isVi);
        RunUntil(() => portal.gameObject.activeSelf);
        Assert.True(recorded.animator.GetCurrentAnimatorStateInfo(0).IsName("OpenPortal"));
        // The player walks into the portal at x 80 and lands at -100.
        RunUntil(() => player.transform.position.x < 0, 120);   // into the portal Vi opened
        Input.SetAxis("Horizontal", 0);
        Assert.Equal(new Vector2(-100, 8), (Vector2)player.transform.position);
        Assert.True(portalExit.gameObject.activeSelf);

        // Past x Off + 230, near the last sample at Off + 236, Vi has left through the exit, whose
        // animator is then expected in Close.
        RunUntil(() => recorded.transform.position.x > Off + 230, 60);
        EngineHost.RunFrames(1);
        Assert.True(portalExit.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Close"));

        RunUntil(() => player.isDead);   // the 3 s run out
        // After the death and respawn, the replay body, the portal and the exit are all inactive
        // again.
        EngineHost.RunFrames(40);
        Assert.False(recorded.gameObject.activeSelf);
        Assert.False(portal.gameObject.activeSelf);
        Assert.False(portalExit.gameObject.activeSelf);
        Assert.Empty(EngineHost.Exceptions);
    }
}
