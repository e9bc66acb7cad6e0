/*
 * Scrolls the sprite's texture horizontally by advancing the renderer's own material instance's
 * main texture offset at scrollSpeed per second.
 */
using UnityEngine;

public class ScrollingSprites : MonoBehaviour
{
    [SerializeField]
    private Material material;

    [SerializeField]
    private float currScrollVal;

    [SerializeField]
    private float scrollSpeed = 10f;

    private void Awake()
    {
        material = GetComponent<SpriteRenderer>().material;
    }

    // Update is called once per frame
    void Update()
    {
        currScrollVal += scrollSpeed * Time.deltaTime;
        material.mainTextureOffset = new Vector2(currScrollVal, 0);
    }
}
