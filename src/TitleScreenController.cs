using UnityEngine;

public class TitleScreenController : MonoBehaviour
{
    [SerializeField]
    private string sceneName;

    [SerializeField]
    private bool isLoading;

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        // isLoading stops repeated presses from calling LoadScene again.
        if (GameManager.RwGetButtonDown("Interact") && !isLoading)
        {
            isLoading = true;
            GameManager.instance.LoadScene(sceneName);
        }
    }
}
