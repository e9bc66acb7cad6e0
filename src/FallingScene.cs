using UnityEngine;

public class FallingScene : MonoBehaviour
{
    //Set Fall Speed and Acceleration for Falling Scenes to prevent player from accelerating too quickly and fall out of camera range.
    [SerializeField]
    private float setFallSpeed;
    [SerializeField]
    private float setFallAccel;

    [SerializeField]
    private bool isStartFall;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    void OnTriggerStay2D(Collider2D collision)
    {
        if (isStartFall)
        {
            // Matches by tag or by the Player layer. Either way, the collider's object must carry
            // a Player component.
            if (collision.tag == "Player" || collision.gameObject.layer == LayerMask.NameToLayer("Player"))
            {
                // Comparing first avoids rewriting the values every physics step.
                if (collision.GetComponent<Player>().MaxFall != setFallSpeed)
                {
                    collision.GetComponent<Player>().MaxFall = setFallSpeed;
                }
                // Acceleration is scaled by 100, so 0.5 becomes a Gravity of 50.
                if (collision.GetComponent<Player>().Gravity != setFallAccel * 100)
                {
                    collision.GetComponent<Player>().Gravity = setFallAccel * 100;
                }
            }
        }
        else
        {
            // With isStartFall off, the zone restores the player's initial fall speed and gravity.
            if (collision.tag == "Player" || collision.gameObject.layer == LayerMask.NameToLayer("Player"))
            {
                if (collision.GetComponent<Player>().MaxFall != collision.GetComponent<Player>().InitMaxFall)
                {
                    collision.GetComponent<Player>().MaxFall = collision.GetComponent<Player>().InitMaxFall;
                }
                if (collision.GetComponent<Player>().Gravity != collision.GetComponent<Player>().InitGravity)
                {
                    collision.GetComponent<Player>().Gravity = collision.GetComponent<Player>().InitGravity;
                }
            }
        }
    }
}
