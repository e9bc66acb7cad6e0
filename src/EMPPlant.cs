/*
 * Spawns EMP bombs from a pool. SpawnBombAnim reuses the first inactive bomb or creates a new one,
 * gives new bombs the plant's ignoredColliders, and activates it at the spawn point. Disabling the
 * plant deactivates every live bomb in the pool. Update copies the shared age stage each frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class EMPPlant : MonoBehaviour
{

    [SerializeField] private bool debug = false;
    [SerializeField] private bool wasTimeFrozen = false;  //set and reset in .Update() only

    [Header("EMP Plant Properties")]
    [SerializeField] private GameObject empBombPrefab;
    /// <summary>
    /// Grows whenever no entry is inactive; inactive entries are reused in list order.
    /// </summary>
    [SerializeField] private List<GameObject> empBombPool;
    [SerializeField] private Transform empBombSpawnPos;
    [SerializeField] private Collider2D[] ignoredColliders;

    [Header("TwoStageAger Properties")]
    [SerializeField] public TwoStageAger twoStageAger;
    public TwoStageAger.AgeStage ageStage;


    private void Awake()
    {
        
    }

    // Start is called before the first frame update
    void Start()
    {
        gameObject.layer = GameManager.instance.glowbug_layer_value;
    }

    private void OnDisable()
    {
        foreach (GameObject bomb in empBombPool)
        {
            // The null check skips entries whose objects were destroyed.
            if (bomb != null && bomb.activeSelf)
            {
                bomb.SetActive(false);
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        AgeChecker();
    }

    private void AgeChecker()
    {
        if (debug)
            print(gameObject.name + " AgeChecker");

        if (ageStage != twoStageAger.ageStage)
        {
            ageStage = twoStageAger.ageStage;
        }
    }


    public void SpawnBombAnim()
    {
        SpawnBomb();
    }

    private void SpawnBomb()
    {

        // Bombs deactivate themselves after a blast or on respawn, which is what frees them for
        // reuse.
        GameObject temp_bomb = empBombPool.Find(g => !g.activeSelf);
        if (temp_bomb == null)
        {
            temp_bomb = Instantiate(empBombPrefab);
            empBombPool.Add(temp_bomb);

            // Only new bombs get the array, and every such bomb shares this same array object.
            temp_bomb.GetComponent<EMPBomb>().ignoredColliders = ignoredColliders;
        }

        temp_bomb.transform.position = empBombSpawnPos.position;
        temp_bomb.SetActive(true);
    }
}
