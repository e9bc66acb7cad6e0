/*
 * Plays scripted dialogue from a text resource chosen by language, level, scene and number, one
 * colon-separated command line at a time. StartDialogue loads the file into the sentences queue.
 * DisplayNextDialogue takes the head of the queue and either runs a command (animation, box
 * position, wait, object toggle) or localizes a dialogue line, splits it if it is too long and
 * starts DelayedDisplay. DelayedDisplay resolves input prompts, turns bracket tags into
 * per-character tweens and reveals the text letter by letter with voice sounds. Update advances on
 * button presses, gated by isSentenceCompleted, isUnskippable and isFirstSentence, and EndDialogue
 * restores the player and the scene.
 */
using UnityEngine;
using TMPro;
using System;
using System.Linq;
using UnityEngine.UI;
using DG.Tweening;

// Text File Format
// Command : Variable_1 : Variable_2? : ... : Variable_N?

// List of Commands
// dlg || dialogue 		  : variable_1 (character name) : variable_2 (emotion) : variable_3 (sentence)
// dlgpos || dialogueposition : variable_1 (position)
// anim || animation 		  : variable_1 (object id) : variable_2 (animation name)
// wait 					  : variable_1 (duration)
// go || gameobject 		  : variable_1 (object id)	: variable_2 (true or false)

// List of Modifiers
// [Shake]text[/Shake]
// [VertFloat]text[/VertFloat]
// [VertFloat2]text[/VertFloat2]
// [HorShake]text[/HorShake]


public class DialogueSystem : MonoBehaviour {
	/// <summary>
	/// Singleton reference. Awake and OnLevelWasLoaded keep the first instance and destroy the
	/// GameObject of any later one.
	/// </summary>
	public static DialogueSystem instance;

	[SerializeField] private bool debug;

	/// <summary>
	/// Update copies inputNameToTranslate into this field whenever that value is non-empty and has
	/// changed.
	/// </summary>
	private string prevInputNameToTranslate;
	[SerializeField] private string inputNameToTranslate;
	[SerializeField] private string inputTranslationKeyboard;
	[SerializeField] private string inputTranslationController;
	[SerializeField] private string inputIdToTranslate;
	[SerializeField] private string inputTranslationControllerPS4;
	[SerializeField] private string inputTranslationControllerOther;
	/// <summary>
	/// Reusable result buffer that Rewired's GetElementMapsWithAction fills in
	/// InputTextParsingReplacement. It is created in Awake.
	/// </summary>
	private System.Collections.Generic.List<Rewired.ActionElementMap> controllerResult;
	/// <summary>
	/// Hardware type GUIDs that are compared with the last active controller's hardwareTypeGuid to
	/// choose an icon set or a sprite map.
	/// </summary>
	public static readonly Guid
		s_XboxControllerGUID = new Guid("d74a350e-fe8b-4e9e-bbcd-efff16d34115"),
		s_XBoxOneControllerGUID = new Guid("19002688-7406-4f4a-8340-8d25335406c8"),
		s_DualShock4ControllerGUID = new Guid("cd9718bf-a87a-44bc-8716-60a0def28a9f"),
		s_DualShock3ControllerGUID = new Guid("71dfe6c8-9e81-428f-a58e-c7e664b7fbed"),
		s_DualShock2ControllerGUID = new Guid("c3ad3cad-c7cf-4ca8-8c2e-e3df8d9960bb"),
		s_SwitchProControllerGUID = new Guid("7bf3154b-9db8-4d52-950f-cd0eed8a5819"),
		s_SteamControllerGUID = new Guid("2694f4b9-9d84-4f55-9ee8-78fbba744b7d"),
		s_UnkownControllerGUID = new Guid("00000000-0000-0000-0000-000000000000");

	/// <summary>
	/// Each map turns a Rewired template element name into an icon name for one controller family.
	/// The keys are the same across all the maps and only the values differ.
	/// </summary>
	private static readonly System.Collections.Generic.Dictionary<string, string>
		templateNameToSpriteMap_Xbox
			= new System.Collections.Generic.Dictionary<string, string>
			{
				{ "Action Bottom Row 1", "A" },
				{ "Action Bottom Row 2", "B" },
				{ "Action Top Row 1", "X" },
				{ "Action Top Row 2", "Y" },
				{ "Left Shoulder 1", "Left Shoulder" },
				{ "Left Shoulder 2", "Left Trigger" },
				{ "Right Shoulder 1", "Right Shoulder" },
				{ "Right Shoulder 2", "Right Trigger" },
				{ "Center 1", "Back" },
				{ "Center 2", "Start" },
			};

	private static readonly System.Collections.Generic.Dictionary<string, string>
		templateNameToSpriteMap_XboxOne
			= new System.Collections.Generic.Dictionary<string, string>
			{
				{ "Action Bottom Row 1", "A" },
				{ "Action Bottom Row 2", "B" },
				{ "Action Top Row 1", "X" },
				{ "Action Top Row 2", "Y" },
				{ "Left Shoulder 1", "Left Shoulder" },
				{ "Left Shoulder 2", "Left Trigger" },
				{ "Right Shoulder 1", "Right Shoulder" },
				{ "Right Shoulder 2", "Right Trigger" },
				{ "Center 1", "View" },
				{ "Center 2", "Menu" },
			};

	private static readonly System.Collections.Generic.Dictionary<string, string>
		templateNameToSpriteMap_PlayStation
			= new System.Collections.Generic.Dictionary<string, string>
			{
				{ "Action Bottom Row 1", "Cross" },
				{ "Action Bottom Row 2", "Circle" },
				{ "Action Top Row 1", "Square" },
				{ "Action Top Row 2", "Triangle" },
				{ "Left Shoulder 1", "L1" },
				{ "Left Shoulder 2", "L2" },
				{ "Right Shoulder 1", "R1" },
				{ "Right Shoulder 2", "R2" },
				{ "Center 1", "Share" },
				{ "Center 2", "Options" },
			};

	private static readonly System.Collections.Generic.Dictionary<string, string>
		templateNameToSpriteMap_Unknown
			= new System.Collections.Generic.Dictionary<string, string>
			{
				{ "Action Bottom Row 1", "Axis0" },
				{ "Action Bottom Row 2", "Axis1" },
				{ "Action Top Row 1", "Axis2" },
				{ "Action Top Row 2", "Axis3" },
				{ "Left Shoulder 1", "Axis4" },
				{ "Left Shoulder 2", "Axis5" },
				{ "Right Shoulder 1", "Axis6" },
				{ "Right Shoulder 2", "Axis7" },
				{ "Center 1", "Axis8" },
				{ "Center 2", "Axis9" },
			};

	private static readonly System.Collections.Generic.Dictionary<string, string>
		templateNameToSpriteMap_Steam
			= new System.Collections.Generic.Dictionary<string, string>
			{
				{ "Action Bottom Row 1", "A" },
				{ "Action Bottom Row 2", "B" },
				{ "Action Top Row 1", "X" },
				{ "Action Top Row 2", "Y" },
				{ "Left Shoulder 1", "Left Shoulder" },
				{ "Left Shoulder 2", "Left Trigger" },
				{ "Right Shoulder 1", "Right Shoulder" },
				{ "Right Shoulder 2", "Right Trigger" },
				{ "Center 1", "Select" },
				{ "Center 2", "Start" },
			};

	[Header("GameObject Variables")]
	[SerializeField] private Transform[] dialogueBoxPositions;
	public GameObject dialogueBox;
	[SerializeField] private Image image;
	[SerializeField] private TextMeshProUGUI textbox;
	[SerializeField] private GameObject arrowNext;

