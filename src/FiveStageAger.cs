/*
 * Tracks an actor's age across five ordered stages and drives two opposing sliders, meter sprites,
 * animator bools and FMOD sounds from that stage. Shots call AddToSlider, which a frame later
 * moves value between the de-age and age sliders. Each unfrozen frame, SliderControl decays the
 * sliders and calls UpdateSlider with +1 or -1 when one reaches its limit. UpdateSlider is the
 * only place the stage moves by steps: it clamps the stage, starts the matching sound, swaps
 * sprites, animates and resets the sliders for the new stage. Reaching Death fades the listed
 * objects and moves the colliders to another layer, and enable/disable restore startStage.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FiveStageAger : MonoBehaviour
{
    /// <summary>
    /// Order matters: UpdateSlider adds integers to this enum and clamps between Infant and Death,
    /// and the sprite arrays are indexed by (int)ageStage, so any non-empty sprite array needs five
    /// entries in this order.
    /// </summary>
    public enum AgeStage { Infant, Young, Prime, Old, Death };
    [SerializeField] private bool debug;
    [Header("Related Variables")]
    [SerializeField] private AudioManagerActor audioManagerActor;
    [SerializeField] private GameObject parentGameObject;
    [SerializeField] private GameObject spriteHolder;
    [SerializeField] private RhinoEnemy rhinoEnemy;
    [SerializeField] public GameObject[] fadeGameObjects;
    /// <summary>
    /// These counts and lists are rebuilt in Awake from fadeGameObjects; an object holding both a
    /// SpriteRenderer and an Image is added to both lists.
    /// </summary>
    [SerializeField] public int fadeGameObjects_length;
    [SerializeField] public List<SpriteRenderer> fadeSpriteRenderers;
    [SerializeField] public int fadeSpriteRenderers_length;
    [SerializeField] public List<Image> fadeImages;
    [SerializeField] public int fadeImages_length;

    [Header("Optional Related Variables")]
    [SerializeField] private Collider2D[] col2DArray;

    [Header("GameObject Variables")]
    [SerializeField] private Sprite[] ageMeterBackgroundSprites;
    [SerializeField] private Sprite[] ageMeterForegroundSprites;
    [SerializeField] private Sprite[] ageMeterFillSprites;
    [SerializeField] private Sprite[] deAgeMeterFillSprites;
    [SerializeField] private Image background;
    [SerializeField] private Image foreground;
    [SerializeField] public AgeStage startStage;
    public AgeStage ageStage;
    /// <summary>
    /// One saved layer per col2DArray entry, taken in Awake, so ResetProperties can undo the
    /// "IgnoreDefaults" layer set by Animate on Death.
    /// </summary>
    [SerializeField] private int[] originalLayer;

    [Header("Animation Checker")]
    public bool tickUp;
    public bool tickDown;
    [SerializeField] private Animator animObj;
    private Animator animAgeMeter;
    public bool readyToAge;

    [Header("Age Meter GameObjects")]
    public Canvas meterCanvas;
    public Slider ageMeterSlider;
    public Slider deAgeMeterSlider;
    [SerializeField] private Image ageMeterFill;
    [SerializeField] private Image deAgeMeterFill;

    [Header("Age Meter Changeable Values")]
    public float incrementValue;
    /// <summary>
    /// Rate per second: SliderControl multiplies it by Time.deltaTime, so 10 at 50 fps moves a
    /// slider 0.2 per frame.
    /// </summary>
    [SerializeField] private float decayValue;
    [SerializeField] private float ageMeterMaxValue;
    [SerializeField] private float deAgeMeterMaxValue;

    [Header("Sound Aging")]
    FMOD.Studio.PLAYBACK_STATE playbackState;
    [SerializeField] FMOD.Studio.EventInstance agingSound;
    [FMODUnity.EventRef]
    public string agingEventPath;
    [SerializeField] FMOD.Studio.EventInstance deAgingSound;
    [FMODUnity.EventRef]
    public string deAgingEventPath;
    [SerializeField] FMOD.Studio.EventInstance deathSound;
    [FMODUnity.EventRef]
    public string deathEventPath;

    [Header("Timers")]
    [SerializeField] private float fadeTime;

    [Header("Sound AgeMeter")]
    [SerializeField] private float minPitch = 0.8f;
    [SerializeField] private float maxPitch = 1.2f;




    private void Awake()
    {
        // col2DArray must be assigned, even if empty, because its Length sizes originalLayer.
        animObj = spriteHolder.GetComponent<Animator>();
        originalLayer = new int[col2DArray.Length];
        for (int i = 0; i < originalLayer.Length; i++)
        {
            originalLayer[i] = col2DArray[i].gameObject.layer;
        }

        // Created once here, stopped on disable and released only in OnDestroy, so the same
        // instances are restarted across enables.
        agingSound = FMODUnity.RuntimeManager.CreateInstance(agingEventPath);
        deAgingSound = FMODUnity.RuntimeManager.CreateInstance(deAgingEventPath);
        deathSound = FMODUnity.RuntimeManager.CreateInstance(deathEventPath);

        rhinoEnemy = parentGameObject.GetComponent<RhinoEnemy>();
        fadeGameObjects_length = fadeGameObjects.Length;
        fadeSpriteRenderers = new List<SpriteRenderer>();
        fadeImages = new List<Image>();
        for (int i = 0; i < fadeGameObjects_length; i++)
        {
            if (fadeGameObjects[i].GetComponent<SpriteRenderer>() != null)
            {
                fadeSpriteRenderers.Add(fadeGameObjects[i].GetComponent<SpriteRenderer>());
            }
            if (fadeGameObjects[i].GetComponent<Image>() != null)
            {
                fadeImages.Add(fadeGameObjects[i].GetComponent<Image>());
            }
        }

        fadeSpriteRenderers_length = fadeSpriteRenderers.Count;
        fadeImages_length = fadeImages.Count;
    }

    private void SetAnimatorLayerWeight()
    {
        if (animObj == null)
        {
            return;
        }
        if (debug)
        {
            print("SetAnimatorLayerWeight: " + ageStage);
        }

        switch (ageStage)
        {
            case AgeStage.Infant:
                animObj.SetLayerWeight(animObj.GetLayerIndex("Infant"), 1);
                if (debug)
                {
                    print("InitState Infant 1");
                }
                break;
            case AgeStage.Young:
                animObj.SetLayerWeight(animObj.GetLayerIndex("Young"), 1);
                if (debug)
                {
                    print("InitState Young 1");
                }
                break;
            case AgeStage.Prime:
                animObj.SetLayerWeight(animObj.GetLayerIndex("Prime"), 1);
                if (debug)
                {
                    print("InitState Prime 1");
                }
                break;
            case AgeStage.Old:
                animObj.SetLayerWeight(animObj.GetLayerIndex("Old"), 1);
                if (debug)
                {
                    print("InitState Old 1");
                }
                break;
            case AgeStage.Death:
                animObj.SetLayerWeight(animObj.GetLayerIndex(startStage.ToString()), 1);
                print("InitState Death 1");
                break;
        }

    }

    // Start is called before the first frame update
    void Start()
    {
        // FadeTo steps t by deltaTime / fadeTime; a negative time would make t fall forever and
        // zero would end the fade in one step, so a default of 0.1 s is used.
        if (fadeTime <= 0)
        {
            fadeTime = 0.1f;
        }
    }

    private void OnEnable()
    {
        tickUp = false;
        tickDown = false;
        // Resets the stage, sprites, fade colours and sliders to startStage each time the
        // component is enabled.
        InitSlider();
        if (parentGameObject.activeSelf)
        {
            // The respawn listener is added one frame later through the AddListener coroutine.
            StartCoroutine(AddListener());
        }
    }

    private void OnDisable()
    {
        // The listener is removed at once here, then stage and collider layers are restored; the
        // death sound is left to finish while the other two stop.
        GameManager.instance.OnPlayerRespawnEvents.RemoveListener(DisableGameObject);
        ResetProperties();

        agingSound.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        deAgingSound.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
    }

    private void OnDestroy()
    {
        // Releases the three instances created in Awake.
        agingSound.release();
        deAgingSound.release();
        deathSound.release();
    }

    IEnumerator AddListener()
    {
        yield return null;
        GameManager.instance.OnPlayerRespawnEvents.AddListener(DisableGameObject);
    }

    IEnumerator RemoveListener()
    {
        yield return null;
        GameManager.instance.OnPlayerRespawnEvents.RemoveListener(DisableGameObject);
    }

    /// <summary>
    /// Respawn handler: hiding the parent also disables this component, which runs OnDisable's
    /// reset.
    /// </summary>
    void DisableGameObject()
    {
        if (debug)
        {
            print("DisableGameObject");
        }
        parentGameObject.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
        // The meter canvas follows the global isMeterVisible flag every frame.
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

        // Copies the parent's local scale, so a parent at (-1, 1, 1) gives this object the same
        // scale.
        if (transform.localScale != parentGameObject.transform.localScale)
        {
            transform.localScale = parentGameObject.transform.localScale;
        }

        if (!GameManager.instance.isTimeFrozen)
        {
            // Resuming after a freeze reattaches each paused sound to this transform before
            // unpausing it.
            agingSound.getPaused(out bool paused);
            if (paused)
            {
                FMODUnity.RuntimeManager.AttachInstanceToGameObject(agingSound, transform, GetComponent<Rigidbody2D>());
                agingSound.setPaused(false);
            }

            deAgingSound.getPaused(out paused);
            if (paused)
            {
                FMODUnity.RuntimeManager.AttachInstanceToGameObject(deAgingSound, transform, GetComponent<Rigidbody2D>());
                deAgingSound.setPaused(false);
            }

            deathSound.getPaused(out paused);
            if (paused)
            {
                FMODUnity.RuntimeManager.AttachInstanceToGameObject(deathSound, transform, GetComponent<Rigidbody2D>());
                deathSound.setPaused(false);
            }

            if (tickUp || tickDown)
            {
                if (gameObject.layer != LayerMask.NameToLayer("UI"))
                {
                    gameObject.layer = LayerMask.NameToLayer("UI");
                }
            }
            else
            {
                if (gameObject.layer != LayerMask.NameToLayer("Default"))
                {
                    gameObject.layer = LayerMask.NameToLayer("Default");
                }
            }

            // Sliders only decay and stages only step while time is not frozen.
            SliderControl();
        }
        else
        {
            // During a freeze all three sounds are paused and SliderControl is skipped, so the
            // meters hold still.
            agingSound.getPaused(out bool paused);
            if (!paused)
            {
                agingSound.setPaused(true);
            }

            deAgingSound.getPaused(out paused);
            if (!paused)
            {
                deAgingSound.setPaused(true);
            }

            deathSound.getPaused(out paused);
            if (!paused)
            {
                deathSound.setPaused(true);
            }
        }
    }

    private void ResetProperties()
    {
        // Stage is put back to startStage at once; the sliders are rebuilt by InitSlider only in
        // the branch below.
        ageStage = startStage;
        if (!gameObject.activeSelf)
        {
            // Only when this object itself is inactive is InitSlider scheduled for the next frame.
            StartCoroutine(ResetFiveStageAger());
        }
        for (int i = 0; i < originalLayer.Length; i++)
        {
            if (col2DArray[i].gameObject.layer != originalLayer[i])
            {
                col2DArray[i].gameObject.layer = originalLayer[i];
            }
        }
    }


    IEnumerator ResetFiveStageAger()
    {
        yield return null;
        InitSlider();
    }

    /// <summary>
    /// All five bools are cleared first, so exactly one stage bool stays true after the switch.
    /// </summary>
    private void Animate(AgeStage age)
    {
        if (debug)
        {
            print("Animate: " + age.ToString());
        }
        animObj.SetBool("Infant", false);
        animObj.SetBool("Young", false);
        animObj.SetBool("Prime", false);
        animObj.SetBool("Old", false);
        animObj.SetBool("Death", false);

        switch (age)
        {
            case AgeStage.Infant:
                animObj.SetBool("Infant", true);
                break;
            case AgeStage.Young:
                animObj.SetBool("Young", true);
                break;
            case AgeStage.Prime:
                animObj.SetBool("Prime", true);
                break;
            case AgeStage.Old:
                animObj.SetBool("Old", true);
                break;
            case AgeStage.Death:
                animObj.SetBool("Death", true);
                // On Death every collider moves to "IgnoreDefaults" and each fade object fades to
                // alpha 0 over fadeTime.
                for (int i = 0; i < originalLayer.Length; i++)
                {
                    col2DArray[i].gameObject.layer = LayerMask.NameToLayer("IgnoreDefaults");
                }
                foreach (var go in fadeGameObjects)
                {
                    StartCoroutine(FadeTo(0, fadeTime, go));
                }
                break;
        }
    }

    /// <summary>
    /// Starting alpha comes from the SpriteRenderer, else the Image, else 1; RGB is forced to white
    /// throughout. With aTime 0.5 at 60 fps, t grows by about 0.033 per frame, so the fade takes
    /// about 30 frames.
    /// </summary>
    IEnumerator FadeTo(float aValue, float aTime, GameObject go)
    {
        float alpha = 1;
        if (go.GetComponent<SpriteRenderer>() != null)
        {
            alpha = go.GetComponent<SpriteRenderer>().color.a;
        }
        else if (go.GetComponent<Image>() != null)
        {
            alpha = go.GetComponent<Image>().color.a;
        }
        for (float t = 0.0f; t < 1.0f; t += Time.deltaTime / aTime)
        {
            Color newColor = new Color(1, 1, 1, Mathf.Lerp(alpha, aValue, t));
            if (go.GetComponent<SpriteRenderer>() != null)
            {
                go.GetComponent<SpriteRenderer>().color = newColor;
            }
            if (go.GetComponent<Image>() != null)
            {
                go.GetComponent<Image>().color = newColor;
            }
            yield return null;
        }
        // The loop exits with t just under 1, so the target alpha is written exactly here.
        if (go.GetComponent<SpriteRenderer>() != null)
        {
            go.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, aValue);
        }
        if (go.GetComponent<Image>() != null)
        {
            go.GetComponent<Image>().color = new Color(1, 1, 1, aValue);
        }
        // After the loop, the alpha has been set to aValue, so these waits pass at once. The exact
        // value is then set.
        if (go.GetComponent<SpriteRenderer>() != null)
        {
            if (alpha > aValue)
            {
                
                yield return new WaitUntil(() =>
                    go.GetComponent<SpriteRenderer>().color.a <= aValue + 0.1f);
            }
            else if (alpha < aValue)
            {
                yield return new WaitUntil(() =>
                    go.GetComponent<SpriteRenderer>().color.a >= aValue - 0.1f);
            }
        }
        
        if (go.GetComponent<Image>() != null)
        {
            if (alpha > aValue)
            {
                yield return new WaitUntil(() =>
                    go.GetComponent<Image>().color.a <= aValue + 0.1f);
            }
            else if (alpha < aValue)
            {
                yield return new WaitUntil(() =>
                    go.GetComponent<Image>().color.a >= aValue - 0.1f);
            }
        }

        if (go.GetComponent<SpriteRenderer>() != null)
        {
            go.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, aValue);
        }
        if (go.GetComponent<Image>() != null)
        {
            go.GetComponent<Image>().color = new Color(1, 1, 1, aValue);
        }

        // The object is deactivated at the end, whatever aValue was.
        go.SetActive(false);
    }

    private void InitSlider()
    {
        if (debug)
        {
            print("5SA InitSlider");
        }
        // Every fade object is made opaque white again before the stage is reset.
        foreach (var go in fadeGameObjects)
        {
            if (go.GetComponent<SpriteRenderer>() != null)
            {
                go.GetComponent<SpriteRenderer>().color = Color.white;
            }
            if (go.GetComponent<Image>() != null)
            {
                go.GetComponent<Image>().color = Color.white;
            }
        }
        ageStage = startStage;
        // Layer weights are set only for actors that have a RhinoEnemy on the parent.
        if (rhinoEnemy != null)
        {
            SetAnimatorLayerWeight();
        }
        // Without an age slider the meter setup stops here, after the stage and colours are reset.
        if (ageMeterSlider == null)
        {
            Debug.LogWarning("AgeMeter Missing");
            return;
        }
        ageMeterSlider.value = (int)startStage;
        Animate(ageStage);
        ageMeterSlider.maxValue = ageMeterMaxValue;
        deAgeMeterSlider.maxValue = deAgeMeterMaxValue;
        // Passing 0 starts no aging sound but still swaps sprites, animates and sets slider
        // values; if startStage is Death the death sound starts.
        UpdateSlider(0);
    }

    public void UpdateSlider(int ageStageValueIncrease)
    {
        // An Old actor whose GhostActor is in a death zone cannot step up to Death; steps of 0 or
        // below still apply.
        if (!(ageStage == AgeStage.Old && parentGameObject.GetComponent<GhostActor>() != null && parentGameObject.GetComponent<GhostActor>().isInDeathZone
            && ageStageValueIncrease > 0))
        {
            ageStage += ageStageValueIncrease;
        }

        // Clamp to the enum range: Infant - 1 gives Infant, Old + 1 gives Death.
        if (ageStage <= AgeStage.Infant)
        {
            ageStage = AgeStage.Infant;
        }
        else if (ageStage >= AgeStage.Death)
        {
            ageStage = AgeStage.Death;
        }

        // Up-steps play agingSound and down-steps deAgingSound; any call that leaves the stage at
        // Death plays deathSound, even with 0.
        if (ageStage != AgeStage.Death)
        {
            if (ageStageValueIncrease > 0) // Age
            {
                print("agingSound Start");
                FMODUnity.RuntimeManager.AttachInstanceToGameObject(agingSound, transform, GetComponent<Rigidbody2D>());
                agingSound.start();
            }

            if (ageStageValueIncrease < 0) // De-Age
            {
                print("deAgingSound Start");
                FMODUnity.RuntimeManager.AttachInstanceToGameObject(deAgingSound, transform, GetComponent<Rigidbody2D>());
                deAgingSound.start();
            }
        }
        else
        {
            print("deathSound Start");
            FMODUnity.RuntimeManager.AttachInstanceToGameObject(deathSound, transform, GetComponent<Rigidbody2D>());
            deathSound.start();
        }

        // Each sprite array is optional: an empty array leaves its image alone, otherwise the
        // sprite at the stage index is used.
        if (ageMeterBackgroundSprites.Length > 0 && background.sprite != ageMeterBackgroundSprites[(int)ageStage])
        {
            background.sprite = ageMeterBackgroundSprites[(int)ageStage];
        }
        if (ageMeterForegroundSprites.Length > 0 && foreground.sprite != ageMeterForegroundSprites[(int)ageStage])
        {
            foreground.sprite = ageMeterForegroundSprites[(int)ageStage];
        }
        if (ageMeterFillSprites.Length > 0 && ageMeterFill.sprite != ageMeterFillSprites[(int)ageStage])
        {
            ageMeterFill.sprite = ageMeterFillSprites[(int)ageStage];
        }
        if (deAgeMeterFillSprites.Length > 0 && deAgeMeterFill.sprite != deAgeMeterFillSprites[(int)ageStage])
        {
            deAgeMeterFill.sprite = deAgeMeterFillSprites[(int)ageStage];
        }

        Animate(ageStage);
        // Infant starts with a full de-age meter for shots to drain; middle stages start both
        // meters empty; Death shows a full age meter.
        switch (ageStage)
        {
            case AgeStage.Infant:
                deAgeMeterSlider.value = deAgeMeterMaxValue;
                ageMeterSlider.value = ageMeterSlider.minValue;
                break;
            case AgeStage.Young:
            case AgeStage.Prime:
            case AgeStage.Old:
                deAgeMeterSlider.value = deAgeMeterSlider.minValue;
                ageMeterSlider.value = ageMeterSlider.minValue;
                break;
            case AgeStage.Death:
                ageMeterSlider.value = ageMeterMaxValue;
                deAgeMeterSlider.value = deAgeMeterSlider.minValue;
                break;
        }

        // Clearing the tick flags here drops this object back to the "Default" layer on the next
        // Update.
        tickUp = false;
        tickDown = false;
    }

    /// <summary>
    /// Runs from Update only while time is not frozen.
    /// </summary>
    private void SliderControl()
    {
        if (ageMeterSlider == null)
        {
            Debug.LogWarning("AgeMeterSlider Missing");
            return;
        }
        if (ageStage == AgeStage.Infant)
        {
            // At Infant the de-age meter is the only gauge: draining it to its minimum steps up to
            // Young, and otherwise it refills by decayValue per second unless tickUp is set.
            if (deAgeMeterSlider.value <= deAgeMeterSlider.minValue)
            {
                UpdateSlider(1);
            }

            if (deAgeMeterSlider.value <= deAgeMeterSlider.maxValue && tickUp == false)
            {
                deAgeMeterSlider.value += decayValue * Time.deltaTime;
            }
        }
        else if (ageStage != AgeStage.Death)
        {
            // In middle stages a full age meter steps up and a full de-age meter steps down; both
            // checks run, so both can fire in one frame.
            if (ageMeterSlider.value >= ageMeterSlider.maxValue)
            {
                UpdateSlider(1);
            }
            if (deAgeMeterSlider.value >= deAgeMeterSlider.maxValue)
            {
                UpdateSlider(-1);
            }

            // Both meters drain toward their minimum by decayValue per second, so a meter only
            // fills when shots outpace the drain.
            if (ageMeterSlider.value >= ageMeterSlider.minValue)
            {
                ageMeterSlider.value -= decayValue * Time.deltaTime;
            }
            if (deAgeMeterSlider.value >= deAgeMeterSlider.minValue)
            {
                deAgeMeterSlider.value -= decayValue * Time.deltaTime;
            }
        }
    }

    /// <param name="val"> value to remove from slider </param>
    /// <param name="isAgeShot"> true: deAgeMeterSlider --- false: ageMeterSlider </param>
    public void AddToSlider(float val, bool isAgeShot)
    {
        // The change is applied one frame later in SliderAdd, and the stage checks there use the
        // stage at that time.
        StartCoroutine(SliderAdd(val, isAgeShot));
    }

    IEnumerator SliderAdd(float val, bool isAgeShot)
    {
        yield return null;
        // An age shot first drains the de-age meter while it is above 0 and only then fills the
        // age meter. Slider clamps to its range: with de-age at 3, a shot of 5 sets it to the
        // minimum and the extra 2 is not carried over.
        if (isAgeShot && ageStage != AgeStage.Death)
        {
            if (deAgeMeterSlider.value > 0)
            {
                deAgeMeterSlider.value -= val;
            }
            else
            {
                ageMeterSlider.value += val;
            }
        }

        // A de-age shot does nothing at Infant or Death; otherwise it drains the age meter first
        // and then fills the de-age meter, mirroring the age shot.
        if (!isAgeShot && ageStage != AgeStage.Death && ageStage != AgeStage.Infant)
        {
            if (ageMeterSlider.value > 0)
            {
                ageMeterSlider.value -= val;
            }
            else
            {
                deAgeMeterSlider.value += val;
            }
        }
        
    }
}
