using UnityEngine;

/// <summary>
/// When the player enters, every listed script is enabled or disabled. Leaving does nothing, so
/// that state persists.
/// </summary>
public class ScriptEvent : MonoBehaviour
{
    [SerializeField]
    private bool activateScript;

    [SerializeField]
    private MonoBehaviour[] scripts;

    // Start is called before the first frame update
    private void Start()
    {
        
    }

    // Update is called once per frame
    private void Update()
    {
        
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.tag == "Player")
        {
            foreach (var script in scripts)
            {
                script.enabled = activateScript;
            }
        }
    }
}
