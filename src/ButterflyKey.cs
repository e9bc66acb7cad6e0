/*
 * Drives one collectible key of a ButterflyGate and its looping sounds. When the player touches
 * the key, the key disables its collider, adds to the gate's key count and plays Activate. Once
 * the animator is in Idle, Update starts MoveFromTo, which flies the key to its parent's local
 * origin while the sprite bobs up and down, then plays Unlock. ButterflyGate.OpenGates waits for
 * every key to sit exactly at local zero. On player respawn, ResetKey returns the key to its
 * cocoon unless the gate is forever unlocked.
 */
using Com.LuisPedroFonseca.ProCamera2D;
using FMOD.Studio;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ButterflyKey : MonoBehaviour
{
    [Header("GameObject Properties")]
    [SerializeField]
    private Collider2D col2d;
    [SerializeField]
    private Animator anim;
    /// <summary>
    /// Local start position captured in Awake and restored by ResetKey.
    /// </summary>
    private Vector2 originalPos;
    [SerializeField]
    private ButterflyGate gate;
    [SerializeField]
    private Transform spriteHolder;
    /// <summary>
    /// True from the first Idle frame until the flight ends; it stops Update from starting a second
    /// flight and keeps the flying loop sounding.
    /// </summary>
    [SerializeField]
    private bool is_flying;
    /// <summary>
    /// Freeze state that Update last acted on; DelayInit syncs it a frame after enable.
    /// </summary>
    [SerializeField]
    private bool wasTimeFrozen;

    [Header("Sound Properties")]
    [FMODUnity.EventRef]
    public string idleCocoonEventPath;
    [SerializeField]
    private FMOD.Studio.EventInstance idleCocoonSound;

    [FMODUnity.EventRef]
    public string flyingEventPath;
    [SerializeField]
    private FMOD.Studio.EventInstance flyingSound;

    [FMODUnity.EventRef]
    public string unlockEventPath;
    [SerializeField]
    private FMOD.Studio.EventInstance unlockSound;
    /// <summary>
    /// Shared scratch value for both playback-state queries in Update.
    /// </summary>
    PLAYBACK_STATE playbackState;

    [Header("ButterflyKey Properties")]
    [SerializeField]
    private float speed = 20f;
    [SerializeField]
    private float flutterSpeed = 100f;
    [SerializeField]
    private float floatDist = 5;

    private void Awake()
    {
        if (gate == null)
        {
            gate = transform.root.GetComponent<ButterflyGate>();
        }
        if (gate == null)
        {
            print("Missing ButterflyGate Reference\nCant find ButterflyGate reference in root parent");
        }
        col2d = GetComponent<Collider2D>();
        anim = GetComponent<Animator>();
        if (anim == null)
        {
            anim = spriteHolder.GetComponent<Animator>();
        }
        originalPos = transform.localPosition;
        // All three instances live as long as the component and are released in OnDestroy.
        idleCocoonSound = FMODUnity.RuntimeManager.CreateInstance(idleCocoonEventPath);

        flyingSound = FMODUnity.RuntimeManager.CreateInstance(flyingEventPath);

        unlockSound = FMODUnity.RuntimeManager.CreateInstance(unlockEventPath);
    }

    private void OnDestroy()
    {

        idleCocoonSound.release();
        flyingSound.release();
        unlockSound.release();
    }

    // Start is called before the first frame update
    void Start()
    {
    }

    private void Update()
    {
        // Only the idle and flying loops are paused on freeze and resumed on thaw; the unlock
        // sound is left alone.
        if (!GameManager.instance.isTimeFrozen)
        {
            if (wasTimeFrozen)
            {
                wasTimeFrozen = false;
                bool isPaused;
                idleCocoonSound.getPaused(out isPaused);
                if (isPaused)
                {
                    idleCocoonSound.setPaused(false);
                }
                flyingSound.getPaused(out isPaused);
                if (isPaused)
                {
                    flyingSound.setPaused(false);
                }
            }

        }
        else if (!wasTimeFrozen)
        {
            wasTimeFrozen = true;
            idleCocoonSound.setPaused(true);
            flyingSound.setPaused(true);
        }

        // Entering the Idle animator state starts the flight once per reset.
        if (anim.GetCurrentAnimatorStateInfo(0).IsName("Idle") && !is_flying)
        {
            is_flying = true;
            FlyToPosition();
        }
        if (is_flying)
        {
            flyingSound.getPlaybackState(out playbackState);
            // Restarts the flying loop whenever it has stopped mid-flight, so it keeps sounding
            // until is_flying clears.
            if (playbackState == PLAYBACK_STATE.STOPPED)
            {
                FMODUnity.RuntimeManager.AttachInstanceToGameObject(flyingSound, transform, GetComponent<Rigidbody2D>());
                flyingSound.start();
            }
        }
        else
        {
            flyingSound.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }
        // The cocoon loop plays only while the animator is in Cocoon and fades out otherwise.
        if (anim.GetCurrentAnimatorStateInfo(0).IsName("Cocoon"))
        {
            idleCocoonSound.getPlaybackState(out playbackState);
            if (playbackState == PLAYBACK_STATE.STOPPED)
            {
                FMODUnity.RuntimeManager.AttachInstanceToGameObject(idleCocoonSound, transform, GetComponent<Rigidbody2D>());
                idleCocoonSound.start();
            }

        }

        else
        {
            idleCocoonSound.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }
    }

    private void OnEnable()
    {
        // ResetKey runs before the coroutines below are started, so its StopAllCoroutines does not
        // cancel them.
        ResetKey();
        if (gameObject.activeSelf)
        {
            StartCoroutine(AddListener());
        }

        StartCoroutine(DelayInit());
    }

    private void OnDisable()
    {
        GameManager.instance.OnPlayerRespawnEvents.RemoveListener(ResetKey);

        idleCocoonSound.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        flyingSound.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
    }

    IEnumerator DelayInit()
    {
        yield return null;
        wasTimeFrozen = GameManager.instance.isTimeFrozen;
    }

    IEnumerator AddListener()
    {
        yield return null;
        GameManager.instance.OnPlayerRespawnEvents.AddListener(ResetKey);
    }

    IEnumerator RemoveListener()
    {
        yield return null;
        GameManager.instance.OnPlayerRespawnEvents.RemoveListener(ResetKey);
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        // Disabling the collider first means one touch counts only once toward the gate.
        if (collision.tag == "Player")
        {
            col2d.enabled = false;
            gate.AddKeyCount();
            anim.Play("Activate");
        }

    }

    void ResetKey()
    {
        // Halts any flight in progress, so after a respawn mid-flight no coroutine keeps moving
        // the key.
        StopAllCoroutines();
        // Keys of a forever unlocked gate stay as they are.
        if (!gate.isForeverUnlocked)
        {
            transform.localPosition = originalPos;
            spriteHolder.localPosition = Vector2.zero;
            col2d.enabled = true;
            is_flying = false;
            anim.Play("Cocoon");
        }
    }

    public void FlyToPosition()
    {
        StartCoroutine(MoveFromTo(transform, transform.localPosition, Vector2.zero));
    }

    /// <summary>
    /// Each frame t grows by speed * deltaTime / distance. With distance 10, speed 20 and deltaTime
    /// 0.02, the step is 0.04, so the flight takes 25 frames. At distance 0 the step is infinite
    /// and the loop ends after one pass, with Slerp clamping t to 1.
    /// </summary>
    IEnumerator MoveFromTo(Transform objectToMove, Vector3 a, Vector3 b)
    {
        float t = 0.0f;
        int flutterdir = 1;

        while (t < 1.0f)
        {
            t += (1 / (Vector2.Distance(a, b) / (speed * Time.deltaTime)));
            objectToMove.localPosition = Vector3.Slerp(a, b, t);
            // The sprite holder bounces between -floatDist and +floatDist, reversing once it
            // passes a bound, moving flutterSpeed units per second.
            if(spriteHolder.transform.localPosition.y < -floatDist)
            {
                flutterdir = 1;
            }
            else if(spriteHolder.transform.localPosition.y > floatDist)
            {
                flutterdir = -1;
            }
            spriteHolder.localPosition = new Vector2(spriteHolder.transform.localPosition.x,
                spriteHolder.transform.localPosition.y + (flutterSpeed * flutterdir * Time.deltaTime));
            
            // While time is frozen, flight and flutter halt; each step still waits at least one
            // frame.
            yield return new WaitUntil(() => GameManager.instance.isTimeFrozen == false);
            yield return null;
        }
        is_flying = false;
        //play unlock sound
        FMODUnity.RuntimeManager.AttachInstanceToGameObject(unlockSound, this.transform, this.GetComponent<Rigidbody2D>());
        unlockSound.start();
        anim.Play("Unlock");
        // Snapping to b makes the final position exact, which the gate's OpenGates check depends
        // on.
        objectToMove.localPosition = b;
        spriteHolder.transform.localPosition = Vector2.zero;
    }
}
