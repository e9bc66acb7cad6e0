/*
 * Simulates a 2D water surface over the area of this object's Collider2D as a row of spring-driven
 * height nodes. Start calls SpawnWater, which sizes the per-node arrays and the per-section meshes
 * and trigger objects from the collider's bounds. Splash writes a velocity into the node nearest
 * an x position. FixedUpdate integrates the springs and spreads height differences between
 * neighbours, and Update rebuilds each section's mesh from the current heights. Nodes are
 * processed in pairs, so SpawnWater keeps the node count even.
 */
using UnityEngine;

public class DynamicWater : MonoBehaviour
{
    [Header("Dynamic Water Variables")]
    [SerializeField]
    private float[] xPosArr;
    [SerializeField]
    private float[] yPosArr, velArr, accelArr;

    [Header("Line Renderer Variables")]
    [SerializeField]
    private LineRenderer lineRend;
    public Material lineRendMat;

    [Header("Mesh Variables")]
    [SerializeField]
    private GameObject[] meshGO;
    [SerializeField]
    private Mesh[] meshes;
    /// <summary>
    /// Prefab instantiated once per section; it needs a MeshFilter and a MeshRenderer, since
    /// SpawnWater fetches both from each copy.
    /// </summary>
    public GameObject waterMesh;

    [Header("Collider Variables")]
    [SerializeField]
    private GameObject[] colliders;

    [Header("Dynamic Water Properties")]
    [SerializeField]
    private const float SPRING_CONST = 0.02f,
        DAMPING_CONST = 0.04f,
        SPREAD_CONST = 0.05f,
        Z_OFFSET = 1;
    [SerializeField]
    private float baseHeight, left, bottom;
    [SerializeField]
    private int numberOfSections;
    /// <summary>
    /// Divisor applied to every incoming splash velocity; with 50, a splash of 10 becomes a node
    /// velocity of 0.2.
    /// </summary>
    [SerializeField]
    private float speedDampening = 50;

    void Awake()
    {
        // A non-positive section count falls back to 15; Awake runs before Start, so SpawnWater
        // never sees zero sections.
        if(numberOfSections <= 0)
            numberOfSections = 15;
    }

    void Start()
    {
        // Passes the collider's world bounds as left edge, width, top and bottom, so the object
        // needs a Collider2D.
        SpawnWater(
            GetComponent<Collider2D>().bounds.min.x,
            GetComponent<Collider2D>().bounds.size.x,
            GetComponent<Collider2D>().bounds.max.y,
            GetComponent<Collider2D>().bounds.min.y
            );
    }

