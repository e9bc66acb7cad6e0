/*
 * Keeps a pool of up to spawnLimit enemies under this object and reactivates or instantiates them
 * on a countdown. Update runs the countdown while isSpawning, playing the "Respawn" animation and
 * particles until timer reaches zero, then calls SpawnEnemy. SpawnEnemy reuses the first inactive
 * pooled object or instantiates a new one, places it at the spawner and copies Facing onto it.
 * OnEnable resumes spawning when any pooled object is inactive. A player-respawn listener,
 * registered one frame after enabling, deactivates the whole pool and spawns at once. isReset lets
 * that spawn go ahead even while time is frozen.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// <para> A SpawnPrefab must require a SpawnProperties component in order to account for object recycling.</para>
/// </summary>
public class EnemySpawner : MonoBehaviour
{
    [SerializeField] private bool debug;

    [Header("Spawner Properties")]
    [SerializeField] private bool isOnEnableSpawn;
    [SerializeField] private bool isReset;
    Animator anim;
    ParticleSystem particleSys;

    [SerializeField] GameObject spawnPrefab;
    [SerializeField] SpawnProperties spawnProperties;
    [SerializeField] List<GameObject> spawnedList;
    [SerializeField] float spawnTimer;
    [SerializeField] float timer;
    [SerializeField] int spawnLimit;

    public bool isSpawning;

    [SerializeField] bool spawnOnStart;
    [SerializeField] Facings Facing;

    private void Awake()
    {
        anim = GetComponent<Animator>();
        particleSys = GetComponent<ParticleSystem>();

        if (particleSys != null)
            particleSys.Stop();

        // Enemies already in the serialized list get a back reference to this spawner so they can
        // report to it.
        if(spawnedList.Count > 0)
        {
            Stage5Enemy tempEnemy;

            foreach(GameObject spawnedObject in spawnedList)
            {
                tempEnemy = spawnedObject.GetComponent<Stage5Enemy>();

                if(tempEnemy != null)
                {
                    tempEnemy.enemySpawner = this;
                }                
            }
        }

        isReset = false;

        // Reads SpawnProperties from the prefab asset; Awake runs before OnEnable, so it is
        // assigned before OnEnable writes its spawner field.
        spawnProperties = spawnPrefab.GetComponent<SpawnProperties>();
    }

    private void Start()
    {
        if (spawnOnStart == true)
        {
            isSpawning = true;
            timer = 0;
        }

    }

    private void OnEnable()
    {
        if(gameObject.activeSelf)
            StartCoroutine(AddListener());

        spawnProperties.spawner = this;
        // Arms a full countdown first; the loop below overrides it with 0 as soon as one inactive
        // pooled object is found. With an empty list the loop never runs, and isSpawning keeps its
        // previous value.
        timer = spawnTimer;

        foreach (GameObject spawnedObject in spawnedList)
        {
            //Spawn enemy immediately if there is still pooled objects
            if(!spawnedObject.activeSelf)
            {
                timer = 0;
                isSpawning = true;
                break;
            }

            isSpawning = false;
        }

        if (particleSys != null)
            particleSys.Stop();

        // Set last so the first spawn after enabling is not blocked by a global time freeze.
        isReset = true;
    }

    private void OnDisable()
    {
        GameManager.instance.OnPlayerRespawnEvents.RemoveListener(ResetSpawnProperties);
    }

    IEnumerator AddListener()
    {
        // Registration is deferred by one frame and is undone in OnDisable.
        yield return null;
        GameManager.instance.OnPlayerRespawnEvents.AddListener(ResetSpawnProperties);
    }

    IEnumerator RemoveListener()
    {
        yield return null;
        GameManager.instance.OnPlayerRespawnEvents.RemoveListener(ResetSpawnProperties);
    }

    private void Update()
    {
        // Time freeze pauses spawning unless a reset is pending.
        if (isSpawning && (isReset || !GameManager.instance.isTimeFrozen))
        {
            if (timer > 0)
            {
                // Example: with spawnTimer 3 the countdown lasts about three seconds of scaled
                // time, showing the respawn effect throughout.
                timer -= Time.deltaTime;

                if (!anim.GetCurrentAnimatorStateInfo(0).IsName("Respawn"))
                    anim.Play("Respawn");

                if (particleSys != null)
                {
                    if(!particleSys.isPlaying)
                        particleSys.Play();
                }    
            }
            else
            {
                if(!anim.GetCurrentAnimatorStateInfo(0).IsName("None"))
                    anim.Play("None");

                if (particleSys != null)
                {
                    if (!particleSys.isStopped)
                        particleSys.Stop();
                }    

                // Called on every frame while timer is at or below zero and isSpawning stays true.
                // With an empty pool and spawnLimit 3, three consecutive frames each instantiate
                // one enemy, and the third call stops spawning and rearms the timer.
                SpawnEnemy();
            }
        }
        else
        {
            if (!anim.GetCurrentAnimatorStateInfo(0).IsName("None"))
                anim.Play("None");

            if (particleSys != null)
            {
                if (!particleSys.isStopped)
                    particleSys.Stop();
            }
        }    
    }

    /// <summary>
    /// Player-respawn handler: hides every pooled enemy and zeroes the timer, so the next unfrozen
    /// or reset Update spawns immediately.
    /// </summary>
    void ResetSpawnProperties()
    {
        timer = 0;
        isSpawning = true;
        isReset = true;

        for (int i = 0; i < spawnedList.Count; i++)
        {
            spawnedList[i].gameObject.SetActive(false);
        }

        

    }

    void SpawnEnemy()
    {

        // Clearing the flag means later spawns wait again while time is frozen.
        if (isReset) isReset = false;

        if (debug) print("SpawnEnemy");

        // Returns null when every pooled object is active, which also covers an empty list.
        GameObject spawnedObject = spawnedList.Find(g => !g.activeSelf);

        if (spawnedObject == null)
        {
            if (spawnedList.Count < spawnLimit)
            {
                // Parented to the spawner, so new enemies live under this object.
                spawnedObject = Instantiate(spawnPrefab, transform);
                spawnedList.Add(spawnedObject);

                // Add the spawned enemy to the gamemanager list of actors for global time freeze events
                GameManager.instance.AddActor(spawnedObject);
            }
            else
            {
                if (debug) print("Spawn limit reached. There are still rhino(s) still under this spawner.");
                // Pool is full and all active: stop and rearm the countdown for when spawning
                // resumes.
                isSpawning = false;
                timer = spawnTimer;
                return;
            }
        }

        // The spawned object's own SpawnProperties, so recycling can reach this spawner.
        SpawnProperties spawnedProperties = spawnedObject.GetComponent<SpawnProperties>();
        if (spawnedProperties != null)
            spawnedProperties.spawner = this;

        spawnedObject.transform.position = transform.position;
        spawnedObject.transform.rotation = transform.rotation;

        RhinoEnemy rhino = spawnedObject.GetComponent<RhinoEnemy>();
        if (rhino != null )
        {
            rhino.Facing = Facing;
        }

        Stage5Enemy enforcer = spawnedObject.GetComponent<Stage5Enemy>();
        if (enforcer != null)
        {
            enforcer.Facing = Facing;
        }

        spawnedObject.SetActive(true);

        // Compares the pool size, not the number of active enemies. Once the pool reaches
        // spawnLimit, every spawn stops spawning and rearms the timer, so recycled enemies come
        // back one per countdown.
        if (spawnedList.Count >= spawnLimit)
        {
            isSpawning = false;
            timer = spawnTimer;
        }

    }
}
