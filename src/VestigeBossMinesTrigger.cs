/*
 * When the boss stays inside this trigger and is not already in Mines, gives the boss this
 * trigger's mine handler and clip choice and switches it to Mines. A player respawn deactivates
 * this trigger object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
public class VestigeBossMinesTrigger : MonoBehaviour
{
    [SerializeField] private VestigeBossMinesHandler vestigeBossMinesHandler;
    public bool isOverrideSwordPlungeAnimation;

    #region Dying

    void OnEnable() {
        if(gameObject.activeSelf) {
            StartCoroutine(AddListener());
        }
    }

    void OnDisable()
    {
        GameManager.instance.OnPlayerRespawnEvents.RemoveListener(DisableGameObject);
    }

    IEnumerator AddListener() {
        yield return null;
        GameManager.instance.OnPlayerRespawnEvents.AddListener(DisableGameObject);
    }

    IEnumerator RemoveListener() {
        yield return null;
        GameManager.instance.OnPlayerRespawnEvents.RemoveListener(DisableGameObject);
    }

    void DisableGameObject()
    {
        gameObject.SetActive(false);
    }
    #endregion

    void OnTriggerStay2D(Collider2D collision)
    {
        if (collision.GetComponent<VestigeBoss>() != null)
        {
            if(collision.GetComponent<VestigeBoss>().fsm.State != VestigeBoss.States.Mines)
            {
                // Both fields must be set before ChangeState, because Mines_Enter reads the clip
                // choice and SetupMinesAnimCall uses the handler.
                collision.GetComponent<VestigeBoss>().vestigeBossMinesHandler = this.vestigeBossMinesHandler;
                collision.GetComponent<VestigeBoss>().isOverrideSwordPlungeAnimation = this.isOverrideSwordPlungeAnimation;
                collision.GetComponent<VestigeBoss>().ChangeState(VestigeBoss.States.Mines);
            }
        }
    }
}
