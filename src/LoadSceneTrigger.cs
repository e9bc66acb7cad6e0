using UnityEngine;

public class LoadSceneTrigger : MonoBehaviour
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

    void OnTriggerEnter2D(Collider2D collision)
    {
        // Only objects tagged Player end the level.
        if (collision.tag == "Player")
        {
            GameManager.instance.areaRecordManager.reachEndOfLevel = true;
            // The checkpoint is reset before loading, so the next scene starts from its first
            // checkpoint.
            GameManager.instance.overworldCheckpointVal = 0;

            GameManager.instance.LoadScene(sceneName);
        }
    }
}
