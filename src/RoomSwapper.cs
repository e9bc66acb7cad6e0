/*
 * Toggles between two sets of GameObjects. SwapRooms flips isRoomSwapped, activating originalGO
 * when the flag is false and swappedGO when it is true. On player death, through a listener added
 * one frame after enabling, the flag clears at once. After resetSwapDelay seconds the originals
 * are shown again and the swapped objects hidden.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RoomSwapper : MonoBehaviour
{
    [SerializeField] private GameObject[] originalGO;

    [SerializeField] private GameObject[] swappedGO;

    [SerializeField] private bool isRoomSwapped = false;
    private IEnumerator delaySwapIEnum;

    [SerializeField] private float resetSwapDelay = 1f;

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    private void OnEnable()
    {
        if (gameObject.activeSelf)
        {
            StartCoroutine(AddListener());
        }
    }

    private void OnDisable()
    {
        GameManager.instance.OnPlayerDeadEvents.RemoveListener(ResetScript);
    }

    private IEnumerator AddListener()
    {
        yield return null;
        GameManager.instance.OnPlayerDeadEvents.AddListener(ResetScript);
    }

    private IEnumerator RemoveListener()
    {
        yield return null;
        GameManager.instance.OnPlayerDeadEvents.RemoveListener(ResetScript);

    }

    private void ResetScript()
    {
        // Stopping any pending restore keeps a single timer running, so repeated deaths restart
        // the delay.
        if(delaySwapIEnum != null)
        {
            StopCoroutine(delaySwapIEnum);
        }
        delaySwapIEnum = DelaySwap();
        StartCoroutine(delaySwapIEnum);
        // The flag is cleared immediately, while the objects change only when DelaySwap finishes.
        isRoomSwapped = false;
    }

    private IEnumerator DelaySwap()
    {
        yield return new WaitForSeconds(resetSwapDelay);

        foreach (GameObject go in originalGO)
        {
            go.SetActive(true);
        }

        foreach (GameObject go in swappedGO)
        {
            go.SetActive(false);
        }
    }

    public void SwapRooms()
    {
        // Flipping first means the first call hides originalGO and shows swappedGO.
        isRoomSwapped = !isRoomSwapped;
        foreach(GameObject go in originalGO)
        {
            go.SetActive(!isRoomSwapped);
        }
        
        foreach (GameObject go in swappedGO)
        {
            go.SetActive(isRoomSwapped);
        }
    }
}