    /// <summary>
    /// Sets up the node arrays, line renderer, section meshes and triggers from the given bounds;
    /// every other method reads the arrays it allocates.
    /// </summary>
    private void SpawnWater(float _left, float _width, float _top, float _bottom)
    {
        //first one (x given as _left), last one at max (left + width)
        int edgeCount = Mathf.RoundToInt(_width / (_width / numberOfSections));

        //Make sure that edgeCount will be odd number
        if((edgeCount + 1) % 2 != 0)
        {
            // edgeCount equals numberOfSections up to rounding; when it is even, one more section
            // makes it odd, so 14 sections become 15 edges and 16 nodes, because FixedUpdate steps
            // through nodes two at a time and needs an even node count.
            numberOfSections++;
            edgeCount = Mathf.RoundToInt(_width / (_width / numberOfSections));
        }

        int nodeCount = edgeCount + 1;

        if(lineRend == null)
        {            
            // Falls back to a LineRenderer on this object, adding one if none exists.
            lineRend = GetComponent<LineRenderer>();
            if(GetComponent<LineRenderer>() == null)
            {
                lineRend = gameObject.AddComponent<LineRenderer>();
            }
        }

        lineRend.material = lineRendMat;
        lineRend.material.renderQueue = 1000;
        // One line point per node; FixedUpdate moves these points afterwards.
        lineRend.positionCount = nodeCount;
        lineRend.startWidth = 0.1f;
        lineRend.endWidth = 0.1f;

        #region set springs 
        xPosArr = new float[nodeCount];
        yPosArr = new float[nodeCount];
        velArr = new float[nodeCount];
        accelArr = new float[nodeCount];

        meshGO = new GameObject[edgeCount];
        meshes = new Mesh[edgeCount];
        colliders = new GameObject[edgeCount];
        #endregion

        //Var's for reference to other functons
        baseHeight = _top;
        bottom = _bottom;
        left = _left;
        

        //Looping through and setting the batch of positions within the line renderer
        #region Set xPos & positions arrays
        for(int i = 0; i < nodeCount; i++)
        {
            yPosArr[i] = _top;
            // Nodes are evenly spaced from _left to _left + _width; with left 0, width 15 and 15
            // edges they sit at x = 0, 1, ..., 15, all starting at the top with no motion.
            xPosArr[i] = _left + _width * i / edgeCount;

            accelArr[i] = 0;

            //Initialize the velocity array, will help us calculate how the velocity
            //will behave over time as the splashing motion stacks up
            velArr[i] = 0;


            lineRend.SetPosition(i, new Vector3(xPosArr[i], yPosArr[i], Z_OFFSET));
        }
        #endregion

        #region mesh and collider

        for(int i = 0; i < edgeCount; i++)
        {
            meshes[i] = new Mesh();

            //x's for end for mesh, y's are on top of the water level

            Vector3[] Vertices = new Vector3[4];
            // Quad for section i: vertices 0 and 1 follow the surface at nodes i and i + 1, while
            // vertices 2 and 3 sit at the bottom; UpdateMeshes rewrites the same layout.
            Vertices[0] = new Vector3(xPosArr[i], yPosArr[i], Z_OFFSET);
            Vertices[1] = new Vector3(xPosArr[i+1], yPosArr[i+1], Z_OFFSET);
            Vertices[2] = new Vector3(xPosArr[i], bottom, Z_OFFSET);
            Vertices[3] = new Vector3(xPosArr[i+1], bottom, Z_OFFSET);

            Vector2[] UVs = new Vector2[4];
            UVs[0] = new Vector2(0, 1);
            UVs[1] = new Vector2(1, 1);
            UVs[2] = new Vector2(0, 0);
            UVs[3] = new Vector2(1, 0);

            // Two triangles, 0-1-3 and 3-2-0, cover the quad, and the UVs map the full texture
            // onto it.
            int[] triangles = new int[6] { 0, 1, 3, 3, 2, 0};

            meshes[i].vertices = Vertices;
            meshes[i].uv = UVs;
            meshes[i].triangles = triangles;

            // Copies start at the world origin with no rotation and keep that world placement when
            // parented, so the world-space vertex coordinates land in place; moving this object
            // afterwards shifts them with it.
            meshGO[i] = Instantiate(waterMesh, Vector3.zero, Quaternion.identity);
            meshGO[i].GetComponent<MeshFilter>().mesh = meshes[i];
            meshGO[i].transform.parent = transform;
            meshGO[i].GetComponent<MeshRenderer>().sortingLayerID = lineRend.sortingLayerID;
            // One sorting step below the line, so the line draws over the water body.
            meshGO[i].GetComponent<MeshRenderer>().sortingOrder = lineRend.sortingOrder - 1;

            //Set up col's
            colliders[i] = new GameObject();
            colliders[i].name = "Trigger";
            colliders[i].AddComponent<BoxCollider2D>();
            colliders[i].transform.parent = transform;

            // The trigger sits at the section's centre x, half a unit below the surface; with
            // localScale x equal to the section width and y of 1, a default 1-by-1 box spans the
            // section from the surface down one unit, before any scale of this object.
            colliders[i].transform.position = new Vector3(
                _left + _width * (i + 0.5f) / edgeCount,
                _top - .5f,
                0
                );            
            colliders[i].transform.localScale = new Vector3(_width / edgeCount, 1, 1);

            colliders[i].GetComponent<BoxCollider2D>().isTrigger = true;

            colliders[i].AddComponent<WaterDetector>();
        }
        #endregion
    }

    /// <summary>
    /// Rewrites only the vertex positions of each section from the current heights; triangles and
    /// UVs stay as SpawnWater set them. meshes.Length is nodeCount - 1, so i + 1 stays in range.
    /// </summary>
    private void UpdateMeshes()
    {
        for(int i = 0; i < meshes.Length; i++)
        {
            Vector3[] Vertices = new Vector3[4];
            Vertices[0] = new Vector3(xPosArr[i], yPosArr[i], Z_OFFSET);
            Vertices[1] = new Vector3(xPosArr[i + 1], yPosArr[i + 1], Z_OFFSET);
            Vertices[2] = new Vector3(xPosArr[i], bottom, Z_OFFSET);
            Vertices[3] = new Vector3(xPosArr[i + 1], bottom, Z_OFFSET);

            meshes[i].vertices = Vertices;
        }
    }

    public void Splash(float xPos, float vel)
    {
        vel = vel / speedDampening;
        // Splashes outside the first and last node x are ignored.
        if(xPos >= xPosArr[0] && xPos <= xPosArr[xPosArr.Length -1])
        {
            xPos -= xPosArr[0];

            // Maps the offset from the first node to the nearest node index; with 16 nodes from x
            // 0 to 15, xPos 7.4 gives round(15 * 7.4 / 15) = 7. The velocity is overwritten, not
            // added.
            int index = Mathf.RoundToInt(
                (xPosArr.Length - 1) *  (xPos / (xPosArr[xPosArr.Length -1] 
                - xPosArr[0])));
            velArr[index] = vel;
        }
    }

