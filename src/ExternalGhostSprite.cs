/*
 * Tints a set of extra sprites with the GhostActor's ghost color while it is a ghost, and back to
 * white otherwise.
 */
using UnityEngine;

public class ExternalGhostSprite : MonoBehaviour
{ 
    [SerializeField] private GhostActor ghostActor;
    private Color ghostColor;
    [SerializeField] private SpriteRenderer[] affectedSprites;
    bool check;

    // Start is called before the first frame update
    void Start()
    {
        // The color is copied once here, so later changes to ghostActor.ghostColor are not picked
        // up.
        ghostColor = ghostActor.ghostColor;
        // With no sprites, check stays false and Update does nothing, which also keeps
        // affectedSprites[0] from being read.
        if (affectedSprites.Length != 0)
        {
            check = true;
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (!check)
            return;

        if (ghostActor.isGhost)
        {
            // Only the first sprite is compared, so all sprites are rewritten when the first one
            // is out of step.
            if(affectedSprites[0].color != ghostColor)
            {
                foreach (SpriteRenderer sr in affectedSprites)
                    sr.color = ghostColor;
            }
        }
        else
        {
            if (affectedSprites[0].color != Color.white)
            {
                foreach (SpriteRenderer sr in affectedSprites)
                    sr.color = Color.white;
            }
        }

        
    }
}
