/*
 * Runs an object that switches between two age stages, driven by a UI slider meter. While tickUp
 * is set (in Youngest) or tickDown is set (in Oldest), the slider rises at
 * ageMeter_increment_value per second; otherwise it falls at ageMeter_decay_value. Reaching
 * maxValue calls AgeChanger, which switches the stage, resets the slider, swaps the meter sprites,
 * sets the Animator bools and starts the matching FMOD sound. AddToSlider adds a one-off amount a
 * frame later. Update also shows or hides the meter, pauses sound and animation while time is
 * frozen, and moves the object to the UI layer while ticking. On respawn, ResetStage returns it to
 * startStage.
 */
using System.Collections;
using FMOD.Studio;
using FMODUnity;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Slider = UnityEngine.UI.Slider;
using Toggle = UnityEngine.UI.Toggle;

public class TwoStageAger : MonoBehaviour
{
  public GameObject parentGameObject;
  public GameObject ageSprite;
  public GameObject ageMeter;

  [Header("GameObject Variables")]
  [SerializeField] private Sprite[] ageMeterBackgroundSprites;
  [SerializeField] private Sprite[] ageMeterForegroundSprites;
  [SerializeField] private Sprite[] ageMeterFillSprites;

  [Header("Animation Checker")]
  public bool tickUp;
  public bool tickDown;
  [Tooltip("Only use 0 and 1")]
  [SerializeField] private AgeStage startStage;
  public AgeStage ageStage;
  private Animator animObj;
  private Animator animAgeMeter;

  /// <summary>
  /// Values start at 1 so that (int)ageStage - 1 indexes the sprite arrays: Youngest uses element 0
  /// and Oldest uses element 1.
  /// </summary>
  public enum AgeStage
  {
    Youngest = 1,
    Oldest = 2,
  };

  public bool readyToAge;

  [Header("Age Meter GameObjects")]
  public Canvas meterCanvas;
  public Slider ageMeter_slider;
  [SerializeField] private Image background;
  [SerializeField] private Image foreground;
  [SerializeField] private Image ageMeterFill;
  [SerializeField] private float ageMeter_increment_value;
  [SerializeField] private float ageMeter_decay_value;
  [SerializeField] private float ageMeter_max_value;

  [Header("Sound Aging")]
  private PLAYBACK_STATE playbackState;
  [SerializeField] EventInstance agingSound;
  [EventRef]
  public string agingEventPath;

  [SerializeField] EventInstance deAgingSound;
  [EventRef]
  public string deAgingEventPath;

  [Header("Sound AgeMeter")]
  [SerializeField] private float minPitch = 0.8f;
  [SerializeField] private float maxPitch = 1.2f;


  void Awake()
  {
    animObj = ageSprite.GetComponent<Animator>();
    animAgeMeter = ageMeter.GetComponent<Animator>();

    // The FMOD instances are created once per component. OnDisable only stops them and OnDestroy
    // releases them, so they survive being disabled and enabled again.
    agingSound = RuntimeManager.CreateInstance(agingEventPath);
    deAgingSound = RuntimeManager.CreateInstance(deAgingEventPath);
  }

  // Start is called before the first frame update
  void Start()
  {
  }

  private void OnEnable()
  {
    tickUp = false;
    tickDown = false;

    // Every enable resets the stage and slider to startStage and clears both tick flags above.
    InitSlider();

    if (parentGameObject.activeSelf)
      StartCoroutine(AddListener());
  }

  private void OnDisable()
  {
    GameManager.instance.OnPlayerRespawnEvents.RemoveListener(ResetStage);
    agingSound.stop(STOP_MODE.IMMEDIATE);
    deAgingSound.stop(STOP_MODE.IMMEDIATE);
  }

  private void OnDestroy()
  {
    agingSound.release();
    deAgingSound.release();
  }

  private IEnumerator AddListener()
  {
    yield return null;

    GameManager.instance.OnPlayerRespawnEvents.AddListener(ResetStage);
  }


  private IEnumerator RemoveListener()
  {
    yield return null;

    GameManager.instance.OnPlayerRespawnEvents.RemoveListener(ResetStage);
  }

  /// <summary>
  /// Called on player respawn, once the listener added a frame after enabling is in place.
  /// </summary>
  private void ResetStage()
  {
    InitSlider();
    // Runs one step of meter logic straight away, applying a frame of decay to the freshly reset
    // slider.
    SliderControl();

    if (startStage == AgeStage.Youngest)
    {
      if (animObj != null)
      {
        // Both bools are cleared, then the start state is played directly instead of being reached
        // through the parameters.
        animObj.SetBool("Young", false);
        animObj.SetBool("Old", false);
        animObj.Play("Young");
      }
    }
    else
    {
      if (animObj != null)
      {
        animObj.SetBool("Young", false);
        animObj.SetBool("Old", false);
        animObj.Play("Old");
      }
    }
  }

