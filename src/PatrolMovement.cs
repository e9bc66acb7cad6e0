/*
 * Moves the object back and forth along x between the x bounds of posA and posB at speed units per
 * second. The move pauses while time is frozen. It also offers step movement: a fractional amount
 * is added to a remainder, rounded to whole units, and applied one unit at a time. That movement
 * stops early and reports true once the object is at or beyond either bound on that axis.
 */
using UnityEngine;
public class PatrolMovement : MonoBehaviour
{

    [SerializeField] private Vector2 posA;
    [SerializeField] private Vector2 posB;

    private float t;
    [SerializeField] private float speed;
    [SerializeField] private float dir;


    [SerializeField] private Vector2 transformPos;
    [SerializeField] private Vector2 movementCounter; 


    

    void Start()
    {}

    // Update is called once per frame
    void Update()
    {
        // The direction flips only when the object reaches a bound, so between bounds it keeps its
        // current heading. The direction is still updated while time is frozen.
        if(transform.localPosition.x <= Mathf.Min(posA.x, posB.x))
            dir = 1f;

        else if(transform.localPosition.x >= Mathf.Max(posA.x, posB.x))
            dir = -1f;



        transformPos = (Vector2) transform.localPosition;
        // Multiplying by deltaTime makes speed a rate in units per second, independent of frame
        // rate.
        Vector3 temp =  Vector3.right * dir * speed * Time.deltaTime;

        if(!GameManager.instance.isTimeFrozen)
            transform.Translate(temp);
    }

    

    public bool MoveHPlatform(float moveH)
    {

        // The fraction left after rounding carries over to the next call. For example, 0.3 then
        // 0.3 gives 0.6, which moves 1 unit and leaves -0.4.
        movementCounter.x += moveH;
        int moveXInt = (int)Mathf.Round(movementCounter.x);

        if(moveXInt != 0)
        {
            movementCounter.x -= moveXInt;
            return MoveHExactPlatform(moveXInt);
        }
        return false;
    }
    public bool MoveVPlatform(float moveV)
    {
        movementCounter.y += moveV;
        int moveYInt = (int)Mathf.Round(movementCounter.y);

        if(moveYInt != 0)
        {
            movementCounter.y -= moveYInt;
            return MoveVExactPlatform(moveYInt);
        }       
        return false;
    }

    public bool MoveHExactPlatform(int moveH)
    {
        int sign = (int) Mathf.Sign(moveH);

        while (moveH != 0)
        {
            // The bound check runs before each step, so an object already at a bound moves nothing
            // and returns true. It tests localPosition, while each step changes the world position
            // by one unit.
            if(transform.localPosition.x <= Mathf.Min(posA.x, posB.x) || transform.localPosition.x >= Mathf.Max(posA.x, posB.x))
            {
                // Clearing the remainder at a bound stops leftover fractions from adding up into
                // further moves.
                movementCounter.x = 0;
                return true;
            }

            moveH -= sign;
            transform.position = new Vector2(transform.position.x + sign, transform.position.y);

        }

        // Reaching this line means the full requested distance was stepped without touching a
        // bound.
        return false;

    }
    public bool MoveVExactPlatform(int moveV)
    {
        int sign = (int) Mathf.Sign(moveV);

        while (moveV != 0)
        {
            if(transform.localPosition.y <= Mathf.Min(posA.y, posB.y) || transform.localPosition.y >= Mathf.Max(posA.y, posB.y))
            {
                movementCounter.y = 0;
                return true;
            }

            moveV -= sign;
            transform.position = new Vector2(transform.position.x, transform.position.y + sign);

        }

        return false;
    }
}
