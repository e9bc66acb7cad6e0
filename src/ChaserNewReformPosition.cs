/*
 * While the player stays in this trigger, each physics step sets the chaser's respawn checkpoint
 * index to reformPositionValue.
 */
using UnityEngine;

public class ChaserNewReformPosition : MonoBehaviour
{
    [SerializeField]
    private Chaser chaser;
    [SerializeField]
    private int reformPositionValue;

    private void OnTriggerStay2D(Collider2D collision)
    {
        if(this.gameObject.activeSelf == false)
        {
            return;
        }

        if (collision.tag == "Player")
        {
            chaser.resetReformLocationCtr = reformPositionValue;
        }
    }

}
