using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class NPCHelpless : Actor, ITeleportable
{

    protected bool wasTimeFrozen;

    public float colliderPlatformSpeed;

    [SerializeField]
    protected bool isStuck; //NPC is stuck because of high speed platform collider

    [SerializeField]
    public int moveX;//could be -1 (left), or 1 (right) or 0 (no horizontal input for Antibody override)

    [SerializeField]
    public int moveY;//could be -1 (down), or 1 (up) or 0 (no vertical input for Antibody override)

    public bool isLaunching;//multiple force fields triggering on a single helpless does not get changed

    public bool isInLaunch;//single force fields will get it back to false, while inLaunch has to be false before a field can trigger

    [Header("Facing Direction")]
    public Facings Facing;

    [Header("Wall Run Properties")]
    public bool isWallRunning;

    public bool isVerticalRun;

    public Antibody antibody;

    public float Gravity = 900f;

    public float MaxFall = -160f;

    public float RunReduce = 400f;

    public float RunDecelerate = 400f;

    public float MaxRun = 90;

    public float RunAccel = 1000;

    public float AirMult = .65f;

    public float WaterMult = .75f;

    public float stuckPushValue = 10;

    protected void Awake()
    {
        if (myCollider == null)
        {
            myCollider = GetComponent<Collider2D>();//grab our main collider here

            if (myCollider == null)
                Debug.Log("This Actor has no Collider2D component");
        }


        currCenterPoint = transform;

    }

    // Start is called before the first frame update
    protected void Start()
    {
        // Overwrites the Collider2D found in Awake with the BoxCollider2D, so a non-box collider
        // is used only until Start.
        myCollider = GetComponent<BoxCollider2D>();

    }

    // Update is called once per frame
    void Update()
    {
        base.Update();

        // Must run before OnGround() so wasOnGround holds the previous frame's value.
        wasOnGround = onGround;

        onGround = OnGround();

        inWater = InWater();

        // The int value of Facing becomes the x scale, mirroring the sprite.
        Vector3 currentScale = new Vector3((int)Facing, this.transform.localScale.y, this.transform.localScale.z);

        if (transform.localScale != currentScale)
        {
            transform.localScale = new Vector3((int)Facing, this.transform.localScale.y, this.transform.localScale.z);
        }


    }

    void LateUpdate()
    {


        // Zero speed keeps the last facing.
        if (Speed.x < 0)
        {
            Facing = Facings.Left;
        }
        else if (Speed.x > 0)
        {
            Facing = Facings.Right;
        }



        //Gravity not on ground
        if (!onGround)
        {


            // At Gravity 900 and 0.016 s, fall speed gains 14.4 per frame, capped at MaxFall.
            Speed.y = Calc.Approach(Speed.y, MaxFall, Gravity * Time.deltaTime);
        }

        //We add friction to our speed to simulate slowing down, this will be affected by ground or air currently
        float mult = (onGround ? 1f : AirMult);

        float mult2 = (inWater ? WaterMult : 1f);

        if (onGround)
        {
            //Approach moves the current speed toward the target value by at most the given step
            Speed.x = Calc.Approach(Speed.x, 0, RunReduce * mult * mult2 * Time.deltaTime);
        }
        else
        {
            // In air only AirMult applies; WaterMult slows only on ground, e.g. 400*0.75*0.016 =
            // 4.8 per frame in water.
            Speed.x = Calc.Approach(Speed.x, 0, RunReduce * mult * Time.deltaTime);
        }




        //Basically if horizontally colliding these if statements will let us set speed accordingly.
        bool horizontalCollision = MoveH(Speed.x * Time.deltaTime);



        if (horizontalCollision)
        {
            Speed.x = 0;


        }

        // Vertical movement runs after horizontal.
        bool verticalCollision = MoveV(Speed.y * Time.deltaTime);



        if (verticalCollision)
        {
            Speed.y = 0;
        }



    }

    //This is basically for launching the helpless
    public void Teleport(Vector2 newPos)
    {
        Vector2 oldPos = currCenterPoint.position;
        // Subtracting the center-to-root offset puts currCenterPoint, not the root, on newPos;
        // e.g. with the center 2 units above the root, newPos (10,5) puts the root at (10,3).
        transform.position =  newPos - new Vector2(currCenterPoint.position.x - transform.position.x, currCenterPoint.position.y - transform.position.y);
        isLaunching = true;
    }

    


}
