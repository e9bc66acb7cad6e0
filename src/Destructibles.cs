/*
 * A breakable scene object that is marked as destroyed while a rhino overlaps its trigger: a
 * charging Prime-stage rhino facing it breaks it, and an Old-stage rhino breaks it only when it is
 * horizontal. Update runs a timer. A vertical piece breaks on the next frame, while a horizontal
 * one first plays Break for horizontalBreakDuration. Breaking disables the collider, fades the
 * sprite, plays an FMOD sound and, after the fade, scatters pooled debris. Enabling resets the
 * piece and subscribes that reset to the GameManager's player-respawn event one frame later;
 * disabling unsubscribes and stops the sound.
 */
using FMOD.Studio;
using FMODUnity;
using UnityEngine;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;

public class Destructibles : GhostActor
{
    SpriteRenderer spriteRenderer;
    Animator animator;

    [SerializeField] bool debug;
    [Header("Destructible Variables")]
    [SerializeField] Collider2D col2d;
    /// <summary>
    /// Holds isHorizontal as it was in Awake, so it can be restored after OnTriggerStay2D clears
    /// isHorizontal.
    /// </summary>
    [SerializeField] bool originalOrientation;
    [SerializeField] bool isHorizontal;
    /// <summary>
    /// Seconds a horizontal piece plays Break before its collider is disabled; it is reloaded into
    /// destroyTimer after each break and on reset.
    /// </summary>
    [SerializeField] float horizontalBreakDuration;
    [SerializeField] float fadeTime;
    [SerializeField] List<GameObject> destructibleDebris;
    /// <summary>
    /// Instances created by Emit and reused; inactive entries are taken first, and every entry is
    /// deactivated on reset.
    /// </summary>
    [SerializeField] List<GameObject> pooledDebris;

    [Header("Destructible Properties")]
    [SerializeField] int minNumberOfDebrisSpawn;
    [SerializeField] int maxNumberOfDebrisSpawn;
    /// <summary>
    /// Emit picks one entry at random for each debris piece, so this needs at least one entry.
    /// </summary>
    [SerializeField] Vector2[] launchDirections;
    /// <summary>
    /// The speed and duration bounds are both inclusive, because Emit adds 1 to the exclusive int
    /// upper bound: min 2 and max 4 yield 2, 3 or 4.
    /// </summary>
    [SerializeField] int minLaunchSpeed;
    [SerializeField] int maxLaunchSpeed;
    [SerializeField] int minLaunchDuration;
    [SerializeField] int maxLaunchDuration;
    /// <summary>
    /// Debris spawns up to this far from the centre on each axis; Awake turns 0 into 5.
    /// </summary>
    [SerializeField] float distance;

    /// <summary>
    /// Set by the trigger and consumed by DestructibleTimer, which clears it once the collider is
    /// disabled.
    /// </summary>
    [SerializeField] bool isDestroyed;
    [SerializeField] float destroyTimer;
    [SerializeField] GameObject killboxGO;


    [Header("Sound")]
    PLAYBACK_STATE playbackState;
    [SerializeField] EventInstance destructibleSound;
    [EventRef] public string destructibleEventPath;

    void Awake()
    {
        animator = GetComponent<Animator>();
        spriteRenderer = GetComponent<SpriteRenderer>();

        if (col2d == null)
        {
            col2d = GetComponent<Collider2D>();
        }
        // Keeps FadeTo's per-frame step, Time.deltaTime / fadeTime, positive.
        if (fadeTime <= 0)
        {
            fadeTime = 0.1f;
        }
        if (distance == 0)
        {
            distance = 5f;
        }
        // One instance serves every break; DisableCollider starts it only when it is stopped.
        destructibleSound = RuntimeManager.CreateInstance(destructibleEventPath);
        isGhost = isInDeathZone;
        originalOrientation = isHorizontal;
    }

    void Start()
    {
        
    }

    void Update()
    {
        DestructibleTimer();
    }

    void OnEnable()
    {
       // Must run before StartCoroutine, since its StopAllCoroutines would otherwise cancel the
       // pending subscription.
       ResetDestructible();
        if (gameObject.activeSelf)
        {
            StartCoroutine(AddListener());
        }
    }

