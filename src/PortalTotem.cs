/*
 * Hands its portal to any PlayerAgeShooter that stays in its trigger while that shooter has no
 * portal, and restarts the totem's Activated animation each time it does so.
 */
using UnityEngine;

public class PortalTotem : MonoBehaviour
{
    [SerializeField]
    private Portal portal;
    [SerializeField]
    private bool wasTimeFrozen = false;

    void Awake()
    {
    }

    void Start()
    {
    }

    private void OnEnable()
    {
    }

    private void OnDisable()
    {
    }

    // Update is called once per frame
    void Update()
    {

    }

    void OnTriggerStay2D(Collider2D collision)
    {
        if (collision.GetComponent<PlayerAgeShooter>() != null && collision.GetComponent<PlayerAgeShooter>().portal == null)
        {
            collision.GetComponent<PlayerAgeShooter>().portal = portal;
            GetComponent<Animator>().Play("Activated", -1, 0f);
        }
    }
}
