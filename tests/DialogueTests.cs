/*
 * Drives the dialogue system end to end in the level the start loads. Each test boots through
 * GameManager, builds trigger zones and talkers around the player, and simulates Interact presses
 * through a Rewired player. It then reads back the text box, the voices and the player's state.
 * The constructor writes two one-line dialogue files for the Talker level's NPCs, and the explicit
 * Dispose removes them. The helpers share the gameManager and player fields, so LoadLevel must run
 * before Zone, Talker or Talk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Com.LuisPedroFonseca.ProCamera2D;
using FMOD.Studio;
using TMPro;
using UnityEngine;
using Xunit;

public class DialogueTests : EngineTest, IDisposable
{
    /// Two one-line dialogues for the talkers that pick among several; removed after each test.
    static readonly string talkerDialogues = Path.Combine(Resources.Folder, "Dialogue", "en", "Talker", "Cutscene1");
    /// <summary>
    /// Player 0 is the input source that every press and axis change in these tests goes through.
    /// </summary>
    readonly Rewired.Player input = Rewired.ReInput.players.GetPlayer(0);
    GameManager gameManager;
    Player player;

    public DialogueTests()
    {
        // xUnit builds a fresh instance for each test, so these files are written again before
        // every test body runs.
        Directory.CreateDirectory(talkerDialogues);
        File.WriteAllText(Path.Combine(talkerDialogues, "dialogue1.txt"), "dlg:NPC:Normal:First.");
        File.WriteAllText(Path.Combine(talkerDialogues, "dialogue2.txt"), "dlg:NPC:Normal:Second.");
    }

    void IDisposable.Dispose()
    {
        // A bare Dispose call cannot reach an explicit interface implementation, so this binds to
        // the inherited Dispose. The delete then removes the whole Talker folder, one level above
        // Cutscene1.
        Dispose();
        Directory.Delete(Path.GetDirectoryName(talkerDialogues), true);
    }

    /// The start, then the level loaded through GameManager.
    void LoadLevel()
    {
        // Ten frames settle the boot before scene 1 is requested, and seventy more let it load
        // before the player is read. Until this runs, the player field stays null.
        gameManager = Boot.Start();
        EngineHost.RunFrames(10);
        gameManager.LoadScene(1);
        EngineHost.RunFrames(70);
        player = gameManager.player;
    }

    void Press(string action, int frames = 2)
    {
        // The action is held down for one frame before its release, and frames then lets the
        // reaction play out.
        input.Press(action);
        EngineHost.RunFrames(1);
        input.Release(action);
        EngineHost.RunFrames(frames);
    }

    /// A trigger zone where the player stands (or at position).
    T Zone<T>(Vector2? position = null) where T : MonoBehaviour
    {
        var go = new GameObject(typeof(T).Name);
        // The zone defaults to the player's current spot, so with the 16 by 16 box the player
        // starts inside it, within 8 units of its centre on each axis.
        go.transform.position = position ?? (Vector2)player.transform.position;
        Box(go, new Vector2(16, 16), true, "Interactable");
        return go.AddComponent<T>();
    }

    /// A talker on Interact with its hidden button prompt.
    T Talker<T>(string level) where T : MonoBehaviour
    {
        T talker = Zone<T>();
        var prompt = new GameObject("Button Prompt");
        // Passing false keeps the prompt's zero local position, so it sits on the talker.
        prompt.transform.SetParent(talker.transform, false);
        // The prompt starts hidden so that tests can see the talker show it once the player is in
        // range.
        prompt.SetActive(false);
        return talker.Set("inputName", "Interact").Set("buttonPrompt", prompt).Set("level", level).Set("scene", 1);
    }

    /// Interact at a talker: the line it starts, then Interact again closes the dialogue.
    string Talk()
    {
        // Thirty frames give the line time to appear before Shown reads it. The written dialogues
        // hold one line each, so the second press is expected to close the box.
        Press("Interact", 30);
        string line = Shown;
        Press("Interact", 5);
        Assert.False(DialogueSystem.instance.dialogueBox.activeSelf);
        return line;
    }

    static T Disabled<T>(string name) where T : MonoBehaviour
    {
        var script = new GameObject(name).AddComponent<T>();
        // The script starts disabled so a test can detect the moment a prompt or a cutscene
        // enables it.
        script.enabled = false;
        return script;
    }

    /// <summary>
    /// Reads the private textbox field through Get and returns its text, including sprite markup.
    /// </summary>
    static string Shown => ((TextMeshProUGUI)DialogueSystem.instance.Get("textbox")).text;
    static bool Playing(DialogueVoices voices, int character)
    {
        // Only the first emotion voice of the given character index is checked.
        voices.characterVoices[character].emotionVoices[0].sound.getPlaybackState(out PLAYBACK_STATE state);
        return state == PLAYBACK_STATE.PLAYING;
    }

    [Fact]
    public void A_dialogue_shows_its_lines_one_at_a_time_on_Interact_with_voices_and_input_icons_then_frees_the_player()
    {
        LoadLevel();
        var dialogue = DialogueSystem.instance;
        var voices = (DialogueVoices)dialogue.Get("dialogueVoices");
        dialogue.level = "Intro Pandora";
        // The chained assignment sets both scene and number to 1.
        dialogue.scene = dialogue.number = 1;
        // Its start settings walk the player to a point.
        dialogue.moveToPointStartTrigger = true;
        dialogue.moveToPointSpeedStart = 60;
        // The point is sixteen units to the player's right, and the assertion after the wait
        // checks that the walk stops exactly on this x.
        dialogue.pointStart = (Vector2)player.transform.position + new Vector2(16, 0);
        float pointX = dialogue.pointStart.x;
        dialogue.StartDialogue();
        EngineHost.RunFrames(60);

        Assert.True(dialogue.dialogueBox.activeSelf);
        Assert.False(player.canMove);
        Assert.Equal(pointX, player.transform.position.x);
        Assert.Equal("Hello, traveller.", Shown);
        Assert.True(Playing(voices, 0));
        // A language change shows the line again without its effect tags.
        gameManager.ChangeLanguageCode("en");
        Assert.Equal("Hello, traveller.", Shown);

        // A stranger's voice falls back to NPC, and an emotion NPC lacks to Default.
        Press("Interact", 5);
        Assert.False(Playing(voices, 1));
        Assert.True(Playing(voices, 2));
        Press("Interact"); // finishes the line still typing
        Assert.Equal("Press <sprite=\"InputIcons_Keyboard2\" name=\"e\"> to talk.", Shown);

        // Making a DualShock 4 joystick the last active controller, with no press at all, swaps
        // the open line's keyboard icon for a PS4 one within two frames.
        input.controllers.lastActiveController = new Rewired.Controller { type = Rewired.ControllerType.Joystick, hardwareTypeGuid = DialogueSystem.s_DualShock4ControllerGUID };
        Rewired.ReInput.controllers.lastActiveControllerType = Rewired.ControllerType.Joystick;
        EngineHost.RunFrames(2);
        Assert.Contains("InputIcons_PS4", Shown);

        Press("Interact", 10);
        Assert.False(dialogue.dialogueBox.activeSelf);
        Assert.True(player.canMove);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void A_signboard_prompts_in_range_starts_its_dialogue_on_Interact_and_hides_the_prompt_once_the_player_leaves()
    {
        LoadLevel();
        var sign = Talker<Signboard>("Intro Pandora").Set("number", 1);
        var prompt = (GameObject)sign.Get("buttonPrompt");
        EngineHost.RunFrames(2);
        // Two frames after the sign is built, the player standing inside its zone already shows
        // the prompt.
        Assert.True(prompt.activeSelf);

        Press("Interact", 60);
        Assert.False(prompt.activeSelf);
        Assert.Equal("Hello, traveller.", Shown);
        // The long press lets the line finish and the next press closes the box. The prompt comes
        // back because the player is still in range.
        Press("Interact", 120);
        Press("Interact", 10);
        Assert.False(DialogueSystem.instance.dialogueBox.activeSelf);
        Assert.True(prompt.activeSelf);

        // Holding right for 30 frames carries the player past the zone's 8-unit half-width, and
        // the prompt hides.
        input.SetAxis("Horizontal", 1);
        EngineHost.RunFrames(30);
        Assert.False(prompt.activeSelf);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void An_NPC_plays_its_dialogues_in_turn_and_records_the_talk_once_for_the_achievements()
    {
        LoadLevel();
        gameManager.isUsingAchievements = true;
        // A numOfDialogue of 2 matches the two written files, so the third talk wraps back to the
        // first.
        Talker<NPCNormalSystem>("Talker").Set("numOfDialogue", 2).Set("npcLevel", "Remnant").Set("npcId", 3);
        EngineHost.RunFrames(2);

        Assert.Equal(new[] { "First.", "Second.", "First." }, new[] { Talk(), Talk(), Talk() });
        // Three talks leave id 3 listed only once under Remnant in the save data.
        Assert.Equal(new List<int> { 3 }, gameManager.progressDataSystem.saveData.npcData.Find(n => n.npcLevel == "Remnant").npcIds);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void An_event_NPC_replays_its_entry_until_an_animation_event_moves_the_counter()
    {
        LoadLevel();
        var npc = Talker<NPCEventSystem>("Talker");
        // The trigger stands in for the animation events and calls into the NPC directly.
        var trigger = npc.gameObject.AddComponent<NPCEventAnimationTrigger>().Set("nPCEventSystem", npc);
        EngineHost.RunFrames(2);

        Assert.Equal("First.", Talk());
        Assert.Equal("First.", Talk());
        // Add moves the counter to the second entry, and Set(1) later brings back the first, so
        // the counter counts from 1.
        trigger.NPCEventTriggerAdd();
        Assert.Equal("Second.", Talk());
        trigger.NPCEventTriggerSet(1);
        Assert.Equal("First.", Talk());
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void A_cutscene_starts_its_dialogue_on_entry_under_a_letterbox_and_a_scene_script_cutscene_enables_its_script()
    {
        LoadLevel();
        var letterbox = Camera.main.gameObject.AddComponent<ProCamera2DLetterbox>();
        var door = new GameObject("Door");
        door.SetActive(false);
        var cutscene = Zone<Cutscene>().Set("level", "Intro Pandora").Set("scene", 1).Set("number", 1).Set("delayDialogue", 0.5f)
            .Set("isLetterboxUsed", true).Set("letterboxAmount", 0.2f).Set("letterboxAnimDuration", 0.25f)
            .Set("enableOnDialogueEnd", new List<GameObject> { door });
        // Five frames are enough to activate the cutscene and hide the game cursor, while the 0.5
        // s delayDialogue still keeps the box closed.
        EngineHost.RunFrames(5);
        Assert.True(cutscene.isActivated);
        Assert.False(gameManager.gameCursorSR.enabled);
        Assert.False(DialogueSystem.instance.dialogueBox.activeSelf);

        EngineHost.RunFrames(60);
        Assert.Equal("Hello, traveller.", Shown);
        // The letterbox reaches the set 0.2 while the dialogue is open and falls back to 0 once it
        // ends.
        Assert.Equal(0.2f, letterbox.Amount, 3);
        Press("Interact", 120);
        Press("Interact", 30);
        Assert.True(door.activeSelf);
        Assert.True(gameManager.gameCursorSR.enabled);
        Assert.Equal("Intro Pandora", gameManager.level);
        Assert.Equal(0f, letterbox.Amount, 3);

        var script = Disabled<FollowUp>("Scene Script");
        // The zone at (100, 8) lies far from the first cutscene's zone, so moving the player there
        // trips only this one.
        Zone<Cutscene>(new Vector2(100, 8)).Set("isSceneScript", true).Set("sceneScript", script);
        player.transform.position = new Vector2(100, 8);
        EngineHost.RunFrames(3);
        Assert.True(script.enabled);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void Post_prompts_wait_for_the_dialogue_and_the_object_they_check_then_enable_their_scripts_on_Interact()
    {
        LoadLevel();
        var reward = new GameObject("Reward");
        reward.SetActive(false);
        FollowUp afterDialogue = Disabled<FollowUp>("After Dialogue"), afterReward = Disabled<FollowUp>("After Reward");
        // Both prompts sit on the player, so a single Interact reaches both once they are ready.
        Zone<PostDialoguePrompt>().Set("inputName", "Interact").Set("scriptsToEnable", new MonoBehaviour[] { afterDialogue })
            .Set("enableOnDialogueEnd", new List<GameObject> { reward });
        var promptGO = new GameObject("Prompt");
        promptGO.SetActive(false);
        Zone<PostGOPrompt>().Set("inputName", "Interact").Set("checkedGO", reward).Set("checkedGORef", true).Set("promptGO", promptGO)
            .Set("scriptsToEnable", new MonoBehaviour[] { afterReward });
        EngineHost.RunFrames(2);

        var dialogue = DialogueSystem.instance;
        dialogue.level = "Intro Pandora";
        dialogue.scene = dialogue.number = 1;
        dialogue.StartDialogue();
        EngineHost.RunFrames(60);
        // With the dialogue still open, neither the script nor the prompt object has changed yet.
        Press("Interact", 120);
        Assert.False(afterDialogue.enabled);
        Assert.False(promptGO.activeSelf);

        // Closing the dialogue enables the reward, and the second prompt waits for that object
        // before it shows its prompt object.
        Press("Interact", 5);
        Assert.True(reward.activeSelf);
        Assert.True(promptGO.activeSelf);
        Press("Interact");
        Assert.True(afterDialogue.enabled);
        Assert.True(afterReward.enabled);
        Assert.False(promptGO.activeSelf);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void A_button_prompt_switches_its_objects_on_its_input_unless_paused()
    {
        LoadLevel();
        GameObject shown = new GameObject("Shown"), hidden = new GameObject("Hidden");
        shown.SetActive(false);
        Make<ButtonPrompt>("Button Prompt").Set("inputName", "Interact").Set("enableOnButtonPressed", new List<GameObject> { shown })
            .Set("disableOnButtonPressed", new List<GameObject> { hidden });
        // While the game is paused the press changes nothing, and after unpausing the same press
        // switches both lists.
        gameManager.isPaused = true;
        Press("Interact");
        Assert.False(shown.activeSelf);

        gameManager.isPaused = false;
        Press("Interact");
        Assert.True(shown.activeSelf);
        Assert.False(hidden.activeSelf);
    }
}

/// <summary>
/// An empty script whose enabled flag the tests watch.
/// </summary>
public class FollowUp : MonoBehaviour { }
