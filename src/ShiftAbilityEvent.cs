using UnityEngine;

public class ShiftAbilityEvent : MonoBehaviour
{
    [SerializeField]
    private bool playerCanShift;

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
        // Either the tag or the layer qualifies. The collider's object must carry a Player
        // component.
        if(collision.tag == "Player" || collision.gameObject.layer == LayerMask.NameToLayer("Player"))
        {
            Player player = collision.GetComponent<Player>();
            player.canShift = playerCanShift;
        }
    }
}