    void OnDisable()
    {
        GameManager.instance.OnPlayerRespawnEvents.RemoveListener(ResetDestructible);
        destructibleSound.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        isHorizontal = originalOrientation;
    }

    IEnumerator AddListener()
    {
        yield return null;
        GameManager.instance.OnPlayerRespawnEvents.AddListener(ResetDestructible);
    }

    IEnumerator RemoveListener()
    {
        yield return null;
        GameManager.instance.OnPlayerRespawnEvents.RemoveListener(ResetDestructible);
    }

    void OnTriggerStay2D(Collider2D collision)
    {
        RhinoEnemy rhino = collision.GetComponent<RhinoEnemy>();

        if (rhino != null)
        {
            if (rhino.ageStage == FiveStageAger.AgeStage.Prime && rhino.isCharging)
            {
                // Local x is divided by the scale and then multiplied by localScale.x, so for an
                // unrotated rhino the sign follows the world side. An object to its right gives 1
                // whether scale x is 1 or -1, and a sign of 0 also counts as 1.
                if ((int)rhino.Facing == Mathf.Sign(rhino.transform.InverseTransformPoint(transform.position).x * rhino.transform.localScale.x))
                {
                    if (!isHorizontal)
                    {
                        // Only a piece whose collider is still enabled is marked, so a broken
                        // piece is not broken again.
                        if (col2d.enabled)
                        {
                            SetDestroyed(true);
                        }
                    }
                    else
                    {
                        // The area is the bounds shrunk by 0.5 on each side, so the rhino must
                        // reach the inner part. Center (0,0) with extents (2,1) gives (-1.5,-0.5)
                        // to (1.5,0.5).
                        Collider2D[] cols = Physics2D.OverlapAreaAll(new Vector2(col2d.bounds.center.x - col2d.bounds.extents.x + 0.5f, col2d.bounds.center.y - col2d.bounds.extents.y + 0.5f)
                            , new Vector2(col2d.bounds.center.x + col2d.bounds.extents.x - 0.5f, col2d.bounds.center.y + col2d.bounds.extents.y - 0.5f));

                        foreach (Collider2D col in cols)
                        {
                            if (col.gameObject == rhino.gameObject)
                            {
                                // Makes the timer break the piece at once instead of playing Break
                                // first; the orientation is restored on reset or disable.
                                isHorizontal = false;
                                if (col.enabled)
                                {
                                    SetDestroyed(true);
                                }
                                break;
                            }
                        }
                    }
                }
            }
            // This is a separate check, not an else, so an Old rhino breaks a horizontal piece
            // whether or not it is charging or facing it.
            if (rhino.ageStage == FiveStageAger.AgeStage.Old)
            {
                if (isHorizontal)
                {
                    if (col2d.enabled)
                    {
                        SetDestroyed(true);
                    }
                }
            }
        }
    }

    public void SetDestroyed(bool val)
    {
        isDestroyed = val;
        if (killboxGO != null)
        {
            // The killbox is active exactly while the piece is not destroyed.
            killboxGO.SetActive(!val);
        }
    }

    void DestructibleTimer()
    {
        // While time is frozen, the countdown and the breaking both pause.
        if (GameManager.instance.isTimeFrozen)
        {
            return;
        }
        if (isDestroyed)
        {
            if (isHorizontal)
            {
                // At 60 fps, a horizontalBreakDuration of 0.5 takes about 30 frames. The collider
                // is disabled on the first frame after the timer reaches zero or below.
                if (destroyTimer > 0)
                {
                    destroyTimer -= Time.deltaTime;
                    // Play is called only when the animator's object is active.
                    if (animator.gameObject.activeSelf)
                    {
                        if (!animator.GetCurrentAnimatorStateInfo(0).IsName("Break"))
                        {
                            animator.Play("Break");
                        }
                    }
                }
                else
                {
                    DisableCollider();
                    destroyTimer = horizontalBreakDuration;
                    isDestroyed = false;
                }
            }
            else
            {
                DisableCollider();
                isDestroyed = false;
            }
        }
    }

