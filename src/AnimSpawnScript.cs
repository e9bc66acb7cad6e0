/*
 * Spawns objects from a pool or emits particles at a set point. SpawnEntity reuses the first
 * inactive object in spawnedList, or instantiates a random prefab under spawnPosition and adds it
 * to the list. The object then goes to an ISpawner on the same GameObject, if there is one.
 * SpawnParticleAnimCall hands the prefabs, amount and position to GameManager.Emit instead.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AnimSpawnScript : MonoBehaviour
{

    [SerializeField]
    private bool debug;

    [SerializeField]
    [Header("Spawner Properties")]
    private GameObject[] spawnPrefabs;
    [SerializeField]
    private List<GameObject> spawnedList;
    [SerializeField]
    private int spawnAmount = 1;
    [SerializeField]
    private Transform spawnPosition;
    [SerializeField]
    private Vector2 spawnPositionVec2;
    [SerializeField]
    private Vector2 spawnRandomOffset;


    void Awake()
    {
        if (spawnPosition == null)
        {
            // Without an assigned point, spawns go under this object's own transform.
            spawnPosition = transform;
        }
    }

    public void SpawnEntityAnimCall()
    {

        for (int i = 0; i < spawnAmount; i++)
        {
            SpawnEntity();
        }
    }

    public void SpawnEntity()
    {
        if(debug)
        {
            print("SpawnEntity");
        }
        // A reused object is not activated or moved here. It is passed as is to OnSpawn.
        GameObject spawnItem = spawnedList.Find(g => !g.activeSelf);
        if (spawnItem == null)
        {
            // Random.Range with integers excludes the upper bound, so any prefab index can be
            // chosen. An empty prefab array makes this index invalid.
            int ran = UnityEngine.Random.Range(0, spawnPrefabs.Length);
            spawnItem = Instantiate(spawnPrefabs[ran], spawnPosition);
            spawnedList.Add(spawnItem);
        }

        if (GetComponent<ISpawner>() != null)
        {
            GetComponent<ISpawner>().OnSpawn(spawnItem);
        }
    }

    public void SpawnParticleAnimCall()
    {
       // The final position is the spawn point plus the fixed offset, and spawnRandomOffset is
       // passed along for GameManager.Emit to use.
       GameManager.instance.Emit(spawnPrefabs, spawnAmount, (Vector2) spawnPosition.position + spawnPositionVec2, (spawnRandomOffset));
    }
}
