/*
 * Stores a portal's direction, exit point and exit force as public fields for other code to read,
 * and in the editor marks portals placed off whole-number coordinates with a red sphere.
 */
using UnityEngine;

public class Portal : MonoBehaviour
{
    public enum PortalDirection { 
        Up,        
        Down,
        Left,
        Right
    }

    [SerializeField] bool ignoreDecimalPosition;

    public Animator animator;

    public Transform exitPoint;

    public PortalDirection portalDirection;

    public float exitForce;

    void Awake()
    {
        // Runs before Start and replaces any Animator assigned in the Inspector.
        animator=GetComponent<Animator>();
    }

    void Start()
    {
      
    }


    void Update()
    {
      
    }

    private void OnDrawGizmos()
    {
        if (!ignoreDecimalPosition)
        {
            // The float remainder mod 1 is the fractional part, so x = 3.5 gives 0.5 and is
            // flagged, while 3.0 gives 0 and is not.
            if (transform.position.x % 1 != 0|| transform.position.y % 1 != 0)
            {
                Gizmos.color = Color.red;
                Gizmos.DrawSphere(transform.position, 15);

            }
        }
     
    }
}
