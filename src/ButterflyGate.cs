using Com.LuisPedroFonseca.ProCamera2D;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// This gate stays closed until every butterfly key has been collected and has flown back to its
/// local origin. Then the gate and its branches play their open states.
/// </summary>
public class ButterflyGate : MonoBehaviour
{
    [Header("GameObject Properties")]
    //Hard Coded Start
    [SerializeField]
    private Collider2D col2d;
    //Hard Coded 
    [SerializeField]
    private Animator anim;
    //Hard Coded End
    [Header("ButterflyGate Properties")]
    public bool isForeverUnlocked;
    public bool isUnlocked;

    [SerializeField]
    private ButterflyGateBranch[] butterflyGateBranches;
    [SerializeField]
    private List<Transform> butterflyKeys;
    [SerializeField]
    private int key_ctr;

    //Hard Coded Start
    [Header("Room Settings")]
    [SerializeField]
    private string doorLevel;
    [SerializeField]
    private int doorScene;
    [SerializeField]
    private float doorNumber;
    //Hard Coded End

    void Awake()
    {
        //Hard Coded Start
        if (col2d == null)
        {
            col2d = GetComponent<Collider2D>();
        }
        if (col2d == null)
        {
            col2d = GetComponentInChildren<Collider2D>();
        }
        if (anim == null)
        {
            anim = GetComponent<Animator>();
        }
        if (anim == null)
        {
            anim = GetComponentInChildren<Animator>();
        }
        //Hard Coded End
        if (butterflyGateBranches.Length == 0)
        {
            // If no branches are assigned, they are taken from the children. Fewer than two only
            // logs. Update indexes branch 0, so there must be at least one.
            butterflyGateBranches = GetComponentsInChildren<ButterflyGateBranch>();
        }

        if (butterflyGateBranches.Length < 2)
        {
            print("Not all butterfly gate branches was inputted");
        }

    }

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        // The gate animator freezes with game time. The unlock check also runs only while time is
        // not frozen.
        if (!GameManager.instance.isTimeFrozen)
        {
            //Hard Coded Start
            if (anim.GetCurrentAnimatorStateInfo(0).IsName("OpenIdle"))
            {
                // When the gate reaches OpenIdle, branches are opened every frame until branch 0
                // also reports OpenIdle.
                if (!butterflyGateBranches[0].anim.GetCurrentAnimatorStateInfo(0).IsName("OpenIdle"))
                {
                    UnlockDoor();
                }
            }
            //Hard Coded End
            anim.speed = 1;
        }
        else
        {
            anim.speed = 0;
        }
    }


    private void OnEnable()
    {
        if (gameObject.activeSelf)
        {
            // The listener is added one frame later, after GameManager.instance is set. That
            // coroutine also resets the gate on every enable.
            StartCoroutine(AddListener());
        }
    }

    private void OnDisable()
    {
        GameManager.instance.OnPlayerRespawnEvents.RemoveListener(ResetGate);
    }

    IEnumerator AddListener()
    {
        yield return null;
        GameManager.instance.OnPlayerRespawnEvents.AddListener(ResetGate);
        ResetGate();
    }

    IEnumerator RemoveListener()
    {
        yield return null;
        GameManager.instance.OnPlayerRespawnEvents.RemoveListener(ResetGate);
    }


    void ResetGate()
    {
        // This cancels a pending OpenGates, so a respawn during the key flight does not open the
        // gate.
        StopAllCoroutines();
        //reset to their respective properties state

        //Hard Coded Start
        if (!isForeverUnlocked && GameManager.instance != null) //Is for room
        {
            // A door counts as passed when its number and scene are at or below the checkpoint's
            // and doorLevel is set to the checkpoint's level. For example, door 2 in scene 1
            // against checkpoint 3 in scene 1 of the same level unlocks it for good.
            if (doorNumber <= GameManager.instance.cpNumber //checkpoint number
                && doorScene <= GameManager.instance.cpScene     ///checkpoint stage
                && !string.IsNullOrEmpty(doorLevel) && doorLevel == GameManager.instance.cpLevel) /// checkpoint level
            {
                isForeverUnlocked = true;
                ForeverUnlockDoor();
            }
        }
        if (!anim.GetCurrentAnimatorStateInfo(0).IsName("Closed")) 
        {
            if (!isForeverUnlocked)
            {
                
                    anim.Play("Closed");
                
            }
        }
        //Hard Coded End
        isUnlocked = isForeverUnlocked;
        // A locked reset clears the key count, makes the collider block again, shows all keys and
        // closes every branch.
        if (!isUnlocked)
        {
            key_ctr = 0;

            col2d.enabled = true;
            //Hard Coded Start
            foreach (Transform t in butterflyKeys)
            {
                t.gameObject.SetActive(true);
            } //Hard Coded End
            //Hard Coded Start
            foreach (ButterflyGateBranch b_branch in butterflyGateBranches)
            {
                b_branch.anim.Play("Closed");
            } //Hard Coded End
        }
        else
        {
            ForeverUnlockDoor();
        }
    }

    //Hard Coded Start
    private void ForeverUnlockDoor()
    {
        if (!anim.GetCurrentAnimatorStateInfo(0).IsName("OpenIdle"))
        {
            anim.Play("OpenIdle");
        }
        //Hard Coded End
        col2d.enabled = false;
        //Hard Coded Start
        foreach (ButterflyGateBranch b_branch in butterflyGateBranches)
        {
            if (!b_branch.anim.GetCurrentAnimatorStateInfo(0).IsName("OpenIdle")) //Hard Coded
            {
                b_branch.anim.Play("OpenIdle"); //Hard Coded
            }
        } //Hard Coded Ends


        //Hard Coded Start
        foreach (Transform t in butterflyKeys)
        {
            t.gameObject.SetActive(false);
        } //Hard Coded End
    }

    public void UnlockDoor()
    {
        foreach (ButterflyGateBranch b_branch in butterflyGateBranches)
        {
            if (b_branch.butterflyGate == null)
            {
                b_branch.butterflyGate = this;
            }
            // Any branch without a gate reference gets this gate before it opens.
            b_branch.OpenBranches();
        }
    }

    public void DisableCollider()
    {
        col2d.enabled = false;
    }

    public void AddKeyCount()
    {
        key_ctr++;
        // The check is >=, so each call past the key count starts another OpenGates.
        if (key_ctr >= butterflyKeys.Count)
        {
            StartCoroutine(OpenGates());
        }
    }

    IEnumerator OpenGates()
    {
        isUnlocked = true;
        // The keys are compared for exact equality with zero. This holds because ButterflyKey
        // snaps to its target when its flight ends.
        yield return new WaitUntil(() => butterflyKeys.TrueForAll(t => (Vector2)t.transform.localPosition == Vector2.zero));
        // Two extra frames pass after the keys land before they are hidden.
        yield return null; //Wait 1 frame for keys to be ready //Hard Coded
        yield return null; //Wait double frame for keys to be ready //Hard Coded
        foreach (Transform t in butterflyKeys)
        {
            t.gameObject.SetActive(false);
        }
        // When this animation reaches OpenIdle, Update calls UnlockDoor to open the branches.
        anim.Play("Open");
    }

    public void SetForeverUnlock(bool val)
    {
        isForeverUnlocked = val;
    }
}
