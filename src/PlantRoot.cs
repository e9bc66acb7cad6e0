/*
 * Each frame it keeps a root active only while solid ground lies next to its collider on the
 * configured side. If the ground is gone, it deactivates the root and switches off spawning on the
 * parent's EnemySpawner. Because of this, the object must have a parent that carries that
 * component.
 */
using UnityEngine;

public class PlantRoot : MonoBehaviour
{
    enum Direction {Left, Right, Up, Down}

    [Header("Rooted Direction")]
    [SerializeField] private Direction direction; 
    [SerializeField] private Collider2D myCollider;
    [SerializeField] private LayerMask solid_layer;

    void Start(){}
    void Update()
    {
        // The check repeats every frame. Once no solid collider is found, spawning stops and this
        // Update no longer runs, because the object is inactive.
        if(!CheckColInDir(DirectionToVector(direction), solid_layer))
        {
            this.gameObject.SetActive(false);
            transform.parent.GetComponent<EnemySpawner>().isSpawning = false;
        }
    }

    Vector2 DirectionToVector(Direction dir)
    {
        switch (dir)
        {
            case Direction.Left:
                return Vector2.left;
            case Direction.Right:
                return Vector2.right;
            case Direction.Up:
                return Vector2.up;
            case Direction.Down:
                return Vector2.down;
            default:
                // This case is reached only by a value outside the four named directions. The zero
                // vector it returns makes CheckColInDir test the collider's own area.
                return Vector2.zero;
        }
    }

    /// <summary>
    /// Builds an overlap box 0.5 units deep just beyond the collider's edge in the given direction,
    /// inset 0.1 on the other axis. Horizontal components are checked before vertical ones, so a
    /// diagonal direction uses its x side. With center (0,0) and extents (1,1), right gives corners
    /// (1,0.9) and (1.5,-0.9).
    /// </summary>
    public bool CheckColInDir(Vector2 dir, LayerMask layer)
    {
        Vector2 pointA = Vector2.zero;
        Vector2 pointB = Vector2.zero;

        if(dir.x > 0)
        {
            pointA = new Vector2(myCollider.bounds.center.x + myCollider.bounds.extents.x, myCollider.bounds.center.y + myCollider.bounds.extents.y - 0.1f);
            pointB = new Vector2(myCollider.bounds.center.x + myCollider.bounds.extents.x + 0.5f, myCollider.bounds.center.y - myCollider.bounds.extents.y + 0.1f);
        }
        else if(dir.x <  0)
        {
            pointA = new Vector2(myCollider.bounds.center.x - myCollider.bounds.extents.x - 0.5f, myCollider.bounds.center.y + myCollider.bounds.extents.y - 0.1f);
            pointB = new Vector2(myCollider.bounds.center.x - myCollider.bounds.extents.x, myCollider.bounds.center.y - myCollider.bounds.extents.y + 0.1f);
        }
        else if(dir.y > 0)
        {
            pointA = new Vector2(myCollider.bounds.center.x - myCollider.bounds.extents.x + 0.1f, myCollider.bounds.center.y + myCollider.bounds.extents.y + 0.5f);
            pointB = new Vector2(myCollider.bounds.center.x + myCollider.bounds.extents.x - 0.1f, myCollider.bounds.center.y + myCollider.bounds.extents.y);
        }
        else if(dir.y < 0)
        {
            pointA = new Vector2(myCollider.bounds.center.x - myCollider.bounds.extents.x + 0.1f, myCollider.bounds.center.y - myCollider.bounds.extents.y);
            pointB = new Vector2(myCollider.bounds.center.x + myCollider.bounds.extents.x - 0.1f, myCollider.bounds.center.y - myCollider.bounds.extents.y - 0.5f);
        }
        else if(dir.x == 0 && dir.y == 0)
        {
            // A zero direction tests the collider's own bounds, shrunk by 0.1 on every side.
            pointA = new Vector2(myCollider.bounds.center.x - myCollider.bounds.extents.x + 0.1f, myCollider.bounds.center.y + myCollider.bounds.extents.y - 0.1f);
            pointB = new Vector2(myCollider.bounds.center.x + myCollider.bounds.extents.x - 0.1f, myCollider.bounds.center.y - myCollider.bounds.extents.y + 0.1f);
        }

        // OverlapArea returns the first matching Collider2D. Its conversion to bool is true only
        // when a collider was found on the given layers.
        return Physics2D.OverlapArea(pointA,pointB,layer);
    }
}
