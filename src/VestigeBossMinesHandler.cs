/*
 * Enables the mine objects in array order, waiting secondsBetweenSetup before each one, the first
 * included; VestigeBoss.SetupMinesAnimCall starts it, and each mine arms in its own OnEnable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
public class VestigeBossMinesHandler : MonoBehaviour
{
    [SerializeField] private GameObject [] vestigeBossMinesGO;
    [SerializeField] private float secondsBetweenSetup;

    // Start is called before the first frame update
    void Start()
    {
        
    }
    private void OnEnable()
    {

    }
    // Update is called once per frame
    void Update()
    {
        
    }

    public void SetupMines()
    {
        StartCoroutine(SetupMinesCoroutine());
    }

    IEnumerator SetupMinesCoroutine()
    {
        for (int i = 0; i < vestigeBossMinesGO.Length; i++)
        {
            // Total time is the array length times secondsBetweenSetup; for example 4 mines at 0.5
            // seconds takes 2 seconds.
            yield return new WaitForSeconds(secondsBetweenSetup);
            vestigeBossMinesGO[i].SetActive(true);
        }
    }
}
