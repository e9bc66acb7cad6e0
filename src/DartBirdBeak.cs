/*
 * Kills both birds when this beak's trigger stays in contact with another DartBird that is
 * charging while facing a different way than this beak's own bird. tempDartBird keeps the last
 * bird touched.
 */
using UnityEngine;
using TMPro;

[RequireComponent(typeof(Collider2D))]
public class DartBirdBeak : MonoBehaviour
{
    [SerializeField] private DartBird dartBird;

    [SerializeField] private DartBird tempDartBird;
    
    private void Awake()
    {

    }

    private void OnTriggerStay2D(Collider2D collision)
    {
        if(collision.GetComponent<DartBird>() != null)
        {
            tempDartBird = collision.GetComponent<DartBird>();

            if(tempDartBird.isCharging && tempDartBird.Facing != dartBird.Facing)
            {
                tempDartBird.Die();
                dartBird.Die();
            }
        }
    }
}
