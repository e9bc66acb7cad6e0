/*
 * Sets up a spawned object's straight-line flight by writing a start point, an end point and a
 * speed into its MoveFromToScript, then activating it. Both points are offsets from this object's
 * local position, and each axis may be randomised within inspector ranges or left fixed.
 */
using UnityEngine;

public class MeteorManager : MonoBehaviour, ISpawner 
{
    [Header("Speed Properties")]
    [SerializeField]
    private float minSpeed;
    [SerializeField]
    private float maxSpeed;

    [Header("Spawn Location Properties")]
    [SerializeField]
    private bool spawnRandomX;
    [SerializeField]
    private bool spawnRandomY;
    [SerializeField]
    private float minStartPosX;
    [SerializeField]
    private float maxStartPosX;
    [SerializeField]
    private float minStartPosY;
    [SerializeField]
    private float maxStartPosY;

    [SerializeField]
    private bool endRandomX;
    [SerializeField]
    private bool endRandomY;
    [SerializeField]
    private float minEndPosX;
    [SerializeField]
    private float maxEndPosX;
    [SerializeField]
    private float minEndPosY;
    [SerializeField]
    private float maxEndPosY;

    /// <summary>
    /// The fields must be written before SetActive(true), because MoveFromToScript reads startPos,
    /// endPos and speed in OnEnable to compute its travel time.
    /// </summary>
    public void OnSpawn(GameObject go)
    {
        float spawnOffsetX = 0;
        float spawnOffsetY = 0;

        if(spawnRandomX)
        {
            // Float Random.Range includes both ends, and the + 1 widens the top: min 2 and max 5
            // give an offset anywhere from 2 to 6.
            spawnOffsetX = UnityEngine.Random.Range(minStartPosX, maxStartPosX + 1);
        }

        if(spawnRandomY)
        {
            spawnOffsetY = UnityEngine.Random.Range(minStartPosY, maxStartPosY + 1);
        }
        go.GetComponent<MoveFromToScript>().startPos = transform.localPosition + new Vector3(spawnOffsetX, spawnOffsetY, 0);

        if(endRandomX)
        {
            spawnOffsetX = UnityEngine.Random.Range(minEndPosX, maxEndPosX + 1);
        }

        else
        {
            // Reuses the start's x offset, so the end x equals the start x and the path runs
            // straight along y.
            spawnOffsetX = go.GetComponent<MoveFromToScript>().startPos.x - transform.localPosition.x;
        }

        if(endRandomY)
        {
            spawnOffsetY = UnityEngine.Random.Range(minEndPosY, maxEndPosY + 1);
        }
        else
        {
            // The end y here works out to this object's local y plus the start y minus 1000.
            spawnOffsetY = go.GetComponent<MoveFromToScript>().startPos.y - 1000; //distance doesn't matter as long as it goes off screen
        }
        go.GetComponent<MoveFromToScript>().endPos = transform.localPosition + new Vector3(spawnOffsetX, spawnOffsetY, 0);
        
        go.GetComponent<MoveFromToScript>().speed = UnityEngine.Random.Range(minSpeed, maxSpeed + 1);
        go.SetActive(true);
    }


    // Use this for initialization
    void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
