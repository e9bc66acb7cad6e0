/*
 * Keeps one chase-music object alive across scene loads and destroys it once the active scene is
 * neither of the two chase scenes named in Update.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class ChaseMusic : MonoBehaviour
{
    public static ChaseMusic instance;

    private void Awake()
    {
        // A later copy destroys itself, so only the first instance survives.
        DontDestroyOnLoad(gameObject);
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(gameObject);
            return;
        }
    }
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        if (SceneManager.GetActiveScene() != SceneManager.GetSceneByName("Pandora Chase Scene Dialogue") && SceneManager.GetActiveScene() != SceneManager.GetSceneByName("Pandora Chase Scene Demo New"))
        {
            Destroy(gameObject);
        }
    }
}