  // Update is called once per frame
  void Update()
  {
    #region MeterCanvas Control

    if (meterCanvas != null)
    {
      if (GameManager.instance.isMeterVisible)
      {
        meterCanvas.enabled = true;
      }
      else
      {
        meterCanvas.enabled = false;
      }
    }
    #endregion

    bool isPaused;

    // While time is frozen, both sounds and the sprite animation are paused; they resume on the
    // first unfrozen frame.
    if (!GameManager.instance.isTimeFrozen)
    {
      #region Pauses SFX Control
      agingSound.getPaused(out isPaused);

      if (isPaused)
      {
        // The instance is attached to this transform and Rigidbody2D again before unpausing, so
        // its 3D position follows the object.
        RuntimeManager.AttachInstanceToGameObject(agingSound, transform, GetComponent<Rigidbody2D>());
        agingSound.setPaused(false);
      }

      deAgingSound.getPaused(out isPaused);

      if (isPaused)
      {
        RuntimeManager.AttachInstanceToGameObject(deAgingSound, transform, GetComponent<Rigidbody2D>());
        deAgingSound.setPaused(false);
      }

      AlterSpriteTime(false);
      #endregion

      #region Removes GameObject in Layer "Default" or "UI"

      // The object stays on the UI layer while either tick flag is set and returns to Default
      // otherwise.
      if (tickUp || tickDown)
      {
        if (gameObject.layer != LayerMask.NameToLayer("UI"))
          gameObject.layer = LayerMask.NameToLayer("UI");
      }
      else
      {
        if (gameObject.layer != LayerMask.NameToLayer("Default"))
          gameObject.layer = LayerMask.NameToLayer("Default");
      }

      #endregion

      #region AgeMeter Tick Detector

      if (readyToAge && GameManager.RwGetButton("Age"))
      {
      }

      if (GameManager.RwGetButtonUp("Age"))
      {

      }

      if (readyToAge && GameManager.RwGetButton("DeAge"))
      {
      }

      if (GameManager.RwGetButtonUp("DeAge"))
      {

      }
      #endregion

      #region Slider Control (Exp)   
      // The meter advances only on unfrozen frames.
      SliderControl();
      #endregion
    }
    else
    {
      #region Pauses SFX Control
      agingSound.getPaused(out isPaused);

      if (!isPaused)
      {
        RuntimeManager.AttachInstanceToGameObject(agingSound, transform, GetComponent<Rigidbody2D>());
        agingSound.setPaused(true);
      }

      deAgingSound.getPaused(out isPaused);

      if (!isPaused)
      {
        RuntimeManager.AttachInstanceToGameObject(deAgingSound, transform, GetComponent<Rigidbody2D>());
        deAgingSound.setPaused(true);
      }

      AlterSpriteTime(true);
      #endregion
    }
  }

  /// <summary>
  /// A speed of 0 freezes the ageSprite Animator and 1 resumes it; the speed is written only when
  /// it differs.
  /// </summary>
  public void AlterSpriteTime(bool isPaused)
  {
    {
      if (isPaused)
      {
        if (ageSprite.GetComponent<Animator>().speed != 0)
          ageSprite.GetComponent<Animator>().speed = 0;
      }
      else
      {
        if (ageSprite.GetComponent<Animator>().speed != 1)
          ageSprite.GetComponent<Animator>().speed = 1;
      }
    }
  }

  /// <summary>
  /// Sets exactly one of the two bools for a valid stage.
  /// </summary>
  void Animate(AgeStage age)
  {
    if (age == AgeStage.Oldest)
    {
      animObj.SetBool("Old", true);
      animObj.SetBool("Young", false);
    }

    if (age == AgeStage.Youngest)
    {
      animObj.SetBool("Young", true);
      animObj.SetBool("Old", false);
    }
  }

  #region Slider - Exp

  void InitSlider()
  {
    ageStage = startStage;
    // AgeChanger below sets the value to minValue, so the slider starts at its minimum.
    ageMeter_slider.value = (int)startStage;
    AgeChanger(ageStage);
    ageMeter_slider.maxValue = ageMeter_max_value;
  }

