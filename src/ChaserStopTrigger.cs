/*
 * Stops any chaser inside this trigger: Crash(false) scatters it without reforming, which leaves
 * it halted, and the invisible wall object is activated.
 */
using UnityEngine;

public class ChaserStopTrigger : MonoBehaviour
{
    [SerializeField]
    private GameObject invisibleWallGO;
    
    void Start()
    {
        
    }

    void Update()
    {
        
    }

    private void StopChaser(Collider2D collision)
    {
        if (collision.GetComponent<Chaser>() != null)
        {
            Chaser ch = collision.GetComponent<Chaser>();
            ch.Crash(false);
            invisibleWallGO.SetActive(true);
        }
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        StopChaser(collision);
    }

    private void OnTriggerStay2D(Collider2D collision)
    {
        StopChaser(collision);
    }
}
