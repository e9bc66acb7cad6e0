using UnityEngine;

/// <summary>
/// Forwards every trigger contact to the antibody's shield bash, using the origin point as the
/// source position.
/// </summary>
public class AntibodyShieldRange : MonoBehaviour
{
    [SerializeField]
    public Antibody antibody;
    public Transform projectileOriginPoint = null;

    private void Awake()
    {
        // Falls back to this object's own transform so OnTriggerStay2D never reads a null origin
        // point.
        if (projectileOriginPoint == null)
        {
            projectileOriginPoint = transform;
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
    }

    /// <summary>
    /// Runs on every physics step while a collider stays inside, so ShieldBash may be called
    /// repeatedly for the same collider.
    /// </summary>
    private void OnTriggerStay2D(Collider2D collision)
    {
        antibody.ShieldBash(collision, projectileOriginPoint.position);
    }
}
