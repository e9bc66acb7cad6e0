using UnityEngine;

public class ChaserCheckpoints : MonoBehaviour
{
    [SerializeField]
    Chaser chaseEnemy;
    [SerializeField]
    Transform newReformLocation;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.CompareTag("Player"))
        {
            // Each player entry moves the chaser's reform point here, so the checkpoint entered
            // last decides.
            chaseEnemy.UpdateReformLocation(newReformLocation);
        }
    }
}
