using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class CutsceneController : MonoBehaviour
{
    [SerializeField]
    private bool isOnTriggerActivated;

    [SerializeField]
    Cutscene[] cutscenes;
    int cutscenesLength;

    // Start is called before the first frame update
    void Start()
    {
        // The length is cached once, so cutscenes added to the array later are not visited.
        cutscenesLength = cutscenes.Length;
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    void OnTriggerStay2D(Collider2D collision)
    {
        // Compared with the player's own collider, so other colliders on the player do not count.
        if(collision == GameManager.instance.player.myCollider)
        {
            for (int i = 0; i < cutscenesLength; i++)
            {
                // Reapplied every physics step while inside. True blocks these cutscenes from
                // starting, and false lets them start again.
                cutscenes[i].isActivated = isOnTriggerActivated;
            }
        }
    }
}