	[Header("Dialogue Variables")]
	private CharTween.CharTweener charTweener;
	/// <summary>
	/// Callers set these two flags. EndDialogue reads them to decide on the letterbox and the
	/// cursor, then clears both.
	/// </summary>
	public bool isInCutscene, isLetterboxUsed;
	public bool isInDialogueScene;
	[SerializeField] private TextAsset textFile;
	/// <summary>
	/// These four values build the Resources path. For example, language "en", level "L1", scene 2
	/// and number 3 give "Dialogue/en/L1/Cutscene2/dialogue3".
	/// </summary>
	public string language;
	public string level;
	public int scene, number;
	/// <summary>
	/// Queue of raw command lines. The head is consumed first, and the remainder of a split
	/// dialogue line is inserted back at index 0.
	/// </summary>
	[SerializeField] private System.Collections.Generic.List<string> sentences;
	/// <summary>
	/// Seconds to wait after each revealed character, in addition to any punctuation pause.
	/// </summary>
	[SerializeField] private float displaySpeed;
	/// <summary>
	/// True once a reveal has finished or a non-dialogue command has run. While it is false, an
	/// advance request finishes the current reveal instead of reading the next line.
	/// </summary>
	[SerializeField] private bool isSentenceCompleted;
	/// <summary>
	/// Translated text longer than this many characters is cut at a word boundary, and the rest is
	/// queued as its own line.
	/// </summary>
	[SerializeField] private int sentenceMaxLength = 60;
	/// <summary>
	/// Untranslated text of the current dialogue line. ForceUpdateSentence translates it again
	/// after a language or controller change.
	/// </summary>
	[SerializeField] private string originalSentence;
	[SerializeField] private string currentSentence;
	/// <summary>
	/// The code assigns the raw text as the term and casts back to string. An empty result is
	/// treated as no translation, and the raw text is used instead.
	/// </summary>
	[SerializeField] private I2.Loc.LocalizedString localizedString;
	[SerializeField] public Animator[] animatorList;
	[SerializeField] private string[] data;
	/// <summary>
	/// Set while a wait command runs, so button presses cannot advance the dialogue.
	/// </summary>
	[SerializeField] private bool isUnskippable;
	/// <summary>
	/// Set by StartDialogue and cleared when DelayedDisplay starts. Until then, Update ignores the
	/// advance buttons.
	/// </summary>
	[SerializeField] public bool isFirstSentence;

	/// <summary>
	/// Targets of go/gameobject commands, looked up by the numeric id in the line.
	/// </summary>
	public System.Collections.Generic.List<GameObject> cutsceneGameObjects;

	/// <summary>
	/// The eight start and end lists are applied by StartDialogue and EndDialogue. EndDialogue
	/// clears all of them, so a caller must fill them again before each dialogue.
	/// </summary>
	public System.Collections.Generic.List<GameObject> enableOnDialogueStart;
	public System.Collections.Generic.List<GameObject> enableOnDialogueEnd;
	public System.Collections.Generic.List<GameObject> disableOnDialogueStart;
	public System.Collections.Generic.List<GameObject> disableOnDialogueEnd;

	public System.Collections.Generic.List<MonoBehaviour> enableScriptOnDialogueStart;
	public System.Collections.Generic.List<MonoBehaviour> enableScriptOnDialogueEnd;
	public System.Collections.Generic.List<MonoBehaviour> disableScriptOnDialogueStart;
	public System.Collections.Generic.List<MonoBehaviour> disableScriptOnDialogueEnd;

	[Header("Player")]
	[SerializeField] private Player player;

	public PlayerDisablerProperties playerDisablerStart;
	public PlayerDisablerProperties playerDisablerEnd;

	/// <summary>
	/// EndDialogue applies this value to the camera and then resets it to true, so an override set
	/// by a caller lasts for one dialogue only.
	/// </summary>
	public bool isCameraIgnoreTimeScaleOnDialogueEnd = true;

	[Header("Letterbox Properties")]
	[SerializeField] private float letterboxAmount;
	[SerializeField] private float letterboxAnimDuration;
	[SerializeField] private Color letterboxColor;

	[Header("PlayerDisabler Start")]
	[SerializeField] public bool playerCanAnimateStart;
	[SerializeField] public bool playerCanMoveStart;
	[SerializeField] public bool playerCanJumpStart;
	[SerializeField] public bool playerCanWalkStart;
	[SerializeField] public bool playerCanShiftStart;
	[SerializeField] public bool playerCanShootStart;

	/// <summary>
	/// Values written to the player's Speed only when the matching force flag is set.
	/// </summary>
	[SerializeField] public bool playerForceMoveStart;
	[SerializeField] public float playerForceMoveValueStart;
	[SerializeField] public bool playerForceJumpStart;
	[SerializeField] public float playerForceJumpValueStart;

	/// <summary>
	/// A negative value leaves the player's RunAccel unchanged; zero or more replaces it.
	/// </summary>
	[SerializeField] public float playerAccelValueStart = -1.0f;

	/// <summary>
	/// Animator state played at the start; an empty string skips this step.
	/// </summary>
	[SerializeField] public string animationPlayStart;

	[SerializeField] public bool moveToPointStart;
	/// <summary>
	/// While this is set, Update walks the player horizontally toward pointStart.x at
	/// moveToPointSpeedStart units per second.
	/// </summary>
	[SerializeField] public bool moveToPointStartTrigger;
	[SerializeField] public float moveToPointSpeedStart;
	[SerializeField] public Vector2 pointStart;

	[Header("PlayerDisabler End")]
	[SerializeField] public bool playerCanAnimateEnd;
	[SerializeField] public bool playerCanMoveEnd;
	[SerializeField] public bool playerCanJumpEnd;
	[SerializeField] public bool playerCanWalkEnd;
	[SerializeField] public bool playerCanShiftEnd;
	[SerializeField] public bool playerCanShootEnd;

	[SerializeField] public bool playerForceMoveEnd;
	[SerializeField] public float playerForceMoveValueEnd;
	[SerializeField] public bool playerForceJumpEnd;
	[SerializeField] public float playerForceJumpValueEnd;

	/// <summary>
	/// As with the start value, a negative value leaves RunAccel untouched.
	/// </summary>
	[SerializeField] public float playerAccelValueEnd = -1.0f;

	[SerializeField] public string animationPlayEnd;

	[SerializeField] public bool moveToPointEnd;
	[SerializeField] public bool moveToPointEndTrigger;
	[SerializeField] public float moveToPointSpeedEnd;
	[SerializeField] public Vector2 pointEnd;

	[Header("Sound Properties")]
	[SerializeField] private int alternateWordSoundNumber = 2;
	[FMODUnity.EventRef] public string textSfxEventPath;
	[SerializeField] private FMOD.Studio.EventInstance textSfxSound;
	/// <summary>
	/// Holds one FMOD instance per character and emotion. Awake creates them and OnDestroy releases
	/// them.
	/// </summary>
	[SerializeField] private DialogueVoices dialogueVoices;
	FMOD.Studio.PLAYBACK_STATE playbackState;

	void Awake () {
		// A duplicate returns here before creating any FMOD instances or touching the lists.
		if (instance == null) {
			instance = this;
		}
		else if (instance != this) {
			Destroy (gameObject);
			return;
		}

		controllerResult = new System.Collections.Generic.List<Rewired.ActionElementMap>();

		for (int i = 0; i < dialogueVoices.characterVoices.Length; i++) {
			for (int j = 0; j < dialogueVoices.characterVoices [i].emotionVoices.Length; j++) {
				dialogueVoices.characterVoices [i].emotionVoices [j].sound = FMODUnity.RuntimeManager.CreateInstance (dialogueVoices.characterVoices [i].emotionVoices [j].eventPath);
			}
		}
		textSfxSound = FMODUnity.RuntimeManager.CreateInstance (textSfxEventPath);

		sentences = new System.Collections.Generic.List<string> ();
		// Child lookup runs only when no image is assigned and the box has children. The textbox
		// is looked up only inside that same branch.
		if (dialogueBox != null && image == null && dialogueBox.transform.childCount > 0) {
			image = dialogueBox.GetComponentInChildren<Image> ();
			if (textbox == null && image.transform.childCount > 0) {
				textbox = image.GetComponentInChildren<TextMeshProUGUI> ();
			}
		}

		// A fully transparent color, which is the zero value of an unset Color, is replaced with
		// black.
		if (letterboxColor == Color.clear) {
			letterboxColor = Color.black;
		}
	}

