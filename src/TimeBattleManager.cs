/*
 * Runs a countdown timer shown on a slider, killing the player when it reaches zero. SetTimer
 * loads a duration (a preset by enum index or a custom value) and shows the slider, StartTimer
 * sets both flags that let Update count down, and StopTimer clears them and hides the slider.
 * While enabled it listens to the game manager's respawn event to put the timer back to its last
 * duration, and counting pauses while the player is in launch mode.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using DG.Tweening;

public class TimeBattleManager : MonoBehaviour
{
    [SerializeField]
    public bool isActivated;

    [SerializeField]
    private float timerDuration;

    [SerializeField]
    public float timer;

    [SerializeField]
    private float clutchTimerValue;

    [SerializeField]
    private float clutchTimerMultiplier;

    [SerializeField]
    public bool isTimeStarted;

    [SerializeField]
    private Slider slider;

    [SerializeField]
    private Player player;

    /// <summary>
    /// Indexed by TimeBattleDuration cast to int, so it needs at least five entries in enum order.
    /// </summary>
    [SerializeField]
    private float[] timeBattleDurationValues;

    public enum TimeBattleDuration
    {
        VeryShort,
        Short,
        Medium,
        Long,
        VeryLong
    };

    /// <summary>
    /// The VeryLong entry becomes the slider's maximum for every timer, so a larger custom duration
    /// shows as a full bar until it drops below that maximum.
    /// </summary>
    private void Awake()
    {
        // Initialize max to prevent UI setting is too early
        slider.maxValue = timeBattleDurationValues[(int)TimeBattleDuration.VeryLong];
    }

    // Start is called before the first frame update
    void Start() 
    {
        player = GameManager.instance.player;
    }

    void OnEnable()
    {
        if (gameObject.activeSelf)
        {
            StartCoroutine(AddListener());
        }
    }

    void OnDisable()
    {
        GameManager.instance.OnPlayerRespawnEvents.RemoveListener(ResetTimer);
    }

    /// <summary>
    /// Adds the listener one frame after enabling, while OnDisable removes it at once.
    /// </summary>
    private IEnumerator AddListener()
    {
        yield return null;
        GameManager.instance.OnPlayerRespawnEvents.AddListener(ResetTimer);
    }

    private IEnumerator RemoveListener()
    {
        yield return null;
        GameManager.instance.OnPlayerRespawnEvents.RemoveListener(ResetTimer);
    }

    // Update is called once per frame
    void Update()
    {
        if(GameManager.instance.playerIsInLaunchMode)
        {
            return;
        }

        #region Set Timer

        if (!isActivated)
        {
            return;
        }
        #endregion

        // Starts preset timer for slider
        RoomTimer();
    }

    private void ResetTimer()
    {
        print("ResetTimer");
        timer = timerDuration;

        // RESET UI VALUE!
        slider.value = timerDuration;

        // After a respawn an active battle waits for StartTimer again; the countdown does not
        // resume on its own.
        if (isActivated)
        {
            isTimeStarted = false;
        }
    }

    /// <summary>
    /// Set Timer Based on Preset Duration
    /// </summary>
    /// <param name="val"> Time Battle Duration</param>
    public void SetTimer(TimeBattleDuration val)
    {
        print("SetTimer");
        // Both timer and timerDuration are set, so ResetTimer later restores this same value.
        timer = timerDuration = timeBattleDurationValues[(int)val];

        // UI SETTING
        slider.gameObject.SetActive(true);
        slider.value = timer;
    }

    /// <summary>
    /// Set Timer for Custom Duration
    /// </summary>
    /// <param name="val"> Custom Duration</param>
    public void SetTimer(float val)
    {
        print("SetTimer");
        timer = timerDuration = val;

        // UI SETTING
        slider.gameObject.SetActive(true);
        slider.value = timer;
    }

    public void StartTimer()
    {
        isActivated = true;
        isTimeStarted = true;
    }

    public void StopTimer()
    {
        isTimeStarted = false;
        isActivated = false;

        slider.gameObject.SetActive(isActivated);
    }

    void RoomTimer()
    {
        if (!isTimeStarted)
        {
            return;
        }

        if (timer > 0)
        {
            // Inside the clutch window the timer drains at clutchTimerMultiplier times real speed;
            // e.g. value 3 and multiplier 0.5 make the last 3 seconds last 6.
            if (timer <= clutchTimerValue)
            {
                timer -= Time.deltaTime * clutchTimerMultiplier;
            }
            else
            {
                timer -= Time.deltaTime;            
            }
        }
        else
        {
            // Die is called on every frame the timer stays at or below zero, until the timer is
            // reset or stopped.
            GameManager.instance.player.Die();
        }

        slider.value = timer;
    }
}