  /// <summary>
  /// Slider.value clamps to maxValue, so the exact equality test is met once the meter fills, and
  /// the stage switch happens on the next call. The two stage checks are separate ifs, so on a call
  /// where Youngest switches to Oldest, the Oldest block also runs and the slider is adjusted
  /// twice.
  /// </summary>
  void SliderControl()
  {
    if (ageStage == AgeStage.Youngest)
    {
      if (ageMeter_slider.value == ageMeter_slider.maxValue)
      {

        AgeChanger(AgeStage.Oldest);

        print("agingSound Start");

        RuntimeManager.AttachInstanceToGameObject(agingSound, transform, GetComponent<Rigidbody2D>());
        agingSound.start();
      }

      if (tickUp)
      {
        // Example: with an increment of 20 per second and a max of 100, filling from 0 takes 5
        // seconds of continuous ticking.
        ageMeter_slider.value += ageMeter_increment_value * Time.deltaTime;
      }
      else
      {
        // Decay stops at the slider's minValue because of the same clamping.
        ageMeter_slider.value -= ageMeter_decay_value * Time.deltaTime;
      }
    }

    if (ageStage == AgeStage.Oldest)
    {
      if (ageMeter_slider.value == ageMeter_slider.maxValue)
      {
        AgeChanger(AgeStage.Youngest);

        print("deAgingSound Start");

        RuntimeManager.AttachInstanceToGameObject(deAgingSound, transform, GetComponent<Rigidbody2D>());
        deAgingSound.start();
      }

      if (tickDown)
      {
        ageMeter_slider.value += ageMeter_increment_value * Time.deltaTime;
      }
      else
      {
        ageMeter_slider.value -= ageMeter_decay_value * Time.deltaTime;
      }
    }
  }

  public void AgeChanger(AgeStage age)
  {
    // Out-of-range values are clamped, for example (AgeStage)0 to Youngest and (AgeStage)3 to
    // Oldest, so the array index below is 0 or 1.
    if (age <= AgeStage.Youngest)
      age = AgeStage.Youngest;
    else if (age >= AgeStage.Oldest)
      age = AgeStage.Oldest;

    switch (age)
    {
      case AgeStage.Youngest:

        // The fill's parent is rotated 0 degrees here and 180 degrees for Oldest, mirroring the
        // direction of the fill between stages.
        ageMeterFill.transform.parent.localRotation = Quaternion.Euler(0.0f, 0.0f, 0f);
        ageMeter_slider.value = ageMeter_slider.minValue;

        ageStage = age;

        // An empty array skips the swap, and a sprite is assigned only when it differs from the
        // current one.
        if (ageMeterBackgroundSprites.Length > 0 && background.sprite != ageMeterBackgroundSprites[(int)ageStage - 1])
        {
          background.sprite = ageMeterBackgroundSprites[(int)ageStage - 1];
        }
        if (ageMeterForegroundSprites.Length > 0 && foreground.sprite != ageMeterForegroundSprites[(int)ageStage - 1])
        {
          foreground.sprite = ageMeterForegroundSprites[(int)ageStage - 1];
        }
        if (ageMeterFillSprites.Length > 0 && ageMeterFill.sprite != ageMeterFillSprites[(int)ageStage - 1])
        {
          ageMeterFill.sprite = ageMeterFillSprites[(int)ageStage - 1];
        }

        Animate(ageStage);
        break;

      case AgeStage.Oldest:

        ageMeterFill.transform.parent.localRotation = Quaternion.Euler(0.0f, 0.0f, 180f);
        ageMeter_slider.value = ageMeter_slider.minValue;

        ageStage = age;

        if (ageMeterBackgroundSprites.Length > 0 && background.sprite != ageMeterBackgroundSprites[(int)ageStage - 1])
        {
          background.sprite = ageMeterBackgroundSprites[(int)ageStage - 1];
        }
        if (ageMeterForegroundSprites.Length > 0 && foreground.sprite != ageMeterForegroundSprites[(int)ageStage - 1])
        {
          foreground.sprite = ageMeterForegroundSprites[(int)ageStage - 1];
        }
        if (ageMeterFillSprites.Length > 0 && ageMeterFill.sprite != ageMeterFillSprites[(int)ageStage - 1])
        {
          ageMeterFill.sprite = ageMeterFillSprites[(int)ageStage - 1];
        }

        Animate(ageStage);
        break;
    }
  }

  public void AddToSlider(float val, bool isAgeShot)
  {
    // This cancels a pending SliderAdd and every other coroutine on this component, including an
    // AddListener started in OnEnable that has not yet run.
    StopAllCoroutines();

    if (parentGameObject.activeSelf)
      StartCoroutine(SliderAdd(val, isAgeShot));
  }

  /// <summary>
  /// Applied one frame later, and only if the parent is still active. An age shot fills only in
  /// Youngest and a de-age shot only in Oldest. Example: adding 30 to a value of 80 with a max of
  /// 100 clamps to 100, and the next SliderControl switches the stage.
  /// </summary>
  private IEnumerator SliderAdd(float val, bool isAgeShot)
  {
    yield return null;

    if (!parentGameObject.activeSelf)
      yield break;


    if (isAgeShot && ageStage == AgeStage.Youngest)
      ageMeter_slider.value += val;

    if (!isAgeShot && ageStage == AgeStage.Oldest)
      ageMeter_slider.value += val;
  }

  #endregion
}
