/*
 * Grabbing and killing trigger for a spider enemy, active only when the spider is active, time is
 * not frozen and its age stage is Old. While the spider's thrownGO is empty, it grabs a touched
 * projectile or EMP bomb: it resets throwHold_timer, parks the object at thrownSpawnPos and stores
 * it in thrownGO. That reference then blocks further grabs and kills until it is cleared. Touching
 * the player, a whale, a rhino or a stage-five enemy kills it and plays the spider's OldKill
 * animation.
 */
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(Collider2D))]
public class SpiderScorpionGrab : MonoBehaviour
{
    public SpiderEnemy spiderEnemy;

    private void Awake()
    {
        // With no spider assigned, it falls back to the nearest SpiderEnemy in the parents.
        if (spiderEnemy == null)
            spiderEnemy = GetComponentInParent<SpiderEnemy>();
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (!spiderEnemy.gameObject.activeSelf || GameManager.instance.isTimeFrozen || spiderEnemy.fiveStageAger.ageStage != FiveStageAger.AgeStage.Old)
            return;
        
        // A held object blocks every grab and kill, on enter and on stay alike.
        if (spiderEnemy.thrownGO != null)
            return;

        CollisionCheck(collision);
    }

    private void OnTriggerStay2D(Collider2D collision)
    {
        if (!spiderEnemy.gameObject.activeSelf || GameManager.instance.isTimeFrozen || spiderEnemy.fiveStageAger.ageStage != FiveStageAger.AgeStage.Old)
            return;

        if (spiderEnemy.thrownGO != null)
            return;

        CollisionCheck(collision);
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if (spiderEnemy.gameObject.activeSelf || GameManager.instance.isTimeFrozen || spiderEnemy.fiveStageAger.ageStage != FiveStageAger.AgeStage.Old)
            return;

        // Releases the grabbed flag on rhino and stage-five enemies leaving the trigger.
        if (collision.GetComponent<RhinoEnemy>() != null)
        {
            collision.GetComponent<RhinoEnemy>().isGrabbed = false;
        }

        if (collision.GetComponent<Stage5Enemy>() != null)
        {
            collision.GetComponent<Stage5Enemy>().isGrabbed = false;
        }
    }

    private void CollisionCheck(Collider2D collision)
    {
        // Projectiles must share the spider's ghost state. isThrown stops the same shot being
        // grabbed twice over the stay callbacks.
        if (collision.GetComponent<ProjectileShot>() != null)
        {
            ProjectileShot shot = collision.GetComponent<ProjectileShot>();
            if (spiderEnemy.isGhost != shot.isGhost)
                return;

            if (shot.isThrown)
                return;

            shot.isThrown = true;
            spiderEnemy.throwHold_timer = spiderEnemy.throwHoldDuration;

            shot.ThrowProjectile();
            // The shot is stopped and parked at the spider's throw position, with its timer set to
            // 10.
            shot.shotSpeed = 0;
            shot.shotTimer = 10f;
            spiderEnemy.thrownGO = shot.gameObject;
            spiderEnemy.grabbedProjectile = shot;
            spiderEnemy.thrownGO.transform.position = spiderEnemy.thrownSpawnPos.position;
        }

        // Bombs have no ghost check here. They stop wall running, lose their speed and are flagged
        // as grabbed.
        if (collision.GetComponent<EMPBomb>() != null)
        {
            EMPBomb bomb = collision.GetComponent<EMPBomb>();
            if (bomb.isThrown)
                return;

            bomb.isWallRunning = false;
            spiderEnemy.throwHold_timer = spiderEnemy.throwHoldDuration;
            spiderEnemy.thrownGO = bomb.gameObject;
            spiderEnemy.thrownGO.transform.position = spiderEnemy.thrownSpawnPos.position;
            bomb.Speed = Vector2.zero;
            bomb.isGrabbed = true;
        }

        // An actor with a different ghost state ends the method, so none of the kills below apply
        // to it.
        if (collision.GetComponent<Actor>() != null)
        {
            if (spiderEnemy.isGhost != collision.GetComponent<Actor>().isGhost)
                return;
        }

        // Kill
        if (collision.GetComponentInParent<WhaleEnemy>() != null)
        {
            WhaleEnemy whale = collision.GetComponentInParent<WhaleEnemy>();
            Player player = whale.player;

            if (!whale.isGhost)
            {
                if (whale.player != null)
                    player.Die();

                whale.Die();
                spiderEnemy.animator.Play("OldKill");
            }
        }

        if (collision.GetComponent<Player>() != null)
        {
            Player player = collision.GetComponent<Player>();
            if (player.isGhost)
                return;

            // Skipping dead targets stops stay callbacks from replaying OldKill each step; rhinos
            // and stage-five enemies get the same check.
            if (player.isDead)
                return;

            player.Die();
            spiderEnemy.animator.Play("OldKill");
        }

        if (collision.GetComponent<RhinoEnemy>() != null)
        {
            RhinoEnemy rhino = collision.GetComponent<RhinoEnemy>();

            if (rhino.isDead)
                return;

            rhino.Die();
            spiderEnemy.animator.Play("OldKill");
        }

        if (collision.GetComponent<Stage5Enemy>() != null)
        {
            Stage5Enemy chik = collision.GetComponent<Stage5Enemy>();

            if (chik.isDead)
                return;

            chik.Die();
            spiderEnemy.animator.Play("OldKill");
        }
    }

}
