using UnityEngine;

public class ChangeLayerScript : MonoBehaviour
{
    [SerializeField]
    GameObject affectedGameObj;
    [SerializeField]
    string newLayerName;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    void OnEnable()
    {
        // Runs on every enable, not just the first.
        affectedGameObj.layer = LayerMask.NameToLayer(newLayerName);
    }
}
