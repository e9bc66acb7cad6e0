/*
 * Handles each collider staying in the young antibody's trigger. GameManager.instance.vi, when not
 * already tied to this antibody and close enough above it, is reassigned, reset, optionally
 * snapped above the antibody and bounced, and any other collider goes to YoungShieldBash.
 */
using UnityEngine;

public class AntibodyYoungShieldRange : MonoBehaviour
{
    [SerializeField]
    public Antibody antibody;
    public Transform projectileOriginPoint = null;

    [SerializeField]
    private float viBounceDistCheck = 38f;

    [SerializeField]
    private float viBounceOffset = 35f;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    private void OnTriggerStay2D(Collider2D collision)
    {
        if (GameManager.instance.vi != null && collision.gameObject == GameManager.instance.vi.gameObject && GameManager.instance.vi.antibody != antibody)
        {
            // The check allows anything below or up to 38 above. For example, antibody y 100
            // passes vi at 130 but not at 140, and that case falls through to nothing.
            if (collision.transform.position.y - antibody.transform.position.y <= viBounceDistCheck)
            {
                GameManager.instance.vi.antibody = antibody;
                GameManager.instance.vi.ShieldBashReset(antibody);

                // An offset of 0 skips the snap. Otherwise vi's y becomes the antibody's y plus
                // the offset.
                if (viBounceOffset != 0f)
                {
                    GameManager.instance.vi.transform.position = new Vector2(GameManager.instance.vi.transform.position.x, antibody.transform.position.y + viBounceOffset);
                }

                antibody.Bounce(GameManager.instance.vi);
            }
        }
        else
        {
            antibody.YoungShieldBash(collision, projectileOriginPoint.position);
        }
    }
}
