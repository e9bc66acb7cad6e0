using UnityEngine;

public class AgeOrbSceneParts : MonoBehaviour
{
    [SerializeField] Animator anim;
    [SerializeField] string animName;
    // Start is called before the first frame update
    void Start()
    {
        // Overrides the Inspector-assigned Animator with this object's own.
        anim = GetComponent<Animator>();
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    private void OnEnable() {
        AgeOrbScene.TriggerAgeOrb += StartAnimation;
    }



    private void OnDisable() {
        AgeOrbScene.TriggerAgeOrb -= StartAnimation;
    }

    void StartAnimation()
    {
        // Checks layer 0 only; repeated events while animName is current are ignored.
        if (!anim.GetCurrentAnimatorStateInfo(0).IsName(animName))
        {
            anim.Play(animName);
        }
    }
}
