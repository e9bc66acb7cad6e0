using UnityEngine;

public class CursorControllerStickHandler : MonoBehaviour
{
    [SerializeField]
    private float cursorSpeed;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        if(GameManager.instance.isUsingController)
        {
            // Moves in local space at cursorSpeed per second of scaled time, with no bounds. It
            // stops when timeScale is 0.
            transform.localPosition += new Vector3(GameManager.RwGetAxis("Horizontal") * cursorSpeed * Time.deltaTime, GameManager.RwGetAxis("Vertical") * cursorSpeed * Time.deltaTime, 0);
        }
    }
}
