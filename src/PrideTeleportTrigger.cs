/*
 * During the boss's Pride state, a player entering this trigger is forced back to Normal,
 * overwriting any current transition. While the player stays, the boss is teleported to this
 * trigger's target and then pushes; each trigger writes its own push direction and target onto the
 * shared boss before calling Teleport.
 */
using MonsterLove.StateMachine;
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class PrideTeleportTrigger : MonoBehaviour
{
    [SerializeField] private SpectreBoss spectreBoss;
    [SerializeField] private Vector2 pushDirection;
    [SerializeField] private Transform teleportPos;

    void Update()
    {

    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (!gameObject.activeSelf || !spectreBoss.gameObject.activeSelf ||
            spectreBoss.fsm.State != SpectreBoss.States.Pride)
            return;

        if (collision.tag == "Player")
        {
            collision.GetComponent<Player>().fsm.ChangeState(Player.States.Normal, StateTransition.Overwrite);
        }
    }

    private void OnTriggerStay2D(Collider2D collision)
    {
        if (!gameObject.activeSelf || !spectreBoss.gameObject.activeSelf ||
            spectreBoss.fsm.State != SpectreBoss.States.Pride)
            return;

        if (collision.tag == "Player")
        {
            // Until the boss sits on teleportPos, the player is snapped to this trigger and the
            // teleport runs; after that, Push runs once the player is not already in SpectrePush.
            if (spectreBoss.transform.position != teleportPos.position)
            {
                spectreBoss.pushDirection = pushDirection;
                spectreBoss.teleportPosition = teleportPos.position;

                collision.transform.position = transform.position;
                spectreBoss.Teleport();
            }
            else if (collision.GetComponent<Player>().fsm.State != Player.States.SpectrePush)
            {
                spectreBoss.Push();
            }
        }
    }
}
