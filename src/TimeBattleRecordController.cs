/*
 * Records a Player's position, speed and move input into TimeBattleViData lists and replays them,
 * driven by function keys. F1 clears the lists and starts sampling, F2 stops and writes JSON under
 * the project data path, F3 reloads from the assigned TextAsset and starts playback, and F4 stops
 * playback. Sampling and playback run in Update on a dataPerSecond countdown, or through
 * InvokeRepeating when isUsingInvoke is set with a positive interval. The three lists are appended
 * and read in step by one index, so they must stay the same length.
 */
using System.IO;
using UnityEngine;

public class TimeBattleRecordController : MonoBehaviour
{
    [SerializeField] TimeBattleData timeBattleData;
    [SerializeField] string dataName;
    [SerializeField] TimeBattleViData timeBattleViData;
    [SerializeField] TextAsset timeBattleViDataFile;
    [SerializeField] Transform recordedTF;
    [SerializeField] Player recordedPlayer;
    /// <summary>
    /// With a positive dataPerSecond, this hands sampling and playback stepping to InvokeRepeating
    /// instead of the Update countdown.
    /// </summary>
    [SerializeField] bool isUsingInvoke;

    [Header("Recording")]
    [SerializeField] bool isStartRecording;
    /// <summary>
    /// Used as seconds between samples, both for the countdown and as the InvokeRepeating rate;
    /// zero or less samples every frame.
    /// </summary>
    [SerializeField] float dataPerSecond;
    /// <summary>
    /// Shared by recording and replay; F3 resets it so playback starts on the first frame.
    /// </summary>
    [SerializeField] float timer;

    [Header("Replay")]
    [SerializeField] bool isStartReplaying;
    [SerializeField] int replay_ctr;
    [SerializeField] int replay_length;

    private void Awake()
    {
        recordedPlayer = recordedTF.GetComponent<Player>();
        // Starts flagged isVi; F1 clears the flag for recording and F3 sets it again for playback.
        recordedPlayer.isVi = true;
    }

    void Start()
    {
        LoadFromJson();
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.F1))
        {
            timeBattleViData.vec2List.Clear();
            timeBattleViData.speed.Clear();
            timeBattleViData.playerMove.Clear();

            recordedPlayer.isVi = false;
            if (!isUsingInvoke || dataPerSecond <= 0)
            {
                isStartRecording = true;
            }
            else
            {
                // Cancelling first keeps repeated F1 presses from stacking several repeating
                // samplers.
                CancelInvoke("SavePosition");
                InvokeRepeating("SavePosition", 0, dataPerSecond);
            }
            print("Record Start");
        }

        if (Input.GetKeyDown(KeyCode.F2))
        {
            if (!isUsingInvoke || dataPerSecond <= 0)
            {
                isStartRecording = false;
            }
            else
            {
                CancelInvoke("SavePosition");
            }

            print("Record End");
            SaveToJson();
        }

        if (Input.GetKeyDown(KeyCode.F3))
        {
            // Reloading replaces the lists with the asset's contents, so a recording made since
            // the last load is not what gets replayed.
            LoadFromJson();

            isStartReplaying = true;

            recordedPlayer.isVi = true;
            replay_ctr = 0;
            timer = 0f;
            // Playback length comes from vec2List; speed and playerMove are read with the same
            // counter.
            replay_length = timeBattleViData.vec2List.Count;

            if (isUsingInvoke && dataPerSecond > 0)
            {
                CancelInvoke("UpdateVec2");
                InvokeRepeating("UpdateVec2", 0, dataPerSecond);
            }
            print("Replay Start");
        }

        if (Input.GetKeyDown(KeyCode.F4))
        {
            recordedPlayer.isVi = false;
            isStartReplaying = false;

            if (isUsingInvoke)
            {
                CancelInvoke("UpdateVec2");
            }
            print("Record Start");
        }

        // In invoke mode with a positive interval, sampling and playback are done by
        // InvokeRepeating. Replay still runs every frame to manage control and gravity.
        if (!isUsingInvoke || dataPerSecond <= 0)
        {
            Record();
        }
        Replay();
    }

    public void SaveToJson()
    {
        string json = JsonUtility.ToJson(timeBattleViData);

        print("Save to " + Application.dataPath + Path.DirectorySeparatorChar + "Ageless" + Path.DirectorySeparatorChar + "TimeBattle Data" + Path.DirectorySeparatorChar + dataName + ".json");
        // Writes Ageless/TimeBattle Data/dataName.json under Application.dataPath and overwrites
        // any existing file; File.WriteAllText throws if that folder does not exist.
        File.WriteAllText(Application.dataPath + Path.DirectorySeparatorChar + "Ageless" + Path.DirectorySeparatorChar + "TimeBattle Data" + Path.DirectorySeparatorChar + dataName + ".json", json);
    }

    public void LoadFromJson()
    {
        if (timeBattleViDataFile != null)
        {
            // FromJson builds a new object, replacing the serialized data; without a TextAsset the
            // current data is kept.
            timeBattleViData = JsonUtility.FromJson<TimeBattleViData>(timeBattleViDataFile.text);
        }
    }

    void Record()
    {
        if (!isStartRecording)
        {
            return;
        }

        if (dataPerSecond > 0)
        {
            if (timer > 0)
            {
                timer -= Time.deltaTime;
            }
            else
            {
                // Example: with dataPerSecond 0.1 at 60 fps, six frames count the timer down and
                // the seventh samples, giving about one sample every seven frames.
                timer = dataPerSecond;
                SavePosition();
            }
        }
        else
        {
            SavePosition();
        }
    }

    void SavePosition()
    {
        timeBattleViData.vec2List.Add(recordedTF.position);
        timeBattleViData.speed.Add(recordedPlayer.Speed);
        timeBattleViData.playerMove.Add(new Vector2(recordedPlayer.moveX, recordedPlayer.moveY));
    }

    void Replay()
    {
        if (!isStartReplaying)
        {
            // Outside playback, movement and initial gravity are restored every frame.
            recordedPlayer.canMove = true;
            recordedPlayer.isRecording = false;
            recordedPlayer.Gravity = recordedPlayer.InitGravity;
            return;
        }

        // During playback, movement is disabled and gravity zeroed every frame; in invoke mode
        // UpdateVec2 is driven by InvokeRepeating instead.
        recordedPlayer.canMove = false;
        recordedPlayer.isRecording = true;
        recordedPlayer.Gravity = 0;

        if (isUsingInvoke && dataPerSecond > 0)
        {
            return;
        }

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

    void UpdateVec2()
    {
        if (replay_ctr < replay_length)
        {
            recordedTF.position = timeBattleViData.vec2List[replay_ctr];
            recordedPlayer.Speed = timeBattleViData.speed[replay_ctr];
            // Move input is stored as floats in a Vector2 and truncated back to int.
            recordedPlayer.moveX = (int)timeBattleViData.playerMove[replay_ctr].x;
            recordedPlayer.moveY = (int)timeBattleViData.playerMove[replay_ctr].y;
            print("recordedPlayer.moveX: " + recordedPlayer.moveX);
            print("recordedPlayer.moveY: " + recordedPlayer.moveY);
            replay_ctr++;
        }
        else
        {
            // Reaching the end stops playback; the next Replay call then restores control and
            // gravity.
            isStartReplaying = false;
        }
    }
}