   void ResetDestructible()
   {
        // Cancels a running FadeTo and any debris launches, so neither can overwrite the white
        // colour or spawn debris after the reset.
        StopAllCoroutines();

        if (col2d != null)
        {
            col2d.enabled = true;
        }

        if (spriteRenderer != null)
        {
            spriteRenderer.color = Color.white;
        }

        isHorizontal = originalOrientation;

        // Only a piece that is horizontal again returns to Idle.
        if(isHorizontal && animator!=null && animator.gameObject.activeSelf)
        {
            if (!animator.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
            {
                animator.Play("Idle");
            }
        }

        destroyTimer = horizontalBreakDuration;

        SetDestroyed(false);

        ResetDebris();
    }


    void ResetDebris()
    {
        foreach (GameObject obj in pooledDebris)
        {
            obj.SetActive(false);
        }
    }

   void DisableCollider()
    {
        col2d.enabled = false;
        StartCoroutine(FadeTo(0, fadeTime, gameObject));

        destructibleSound.getPlaybackState(out playbackState);
        // Starting only from STOPPED keeps a break from restarting a sound that is still playing.
        if (playbackState == PLAYBACK_STATE.STOPPED)
        {
            print("Play Destructible Sound");
            RuntimeManager.AttachInstanceToGameObject(destructibleSound, transform, GetComponent<Rigidbody2D>());
            destructibleSound.start();
        }
    }

    IEnumerator FadeTo(float aValue, float aTime, GameObject go)
    {
        // The fade starts from the sprite's current alpha, or from 1 if there is no
        // SpriteRenderer.
        float alpha = 1f;

        if (go.GetComponent<SpriteRenderer>() != null)
        {
           alpha = go.GetComponent<SpriteRenderer>().color.a;
        }
        // t grows by deltaTime / aTime, so the loop lasts about aTime seconds: 0.1 at 60 fps is
        // about 6 frames.
        for (float t = 0.0f; t < 1.0f; t += Time.deltaTime / aTime)
        {
            Color newColor = new Color(1, 1, 1, Mathf.Lerp(alpha, aValue, t));
            if (go.GetComponent<SpriteRenderer>() != null)
            {
                go.GetComponent<SpriteRenderer>().color = newColor;
            }

            yield return null;
        }

        // Sets the exact final alpha; unlike the loop, this line assumes go has a SpriteRenderer.
        go.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, aValue);

        if (destructibleDebris.Count > 0)
        {
            // The upper bound is raised by 1 so that maxNumberOfDebrisSpawn is inclusive.
            Emit(destructibleDebris.ToArray(), Random.Range(minNumberOfDebrisSpawn, maxNumberOfDebrisSpawn + 1), new Vector2(transform.position.x, transform.position.y), Vector2.one * distance);
        }
    }

    void Emit(GameObject particlePrefab, Vector2 position)
    {
        // The pool grows only when every existing piece is active, so its size tracks the most
        // pieces alive at once.
        GameObject particleObject = pooledDebris.Find(g => !g.activeSelf);
        if (particleObject == null)
        {
            particleObject = Instantiate(particlePrefab);
            pooledDebris.Add(particleObject);
        }
        particleObject.transform.position = position;
        particleObject.SetActive(true);

        if (launchDirections.Length == 0)
        {
            print("Empty Launch Directions");
        }
        // The prefab needs a GravityObjects component. The launch runs as this object's coroutine,
        // so a reset stops it.
        StartCoroutine(particleObject.GetComponent<GravityObjects>().LaunchTarget(particleObject, launchDirections[Random.Range(0, launchDirections.Length)], Random.Range(minLaunchSpeed, maxLaunchSpeed + 1), Random.Range(minLaunchDuration, maxLaunchDuration + 1)));

    }

    void Emit(GameObject[] particlePrefab, int amount, Vector2 position, Vector2 positionRange)
    {
        for (int i = 0; i < amount; ++i)
        {
            // Float Random.Range is inclusive: position (10,2) with range (5,5) spawns at x from 5
            // to 15 and y from -3 to 7.
            Emit(particlePrefab[Random.Range(0, particlePrefab.Length)], new Vector2(Random.Range(position.x - positionRange.x, position.x + positionRange.x),
                Random.Range(position.y - positionRange.y, position.y + positionRange.y)));
        }
    }

}