	private void OnDestroy() {
		for (int i = 0; i < dialogueVoices.characterVoices.Length; i++) {
			for (int j = 0; j < dialogueVoices.characterVoices [i].emotionVoices.Length; j++) {
				dialogueVoices.characterVoices [i].emotionVoices [j].sound.release ();
			}
		}
	}

	/// <summary>
	/// Runs the singleton check again after each scene load and takes the scene's player reference
	/// from GameManager.
	/// </summary>
	void OnLevelWasLoaded (int level) {
		if (instance == null) {
			instance = this;
		}
		else if (instance != this) {
			Destroy (gameObject);
			return;
		}

		player = GameManager.instance.player;
	}

	void Start () {
		
	}

	/// <summary>
	/// The subscription is deferred one frame through a coroutine, so GameManager.instance is read
	/// after enabling has finished.
	/// </summary>
	void OnEnable() {
		if (gameObject.activeSelf) {
			StartCoroutine (AddListener ());
		}
	}

	/// <summary>
	/// Removes both listeners, so ForceUpdateSentence does not run while this component is
	/// disabled.
	/// </summary>
	void OnDisable() {
		GameManager.instance.LanguageChangeEvents.RemoveListener(ForceUpdateSentence);
		GameManager.instance.ControllerChangeEvents.RemoveListener(ForceUpdateSentence);
	}

	System.Collections.IEnumerator AddListener() {
		yield return null;
		GameManager.instance.LanguageChangeEvents.AddListener(ForceUpdateSentence);
		GameManager.instance.ControllerChangeEvents.AddListener(ForceUpdateSentence);
	}

	void Update () {
		if (!string.IsNullOrEmpty (inputNameToTranslate) && prevInputNameToTranslate != inputNameToTranslate) {
			prevInputNameToTranslate = inputNameToTranslate;
		}

		// Everything below, including the move-to-point steps, runs only while the dialogue box is
		// shown.
		if (!dialogueBox.activeSelf) {
			return;
		}
		// Advancing needs a free-to-skip line, the first dialogue line already displayed, and an
		// unpaused game (timeScale not zero).
		if ((GameManager.RwGetButtonDown("Age") || GameManager.RwGetButtonDown("Jump") || GameManager.RwGetButtonDown("Interact"))) {
			if (!isUnskippable && !isFirstSentence) {
				if (Time.timeScale != 0.0f) {
					if (debug) {
						print ("NextDialogue Pressed");
					}

					DisplayNextDialogue ();
				}
			}
		}
		// Start shows the whole sentence at once. StopAllCoroutines stops every coroutine on this
		// component, including the DelayedDisplay reveal.
		if (GameManager.RwGetButtonDown ("Start")) {
			if (!isSentenceCompleted) {
				textbox.maxVisibleCharacters = textbox.text.Length;
				StopAllCoroutines ();
				isSentenceCompleted = true;
			}
		}

		if (arrowNext != null && arrowNext.activeSelf != isSentenceCompleted) {
			arrowNext.SetActive (isSentenceCompleted);
		}

		// Only x moves and y is kept. MoveTowards returns the target exactly when it is within one
		// step, so the equality check ends the walk. A zero vector means no target.
		if (moveToPointStartTrigger && pointStart != Vector2.zero) {
			player.transform.position = Vector2.MoveTowards (player.transform.position, new Vector2 (pointStart.x, player.transform.position.y), moveToPointSpeedStart * Time.deltaTime);
			if (player.transform.position.x == pointStart.x) {
				pointStart = Vector2.zero;
			}
		}

		if (moveToPointEndTrigger && pointEnd != Vector2.zero) {
			player.transform.position = Vector2.MoveTowards (player.transform.position, new Vector2 (pointEnd.x, player.transform.position.y), moveToPointSpeedEnd * Time.deltaTime);
			if (player.transform.position.x == pointEnd.x) {
				pointEnd = Vector2.zero;
			}
		}
	}

	/// <summary>
	/// Order matters: the flags and the player start state are set before the file is loaded and
	/// the box is shown. The last step reads the first line.
	/// </summary>
	public void StartDialogue () {
		if (debug) {
			print ("StartDialogue");
		}
		isInDialogueScene = true;
		isFirstSentence = true;
		PlayerDisablerStart ();
		textFile = Resources.Load<TextAsset>("Dialogue/" + language + "/" + level + "/Cutscene" + scene + "/dialogue" + number.ToString ());

		dialogueBox.SetActive (true);

		// Needs at least one entry in dialogueBoxPositions, since the position is also set from
		// index 0 further down without a length check.
		if (dialogueBoxPositions.Length > 1) {
			dialogueBox.transform.position = dialogueBoxPositions [0].position;
		}

		foreach (var item in enableOnDialogueStart) {
			item.SetActive (true);
		}
		foreach (var item in disableOnDialogueStart) {
			item.SetActive (false);
		}
		foreach (var item in enableScriptOnDialogueStart) {
			if (item != null) {
				item.enabled = true;
			}
		}
		foreach (var item in disableScriptOnDialogueStart) {
			if (item != null) {
				item.enabled = false;
			}
		}

		sentences.Clear ();
		// Windows splits only on CRLF pairs. The other branches split on each CR or LF character
		// separately.
		if ((Application.platform == RuntimePlatform.WindowsPlayer) || (Application.platform == RuntimePlatform.WindowsEditor)) {
			data = System.Text.RegularExpressions.Regex.Split(textFile.text, "\r\n");	
		}
		else if (Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.LinuxPlayer || Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.LinuxEditor) {
			data = System.Text.RegularExpressions.Regex.Split(textFile.text, "\n|\r");
		}
		else {
			data = System.Text.RegularExpressions.Regex.Split(textFile.text, "\n|\r|\r\n");
		}
		sentences.AddRange (data);

		dialogueBox.transform.position = dialogueBoxPositions [0].position;
		// Marking the state as complete makes the first DisplayNextDialogue call read a line
		// instead of finishing a reveal.
		isSentenceCompleted = true;
		DisplayNextDialogue ();
	}

	/// <summary>
	/// Stops the reveal, then fades in each character from the current visible count up to the text
	/// length. Each one starts at alpha 0 and fades to 1 over 0.5 s, and then the whole text is
	/// shown.
	/// </summary>
	public void EndSentence () {
			StopAllCoroutines ();
			for (int j = textbox.maxVisibleCharacters; j <= textbox.text.Length; j++) {
				textbox.maxVisibleCharacters++;
				this.charTweener.SetAlpha (j, 0);
				var c = this.charTweener.DOFade (j, 1, 0.5f);
			}
			textbox.maxVisibleCharacters = textbox.text.Length;
			isSentenceCompleted = true;
	}

