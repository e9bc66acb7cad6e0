/*
 * Plays a looping FMOD idle sound attached to this object, and strips the portal from any
 * PlayerAgeShooter that stays inside its trigger, emitting particles at the zone when it does. The
 * sound is created and started in Start, restarted in OnEnable if stopped, faded out in OnDisable
 * and paused while GameManager reports time frozen.
 */
using FMOD;
using FMOD.Studio;
using FMODUnity;
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class PlayerPortalDisabler : MonoBehaviour
{
	[SerializeField] bool wasTimeFrozen = default;

	[Header("Particles")]
	[SerializeField] GameObject particlePrefab = default;
	[SerializeField] Transform particleSpawnPos = default;

	[Header("Sound Properties")]
	[EventRef]
	public string portalDisablerIdleEventPath;
	[SerializeField] EventInstance portalDisablerIdleSound = default;
	PLAYBACK_STATE playbackState;

	private void Start()
	{
		particleSpawnPos = transform;

		portalDisablerIdleSound = RuntimeManager.CreateInstance(portalDisablerIdleEventPath);
		portalDisablerIdleSound.getPlaybackState(out playbackState);
		if(playbackState == PLAYBACK_STATE.STOPPED)
		{
			RuntimeManager.AttachInstanceToGameObject(portalDisablerIdleSound, transform, GetComponent<Rigidbody2D>());
			portalDisablerIdleSound.start();
		}
	}

	private void OnEnable()
	{
		portalDisablerIdleSound.getPlaybackState(out playbackState);
		if(playbackState == PLAYBACK_STATE.STOPPED)
		{
			RuntimeManager.AttachInstanceToGameObject(portalDisablerIdleSound, transform, GetComponent<Rigidbody2D>());
			portalDisablerIdleSound.start();
		}
	}

	private void OnDisable()
	{
		portalDisablerIdleSound.stop(STOP_MODE.ALLOWFADEOUT);
	}

	private void Update()
	{
		if(GameManager.instance.isTimeFrozen)
		{
			// wasTimeFrozen records the last seen state, so pause and unpause are sent once per
			// change rather than every frame.
			if(!wasTimeFrozen)
			{
				wasTimeFrozen = true;
				portalDisablerIdleSound.setPaused(true);
			}
		}
		else
		{
			if(wasTimeFrozen)
			{
				wasTimeFrozen = false;
				portalDisablerIdleSound.getPaused(out bool isPaused);
				if (isPaused)
				{
					portalDisablerIdleSound.setPaused(false);
				}
			}
		}
	}

	private void OnTriggerStay2D(Collider2D collision)
	{
		if(collision.GetComponent<PlayerAgeShooter>() != null)
		{
			// Emits only when a portal is present and then clears it, so a shooter standing inside
			// gives one burst per portal.
			if(collision.GetComponent<PlayerAgeShooter>().portal != null)
			{
				GameManager.instance.Emit(particlePrefab, particleSpawnPos.position);
				collision.GetComponent<PlayerAgeShooter>().portal = null;
			}
		}
	}
}
