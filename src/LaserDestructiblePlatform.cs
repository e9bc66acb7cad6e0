/*
 * Runs a platform that shakes while a laser hits it, counts down, then explodes. When it explodes
 * it reuses a single explosion object, scatters pooled debris, hides its sprite, disables its
 * collider and plays a sound. Contact with the boss (when allowed) or with a trigger object makes
 * it explode at once. Enabling the platform or a player respawn restores it through
 * ResetDestructible. The respawn listener is added one frame after enable and removed on disable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FMODUnity;
using FMOD.Studio;

/// <summary>
/// Guarantees a Collider2D exists, so the fallback lookup in Start finds one.
/// </summary>
[RequireComponent(typeof(Collider2D))]
public class LaserDestructiblePlatform : MonoBehaviour
{
    [SerializeField] private Animator animator;
    
    [SerializeField] private GameObject explosionPrefab;
    /// <summary>
    /// Holds the explosion instance made on the first SpawnExplosion; later explosions move and
    /// reactivate this same object.
    /// </summary>
    [SerializeField] private GameObject explosionGO;
    [SerializeField] private GameObject gameObjectToDisable;
    
    [Header("Destructible Variables")]
    [SerializeField] private Collider2D col2d;
    [SerializeField] private float fadeTime;

    [SerializeField] private List<GameObject> destructibleDebris;
    /// <summary>
    /// Debris pool that grows in Emit whenever no inactive entry exists; ResetDebris deactivates
    /// every entry so all of them can be reused.
    /// </summary>
    [SerializeField] private List<GameObject> pooledDebris;
    [Header("Destructible Properties")]
    [SerializeField] private bool isDisabled;
    [SerializeField] private int minNumberOfDebrisSpawn;
    [SerializeField] private int maxNumberOfDebrisSpawn;
    /// <summary>
    /// Emit picks an entry by random index, so this must hold at least one direction.
    /// </summary>
    [SerializeField] private Vector2[] launchDirections;
    [SerializeField] private int minLaunchSpeed;
    [SerializeField] private int maxLaunchSpeed;
    [SerializeField] private int minLaunchDuration;
    [SerializeField] private int maxLaunchDuration;
    [SerializeField] private float spawnDistanceFromCenter;

    [SerializeField] private bool isDestroyed;
    [SerializeField] private float timeUntilDestroyed;
    /// <summary>
    /// Seconds left before the laser destroys the platform; restored from timeUntilDestroyed on
    /// each reset.
    /// </summary>
    [SerializeField] private float destroyed_timer;
    public bool isHitByLaser;
    [SerializeField] private bool isDestroyableByBoss;

    [Header("Sound")]
    private PLAYBACK_STATE playbackState;
    [SerializeField] private EventInstance destructibleSound;
    [EventRef]
    public string destructibleEventPath;

    // Start is called before the first frame update
    void Start()
    {
        // Replaces any serialized reference with this object's own Animator, which may be null;
        // Update and ResetDestructible check for that.
        animator = GetComponent<Animator>();

        if (col2d == null)
        {
            col2d = GetComponent<Collider2D>();
        }

        if (fadeTime <= 0)
        {
            fadeTime = 0.1f;
        }

        if (spawnDistanceFromCenter == 0)
        {
            spawnDistanceFromCenter = 5;
        }
        destroyed_timer = timeUntilDestroyed;

        // OnEnable runs before Start, so the first ResetDestructible works on serialized values
        // before these defaults are applied.
        destructibleSound = RuntimeManager.CreateInstance(destructibleEventPath);
    }

    private void OnEnable()
    {
        ResetDestructible();
        if (gameObject.activeSelf)
        {
            StartCoroutine(AddListener());
        }
    }

    private void OnDisable()
    {
        GameManager.instance.OnPlayerRespawnEvents.RemoveListener(ResetDestructible);
        destructibleSound.stop(STOP_MODE.IMMEDIATE);
    }

    IEnumerator AddListener()
    {
        yield return null; //Needed since this gameobject is Init via GameManager obj.SetActive(true) call
        GameManager.instance.OnPlayerRespawnEvents.AddListener(ResetDestructible);
    }

    IEnumerator RemoveListener()
    {
        yield return null; //Needed since this gameobject is Init via GameManager obj.SetActive(true) call
        GameManager.instance.OnPlayerRespawnEvents.RemoveListener(ResetDestructible);
    }

    // Update is called once per frame
    void Update()
    {
        if (isDisabled)
        {
            return;
        }

        // Counts down only while the laser hits and the player is not in launch mode. The
        // explosion fires on the first frame after the timer drops below zero; with
        // timeUntilDestroyed 0, one frame subtracts deltaTime and the next frame explodes.
        if (!GameManager.instance.playerIsInLaunchMode && isHitByLaser)
        {
            if(destroyed_timer >= 0)
            {
                destroyed_timer = destroyed_timer - Time.deltaTime;
                if(animator != null)
                {
                    // Checking the state first keeps Shake from restarting every frame.
                    if (!animator.GetCurrentAnimatorStateInfo(0).IsName("Shake"))
                    {
                        animator.Play("Shake");
                    }
                }
            }
            else
            {
                // SpawnExplosion sets isDisabled, so Update returns early after this and the
                // explosion happens once until a reset.
                SpawnExplosion();
            }
        }
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (isDestroyableByBoss && collision.GetComponent<VestigeBoss>() != null)
        {
            SpawnExplosion();
        }

        // This check is separate from the boss check, so a collider carrying both components
        // triggers SpawnExplosion twice.
        if (collision.GetComponent<DestructibleTriggerScript>() != null)
        {
            SpawnExplosion();
        }
    }

    public void DisableGameObjectAnimCall()
    {
        DisableCollider();
        if (GetComponent<SpriteRenderer>() != null)
        {
            // Zero alpha hides the sprite but leaves the object active, so its respawn listener
            // stays registered.
            GetComponent<SpriteRenderer>().color = new Color(1,1,1,0);
        }
        isDisabled = true;

        if (gameObjectToDisable != null)
        {
            gameObjectToDisable.SetActive(false);
        }
    }

    /// <summary>
    /// Undoes everything the explosion changed; it is called from OnEnable and on each player
    /// respawn.
    /// </summary>
    private void ResetDestructible()
    {
        isHitByLaser = false;
        destroyed_timer = timeUntilDestroyed;
        isDisabled = false;

        if (gameObjectToDisable != null)
        {
            gameObjectToDisable.SetActive(true);
        }
        if(col2d != null)
        {
            col2d.enabled = true;
        }
        if(GetComponent<SpriteRenderer>() != null)
        {
            GetComponent<SpriteRenderer>().color = Color.white;
        }
        if (animator != null)
        {
            // The Animator is only driven while its game object is active.
            if (animator.gameObject.activeSelf)
            {
                if (!animator.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
                {
                    animator.Play("Idle");
                }
            }
        }

        ResetDebris();
    }

    private void ResetDebris()
    {
        foreach (var pDebris in pooledDebris)
        {
            // Inactive debris is exactly what Emit's Find looks for, so this returns every piece
            // to the pool.
            pDebris.SetActive(false);
        }
    }

    private void DisableCollider()
    {
        col2d.enabled = false;
        destructibleSound.getPlaybackState(out playbackState);
        // Starting only from STOPPED keeps a second explosion from restarting a sound that is
        // still playing.
        if (playbackState == PLAYBACK_STATE.STOPPED)
        {
            print("Play Destructible Sound");
            RuntimeManager.AttachInstanceToGameObject(destructibleSound, transform, GetComponent<Rigidbody2D>());
            destructibleSound.start();
        }
    }

    private void SpawnExplosion()
    {
        var explosionToSpawn = explosionGO;
        if(explosionToSpawn == null)
        {
            explosionToSpawn = Instantiate(explosionPrefab);
            explosionGO = explosionToSpawn;
        }
        
        explosionToSpawn.transform.position = transform.position;
        explosionToSpawn.SetActive(true);

        //Spawn destructible debris
        if(destructibleDebris.Count > 0)
        {
            // The int Random.Range upper bound is exclusive, hence the +1: min 2 and max 4 give 2,
            // 3 or 4 pieces. Spawn points fall within a square of ±spawnDistanceFromCenter around
            // the platform.
            Emit(destructibleDebris.ToArray(),Random.Range(minNumberOfDebrisSpawn,maxNumberOfDebrisSpawn + 1),new Vector2(transform.position.x,transform.position.y), Vector2.one * spawnDistanceFromCenter);
        }

        DisableGameObjectAnimCall();
    }

    private void Emit(GameObject particlePrefab, Vector2 position)
    {
        // Takes the first inactive pooled piece and only instantiates a new one when none is free.
        GameObject pooledParticle = pooledDebris.Find(g => g.activeSelf == false);
        if(pooledParticle == null)
        {
            pooledParticle = Instantiate(particlePrefab);
            pooledDebris.Add(pooledParticle);
        }

        pooledParticle.transform.position = position;
        pooledParticle.SetActive(true);

        if(launchDirections.Length == 0)
        {
            print("Empty Launch Directions");
        }
        // Speed and duration use the same inclusive int ranges. Each debris piece needs a
        // GravityObjects component, and the launch coroutine runs on this component.
        StartCoroutine(pooledParticle.GetComponent<GravityObjects>().LaunchTarget(pooledParticle, launchDirections[Random.Range(0, launchDirections.Length)], Random.Range(minLaunchSpeed, maxLaunchSpeed + 1), Random.Range(minLaunchDuration, maxLaunchDuration + 1)));
    }

    private void Emit(GameObject[] particlePrefab, int amount, Vector2 position, Vector2 positionRange)
    {
        for (int i = 0; i < amount; i++)
        {
            // Float Random.Range includes both ends, so each offset lies within ±positionRange on
            // each axis.
            Emit(particlePrefab[Random.Range(0,particlePrefab.Length)],new Vector2(Random.Range(position.x - positionRange.x, position.x + positionRange.x), Random.Range(position.y - positionRange.y, position.y + positionRange.y)));
        }
    }
}