	/// <summary>
	/// Advances the script. Commands that finish at once mark the state complete and call this
	/// method again, so consecutive commands run in one call until a dlg or wait line is reached.
	/// </summary>
	public void DisplayNextDialogue () {
        if (debug) {
            print("DisplayNextDialogue");
        }

        // After EndDialogue has cleared isInDialogueScene, any further call only ends the dialogue
        // again.
        if (!isInDialogueScene) {
			EndDialogue ();
			return;
		}

		// The first press during a reveal completes it; the next press reads the next line.
		if (!isSentenceCompleted) {
			EndSentence ();
			return;
		}
		isSentenceCompleted = false;

		if (sentences.Count == 0) {
			EndDialogue ();
			return;
		}

		currentSentence = sentences [0];
		sentences.RemoveAt (0);

		// Fields are separated by ':'. For "dlg:Name:Happy:Hello", the keyword is "dlg", the
		// sprite is loaded from "DialogueImages/Name/Happy" and the text is "Hello". Text after a
		// further colon lands in later fields and is not shown.
		string[] sentenceAnalyzer = currentSentence.Split (':');

		switch (sentenceAnalyzer [0].ToLower ()) {
			case "anim":
			case "animation": {
					if (debug) {
						print ("Animation");
					}

					// Format anim:index:state. The index selects animatorList and the state name
					// is passed to Animator.Play.
					animatorList [int.Parse (sentenceAnalyzer [1])].Play (sentenceAnalyzer [2]);
					isSentenceCompleted = true;
					DisplayNextDialogue ();
					break;
				}
			case "dlg":
			case "dialogue": {
					if (debug) {
						print ("Dialogue");
					}

					image.sprite = Resources.Load<Sprite>("DialogueImages/" + sentenceAnalyzer[1] + "/" + sentenceAnalyzer[2]);
					sentenceAnalyzer[3] = sentenceAnalyzer[3].Trim();

					if (debug) {
						print ("sentence: " + sentenceAnalyzer [3]);
					}

				// Here characterName holds the sentence text, not a name. Curly apostrophes become
				// straight ones before the translation lookup.
				string characterName = originalSentence = sentenceAnalyzer [3].Replace('’', '\'');
					if (debug) {
						print ("after trim sentence: " + sentenceAnalyzer [3]);
					}


					localizedString = originalSentence;
					if (!string.IsNullOrEmpty ((string)localizedString)) {
						characterName = localizedString;
					} else {
						characterName = originalSentence;
					}

					if (debug) {
						print ("translated sentence: " + characterName);
					}

					// The length check and the split index both use the translated string.
					if (characterName.Length > sentenceMaxLength) {
						string tempSplitStringToBeAdded;
						tempSplitStringToBeAdded = SentenceSplitter (ref characterName, FindIndexOfSentenceSplit (characterName, sentenceMaxLength));
						if (debug) {
							print ("splitString: " + tempSplitStringToBeAdded);
						}

						// An empty remainder means no split point was found, and nothing is
						// queued.
						if (tempSplitStringToBeAdded != string.Empty) {
							sentences.Insert (0, sentenceAnalyzer [0] + ':' + sentenceAnalyzer [1] + ':' + sentenceAnalyzer [2] + ':' + tempSplitStringToBeAdded);
						}
					}

					currentSentence = characterName;
					textbox.maxVisibleCharacters = 0;
					// The name and emotion are passed along so DelayedDisplay can pick the voice.
					StartCoroutine (DelayedDisplay (sentenceAnalyzer [1], sentenceAnalyzer [2], currentSentence));
					break;
				}
			case "dlgpos":
			case "dialogueposition": {
					// Format dlgpos:index. The box moves to that entry of dialogueBoxPositions.
					dialogueBox.transform.position = dialogueBoxPositions [int.Parse (sentenceAnalyzer [1])].position;
					isSentenceCompleted = true;
					DisplayNextDialogue ();
					break;
				}
			case "wait": {
					if (debug) {
						print ("Wait");
					}

					// The line stays incomplete and locked; DialogueWait advances by itself when
					// the time is up. The duration is parsed with the invariant culture, as in
					// "wait:1.5".
					isUnskippable = true;
					StartCoroutine (DialogueWait (float.Parse(sentenceAnalyzer [1], System.Globalization.CultureInfo.InvariantCulture)));
					break;
				}
			case "go":
			case "gameobject": {
					if (debug) {
						print ("GameObject");
					}
					// Format go:index:value. Any value other than "true" in any letter case
					// deactivates the object.
					cutsceneGameObjects [int.Parse (sentenceAnalyzer [1])].SetActive (sentenceAnalyzer [2].ToLower () == "true" ? true : false);
					isSentenceCompleted = true;
					DisplayNextDialogue ();
					break;
				}
			default: {
					// An unknown line only logs a warning. isSentenceCompleted stays false, so the
					// next press goes through EndSentence before the following line is read.
					Debug.LogWarning ("Dialogue Unknown Keyword");
					break;
				}
		}
	}

	public void EndDialogue () {
        if (debug) {
            print("EndDialogue");
        }

        isInDialogueScene = false;
		// The end-state player settings are applied 0.1 s later by a coroutine, not in this frame.
		StartCoroutine (DelayedPlayerDisablerEndCoroutine ());
		dialogueBox.SetActive (false);
		foreach (var item in enableOnDialogueEnd) {
			if (item != null) {
				item.SetActive (true);
			}
		}
		foreach (var item in disableOnDialogueEnd) {
			if (item != null) {
				item.SetActive (false);
			}
		}
		foreach (var item in enableScriptOnDialogueEnd) {
			if (item != null) {
				item.enabled = true;
			}
		}
		foreach (var item in disableScriptOnDialogueEnd) {
			if (item != null) {
				item.enabled = false;
			}
		}

		GameManager.instance.proCamera2D.IgnoreTimeScale = isCameraIgnoreTimeScaleOnDialogueEnd;
		isCameraIgnoreTimeScaleOnDialogueEnd = true;

		// All eight lists are emptied, so the objects and scripts set for this dialogue are not
		// toggled again by the next one.
		enableOnDialogueStart.Clear ();
		enableOnDialogueEnd.Clear ();
		enableScriptOnDialogueEnd.Clear ();
		enableScriptOnDialogueStart.Clear ();

		disableOnDialogueEnd.Clear ();
		disableOnDialogueStart.Clear ();
		disableScriptOnDialogueEnd.Clear ();
		disableScriptOnDialogueStart.Clear ();

		textSfxSound.stop (FMOD.Studio.STOP_MODE.ALLOWFADEOUT);

		if (isInCutscene) {
			if (isLetterboxUsed) {
				// Animates the letterbox to 0 with the stored duration and color, then clears the
				// flag.
				SetLetterboxProperties (0.0f, letterboxAnimDuration, letterboxColor);
				StartCoroutine (LetterboxAnim ());
				isLetterboxUsed = false;
			}

			isInCutscene = false;
			GameManager.instance.gameCursorSR.enabled = true;
			if (debug) {
				print ("GameManager.instance.gameCursor.GetComponent<UnityEngine.UI.Image>().enabled: " + GameManager.instance.gameCursorSR.enabled);
			}

			// Remembers which dialogue finished so GameManager can track progress through
			// cutscenes; the area record and the gates read it as the checkpoint.
			GameManager.instance.level = GameManager.instance.cpLevel = level;
			GameManager.instance.scene = GameManager.instance.cpScene = scene;
			GameManager.instance.cpNumber = GameManager.instance.number = number;
		}
	}

	private System.Collections.IEnumerator DelayedPlayerDisablerEndCoroutine () {
		yield return new WaitForSeconds (0.1f);
		PlayerDisablerEnd ();
	}

	public void SetLetterboxProperties (float _letterboxAmount, float _letterboxAnimDuration, Color _letterboxColor) {
		letterboxAmount = _letterboxAmount;
		letterboxAnimDuration = _letterboxAnimDuration;
		letterboxColor = _letterboxColor;
	}

	/// <summary>
	/// t runs from 0 to 1 over letterboxAnimDuration. Each frame, the current Amount moves toward
	/// the target by the fraction t, so the motion eases out. Because Lerp clamps t, the Amount
	/// reaches the target exactly on the frame where t reaches 1. A duration of 0 makes t infinite
	/// on the first frame, so the Amount snaps to the target.
	/// </summary>
	public System.Collections.IEnumerator LetterboxAnim () {
		if (debug) {
			print ("LetterboxAnim");
		}
		Camera.main.GetComponent<Com.LuisPedroFonseca.ProCamera2D.ProCamera2DLetterbox> ().Color = letterboxColor;
		float t = 0;
		while (t < 1f) {
			t += Time.deltaTime / letterboxAnimDuration;
			Camera.main.GetComponent<Com.LuisPedroFonseca.ProCamera2D.ProCamera2DLetterbox> ().Amount =
				Mathf.Lerp(Camera.main.GetComponent<Com.LuisPedroFonseca.ProCamera2D.ProCamera2DLetterbox> ().Amount, letterboxAmount, t);
			yield return null;
		}
	}

	/// <summary>
	/// The box is hidden for the duration, which also makes Update ignore input. It is then shown
	/// again and the next line is read.
	/// </summary>
	private System.Collections.IEnumerator DialogueWait (float dur) {
		dialogueBox.SetActive (false);
		yield return new WaitForSeconds(dur);
		isUnskippable = false;
		isSentenceCompleted = true;
		dialogueBox.SetActive (true);
		DisplayNextDialogue ();
	}

