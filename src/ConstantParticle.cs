using UnityEngine;

public class ConstantParticle : MonoBehaviour
{
    [SerializeField]
    GameObject particlePrefab;
    [SerializeField]
    Transform particleSpawnLocation;
    [SerializeField]
    float distance;
    [SerializeField]
    int particleAmount;
    [SerializeField]
    float spawnRate;
    float spawnTimer;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        //Only emit particles if not in launch mode
        if(!GameManager.instance.playerIsInLaunchMode)
        {
            // The timer starts at 0, so the first burst fires on the first frame outside launch
            // mode.
            if(spawnTimer > 0)
            {
                // Counts in scaled time, so it stalls at timeScale 0 and holds during launch mode.
                spawnTimer -= Time.deltaTime;
            }
            else
            {
                // The spawn area is square. For example, distance 2 gives (2, 2).
                GameManager.instance.Emit(particlePrefab, particleAmount, particleSpawnLocation.position, Vector2.one * distance);
                spawnTimer = spawnRate;
            }
        }
    }
}
