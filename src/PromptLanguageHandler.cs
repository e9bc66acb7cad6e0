/*
 * Fills a TextMeshPro label with the first line of a text asset from Resources, run through I2
 * localization and then DialogueSystem's input-text replacement. Init loads and splits the file,
 * then forces an update. AddListener subscribes ForceUpdatePrompt to GameManager's language and
 * controller change events one frame after enabling, and OnDisable unsubscribes.
 * UpdatePrompt(bool) does the work; the parameterless overload refreshes only when the saved
 * language differs from the one stored by Init.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using I2.Loc;
using UnityEngine.UI;
using NaughtyAttributes;
using FMODUnity;
using FMOD.Studio;
using TMPro;

public class PromptLanguageHandler : MonoBehaviour
{
  [SerializeField] private bool debug;
  [SerializeField] private bool isController;

  [Header("PromptLanguageHandler Variables")]
  [SerializeField] private string level;
  [SerializeField] private string scene;
  [SerializeField] private string text;
  [SerializeField] private TextMeshProUGUI textPrompt;

  [Header("PromptLanguageHandler Properties")]
  [SerializeField] private LocalizedString localizedString;
  [SerializeField] private string language;
  [SerializeField] private TextAsset textFile;
  [SerializeField] private string[] data;
  [SerializeField] private string originalSentence;

  private void Awake()
  {
  }

  // Start is called before the first frame update
  void Start()
  {
  }

  private void OnEnable()
  {
    StartCoroutine(Init());

    if (gameObject.activeSelf)
      StartCoroutine(AddListener());
  }

  private void OnDisable()
  {
    GameManager.instance.LanguageChangeEvents.RemoveListener(ForceUpdatePrompt);
    GameManager.instance.ControllerChangeEvents.RemoveListener(ForceUpdatePrompt);
  }

  private IEnumerator AddListener()
  {
    // The subscription is delayed one frame after enabling; Init's forced update covers that
    // frame.
    yield return null;

    GameManager.instance.LanguageChangeEvents.AddListener(ForceUpdatePrompt);
    GameManager.instance.ControllerChangeEvents.AddListener(ForceUpdatePrompt);
  }

  private IEnumerator RemoveListener()
  {
    yield return null;
  }

  // Update is called once per frame
  private void Update()
  {

  }

  public void ResetTextTag()
  {
    DialogueSystem.instance.RichTextTagReset(textPrompt, textPrompt.text);
  }

  private IEnumerator Init()
  {
    // Waits at most one frame for DialogueSystem.instance; the value is not checked again
    // afterwards.
    if (DialogueSystem.instance == null)
      yield return null;

    language = PlayerPrefs.GetString("Language");

    // The path always uses the en folder, and translation happens later through the localized
    // string. For example, level L1, scene S2 and text Door load Dialogue/en/L1/S2/Door.
    textFile = Resources.Load<TextAsset>("Dialogue/en/"
                                    + level + "/"
                                    + scene + "/"
                                    + text);

    if (debug) print("TEXTFILE: " + textFile);

    if (Application.platform == RuntimePlatform.WindowsEditor
     || Application.platform == RuntimePlatform.WindowsPlayer)
    {
      // On Windows only \r\n separates lines, so a file saved with bare \n endings comes back as
      // one element holding the whole text.
      data = Regex.Split(textFile.text, "\r\n");
    }
    else if (Application.platform == RuntimePlatform.OSXPlayer
          || Application.platform == RuntimePlatform.LinuxPlayer
          || Application.platform == RuntimePlatform.OSXEditor
          || Application.platform == RuntimePlatform.LinuxEditor)
    {
      // Here \r and \n are each separators, so a CRLF file gives an empty element between lines;
      // data[0] is unaffected.
      data = Regex.Split(textFile.text, "\n|\r");
    }
    else
    {
      // The alternation tries \n and \r before \r\n, so a CRLF pair is split as two separators,
      // the same as the branch above.
      data = Regex.Split(textFile.text, "\n|\r|\r\n");
    }

    if (debug) print("TEXT: " + data[0]);

    // Only the first line is kept; UpdatePrompt works from this stored copy.
    originalSentence = data[0];

    UpdatePrompt(true);
  }

  public void UpdatePrompt()
  {
    UpdatePrompt(false);
  }

  public void ForceUpdatePrompt()
  {
    UpdatePrompt(true);
  }

  public void UpdatePrompt(bool forceUpdate)
  {
    if (debug) print("UpdatePrompt");

    // language is set only in Init, so once the saved language changes, every later non-forced
    // call refreshes the label.
    if (language != PlayerPrefs.GetString("Language") || forceUpdate)
    {
      originalSentence = originalSentence.Trim();
      // Curly apostrophes become straight ones before the text is used as a localization term.
      var sentence = originalSentence.Replace('’', '\'');

      if (debug) print("sentence: " + sentence);


      // Assigning a string to LocalizedString sets its term, and reading it back returns the
      // translation for the current I2 language; an empty result falls back to the source line
      // below.
      localizedString = sentence;
      sentence = localizedString;
      
      if (debug) print("sentence: " + sentence);

      // Replace empty string with original sentence
      if (string.IsNullOrEmpty(sentence))
        sentence = originalSentence;

      sentence = DialogueSystem.instance.InputTextParsingReplacement(sentence);

      if (debug) print("translated sentence " + sentence);

      // Checked again because the input replacement can itself return an empty string.
      if (string.IsNullOrEmpty(sentence))
        textPrompt.text = originalSentence;
      else
        textPrompt.text = sentence;
    }
  }
}