	/// <summary>
	/// Clears offsets for the inclusive range start..end, then resets the tweener's state.
	/// </summary>
	void ResetTween (int start, int end) {
		for (int i = start; i <= end; i++) {
			charTweener.SetPositionOffset (i, Vector2.zero);
		}
		charTweener.ResetCharTweener ();
	}

	/// <summary>
	/// Each character in the inclusive range shakes in an endless loop.
	/// </summary>
	void Tween1 (int start, int end) {
		for (int i = start; i <= end; i++) {
			charTweener.DOShakePosition (i, 1f, 10f, 50, 90f, false, false).SetLoops (-1);
		}
	}

	/// <summary>
	/// Each character rises 10, drops to -10 and returns to 0 in 0.4 s, looping forever. Start
	/// phases are staggered, so for the range 0..4 the offsets are 0, 0.1, 0.2, 0.3 and 0.4 s.
	/// </summary>
	void Tween2 (int start, int end) {
		for (int i = start; i <= end; i++) {
			float offset = Mathf.Lerp (0.0f, 0.5f, (float)(i - start) / (float)(end - start + 1));
			var sequence = DG.Tweening.DOTween.Sequence ();
			sequence
				.Append (charTweener.DOLocalMoveY (i, 10.0f, 0.1f))
				.Append (charTweener.DOLocalMoveY (i, -10.0f, 0.2f))
				.Append (charTweener.DOLocalMoveY (i, 0.0f, 0.1f))
				.SetLoops (-1);
			sequence.fullPosition = offset;
		}
	}

	/// <summary>
	/// The per-character bounces are placed at their staggered offsets inside one parent sequence,
	/// so the whole wave plays once per loop. The parent loops forever with LoopType.Incremental.
	/// </summary>
	void Tween3 (int start, int end) {
		var seq = DG.Tweening.DOTween.Sequence ();
		for (int i = start; i <= end; i++) {
			float offset = Mathf.Lerp (0.0f, 0.5f, (float)(i - start) / (float)(end - start + 1));
			var sequence = DG.Tweening.DOTween.Sequence ();
			sequence
				.Append (charTweener.DOLocalMoveY (i, 10.0f, 0.1f))
				.Append (charTweener.DOLocalMoveY (i, -10.0f, 0.2f))
				.Append (charTweener.DOLocalMoveY (i, 0.0f, 0.1f));
			seq.Insert (offset, sequence);
		}
		seq.SetLoops (-1, DG.Tweening.LoopType.Incremental);
	}

	/// <summary>
	/// Horizontal version of Tween2 with a 1 s cycle (0.25 s, 0.5 s, 0.25 s) and the same staggered
	/// offsets.
	/// </summary>
	void Tween4 (int start, int end) {
		for (int i = start; i <= end; i++) {
			float offset = Mathf.Lerp (0.0f, 0.5f, (float)(i - start) / (float)(end - start + 1));
			var sequence = DG.Tweening.DOTween.Sequence ();
			sequence
				.Append (charTweener.DOLocalMoveX (i, 10.0f, 0.25f))
				.Append (charTweener.DOLocalMoveX (i, -10.0f, 0.5f))
				.Append (charTweener.DOLocalMoveX (i, 0.0f, 0.25f))
				.SetLoops (-1);
			sequence.fullPosition = offset;
		}
	}

