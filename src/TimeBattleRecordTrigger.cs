/*
 * Replays a recorded path on recordedPlayer once the real player leaves this trigger. Awake parses
 * the path from a JSON text asset into TimeBattleViData. Leaving the trigger starts a 0.1 s
 * delayed coroutine that starts the TimeBattleManager timer and turns replay on; staying inside
 * cancels it. FixedUpdate then steps through the stored samples, placing the recorded player at
 * each position plus recordingOffset and copying its speed and move input. A player respawn event
 * hides the recorded player and rearms the trigger.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MonsterLove.StateMachine;
using UnityEngine.Events;

public class TimeBattleRecordTrigger : MonoBehaviour
{
    [SerializeField]
    private TimeBattleManager timeBattleManager;
    
    [SerializeField]
    private TimeBattleData timeBattleData;

    [SerializeField]
    private TimeBattleViData timeBattleViData;

    [SerializeField]
    private TextAsset timeBattleViDataFile;

    /// <summary>
    /// Added to every stored position before it is assigned. For example, a sample at (10, 2)
    /// places the player at (30010, 2).
    /// </summary>
    [SerializeField]
    private Vector2 recordingOffset = new Vector2(30000, 0);

    [SerializeField]
    public Player recordedPlayer;

    [SerializeField]
    private bool isTriggerOnEnabled;

    [SerializeField]
    private bool isTriggered;

    [Header("Recording")]
    [SerializeField]
    private bool isStartRecording;

    /// <summary>
    /// Used as seconds between samples. When above 0, the timer reloads to this value after each
    /// sample; at 0 or below, a sample is applied on every FixedUpdate.
    /// </summary>
    [SerializeField]
    private float dataPerSecond;
    [SerializeField]
    private float timer;

    [Header("Replay")]
    [SerializeField]
    private bool isStartReplaying;

    [SerializeField]
    private int replay_ctr;

    [SerializeField]
    private int replay_length;

    /// <summary>
    /// Holds the pending delayed start, so OnTriggerStay2D can stop it while it is still waiting.
    /// </summary>
    [SerializeField]
    private IEnumerator enumerator;

    private void Awake()
    {
        if (timeBattleViDataFile != null)
            LoadFromJson();
        else
            print(gameObject.name + "MISSING TimeBattleViDataFile");
    }

    private void OnEnable()
    {
        // With this flag set, replay begins as soon as the object is enabled, without waiting for
        // the player to leave.
        if (isTriggerOnEnabled)
        {
            SetReplayMode(true);
        }

        // Registration with the respawn event happens one frame later through the coroutine, while
        // OnDisable removes it at once.
        if (gameObject.activeSelf)
            StartCoroutine(AddListener());
    }

    private void OnDisable()
    {
        GameManager.instance.OnPlayerRespawnEvents.RemoveListener(ResetProperties);
    }

    IEnumerator AddListener()
    {
        yield return null;
        GameManager.instance.OnPlayerRespawnEvents.AddListener(ResetProperties);
    }

    IEnumerator RemoveListener()
    {
        yield return null;
        GameManager.instance.OnPlayerRespawnEvents.RemoveListener(ResetProperties);
    }

    public void LoadFromJson()
    {

        if (timeBattleViDataFile != null)
            timeBattleViData = JsonUtility.FromJson<TimeBattleViData>(timeBattleViDataFile.text);
    }

    private void ResetProperties()
    {
        // Clearing isTriggered lets the next exit start the timer again. With isStartReplaying
        // false, Replay restores movement and gravity on its next step.
        recordedPlayer.gameObject.SetActive(false);
        isTriggered = false;
        isStartReplaying = false;
    }

    private void FixedUpdate()
    {
        // While paused or in launch mode, replay does not advance, so replay_ctr keeps its place
        // and resumes from there.
        if (GameManager.instance.isPaused)
        {
            return;
        }

        if (GameManager.instance.playerIsInLaunchMode)
        {
            return;
        }

        Replay();
    }

    private void OnTriggerStay2D(Collider2D collision)
    {
        if (!gameObject.activeSelf)
        {
            return;
        }

        // The real player staying inside cancels a pending start, so the 0.1 s delay only
        // completes if the player remains outside for it.
        if (collision.gameObject == GameManager.instance.player.myCollider.gameObject)
        {
            if (enumerator != null)
            {
                StopCoroutine(enumerator);
                enumerator = null;
                print("Stop Coroutine TBRT");
            }
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if (!gameObject.activeSelf)
        {
            return;
        }

        // After one successful start, further exits are ignored until ResetProperties runs.
        if (isTriggered)
        {
            return;
        }
        
        if (collision.gameObject == GameManager.instance.player.myCollider.gameObject)
        {
            enumerator = StartTimerCoroutine();
            StartCoroutine(enumerator);
            print("Start Coroutine TBRT");
        }
    }

    IEnumerator StartTimerCoroutine()
    {
        // After the delay, the timer starts, the trigger is marked used and replay begins from the
        // first sample.
        yield return new WaitForSeconds(0.1f);
        timeBattleManager.StartTimer();
        isTriggered = true;
        SetReplayMode(true);
        enumerator = null;
    }

    /// <summary>
    /// Always activates the recorded player and sets isVi, even when val is false. Only true
    /// rewinds the counter and timer and takes the length from vec2List. speed and playerMove share
    /// the same index, so they need at least that many entries.
    /// </summary>
    private void SetReplayMode(bool val)
    {
        isStartReplaying = val;
        if (!recordedPlayer.gameObject.activeSelf)
            recordedPlayer.gameObject.SetActive(true);

        recordedPlayer.isVi = true;

        if (isStartReplaying)
        {
            replay_ctr = 0;
            timer = 0;
            replay_length = timeBattleViData.vec2List.Count;
            print("Replay Start");
        }
    }

    private void Replay()
    {
        // When not replaying, normal control and the initial gravity are reapplied on every step.
        if (!isStartReplaying)
        {
            recordedPlayer.canMove = true;
            recordedPlayer.Gravity = recordedPlayer.InitGravity;
            return;
        }

        // During replay, movement and gravity are off and the position is written directly from
        // the data.
        recordedPlayer.canMove = false;
        recordedPlayer.Gravity = 0;

        if (dataPerSecond > 0)
        {
            if (timer > 0)
            {
                timer -= Time.deltaTime;
            }
            else
            {
                timer = dataPerSecond;
                UpdateVec2();
            }
        }
        else
        {
            UpdateVec2();
        }
        
    }

    private void UpdateVec2()
    {
        // Each call applies one sample. Once the counter reaches the length, replay stops, and the
        // next step restores control.
        if (replay_ctr < replay_length)
        {
            recordedPlayer.transform.position = timeBattleViData.vec2List[replay_ctr] + recordingOffset;
            recordedPlayer.Speed = timeBattleViData.speed[replay_ctr];
            // The cast truncates toward zero, so a stored 0.7 becomes 0 and -1.0 stays -1.
            recordedPlayer.moveX = (int)timeBattleViData.playerMove[replay_ctr].x;
            recordedPlayer.moveY = (int)timeBattleViData.playerMove[replay_ctr].y;
            replay_ctr++;
        }
        else
        {
            isStartReplaying = false;
        }
    }
}

/// <summary>
/// Parsed by JsonUtility. The three lists are parallel, one entry per replay sample.
/// </summary>
[System.Serializable]
public class TimeBattleViData
{
    public List<Vector2> vec2List;
    public List<Vector2> speed;
    public List<Vector2> playerMove;
}
