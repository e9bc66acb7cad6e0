/*
 * Freezes and resumes whichever of an Animator, Tilemap animation and ParticleSystem it holds,
 * following GameManager's isTimeFrozen flag each frame. Awake fills any reference left empty in
 * the inspector from the same GameObject, and each one stays null if absent, so every step checks
 * for null.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

public class ShiftController : MonoBehaviour
{
    [SerializeField]
    private Animator animator;

    [SerializeField]
    private Tilemap tilemap;

    [SerializeField]
    private ParticleSystem particles;

    private void Awake()
    {
        if (animator == null && GetComponent<Animator>() != null)
        {
            animator = GetComponent<Animator>();
        }

        if (tilemap == null && GetComponent<Tilemap>() != null)
        {
            tilemap = GetComponent<Tilemap>();
        }

        if (particles == null && GetComponent<ParticleSystem>() != null)
        {
            particles = GetComponent<ParticleSystem>();
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        if (GameManager.instance.isTimeFrozen)
        {
            // The speed and frame-rate checks avoid rewriting an unchanged value each frame;
            // resuming sets both back to 1, not to any value they had before freezing.
            if (animator != null && animator.speed != 0)
            {
                animator.speed = 0;
            }

            if (tilemap != null && tilemap.animationFrameRate != 0)
            {
                tilemap.animationFrameRate = 0;
            }

            if (particles != null)
            {
                particles.Pause();
            }
        }
        else
        {
            if (animator != null && animator.speed != 1)
            {
                animator.speed = 1;
            }

            if (tilemap != null && tilemap.animationFrameRate != 1)
            {
                tilemap.animationFrameRate = 1;
            }

            if (particles != null)
            {
                particles.Play();
            }
        }
    }
}