	/// <summary>
	/// Finds [input]Key[/input] pairs, removes both tags and records each Key. Then, for the
	/// current device, it replaces Key with the matching binding name. For example, "Press
	/// [input]Jump[/input]" becomes "Press " followed by the lowercased element name of the first
	/// map of the Jump action. Other bracket tags are skipped and left in the text.
	/// </summary>
	public string InputTextParsingReplacement(string text) {
		System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<Vector2>> otherTagMasterList = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<Vector2>>();
		string tempType = string.Empty;
		Vector2 inputTagVertices = Vector2.zero;

		for (int i = 0; i < text.Count (); i++) {
			bool isModifiedText = false;
			while (text.IndexOf('[', i) != -1)
			{
				while (i <= text.Count () && !isModifiedText)
				{
					if (debug) {
						print ("Text input 1: " + text);
					}
					i = text.IndexOf("[", i);
					string temp = text.Substring(i + (text[i + 1] == '/' ? 2 : 1), text.IndexOf(']', i) - (i + (text[i + 1] == '/' ? 2 : 1))).Replace(" ", string.Empty);
					tempType = temp.ToLower();
					if (debug) {
						print ("tempType: " + tempType);
					}

					if (tempType.ToLower() == "input") {
						// Removes the opening tag: the tag name plus its two brackets. The inner
						// text now starts at i, which is recorded as the start with an end of -1.
						text = text.Remove(i, tempType.Count() + 2);
						inputTagVertices = new Vector2((float)i, -1);

						if (debug) {
							print ("Text input 1 After: " + text);
						}
						isModifiedText = true;
					}
					else {
						// A non-input tag is stepped over. If no '[' follows it, the scan ends.
						i = text.IndexOf(']', i) + 1;
						if (text.IndexOf('[', i) == -1) {
							i = text.Count ();
							break;
						}
					}
				}

				if (isModifiedText) {
					isModifiedText = false;
					while (i <= text.Count () && !isModifiedText) {
						if (debug) {
							print ("Text input 2: " + text);
						}
						i = text.IndexOf("[/", i);
						string temp = text.Substring(i + 2, text.IndexOf(']', i) - (i + 2)).Replace(" ", string.Empty);
						tempType = temp.ToLower();
						if (debug) {
							print ("tempType: " + tempType);
						}

						if (tempType.ToLower() == "input") {
							// The closing tag is three characters longer than its name, because of
							// '[', '/' and ']'. Its position in the stripped text becomes the end
							// of the inner text.
							text = text.Remove(i, tempType.Count() + 3);
							inputTagVertices = new Vector2(inputTagVertices.x, (float)i);
							if (debug) {
								print ("Text input 2 After: " + text);
							}
							isModifiedText = true;
						}
						else {
							i = text.Count ();
							break;
						}
					}

					// An end greater than 0 means a closing tag was found. The inner text becomes
					// the dictionary key, and duplicates collect under one key.
					if (inputTagVertices.y > 0) {
						string stringToBeReplaced = text.Substring ((int)inputTagVertices.x, (int)(inputTagVertices.y - inputTagVertices.x));

						if (!otherTagMasterList.ContainsKey (stringToBeReplaced)) {
							otherTagMasterList.Add (stringToBeReplaced, new System.Collections.Generic.List<Vector2> ());
						}
						otherTagMasterList[stringToBeReplaced].Add (inputTagVertices);

						if (debug) {
							print ("otherTagMasterList[" + stringToBeReplaced + "] Count: " + otherTagMasterList [stringToBeReplaced].Count());
						}

						if (debug) {
							print ("InputTextParsingReplacement Called");
						}
					} else {
						Debug.LogError ("No closing [/input] tag");
						i = text.Count ();
						break;
					}
				}

				foreach (System.Collections.Generic.KeyValuePair<string, System.Collections.Generic.List<Vector2>> entry in otherTagMasterList) {
					foreach (Vector2 vec2 in entry.Value) {
						if (debug) {
							print ("INPUT DICTIONARY");
						}
						if (debug) {
							print ("key: |" + entry.Key + "| vec2 " + vec2);
						}


						// The InputType key becomes an icon-set name: a PS4 set for the DualShock
						// GUIDs, a Steam set for the Steam GUID, and the Xbox set for a controller
						// that is missing or has any other GUID. Keyboard use gives the keyboard
						// set.
						if (entry.Key == "InputType"){
							string entryInputTranslate;
							if (GameManager.instance.isUsingController) {
								if (GameManager.GetRewiredPlayer().controllers.GetLastActiveController() == null) {
									entryInputTranslate = "InputIcons_XBox";
								}
								else if (GameManager.GetRewiredPlayer().controllers.GetLastActiveController().hardwareTypeGuid == s_DualShock4ControllerGUID || GameManager.GetRewiredPlayer().controllers.GetLastActiveController().hardwareTypeGuid == s_DualShock3ControllerGUID || GameManager.GetRewiredPlayer().controllers.GetLastActiveController().hardwareTypeGuid == s_DualShock2ControllerGUID) {
									entryInputTranslate = "InputIcons_PS4";
								}
								else if (GameManager.GetRewiredPlayer().controllers.GetLastActiveController().hardwareTypeGuid == s_SteamControllerGUID) {
									entryInputTranslate = "InputIcons_Steam";
								}
								else {
									entryInputTranslate = "InputIcons_XBox";
								}
							}
							else {
								entryInputTranslate = "InputIcons_Keyboard2";
							}
							// ReplaceFirst swaps the first occurrence of the key anywhere in the
							// string. The recorded positions only decide which keys get looked up.
							text = ReplaceFirst(text, entry.Key, entryInputTranslate);
						}
						else if (!GameManager.instance.isUsingController) {
							// On keyboard, the keys Age and Deage are left as written. For the
							// others, the first keyboard map of the capitalized action is used.
							if (entry.Key != "Age" && entry.Key != "Deage") {
								print ("entry.Key : " + entry.Key);
								if (debug) {
									print ("entry.Key : " + entry.Key);
								}

								GameManager.GetRewiredPlayer().controllers.maps.GetElementMapsWithAction(Rewired.ControllerType.Keyboard, FirstCharToUpper(entry.Key), true, controllerResult);
								if (controllerResult.Count > 0) {
									string entryInputTranslate = controllerResult[0].elementIdentifierName;
									if (string.IsNullOrEmpty(entryInputTranslate)) {
										continue;
									}
									text = ReplaceFirst(text, entry.Key, entryInputTranslate.ToLower());
								}
							}
						}
						else { 
							// With no last active controller, the first element map of the action
							// on any controller gives the name. An empty or missing name leaves
							// the key as written.
							if (GameManager.GetRewiredPlayer().controllers.GetLastActiveController() == null) {
								string entryInputTranslate;
								if (GameManager.GetRewiredPlayer().controllers.maps.GetFirstElementMapWithAction(FirstCharToUpper(entry.Key), true) != null) {
									entryInputTranslate = GameManager.GetRewiredPlayer().controllers.maps.GetFirstElementMapWithAction (FirstCharToUpper (entry.Key), true).elementIdentifierName;
								}
								else {
									entryInputTranslate = string.Empty;
								}
							
								if (string.IsNullOrEmpty(entryInputTranslate)) {
									continue;
								}
								text = ReplaceFirst(text, entry.Key, entryInputTranslate.ToLower());
							}
							else if (GameManager.GetRewiredPlayer().controllers.GetLastActiveController().hardwareTypeGuid == s_XboxControllerGUID || GameManager.GetRewiredPlayer().controllers.GetLastActiveController().hardwareTypeGuid == s_DualShock4ControllerGUID || GameManager.GetRewiredPlayer().controllers.GetLastActiveController().hardwareTypeGuid == s_DualShock3ControllerGUID || GameManager.GetRewiredPlayer().controllers.GetLastActiveController().hardwareTypeGuid == s_DualShock2ControllerGUID) {
								string entryInputTranslate;
								if (GameManager.GetRewiredPlayer().controllers.maps.GetFirstElementMapWithAction(FirstCharToUpper(entry.Key), true) != null) {
									entryInputTranslate = GameManager.GetRewiredPlayer().controllers.maps.GetFirstElementMapWithAction (FirstCharToUpper (entry.Key), true).elementIdentifierName;
								}
								else {
									entryInputTranslate = string.Empty;
								}

								if (string.IsNullOrEmpty(entryInputTranslate)) {
									continue;
								}
								text = ReplaceFirst(text, entry.Key, entryInputTranslate.ToLower());
							}
							else {
								string entryInputTranslate;
								if (GameManager.GetRewiredPlayer().controllers.maps.GetFirstElementMapWithAction(FirstCharToUpper(entry.Key), true) != null) {
									entryInputTranslate = GameManager.GetRewiredPlayer().controllers.maps.GetFirstElementMapWithAction (FirstCharToUpper (entry.Key), true).elementIdentifierName;
								}
								else {
									entryInputTranslate = string.Empty;
								}
								// For the Xbox One, Steam and unknown GUIDs, the element name is
								// turned into an icon name through the matching map.
								// Enumerable.Single throws if the name is not a key of that map.
								if (GameManager.GetRewiredPlayer().controllers.GetLastActiveController().hardwareTypeGuid == s_XBoxOneControllerGUID) {
									entryInputTranslate = System.Linq.Enumerable.Single(templateNameToSpriteMap_XboxOne, s => s.Key == entryInputTranslate).Value;
								}
								else if (GameManager.GetRewiredPlayer().controllers.GetLastActiveController().hardwareTypeGuid == s_SteamControllerGUID) {
									entryInputTranslate = System.Linq.Enumerable.Single(templateNameToSpriteMap_Steam, s => s.Key == entryInputTranslate).Value;
								}
								else if (GameManager.GetRewiredPlayer().controllers.GetLastActiveController().hardwareTypeGuid == s_UnkownControllerGUID) {
									entryInputTranslate = System.Linq.Enumerable.Single(templateNameToSpriteMap_Unknown, s => s.Key == entryInputTranslate).Value;
								}
								else {
									entryInputTranslate = GameManager.GetRewiredPlayer().controllers.maps.GetFirstElementMapWithAction (FirstCharToUpper (entry.Key), true).elementIdentifierName;
								}

								if (string.IsNullOrEmpty (entryInputTranslate)) {
									continue;
								}
								text = ReplaceFirst(text, entry.Key, entryInputTranslate.ToLower());
							}
						}
					}
				}
				// The keys are cleared after each pass, so a key is not replaced again in a later
				// pass.
				otherTagMasterList.Clear ();
				isModifiedText = false;
			}
		}
		return text;
	}

	/// <summary>
	/// Replaces only the first match. For example, ReplaceFirst("a-b-b", "b", "c") returns "a-c-b".
	/// If there is no match, the text is returned unchanged.
	/// </summary>
	public string ReplaceFirst(string text, string search, string replace)
	{
		int pos = text.IndexOf(search);
		if (pos < 0)
		{
			return text;
		}
		return text.Substring(0, pos) + replace + text.Substring(pos + search.Length);
	}

	/// <summary>
	/// Action names are looked up capitalized, so "jump" becomes "Jump". A null or empty input
	/// throws.
	/// </summary>
	public string FirstCharToUpper(string input) {
		if (string.IsNullOrEmpty(input))
			throw new ArgumentException("Error FirstCharToUpper");
		return input.First().ToString().ToUpper() + input.Substring(1);
	}

	/// <summary>
	/// Removes each span from '[' to the next ']' and returns the number of characters removed.
	/// "[Shake]hi[/Shake]" becomes "hi" and the method returns 15.
	/// </summary>
	private int CleanTextLength (ref string text) {
		int index = 0;
		while (text.IndexOf ('[', 0) != -1) {
			int startPos = text.IndexOf ("[", 0);
			int endPos = text.IndexOf ("]", 0) + 1;
			if (endPos <= text.Length && startPos >= 0) {
				text = text.Remove (startPos, endPos - startPos);
				index += endPos - startPos;
			}
		}
		return index;
	}

	/// <summary>
	/// Returns the index of the last character of the first chunk, or -1 for no split. Characters
	/// inside brackets, including the brackets, extend the limit by one each, so tags do not use up
	/// visible length.
	/// </summary>
	private int FindIndexOfSentenceSplit(string text, int maxLength) {
		int index = -1;
		bool widenRange = false;
		int extraIndex = 0;
		int calculatedMax = maxLength;
		int textLength = text.Length;
		bool isOutOfRange = false;

		// Text no longer than maxLength skips the loop; index stays -1 and extraIndex stays 0, so
		// -1 is returned.
		if (textLength > maxLength) {
			for (index = 0; index < calculatedMax; index++) {
				if (index >= textLength) {
					isOutOfRange = true;
					break;
				}
				if (!widenRange) {
					if (text[index] == '[') {
						widenRange = true;
						extraIndex += 1;
						calculatedMax += 1;
					}
				} else {
					if (text[index] == ']') {
						widenRange = false;
					}
					extraIndex += 1;
					calculatedMax += 1;
				}
			}

			// Walks back from the widened limit and returns the first i whose next character is a
			// space. For this reason a chunk can be up to maxLength + 1 characters long.
			if (!isOutOfRange) {
				for (int i = index; i > 0; i--) {
					if (i + 1 < text.Length) {
						if (text[i + 1] == ' ') {
							return i;
						}

						continue;
					}
				}
			} else {
				// The widened limit ran past the end of the text, which happens when tags push it
				// past the length. -1 means no split.
				return -1;
			}
		}
		return index + extraIndex;
	}

