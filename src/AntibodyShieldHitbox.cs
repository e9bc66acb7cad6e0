using UnityEngine;

/// <summary>
/// Only requires a Collider2D on the same object; the component itself has no behaviour.
/// </summary>
[RequireComponent(typeof(Collider2D))]
public class AntibodyShieldHitbox : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
