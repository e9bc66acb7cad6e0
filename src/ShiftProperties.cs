using UnityEngine;

/// <summary>
/// Holds data only and has no behaviour of its own.
/// </summary>
public class ShiftProperties : MonoBehaviour
{
    public bool isImmobile;
    public FiveStageAger fiveStageAger;
    public TwoStageAger twoStageAger;
    public GameObject mainBody;

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