	/// <summary>
	/// Keeps text[0..index] in text and returns what follows the character after index. For "Hello
	/// there my friend" with index 10, text becomes "Hello there" and the method returns "my
	/// friend". A negative index returns an empty string and leaves text as it was.
	/// </summary>
	private string SentenceSplitter(ref string text, int index) {
		if (debug) {
			print ("SentenceSplitter: " + text + " index: " + index);
		}
		if (index >= 0) {
			if (debug) {
				print ("index: " + text [index]);
			}
			if (debug) {
				print ("text.length: " + text.Length);
			}
			if (debug) {
				print ("text.Length - index + 1: " + (text.Length - index));
			}

			// The two + 1 steps skip the last kept character and the space after it.
			string temp = text.Substring (index + 1 + 1, text.Length - index - 1 - 1);
			text = text.Substring (0, index + 1);

			return temp;
		}
		else {
			return string.Empty;
		}
	}

	enum CustomRichTextTag
	{
		Shake,
		VertFloat,
		VertFloat2,
		HorShake
	}

	/// <summary>
	/// Same tag parsing and tween setup as DelayedDisplay, but for any given textbox and without
	/// setting its text or revealing it.
	/// </summary>
	public void RichTextTagReset (TextMeshProUGUI _textbox, string text) {
		if (charTweener != null) {
			ResetTween (0, text.Length);
		}
		charTweener = CharTween.CharTweenerUtility.GetCharTweener (_textbox);
		System.Collections.Generic.Dictionary<CustomRichTextTag, System.Collections.Generic.List<Vector2>> richTextTagMasterList = new System.Collections.Generic.Dictionary<CustomRichTextTag, System.Collections.Generic.List<Vector2>>();
		string tempType = string.Empty;
		while (text.IndexOf('[', 0) != -1) {
			if (debug) {
				print ("Text 1: " + text);
			}
			int i = text.IndexOf("[", 0);
			// Reads the tag name between the brackets, skipping '/' for a closing tag and removing
			// spaces. Unknown names fall back to Shake.
			string temp = text.Substring(i + (text[i + 1] == '/' ? 2 : 1), text.IndexOf(']', i) - (i + (text[i + 1] == '/' ? 2 : 1))).Replace(" ", string.Empty);
			tempType = temp.ToLower();
			if (debug) {
				print ("tempType: " + tempType);
			}

			CustomRichTextTag crtt = CustomRichTextTag.Shake;
			switch (tempType) {
				case "shake": {
						crtt = CustomRichTextTag.Shake;
						break;
					}
				case "vertfloat": {
						crtt = CustomRichTextTag.VertFloat;
						break;
					}
				case "vertfloat2": {
						crtt = CustomRichTextTag.VertFloat2;
						break;
					}
				case "horshake": {
						crtt = CustomRichTextTag.HorShake;
						break;
					}
				default:
					break;
			}
			if (!richTextTagMasterList.ContainsKey(crtt)) {
				richTextTagMasterList.Add(crtt, new System.Collections.Generic.List<Vector2>());
			}
			// A closing tag sets the end of every still-open range of its kind to i - 1, the last
			// character before the tag. A closing tag with no ranges of its kind is recorded as an
			// opening with end -1, and the tween loops skip it.
			if (text[i + 1] == '/' && richTextTagMasterList[crtt].Count > 0) {
				for (int s = richTextTagMasterList[crtt].Count - 1; s >= 0; s--) {
					if (richTextTagMasterList[crtt][s].y == -1) {
						richTextTagMasterList[crtt][s] = new Vector2(richTextTagMasterList[crtt][s].x, i - 1);
                    }
					else {
						continue;
					}
				}
			}
			else {
				richTextTagMasterList[crtt].Add(new Vector2((float)i, -1f));
            }

			// The tag is removed before the next search, so every recorded position refers to the
			// stripped text. For "a[Shake]bc[/Shake]d", the range is (1, 2), which covers "bc".
			text = text.Remove (i, temp.Length + (text [i + 1] == '/' ? 3 : 2));
			tempType = string.Empty;
		}

		foreach (System.Collections.Generic.KeyValuePair<CustomRichTextTag, System.Collections.Generic.List<Vector2>> entry in richTextTagMasterList) {
			foreach (Vector2 vec2 in entry.Value) {
				if (debug) {
					print ("key: " + entry.Key + " vec2 " + vec2);
				}
				switch (entry.Key) {
					case CustomRichTextTag.Shake: {
							if (debug) {
								print ("Shake: " + vec2);
							}
							Tween1 ((int)vec2.x, (int)vec2.y);
							break;
						}
					case CustomRichTextTag.VertFloat: {
							if (debug) {
								print ("VertFloat: " + vec2);
							}
							Tween2 ((int)vec2.x, (int)vec2.y);
							break;
						}
					case CustomRichTextTag.VertFloat2: {
							if (debug) {
								print ("VertFloat: " + vec2);
							}
							Tween3 ((int)vec2.x, (int)vec2.y);
							break;
						}
					case CustomRichTextTag.HorShake: {
							if (debug) {
								print ("HorShake: " + vec2);
							}
							Tween4 ((int)vec2.x, (int)vec2.y);
							break;
						}
					default:
						break;
				}
			}
		}
	}

