/*
 * Turns configured GameObjects on and off when an object tagged "Player" enters or leaves this
 * object's 2D trigger. On entry it activates one array and deactivates another; on exit it does
 * the same with a second pair of arrays. Each half runs only if its own flag is set and the
 * component is enabled, because Unity still sends trigger messages to disabled behaviours.
 */
using UnityEngine;
using UnityEngine.Events;

public class OnPlayerTouchGOEvent : MonoBehaviour
{
    [SerializeField] private bool onEnter;
    [SerializeField] private GameObject[] enterEnableGO;
    [SerializeField] private GameObject[] enterDisableGO;
    [SerializeField] private bool onExit;
    [SerializeField] private GameObject[] exitEnableGO;
    [SerializeField] private GameObject[] exitDisableGO;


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
        if (collision.tag == "Player" && onEnter && enabled)
        {
            foreach (GameObject go in enterEnableGO)
            {
                go.SetActive(true);
            }
            // Deactivation runs after activation, so an object listed in both entry arrays ends up
            // inactive.
            foreach (GameObject go in enterDisableGO)
            {
                go.SetActive(false);
            }
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.tag == "Player" && onExit && enabled)
        {
            foreach (GameObject go in exitEnableGO)
            {
                go.SetActive(true);
            }
            // The same order holds on exit: an object in both exit arrays is left inactive.
            foreach (GameObject go in exitDisableGO)
            {
                go.SetActive(false);
            }
        }
    }
}
