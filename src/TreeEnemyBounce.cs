/*
 * Passes trigger contacts to the linked tree enemy's BounceOff. EMP bombs, and whale enemies when
 * isEffectWhaleEnemy is set, count only while the tree is Young, while GameManager's vi object
 * counts at any age stage.
 */
using UnityEngine;

public class TreeEnemyBounce : MonoBehaviour
{
    [SerializeField] private TreeEnemy treeEnemy;
    [SerializeField] private bool isEffectWhaleEnemy = false;
    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (treeEnemy.ageStage == FiveStageAger.AgeStage.Young)
        {
            if (collision.GetComponent<EMPBomb>() != null)
            {
                treeEnemy.BounceOff(collision.GetComponent<Actor>());
            }
        }

        // The vi reference can be null, so it is checked before the comparison. The three checks
        // are independent, so each one that matches calls BounceOff.
        if (GameManager.instance.vi != null)
        {
            if (collision.gameObject == GameManager.instance.vi.gameObject)
            {
                treeEnemy.BounceOff(GameManager.instance.vi);
            }
        }

        if (isEffectWhaleEnemy)
        {
            if (treeEnemy.ageStage == FiveStageAger.AgeStage.Young)
            {
                if (collision.GetComponent<WhaleEnemy>() != null)
                {
                    treeEnemy.BounceOff(collision.GetComponent<Actor>());
                }
            }
        }
    }
}
