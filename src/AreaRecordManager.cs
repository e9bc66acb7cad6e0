/*
 * Tracks per-level time and deaths and writes them into an area record through the game manager's
 * progress data system. Each scene load other than build index 0 runs SetupAreaRecord, which
 * resets the counters or restores saved ones, finds or creates the record, and starts the timers.
 * Update then accumulates time, and deaths arrive through the player-dead event. When any scene
 * unloads, StopAreaRecord adds the session totals to the record, updates best time and least
 * deaths only for a recorded run that reached the end, and saves.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class AreaRecordManager : MonoBehaviour{

	/// <summary>
	/// When true, this run's stopWatch and deathCounter may replace the record's best time and
	/// least deaths.
	/// </summary>
	[SerializeField]
	bool isRecorded;
	[SerializeField]
	bool isTimerOn;
	[SerializeField]
	bool isStopWatchOn;
	/// <summary>
	/// levelPlayTimer and levelPlayDeathCounter are session totals that are added to the record's
	/// overall values. stopWatch and deathCounter are run values that are compared against the
	/// bests and can be restored from the save.
	/// </summary>
	[SerializeField]
	public float levelPlayTimer;
	[SerializeField]
	public float stopWatch;
	[SerializeField]
	public int deathCounter;
	[SerializeField]
	public int levelPlayDeathCounter;

	[SerializeField]
	AreaRecord areaRecord;

	/// <summary>
	/// A negative value makes SetupAreaRecord restore the saved time and deaths and record the run.
	/// Zero gives fresh counters and records the run. A positive value gives fresh counters and an
	/// unrecorded run. SetupAreaRecord sets it back to -1 afterwards.
	/// </summary>
	public int overworldCheckpointVal = 0;

	public bool reachEndOfLevel;

	void OnEnable(){

		if (gameObject.activeSelf) StartCoroutine(AddListener());
		SceneManager.sceneUnloaded += OnExitScene;

	}

	void OnDisable(){
		GameManager.instance.OnPlayerDeadEvents.RemoveListener(AddDeathCount);
		SceneManager.sceneUnloaded -= OnExitScene;
	}

	IEnumerator AddListener(){
		yield return null;
		// The coroutine adds the listener one frame after enabling.
		GameManager.instance.OnPlayerDeadEvents.AddListener(AddDeathCount);
	}

	void AddDeathCount() {
		deathCounter ++;
		levelPlayDeathCounter ++;
	}

	void OnLevelWasLoaded(int level){
		
		if(level != 0){
			SetupAreaRecord(SceneManager.GetActiveScene().name);
		} else {
			// basically just clear up everything
			areaRecord = null;
			levelPlayTimer = 0;
			stopWatch = 0;
			deathCounter = 0;
			levelPlayDeathCounter = 0;
		}
		reachEndOfLevel = false;

	}

	public void ResumeLastSavedData(){
		if(isRecorded) return;
		LoadSavedData();
		StartAreaRecord(true);
	}

	public void LoadSavedData(){
		// if load the last level save file resume the time where it was left off.
		if(SceneManager.GetActiveScene().name == GameManager.instance.cpLevel){
			stopWatch = GameManager.instance.progressDataSystem.saveData.lastSavedTimer;
			deathCounter = GameManager.instance.progressDataSystem.saveData.lastSavedDeath;
		} else {
			stopWatch = 0;
			deathCounter = 0;
		}
	}

	public void SetupAreaRecord(string level){

		if(GameManager.instance.progressDataSystem.saveData == null) GameManager.instance.progressDataSystem.saveData = new SaveData();

		bool shouldStartRecord = true;

		levelPlayTimer = 0;
		levelPlayDeathCounter = 0;

		if(overworldCheckpointVal < 0){
			LoadSavedData();
		} else {
			stopWatch = 0;
			deathCounter = 0;
		}

		string levelSuffix = string.Empty;

		int lvlGrpIndex = 0;

		for(int i = 0; i<GameManager.instance.levelNameListSO.levelGrouping.Count; i++){
			lvlGrpIndex = i;

			int indexOfScene = GameManager.instance.levelNameListSO.levelNames.FindIndex(lvl => lvl == level);

			// The loop stops at the first group whose last index covers the scene. For example,
			// with levelGrouping [4, 9] and the scene at index 6, i=0 gives 5 > 6, which is false,
			// and i=1 gives 10 > 6, so the group is 1 and the suffix is Remnant. With no match the
			// last group index is kept, and indices past 4 leave the suffix empty.
			if(GameManager.instance.levelNameListSO.levelGrouping[i] + 1 > indexOfScene) break;

		}

		switch(lvlGrpIndex){
			case 0: levelSuffix = "Pandora"; break;
			case 1: levelSuffix  = "Remnant"; break;
			case 2: levelSuffix = "Vestige"; break;
			case 3: levelSuffix = "Spectre"; break;
			case 4: levelSuffix = "Exodus"; break;
		}

		areaRecord = GameManager.instance.progressDataSystem.GetAreaRecord(level);

		if(areaRecord == null) areaRecord = GameManager.instance.progressDataSystem.CreateAreaRecord(level, levelSuffix);

		StartAreaRecord(overworldCheckpointVal <= 0);
		overworldCheckpointVal = -1;
	}

	public void StartAreaRecord(bool _isRecorded){
		isRecorded = _isRecorded;
		isStopWatchOn = isRecorded;
		isTimerOn = true;
	}

	/// <summary>
	/// Called when exiting the scene.
	/// </summary>
	/// <param name="scene">Scene.</param>
	public void OnExitScene<Scene>(Scene scene){

		StopAreaRecord();
		isRecorded = false;
	}

	public void StopAreaRecord(){
		print("StopAreaRecord");
		isTimerOn = false;
		isStopWatchOn = false;

		if(areaRecord != null){

			if(isRecorded && reachEndOfLevel){
				// A negative stored value means there is no result yet, so the first finished run
				// always sets it. For example, bestTime -1 and stopWatch 83.2 gives 83.2.
				if(stopWatch < areaRecord.bestTime || areaRecord.bestTime < 0) areaRecord.bestTime = stopWatch;
				if(deathCounter < areaRecord.leastDeath || areaRecord.leastDeath < 0) areaRecord.leastDeath = deathCounter;
			}

			// Session totals are added whether or not the run was recorded or finished.
			areaRecord.overallTime += levelPlayTimer;
			areaRecord.overallDeath += levelPlayDeathCounter;

			// Save the AreaRecord (the record will be transferred to the Data manager)
			if(!string.IsNullOrEmpty(areaRecord.name)){
				GameManager.instance.progressDataSystem.SetAreaRecord(areaRecord);
				GameManager.instance.progressDataSystem.SaveData();
			}

		}

		isRecorded = false;
	}

	void Update(){
		if(GameManager.instance.isPaused) return;
		if(reachEndOfLevel) return;
		if(GameManager.instance.isExitingLevel) return;

		if(isTimerOn) {
			// Unscaled time keeps both timers independent of Time.timeScale. They stop while
			// paused, after the end is reached, or while exiting.
			levelPlayTimer += Time.unscaledDeltaTime;
		}

		if(!isStopWatchOn) return;
		stopWatch += Time.unscaledDeltaTime;
	}


}
