using UnityEngine;

/// <summary>
/// Animation events call these; nPCEventSystem must be set in the Inspector.
/// </summary>
public class NPCEventAnimationTrigger : MonoBehaviour
{
    [SerializeField]
    private NPCEventSystem nPCEventSystem;

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        
    }

    //NPCEvent animation triggers
    public void NPCEventTriggerAdd()
    {
        nPCEventSystem.NPCEventAddCtr();
    }

    public void NPCEventTriggerSet(int val)
    {
        nPCEventSystem.NPCEventSetCtr(val);
    }

    
}