	/// <summary>
	/// Waits one frame, resolves input prompts, builds the tweens from the bracket tags, then
	/// reveals one character per step. It marks the sentence complete only when the loop finishes.
	/// </summary>
	private System.Collections.IEnumerator DelayedDisplay (string characterName, string emotion, string text) {
		yield return null;

		// From here on, Update accepts advance presses for this dialogue.
		isFirstSentence = false;

		// Tweens left over from the previous line are cleared before a tweener is fetched for the
		// textbox.
		if (charTweener != null) {
			ResetTween (0, text.Length);
		}
		charTweener = CharTween.CharTweenerUtility.GetCharTweener (textbox);
		System.Collections.Generic.Dictionary<CustomRichTextTag, System.Collections.Generic.List<Vector2>> richTextTagMasterList = new System.Collections.Generic.Dictionary<CustomRichTextTag, System.Collections.Generic.List<Vector2>>();
		string tempType = string.Empty;

		text = InputTextParsingReplacement (text);

		while (text.IndexOf('[', 0) != -1) {
			if (debug) {
				print ("Text 1: " + text);
			}
			int i = text.IndexOf("[", 0);
			string temp = text.Substring (i + (text [i + 1] == '/' ? 2 : 1), text.IndexOf (']', i) - (i + (text [i + 1] == '/' ? 2 : 1))).Replace (" ", string.Empty);
			tempType = temp.ToLower ();
			if (debug) {
				print ("tempType: " + tempType);
			}
			
			CustomRichTextTag crtt = CustomRichTextTag.Shake;
			switch (tempType) {
				case "shake": {
						crtt = CustomRichTextTag.Shake;
						break;
					}
				case "vertfloat": {
						crtt = CustomRichTextTag.VertFloat;
						break;
					}
				case "vertfloat2": {
						crtt = CustomRichTextTag.VertFloat2;
						break;
					}
				case "horshake": {
						crtt = CustomRichTextTag.HorShake;
						break;
					}
				default:
					break;
			}
			if (!richTextTagMasterList.ContainsKey (crtt)) {
				richTextTagMasterList.Add (crtt, new System.Collections.Generic.List<Vector2> ());
			}
			if (text [i + 1] == '/' && richTextTagMasterList [crtt].Count > 0) {
				for (int s = richTextTagMasterList [crtt].Count - 1; s >= 0; s--) {
					if (richTextTagMasterList [crtt] [s].y == -1) {
						richTextTagMasterList [crtt] [s] = new Vector2 (richTextTagMasterList [crtt] [s].x, i - 1);
					}
					else {
						continue;
					}
				}
			}
			else {
				richTextTagMasterList [crtt].Add (new Vector2 ((float)i, -1f));
			}

			text = text.Remove (i, temp.Length + (text [i + 1] == '/' ? 3 : 2));
			tempType = string.Empty;
		}

		foreach (System.Collections.Generic.KeyValuePair<CustomRichTextTag, System.Collections.Generic.List<Vector2>> entry in richTextTagMasterList) {
			foreach (Vector2 vec2 in entry.Value) {
				if (debug) {
					print ("key: " + entry.Key + " vec2 " + vec2);
				}
				switch (entry.Key) {
					case CustomRichTextTag.Shake: {
							if (debug) {
								print ("Shake: " + vec2);
							}
							Tween1 ((int)vec2.x, (int)vec2.y);
							break;
						}
					case CustomRichTextTag.VertFloat: {
							if (debug) {
								print ("VertFloat: " + vec2);
							}
							Tween2 ((int)vec2.x, (int)vec2.y);
							break;
						}
					case CustomRichTextTag.VertFloat2: {
							if (debug) {
								print ("VertFloat: " + vec2);
							}
							Tween3 ((int)vec2.x, (int)vec2.y);
							break;
						}
					case CustomRichTextTag.HorShake: {
							if (debug) {
								print ("HorShake: " + vec2);
							}
							Tween4 ((int)vec2.x, (int)vec2.y);
							break;
						}
					default:
						break;
				}
			}
		}

		// The text is set with every tag removed, and the characters are then revealed by raising
		// maxVisibleCharacters.
		textbox.text = text;
		textbox.maxVisibleCharacters = 0;
		bool playSound = true;
		int ctr = alternateWordSoundNumber;
		for (int j = 0; j < text.Length; j++) {
			textbox.maxVisibleCharacters++;

			// The text sound and the voice play on the first letter of a word that
			// alternateWordSoundNumber allows.
			if (char.IsLetter(text[j]) && playSound) {
				playSound = false;
				FMODUnity.RuntimeManager.AttachInstanceToGameObject (textSfxSound, transform, GameManager.instance.player.playerRB2D);
				textSfxSound.start ();
				PlayVoice (characterName, emotion);
			}
			if (text[j] == ' ') {
				ctr++;
				if (ctr >= alternateWordSoundNumber) {
					ctr = 0;
					playSound = true;
				}
			}
			// A pause of 0.5 s follows a '?' or a single '.', but not the dots of "..". A comma
			// adds 0.2 s. The last character gets no sentence-end pause.
			if (j < text.Length - 1) {
				if (text[j] == '.' || text[j] == '?') {
					if (j + 1 < text.Length && text[j] == '.') {
						if (text [j + 1] != '.') {
							if (j > 0) {
								if (text[j - 1] != '.') {
									yield return new WaitForSeconds(0.5f);
								}
							}
							else { 
								yield return new WaitForSeconds(0.5f);
							}
						}
					}
					else {
						yield return new WaitForSeconds(0.5f);
					}
				}
			}
			if (text[j] == ',') {
				yield return new WaitForSeconds(0.2f);
			}
			yield return new WaitForSeconds(displaySpeed);
		}
		isSentenceCompleted = true;
	}

	/// <summary>
	/// Runs on language or controller change events. It translates the stored original text again,
	/// keeps only the first chunk if the text is too long, resolves input prompts and strips every
	/// bracket tag. The result is written straight to the textbox. Tweens are not rebuilt and the
	/// queue is not changed.
	/// </summary>
	public void ForceUpdateSentence() {
		if (debug) {
			print ("UpdatePrompt");
		}


		string temp;
		originalSentence = originalSentence.Trim();
		temp = originalSentence.Replace('’', '\'');
		if (debug) {
			print ("sentence: " + temp);
		}
		localizedString = temp;
		temp = localizedString;
		if (debug) {
			print ("sentence: " + temp);
		}
		if (string.IsNullOrEmpty(temp)) {
			temp = originalSentence;
		}

		if (temp.Length > sentenceMaxLength) {
			SentenceSplitter (ref temp, FindIndexOfSentenceSplit (temp, sentenceMaxLength));
		}
		temp = InputTextParsingReplacement (temp);
		CleanTextLength (ref temp);

		if (debug) {
			print ("translated sentence " + temp);
		}
		// An empty result falls back to the untranslated text.
		if (string.IsNullOrEmpty (temp)) {
			textbox.text = originalSentence;
		} else {
			textbox.text = temp;
		}
	}

	/// <summary>
	/// An unknown character falls back to the "NPC" entry. An emotion missing for that entry falls
	/// back to the first emotion of the "Default" character.
	/// </summary>
	private void PlayVoice (string characterName, string emotion) {
		int i = dialogueVoices.FindCharacterIndex (characterName);

		if (i < 0) {
			i = dialogueVoices.FindCharacterIndex ("NPC");
		}

		int j = dialogueVoices.FindEmotionIndex (i, emotion);
		if (j < 0) {
			i = dialogueVoices.FindCharacterIndex ("Default");
			j = 0;
		}

		CharacterVoices characterVoices = dialogueVoices.characterVoices [i];
		EmotionVoices emotionVoices = characterVoices.emotionVoices [j];

		// The voice is attached to this object's transform and to its Rigidbody2D.
		FMODUnity.RuntimeManager.AttachInstanceToGameObject (emotionVoices.sound, this.transform, GetComponent<Rigidbody2D>());
		emotionVoices.sound.start ();
	}

	/// <summary>
	/// Copies the start ability flags onto the player. The forced Speed values apply only when
	/// their flags are set, and moveX is cleared only when the forced move value is 0.
	/// </summary>
	private void PlayerDisablerStart () {
		player.canAnimate = playerCanAnimateStart;
		player.canJump = playerCanJumpStart;
		player.canMove = playerCanMoveStart;
		player.isSlowWalk = playerCanWalkStart;
		player.canShift = playerCanShiftStart;
		player.canShoot = playerCanShootStart;
		if (playerForceJumpStart) {
			player.Speed.y = playerForceJumpValueStart;
		}
		if (playerForceMoveStart) {
			player.Speed.x = playerForceMoveValueStart;
			if (playerForceMoveValueStart == 0) {
				player.moveX = (int)playerForceMoveValueStart;
			}
		}
		if (playerAccelValueStart >= 0) {
			player.RunAccel = playerAccelValueStart;
		}

		// The animation plays unless layer 0 is already in that state, and only while the player
		// is active.
		if (animationPlayStart != string.Empty && player.gameObject.activeSelf) {
			if (!player.animator.GetCurrentAnimatorStateInfo (0).IsName (animationPlayStart)) {
				player.animator.Play (animationPlayStart);
			}
		}
	}

	/// <summary>
	/// Mirror of PlayerDisablerStart with the end values. EndDialogue runs it 0.1 s after the
	/// dialogue closes.
	/// </summary>
	private void PlayerDisablerEnd () {
		player.canAnimate = playerCanAnimateEnd;
		player.canJump = playerCanJumpEnd;
		player.canMove = playerCanMoveEnd;
		player.isSlowWalk = playerCanWalkEnd;
		player.canShift = playerCanShiftEnd;
		player.canShoot = playerCanShootEnd;
		if (playerForceJumpEnd) {
			player.Speed.y = playerForceJumpValueEnd;
		}
		if (playerForceMoveEnd) {
			player.Speed.x = playerForceMoveValueEnd;
			if (playerForceMoveValueEnd == 0) {
				player.moveX = (int)playerForceMoveValueEnd;
			}
		}
		if (playerAccelValueEnd >= 0) {
			player.RunAccel = playerAccelValueEnd;
		}

		if (animationPlayEnd != string.Empty && player.gameObject.activeSelf) {
			if (!player.animator.GetCurrentAnimatorStateInfo (0).IsName (animationPlayEnd)) {
				player.animator.Play (animationPlayEnd);
			}
		}
	}
}
