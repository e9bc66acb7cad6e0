/*
 * Builds butterfly gates with their cocoon keys, and an ion swapper, into the level that Level
 * loads. Each test then steers the player with Rewired input and checks gates, keys, rooms and the
 * player frame by frame. Gate leaves a gate inactive. Key hangs keys under slots on it. The test
 * fills the gate's butterflyKeys and only then activates it. Each frame is followed by Clips,
 * which moves the gate's, branches' and keys' animators on from Activate and Open. Every test ends
 * by asserting that nothing was added to EngineHost.Exceptions.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// Gates and swappers in the level the start loads: butterfly gates with their keys, ion swappers.
public class GateTests : LevelTest
{
    /// A cocoon key under its slot on the gate: trigger, animator and the sprite holder it flutters.
    static ButterflyKey Key(Transform gate, Vector2 slot, Vector2 cocoon)
    {
        // The slot is placed at its offset under the gate, and the key starts inactive under the
        // slot. Its components are added before it wakes, and it only becomes active in the
        // hierarchy once the gate itself is activated.
        var go = Child("Butterfly Key", Child("Key Slot", gate, slot).transform, Vector2.zero, false);
        // The world position is set after parenting, so the key rests at its cocoon point, e.g.
        // (30, 8), far from its slot at the gate's (100, 24) plus (-6, 10).
        go.transform.position = cocoon;
        // An 8 by 8 trigger that the player touches to collect the key.
        Box(go, new Vector2(8, 8), true);
        go.AddComponent<Animator>();
        var key = go.AddComponent<ButterflyKey>().Set("spriteHolder", Child("Sprite", go.transform, Vector2.zero).transform).Set("speed", 100f);
        go.SetActive(true);
        return key;
    }

    /// The gate's, branches' and keys' animator controllers as their clips run them: a key's
    /// Activate ends in Idle, the gate's and branches' Open in OpenIdle, and a branch's Open calls
    /// DisableColliderAnimEvent.
    static void Clips(Component[] animated)
    {
        foreach (Component c in animated)
        {
            Animator anim = c.GetComponent<Animator>();
            // Activate is checked first, so a key in Activate is sent to Idle before the Open
            // check runs.
            if (anim.GetCurrentAnimatorStateInfo(0).IsName("Activate")) anim.Play("Idle");
            // Anything not in Open is skipped, so OpenIdle and the branch's collider call only
            // follow an Open state.
            if (!anim.GetCurrentAnimatorStateInfo(0).IsName("Open")) continue;
            anim.Play("OpenIdle");
            // Branches also get the collider call that their Open clip's animation event would
            // make.
            if (c is ButterflyGateBranch branch) branch.DisableColliderAnimEvent();
        }
    }

    /// A butterfly gate as its prefab holds it, left inactive for the caller to finish: a solid
    /// body with its animator and two branches.
    static ButterflyGate Gate(out ButterflyGateBranch[] branches)
    {
        // On the Solid layer, the 8-wide body at x = 100 has its left face at x = 96 and stops the
        // player.
        var go = new GameObject("Butterfly Gate") { layer = LayerMask.NameToLayer("Solid") };
        // Inactive, so the caller can set butterflyKeys and add keys before ButterflyGate wakes.
        go.SetActive(false);
        go.transform.position = new Vector2(100, 24);
        go.AddComponent<BoxCollider2D>().size = new Vector2(8, 48);
        go.AddComponent<Animator>();
        var gate = go.AddComponent<ButterflyGate>();
        // Two branches, 20 above and 20 below the gate's centre, each with its own animator and a
        // link back to the gate.
        branches = new[] { new Vector2(0, 20), new Vector2(0, -20) }
            .Select(p => Child("Branch", go.transform, p).AddComponent<Animator>().gameObject.AddComponent<ButterflyGateBranch>().Set("butterflyGate", gate)).ToArray();
        return gate;
    }

    [Fact]
    public void Touching_every_butterfly_key_opens_the_gate_and_passing_it_keeps_it_open_after_a_death()
    {
        ButterflyGate gate = null;
        ButterflyKey[] keys = null;
        Component[] animated = null;
        Player player = Level(() =>
        {
            gate = Gate(out ButterflyGateBranch[] branches);
            // Both cocoons lie on the player's path at y = 8, at x = 30 and x = 60, so walking
            // right collects them in that order.
            keys = new[] { Key(gate.transform, new Vector2(-6, 10), new Vector2(30, 8)), Key(gate.transform, new Vector2(-6, -10), new Vector2(60, 8)) };
            gate.Set("butterflyKeys", keys.Select(k => k.transform).ToList());
            // Everything that Clips must step each frame: both branches, both keys and the gate.
            animated = branches.Concat<Component>(keys).Append(gate).ToArray();
            gate.gameObject.SetActive(true);
            // A trigger 15 units past the gate's centre; crossing it is what makes the gate stay
            // open for good.
            Box(Make<ButterflyGateTrigger>("Gate Trigger", new Vector2(115, 8)).gameObject, new Vector2(4, 16), true).GetComponent<ButterflyGateTrigger>().Set("butterflyGate", gate);
            // Spikes at x = 150, past the trigger, kill the player so the test can check what
            // survives a death.
            Box(Make<KillBox>("Spikes", new Vector2(150, 4)).gameObject, new Vector2(8, 8), true);
        });
        void Run(int frames) { for (int i = 0; i < frames; i++) { EngineHost.RunFrames(1); Clips(animated); } }

        Input.SetAxis("Horizontal", 1);
        Run(80);
        // After 80 frames of walking, both keys are collected but the gate is still closed.
        Assert.Equal(92, player.transform.position.x);   // held by the closed gate
        Assert.True(gate.isUnlocked);
        // A touched key's collider is off, so it cannot be collected a second time.
        Assert.All(keys, k => Assert.False(k.GetComponent<Collider2D>().enabled));
        Run(60);   // the keys fly home and the gate opens
        Assert.All(keys, k => Assert.False(k.gameObject.activeSelf));
        Assert.True(gate.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("OpenIdle"));
        Assert.False(gate.GetComponent<Collider2D>().enabled);

        // The loop is capped at 120 frames, so a player who never dies does not hang the test.
        for (int i = 0; i < 120 && !player.isDead; i++) Run(1);   // through the gate, past its trigger, into the spikes
        Input.SetAxis("Horizontal", 0);
        Assert.True(gate.isForeverUnlocked);
        Run(90);
        Assert.False(player.isDead);
        // The respawn puts the player back at the level's start.
        Assert.Equal(0, player.transform.position.x);
        Assert.True(gate.isUnlocked);
        Assert.False(gate.GetComponent<Collider2D>().enabled);
        Assert.All(keys, k => Assert.False(k.gameObject.activeSelf));
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void A_finished_cutscene_is_progress_a_gate_at_or_below_it_opens_for_good_and_the_level_entered_again_resumes_its_saved_run()
    {
        ButterflyGate gate = null, otherLevelGate = null;
        Component[] animated = null;
        Player player = Level(() =>
        {
            // The gate has an empty key list, and its door fields name the level, scene and number
            // whose progress opens it.
            gate = Gate(out ButterflyGateBranch[] branches).Set("butterflyKeys", new System.Collections.Generic.List<Transform>())
                .Set("doorLevel", "Intro Pandora").Set("doorScene", 1).Set("doorNumber", 1f);
            // The same scene and number but a different level, which keeps this gate shut.
            otherLevelGate = Gate(out ButterflyGateBranch[] otherBranches).Set("butterflyKeys", new System.Collections.Generic.List<Transform>())
                .Set("doorLevel", "Pandora Chase").Set("doorScene", 1).Set("doorNumber", 1f);
            // Moved to x = 300 so the two gate bodies do not overlap.
            otherLevelGate.transform.position = new Vector2(300, 24);
            animated = branches.Concat(otherBranches).Append<Component>(gate).Append(otherLevelGate).ToArray();
            gate.gameObject.SetActive(true);
            otherLevelGate.gameObject.SetActive(true);
            // A cutscene at the player's start whose level, scene and number match the first
            // gate's door.
            Trigger<Cutscene>("Cutscene", new Vector2(0, 8), new Vector2(16, 16)).Set("level", "Intro Pandora").Set("scene", 1).Set("number", 1);
        });
        void Run(int frames) { for (int i = 0; i < frames; i++) { EngineHost.RunFrames(1); Clips(animated); } }
        void Tap(int frames) { Input.Press("Interact"); Run(1); Input.Release("Interact"); Run(frames); }

        // The first tap starts the cutscene's dialogue and the second finishes it.
        Run(60);
        Tap(120);
        Tap(30);
        Assert.False(DialogueSystem.instance.dialogueBox.activeSelf);
        // The finished cutscene does not open the gate at once; the gate opens after the death and
        // respawn below.
        Assert.False(gate.isUnlocked);
        player.Die();
        Run(90);
        Assert.True(gate.isForeverUnlocked);
        Assert.False(gate.GetComponent<Collider2D>().enabled);
        // A gate of another level stays locked.
        Assert.False(otherLevelGate.isForeverUnlocked);

        GameManager gameManager = GameManager.instance;
        // The saved timer and death count are set before scene 1 is loaded again; the range 42 to
        // 43 leaves room for time run during the 70 frames.
        gameManager.progressDataSystem.saveData.lastSavedTimer = 42;
        gameManager.progressDataSystem.saveData.lastSavedDeath = 3;
        gameManager.LoadScene(1);
        EngineHost.RunFrames(70);
        Assert.InRange(gameManager.areaRecordManager.stopWatch, 42, 43);
        Assert.Equal(3, gameManager.areaRecordManager.deathCounter);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void An_ion_swapper_freezes_a_creature_and_its_key_swaps_the_player_with_it_and_the_rooms()
    {
        Antibody antibody = null;
        IonKey key = null;
        GameObject room = null, swappedRoom = null;
        Player player = Level(() =>
        {
            // The swapper is built inactive so every field is set before IonSwapper wakes; its 24
            // by 24 trigger is centred at (120, 12).
            var go = new GameObject("Ion Swapper");
            go.SetActive(false);
            go.transform.position = new Vector2(120, 12);
            Box(go, new Vector2(24, 24), true);
            go.AddComponent<Animator>();
            var masks = Child("Masks", go.transform, Vector2.zero, false);
            var shape = Child("Creature Shape", go.transform, Vector2.zero).AddComponent<BoxCollider2D>();
            // The key has no parent and starts inactive.
            key = Child("Ion Key", null, Vector2.zero, false).AddComponent<IonKey>();
            key.gameObject.AddComponent<Animator>();
            // A kinematic body is moved by code, not by gravity.
            key.gameObject.AddComponent<Rigidbody2D>().isKinematic = true;
            room = new GameObject("Room");
            swappedRoom = Child("Swapped Room", null, Vector2.zero, false);
            // room starts active and swappedRoom inactive; a swap flips them.
            var rooms = Make<RoomSwapper>("Room Swapper").Set("originalGO", new[] { room }).Set("swappedGO", new[] { swappedRoom });
            go.AddComponent<IonSwapper>().Set("maskHolder", masks).Set("spriteMasks", new[] { masks.AddComponent<SpriteMask>() })
                .Set("roomSwapper", rooms).Set("ionKey", key).Set("freezePosition", Child("Freeze Position", go.transform, new Vector2(0, -4)).transform)
                .Set("creatureShape", shape);
            go.SetActive(true);
            Box(Make<KillBox>("Spikes", new Vector2(150, 4)).gameObject, new Vector2(8, 8), true);
            // The antibody stands inside the swapper's trigger, at (120, 8).
            antibody = PlayerTests.PrimeAntibody(new Vector2(120, 8));
            Transform center = Child("Center Point", antibody.transform, Vector2.zero).transform;
            // All five centre points are the same child transform at the antibody's own position.
            antibody.Set("centerPoints", new[] { center, center, center, center, center });
        });
        // Within two frames the swapper has frozen the antibody, switched off its collider and
        // handed its key to the player.
        EngineHost.RunFrames(2);
        Assert.True(antibody.isIonFrozen);
        Assert.False(antibody.myCollider.enabled);
        Assert.Same(key, player.ionKey);

        Input.SetAxis("Horizontal", -1);
        // The player walks left, then stands for 20 frames so the key can settle at
        // ionKeyPosition.
        EngineHost.RunFrames(20);
        Input.SetAxis("Horizontal", 0);
        EngineHost.RunFrames(20);
        Vector2 position = player.transform.position;
        Assert.Equal(player.ionKeyPosition.position, key.transform.position);   // the key follows the player

        Input.Press("Interact");
        EngineHost.RunFrames(1);
        Input.Release("Interact");
        // The swap puts the player where the antibody stood and the antibody where the player
        // stood.
        Assert.Equal(new Vector2(120, 8), (Vector2)player.transform.position);
        Assert.Equal(position, (Vector2)antibody.transform.position);
        Assert.False(antibody.isIonFrozen);
        Assert.True(antibody.myCollider.enabled);
        Assert.False(room.activeSelf);
        Assert.True(swappedRoom.activeSelf);
        Assert.False(key.gameObject.activeSelf);
        Assert.Null(player.ionKey);

        // With the key used up, a second press leaves the player where it is.
        Input.Press("Interact");   // the key is spent
        EngineHost.RunFrames(2);
        Assert.Equal(new Vector2(120, 8), (Vector2)player.transform.position);

        Input.SetAxis("Horizontal", 1);
        // Walking right from x = 120 reaches the spikes at x = 150.
        RunUntil(() => player.isDead);
        Input.SetAxis("Horizontal", 0);
        Assert.False(room.activeSelf);
        EngineHost.RunFrames(70);   // the rooms come back a second after the death
        Assert.True(room.activeSelf);
        Assert.False(swappedRoom.activeSelf);
        Assert.Empty(EngineHost.Exceptions);
    }
}
