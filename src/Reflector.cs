using UnityEngine;

/// <summary>
/// Tracks the antibody's facing each frame and exposes an isReflecting flag set from an animation
/// event.
/// </summary>
public class Reflector : MonoBehaviour
{
    [SerializeField]
    private Antibody antibody;

    public Laser laser;
    public Facings facings;
    public bool isReflecting;
    public Transform projectileOriginPoint;

    private void Awake()
    {
        if (projectileOriginPoint == null)
        {
            projectileOriginPoint = this.transform;
        }
    }

    void Start()
    {
        
    }

    void Update()
    {
        if (facings != antibody.Facing)
        {
            facings = antibody.Facing;
        }
    }

    /// <summary>
    /// Called by the shield bash animation events to turn reflection on (1) and off (0); an
    /// animation event can pass an int but not a bool.
    /// </summary>
    public void ShieldBashAnimationCall(int val)
    {
        isReflecting = val != 0;
    }
}
