/*
 * Drives an AudioLowPassFilter cutoff to muffle sound while time is frozen or the player is under
 * water. Update picks the wanted state each frame, and the two muffle methods start a transition
 * only when their state changes. MuffleSoundOverTime then moves the cutoff to the target over the
 * given duration.
 */
using System.Collections;
using FMODUnity;
using UnityEngine;

[RequireComponent(typeof(AudioLowPassFilter))]
public class AudioLowPassFilterController : MonoBehaviour{
    [SerializeField] Player player;

	[SerializeField] int originalCutOffFreq = 22000;

	bool shiftMuffleIsTriggered;

	[Header ("Shift Sound")] 
	public int shiftMuffledCutOffFreq = 500;
	public float shiftTransitionDur = 1f;

	bool waterMuffleIsTriggered;

	[Header ("Water Sound")] 
	public int waterMuffledCutOffFreq = 500;
	public float waterTransitionDur = 1f;
    
	void Start () {}

	void Update(){
		// Frozen time takes priority, so the water state is not checked while frozen. Once time
		// resumes, the shift muffle is released before the water state is applied.
		if(GameManager.instance.isTimeFrozen) {
			ShiftMuffleSounds(true);
		} else {
            
			ShiftMuffleSounds(false);

			if(player.isUnderWater){
				WaterMuffleSounds(true);
			} else {
				WaterMuffleSounds(false);
			}
		}
	}

	/// <summary>
	/// The method is edge-triggered: a repeated call with the same value returns without starting
	/// another transition.
	/// </summary>
	void ShiftMuffleSounds(bool val){
		if(val){
			if(!shiftMuffleIsTriggered){
				shiftMuffleIsTriggered = true;
			} else {
				return;
			}
		} else {
			if(shiftMuffleIsTriggered){
				shiftMuffleIsTriggered = false;
			} else {
				return;
			}
		}

		if(val){
			StartCoroutine(MuffleSoundOverTime(GetComponent<AudioLowPassFilter>(), shiftMuffledCutOffFreq, shiftTransitionDur));
            
		} else {
			StartCoroutine(MuffleSoundOverTime(GetComponent<AudioLowPassFilter>(), originalCutOffFreq, shiftTransitionDur));
		}

	}

	public void WaterMuffleSounds(bool val){

		if(val){
			// The flag is resynced with the actual cutoff, so if another transition has moved the
			// cutoff away from the target, the transition is started again.
			if(GetComponent<AudioLowPassFilter>().cutoffFrequency != waterMuffledCutOffFreq) waterMuffleIsTriggered = false;

			if(!waterMuffleIsTriggered){
				waterMuffleIsTriggered = true;
			} else {
				return;
			}
		} else {

			if(GetComponent<AudioLowPassFilter>().cutoffFrequency != originalCutOffFreq) waterMuffleIsTriggered = true;

			if(waterMuffleIsTriggered){
				waterMuffleIsTriggered = false;
			} else {
				return;
			}
		}

		if(val){
            
			StartCoroutine(MuffleSoundOverTime(GetComponent<AudioLowPassFilter>(), waterMuffledCutOffFreq, waterTransitionDur));
		} else {
			StartCoroutine(MuffleSoundOverTime(GetComponent<AudioLowPassFilter>(), originalCutOffFreq, waterTransitionDur));
		}
	}

	public IEnumerator MuffleSoundOverTime(AudioLowPassFilter alpf, float val, float timeToMove){

		// A zero or negative duration is raised to 0.01 s so the division below stays finite.
		if(timeToMove <= 0) timeToMove = 0.01f;

		float t = 0;

		while (t < 1) {

			// t grows by deltaTime divided by the duration, and each frame the cutoff moves a
			// fraction t of the remaining gap. For example, with 1 s at 60 fps moving from 22000
			// toward 500, the first frame gives t≈0.0167 and a cutoff of about 21642. The last
			// line snaps the cutoff to the exact target.
			t += Time.deltaTime / timeToMove;

			alpf.cutoffFrequency = alpf.cutoffFrequency + (val - alpf.cutoffFrequency) * t;

			yield return null;
		}

		alpf.cutoffFrequency = val;

	}


}
