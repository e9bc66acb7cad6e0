using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;

/// <summary>
/// Holds only a text reference and has no behaviour.
/// </summary>
public class DebugLevelScript : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI debugTextBox;
    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
