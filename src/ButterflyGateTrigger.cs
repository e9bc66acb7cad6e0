using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class ButterflyGateTrigger : MonoBehaviour
{
    [SerializeField]
    private ButterflyGate butterflyGate;
    [SerializeField]
    private bool isForeverUnlocked = true;

    private void Awake()
    {
        // The collider is forced to be a trigger, so it never blocks the player.
        GetComponent<Collider2D>().isTrigger = true;
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        //Likkle bit of the box collider is exposed so player may have gone to the right side
        //then the gates are opened already
        if (collision.gameObject == GameManager.instance.player.gameObject && butterflyGate.isUnlocked)
        {
            // A permanent unlock is set only when the gate is already open as the player enters.
            // Entering earlier changes nothing.
            butterflyGate.SetForeverUnlock(isForeverUnlocked);
        }
    }
}
