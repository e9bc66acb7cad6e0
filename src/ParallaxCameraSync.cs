using UnityEngine;

public class ParallaxCameraSync : MonoBehaviour
{
    [SerializeField]
    private Camera parallaxCamera;

    private void Awake()
    {
        // Replaces any camera assigned in the inspector with the one on this object.
        parallaxCamera = GetComponent<Camera>();
    }

    // Start is called before the first frame update
    private void Start()
    {
    }

    // Update is called once per frame
    private void Update()
    {
        //Check if camera has different zoom level
        if (parallaxCamera.orthographicSize != GameManager.instance.mainCamera.orthographicSize)
        {
            // Copied every frame so the parallax layers zoom with the main camera.
            parallaxCamera.orthographicSize = GameManager.instance.mainCamera.orthographicSize;
        }
    }
}