    void Update()
    {
        // Meshes follow the heights once per rendered frame, while the physics runs in
        // FixedUpdate.
        UpdateMeshes();
    }

    /// <summary>
    /// Each step first moves every even node by its spring and copies the result into the odd node
    /// to its right. It then spreads height differences between even nodes two apart, and finally
    /// adds those differences to the heights of both nodes of each neighbouring pair.
    /// </summary>
    void FixedUpdate()
    {
        int index = 0;
        for(int i = 0; i < xPosArr.Length / 2; i++)
        {
            index = i * 2;

            // Example: a node 1 above baseHeight with zero velocity gives 0.02, so its
            // acceleration is -0.02; its height first moves by the old velocity, then the velocity
            // becomes -0.02.
            float outerVelocity = SPRING_CONST *
                (yPosArr[index] - baseHeight) + velArr[index] * DAMPING_CONST;

            accelArr[index] = -outerVelocity;

            yPosArr[index] += velArr[index];

            velArr[index] += accelArr[index];



            lineRend.SetPosition(index, new Vector3(xPosArr[index], yPosArr[index], Z_OFFSET));

            // The node count is even, so index + 1 is at most the last index; the odd node takes
            // the even node's height, velocity and acceleration, so the surface moves in two-node
            // steps.
            if(index < xPosArr.Length)
            {
                accelArr[index + 1] = -outerVelocity;

                yPosArr[index + 1] = yPosArr[index];

                velArr[index + 1] = velArr[index];

                lineRend.SetPosition(index + 1, new Vector3(xPosArr[index + 1], yPosArr[index + 1], Z_OFFSET));
            }
        }

        #region Spreading

        // Fresh zero-filled arrays each step; only even indices are computed, and odd ones receive
        // copies.
        float[] leftDeltasArr = new float[xPosArr.Length];
        float[] rightDeltasArr = new float[xPosArr.Length];

        //Spread the height of neighboring springs to simulate
        //the transfer of energy from each spring
        for(int j = 0; j < 8; j++)
        {
            // Heights do not change inside the eight passes, so each pass computes the same deltas
            // and adds them to the neighbours' velocities twice, once here and once through the
            // odd-index copies; a 1-unit difference gives 0.05 per add, or 0.8 over all passes.
            for(int i = 0; i < xPosArr.Length / 2; i++)
            {
                //index has to increment by two, as there are
                //set to be half of x coordinates array's size
                index = i * 2;

                //not the first point
                if(index > 0)
                {
                    //gets spread value at the left side
                    leftDeltasArr[index] = SPREAD_CONST * (yPosArr[index] - yPosArr[index - 2]);

                    velArr[index - 2] += leftDeltasArr[index];
                }

                //not the last point?
                if(index + 1 < xPosArr.Length - 1)
                {
                    // The last even index is nodeCount - 2, where index + 1 equals nodeCount - 1,
                    // so the right side is skipped there and index + 2 stays in range.
                    rightDeltasArr[index] = SPREAD_CONST * (yPosArr[index] - yPosArr[index + 2]);

                    velArr[index + 2] += rightDeltasArr[index];
                }

                if(index + 1 < xPosArr.Length - 1)
                {
                    if(index > 0)
                    {
                        leftDeltasArr[index + 1] = leftDeltasArr[index];

                        velArr[index - 2] += leftDeltasArr[index + 1];
                    }

                    if(index + 1 < xPosArr.Length - 1)
                    {
                        rightDeltasArr[index + 1] = rightDeltasArr[index];

                        velArr[index + 2] += rightDeltasArr[index + 1];
                    }
                }
            }
        }

        //apply the values for each neighboring spring
        for(int i = 0; i < xPosArr.Length / 2; i++)
        {
            // Each delta is added to the neighbour two away and to the odd node between them, so
            // both nodes of the neighbouring pair shift; for example, leftDeltasArr[4] raises
            // nodes 2 and 3.
            index = i * 2;

            //not the first point
            if(index > 0)
            {
                //left side
                yPosArr[index - 2] += leftDeltasArr[index];
            }

            //not the last point
            if(index + 1 < xPosArr.Length - 1)
            {
                //right side
                yPosArr[index + 2] += rightDeltasArr[index];
            }

            //not the first point
            if(index > 0)
            {
                //left side
                yPosArr[index - 1] += leftDeltasArr[index];
            }

            //not the last point
            if(index + 1 < xPosArr.Length - 1)
            {
                //right side
                yPosArr[index + 1] += rightDeltasArr[index];
            }
        }

        #endregion
    }

}
