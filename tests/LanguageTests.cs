/*
 * Checks that choosing a language in the first-launch menu stores its code, raises the game
 * manager's language-change event exactly once and retranslates a prompt that is already on
 * screen. The test seeds a Japanese entry, builds the menu, a dialogue system and a prompt, and
 * runs two frames so they start. It then presses the Japanese button and checks the stored
 * preference, the event count, the prompt text and a freshly made menu.
 */
using I2.Loc;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LanguageTests : EngineTest
{
    [Fact]
    public void A_language_chosen_in_the_first_launch_menu_is_stored_and_prompts_show_it()
    {
        // Keyed by the English prompt text asserted below, so after the switch the same prompt
        // resolves to this Japanese entry.
        LocalizationManager.Translations["ja"] = new Dictionary<string, string> { ["Jump over the gap"] = "穴を飛び越えろ" };
        GameManager gameManager = Boot.Start();
        var menu = Make<LanguageMenuHandler>("Language Menu");
        var japanese = Make<Button>("Japanese", default, menu.transform);
        japanese.onClick.AddListener(() => gameManager.ChangeLanguage("Japanese"));

        // Built inactive and activated only after its fields are set, so the component's startup
        // runs with the voices, box and textbox in place; an empty voices array is enough here.
        var dialogue = new GameObject("DialogueSystem");
        dialogue.SetActive(false);
        var voices = ScriptableObject.CreateInstance<DialogueVoices>();
        voices.characterVoices = new CharacterVoices[0];
        dialogue.AddComponent<DialogueSystem>().Set("dialogueVoices", voices).Set("dialogueBox", new GameObject("Dialogue Box"))
            .Set("textbox", Make<TextMeshProUGUI>("Dialogue Text"));
        dialogue.SetActive(true);
        var prompt = new GameObject("Prompt");
        prompt.SetActive(false);
        var text = prompt.AddComponent<TextMeshProUGUI>();
        prompt.AddComponent<PromptLanguageHandler>().Set("level", "Intro Pandora").Set("scene", "Prompts").Set("text", "Jump").Set("textPrompt", text);
        prompt.SetActive(true);
        int changes = 0;
        // Added before the startup frames, so the later count of one also shows that startup
        // itself raises no change event.
        gameManager.LanguageChangeEvents.AddListener(() => changes++);
        EngineHost.RunFrames(2);
        Assert.True(menu.gameObject.activeSelf);
        Assert.Equal("Jump over the gap", text.text);

        japanese.Press();
        Assert.Equal("ja", PlayerPrefs.GetString("Language"));
        Assert.Equal(1, changes);
        Assert.Equal("穴を飛び越えろ", text.text);
        // A menu made after the choice plays the next launch: with a language already stored, it
        // is inactive.
        Assert.False(Make<LanguageMenuHandler>("Language Menu, next launch").gameObject.activeSelf);
        Assert.Empty(EngineHost.Exceptions);
    }
}
