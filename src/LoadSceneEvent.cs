using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadSceneEvent : MonoBehaviour
{
    [SerializeField] private string sceneName;

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Loads by name in single mode, replacing the open scenes.
    /// </summary>
    public void LoadScene()
    {
        SceneManager.LoadScene(sceneName);
    }
}
