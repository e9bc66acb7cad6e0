/*
 * Pulls actors toward the SpectreBoss while they stay inside this circular trigger, and turns
 * projectile shots to fly at it. Awake copies the pull speeds from the boss and reads the
 * CircleCollider2D radius, so the object needs that collider type. OnTriggerStay2D flags the
 * player and glowbugs as sucked, OnTriggerExit2D clears the player's flag, and OnDisable clears
 * the player and every glowbug still inside the radius.
 */
using Rewired;
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class GluttonySuckCollider : MonoBehaviour
{
    [SerializeField] private SpectreBoss spectreBoss;
    [SerializeField] private float reduceMultiplier = .25f;
    [SerializeField] private float suckDistBufferX = 5f;
    [SerializeField] private float suckDistBufferY = 5f;

    private Vector2 suckSpeed;
    private float suckProjectileSpeed;
    private float radius;

    void Awake()
    {
        suckSpeed = spectreBoss.suckSpeed;
        suckProjectileSpeed = spectreBoss.suckProjectileSpeed;
        // The boss's suckReduceSpeed replaces the serialized value here, so the inspector default
        // is overwritten at startup.
        reduceMultiplier = spectreBoss.suckReduceSpeed;
        radius = GetComponent<CircleCollider2D>().radius;
    }

    void OnDisable()
    {
        // Nothing gets an exit event when this collider is turned off, so each glowbug still inside
        // the radius, and the player, is released by hand.
        if (GameManager.instance != null && GameManager.instance.player != null)
        {
            GameManager.instance.player.isSucked = false;
        }
        // The search uses the stored collider radius around this position, limited to the boss's
        // glowbug layer.
        foreach (Collider2D col in Physics2D.OverlapCircleAll(transform.position, radius, (int)spectreBoss.glowbug_layer))
        {
            Glowbug glowing = col.GetComponent<Glowbug>();
            if (glowing != null)
            {
                glowing.isSucked = false;
            }
        }
    }

    private void OnTriggerStay2D(Collider2D collision)
    {
        if (!gameObject.activeSelf || !spectreBoss.gameObject.activeSelf)
            return;

        //if collide with actor
        Actor actor = collision.GetComponent<Actor>();
        if (actor != null)
        {
            if (actor.isImmobile || actor.isGrabbed)
                return;

            Glowbug glowbug = collision.GetComponent<Glowbug>();
            if (glowbug != null && glowbug.isSticking && glowbug.ageStage == FiveStageAger.AgeStage.Young)
                return;

            Player player = GameManager.instance.player;
            if (player != null)
            {
                // This return ends the whole call, so while the player sticks or dashes no actor
                // in the field is pulled that frame.
                if (player.isSticking || player.fsm.State == Player.States.Dash) return;
                if (actor.gameObject == player.gameObject) player.isSucked = true;
            }

            float _dirX = 1;
            float _dirY = 1;
            // Positions are measured in the boss's local space; an axis inside its buffer is
            // zeroed and its speed left untouched. Example: with a buffer of 5, local x of 3 gives
            // 0, while x of -12 gives sign -1.
            float dirX = spectreBoss.transform.InverseTransformPoint(actor.transform.position).x;
            float dirY = spectreBoss.transform.InverseTransformPoint(actor.transform.position).y;

            // close enough
            if (Mathf.Abs(dirX) < suckDistBufferX)
            {
                dirX = 0;
            }

            if (Mathf.Abs(dirY) < suckDistBufferY)
            {
                dirY = 0;
            }

            // set direction
            if (dirX != 0)
            {
                dirX = Mathf.Sign(dirX);
                if (player != null && actor.gameObject == player.gameObject)
                {
                    // If the player holds right while at or right of this collider's centre, or
                    // left while left of it, the pull is scaled down: with suckSpeed.x 10 and a
                    // multiplier of 0.25 it becomes 2.5. The side is measured from this collider,
                    // not from the boss.
                    if (GameManager.RwGetAxisRaw("Horizontal") > 0f)  // only on right oriented
                    {
                        if (Mathf.Sign(transform.InverseTransformPoint(actor.transform.position).x) >= 0) _dirX = reduceMultiplier;
                    }


                    if (GameManager.RwGetAxisRaw("Horizontal") < 0f)
                    {
                        if (Mathf.Sign(transform.InverseTransformPoint(actor.transform.position).x) <= 0) _dirX = reduceMultiplier;
                    }
                }
                // The sign is negated so the speed points back toward the boss and is flipped by
                // Facing, as the boss's flipped scale flips local X; local Y is not flipped.
                actor.Speed.x = -dirX * suckSpeed.x * (int)spectreBoss.Facing * _dirX;
            }

            if (dirY != 0)
            {
                dirY = Mathf.Sign(dirY);
                if (player != null && actor.gameObject == player.gameObject)
                {
                    // Pressing Jump counts the same as holding up for the vertical slowdown.
                    if (GameManager.RwGetAxisRaw("Vertical") > 0f || GameManager.RwGetButton("Jump"))
                    {
                        if (Mathf.Sign(transform.InverseTransformPoint(actor.transform.position).y) >= 0) _dirY = reduceMultiplier;
                    }

                    if (GameManager.RwGetAxisRaw("Vertical") < 0f)
                    {
                        if (Mathf.Sign(transform.InverseTransformPoint(actor.transform.position).y) <= 0) _dirY = reduceMultiplier;
                    }
                }
                actor.Speed.y = -dirY * suckSpeed.y * _dirY;
            }

            if (actor.GetComponent<Player>() != null)
            {
                print("actor: " + actor.gameObject.name);
                print("speed: " + actor.Speed);
            }

            if (actor.GetComponent<Glowbug>() != null)
            {
                actor.GetComponent<Glowbug>().isSucked = true;
            }

        }

        //if collide with projectile shot
        ProjectileShot projectile = collision.GetComponent<ProjectileShot>();
        if (projectile != null)
        {
            print("shot : " + projectile.gameObject.name);

            // The shot is turned to face the boss: from a shot at (5, 0) to a boss at (0, 0) the
            // vector is (-5, 0), giving 180 degrees. Speed and timer are set again on every stay
            // frame it spends in the field.
            collision.transform.rotation = RotateGO(collision.transform.position, spectreBoss.transform.position);
            projectile.shotSpeed = suckProjectileSpeed;
            projectile.shotTimer = 10;
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if (!gameObject.activeSelf || !spectreBoss.gameObject.activeSelf)
            return;

        Player player = collision.GetComponent<Player>();
        if (player != null)
        {
            player.isSucked = false;
        }
    }

    /// <summary>
    /// Returns a rotation about Z whose angle, in degrees from Atan2, points from vec2 toward
    /// offset.
    /// </summary>
    Quaternion RotateGO(Vector2 vec2, Vector2 offset)
    {
        var z = Vector2ToDegree(new Vector2(offset.x - vec2.x, offset.y - vec2.y));
        return Quaternion.Euler(0, 0, z);
    }

    float Vector2ToRad(Vector2 vec2)
    {
        return Mathf.Atan2(vec2.y, vec2.x);
    }

    float Vector2ToDegree(Vector2 vec2)
    {
        return Vector2ToRad(vec2) * Mathf.Rad2Deg;
    }
}
