/*
 * Builds a hollow box of quads: four border strips framing the screen rectangle at z = 0, a back
 * wall at backWallDistance, and side walls, floor and ceiling that join the frame's inner edge to
 * the back wall. In LKG mode, Start waits for display calibration and sizes the box from the
 * hologram camera's size and screen aspect; CreateBox can also be called directly. Each wall is a
 * quad primitive whose mesh is replaced by a grid from CreateSubdividedQuad. Afterwards Update
 * re-fits the back edges of the four inner walls to the back wall's current position each frame,
 * and ChangeBackWallZ moves the back wall and re-fits at once.
 */
using UnityEngine;
using MireVio;

public class DynamicBox : MonoBehaviour
{
    /// <summary>
    /// Grid cells per wall along each edge; must be at least 1 since CreateSubdividedQuad divides
    /// by them, and UpdateBoxMesh's fixed vertex indices only fit the 3×3 vertex grid given by the
    /// default 2×2.
    /// </summary>
    [SerializeField] int meshSubdivisionsX = 2;
    [SerializeField] int meshSubdivisionsY = 2;

    // Internals
    public HologramCamera hologramCamera;
    /// <summary>
    /// Width of the frame strips; the back wall and the four inner walls are inset by this amount
    /// on each side.
    /// </summary>
    public float borderThickness;
    /// <summary>
    /// Depth of the box: local z of the back wall mesh and of the far edges of the inner walls.
    /// </summary>
    public float backWallDistance;
    public bool isLkg; // whether the app is running in LKG mode or not
    public MV_Environment environment;
    [SerializeField] Material boxBGMaterial = null;
    public GameObject backWall;
    [SerializeField] GameObject leftWall;
    [SerializeField] GameObject rightWall;
    [SerializeField] GameObject floor;
    [SerializeField] GameObject ceiling;

    private async void Start()
    {
        // Calibration must be loaded before the camera's size and aspect are read; outside LKG
        // mode no box is built here.
        await LKGDisplaySystem.WaitForCalibrations();
        if(isLkg)
        {
            CreateBox(hologramCamera.CameraProperties.Size, hologramCamera.Calibration.ScreenAspect);
        }
    }

    public void CreateBox(float cameraSize, float screenAspect)
    {
        // The local leftWall and rightWall below shadow the fields, so unqualified they mean the
        // border strips, while this.leftWall and this.rightWall are the inner side walls that
        // UpdateBoxMesh re-fits.
        Transform parentTransform = this.transform;
        GameObject leftWall = CreateWall("LeftBorder", boxBGMaterial, parentTransform);
        GameObject rightWall = CreateWall("RightBorder", boxBGMaterial, parentTransform);
        GameObject topWall = CreateWall("TopBorder", boxBGMaterial, parentTransform);
        GameObject bottomWall = CreateWall("BottomBorder", boxBGMaterial, parentTransform);
        backWall = CreateWall("BackWall", boxBGMaterial, parentTransform);
        this.leftWall = CreateWall("LeftWall", boxBGMaterial, parentTransform);
        this.rightWall = CreateWall("RightWall", boxBGMaterial, parentTransform);
        floor = CreateWall("Floor", boxBGMaterial, parentTransform);
        ceiling = CreateWall("Ceiling", boxBGMaterial, parentTransform);

        // The rectangle spans ±screenWidth by ±screenHeight. Example: cameraSize 1, aspect 1.5,
        // borderThickness 0.1 give x from -1.5 to 1.5 and y from -1 to 1; the left strip then
        // covers x -1.5 to -1.4 and y -0.9 to 0.9.
        float screenWidth = cameraSize * screenAspect;
        float screenHeight = cameraSize;

        // Create wall meshes using CreateSubdividedQuad
        Mesh leftMesh = CreateSubdividedQuad(
            new Vector3(-screenWidth, -screenHeight +borderThickness, 0),
            new Vector3(-screenWidth + borderThickness, -screenHeight +borderThickness, 0),
            new Vector3(-screenWidth, screenHeight-borderThickness, 0),
            new Vector3(-screenWidth + borderThickness, screenHeight*1.0f-borderThickness, 0),
            meshSubdivisionsX, meshSubdivisionsY);
        leftWall.GetComponent<MeshFilter>().mesh = leftMesh;

        Mesh rightMesh = CreateSubdividedQuad(
            new Vector3(screenWidth - borderThickness, -screenHeight+borderThickness, 0),
            new Vector3(screenWidth, -screenHeight+borderThickness, 0),
            new Vector3(+screenWidth - borderThickness, +screenHeight-borderThickness, 0),
            new Vector3(+screenWidth, +screenHeight-borderThickness, 0),
            meshSubdivisionsX, meshSubdivisionsY);
        rightWall.GetComponent<MeshFilter>().mesh = rightMesh;

        // Top and bottom strips run the full width, which is why the side strips stop
        // borderThickness short of each end.
        Mesh topMesh = CreateSubdividedQuad(
            new Vector3(-screenWidth, screenHeight-borderThickness, 0),
            new Vector3(screenWidth, screenHeight-borderThickness, 0),
            new Vector3(-screenWidth, screenHeight, 0),
            new Vector3(screenWidth, screenHeight, 0),
            meshSubdivisionsX, meshSubdivisionsY);
        topWall.GetComponent<MeshFilter>().mesh = topMesh;

        Mesh bottomMesh = CreateSubdividedQuad(
            new Vector3(-screenWidth, -screenHeight, 0),
            new Vector3(screenWidth, -screenHeight, 0),
            new Vector3(-screenWidth, -screenHeight +borderThickness, 0),
            new Vector3(screenWidth, -screenHeight+borderThickness, 0),
            meshSubdivisionsX, meshSubdivisionsY);
        bottomWall.GetComponent<MeshFilter>().mesh = bottomMesh;

        // Inset by the border on all sides at z = backWallDistance, so its outline matches the
        // frame's inner edge.
        Mesh backMesh = CreateSubdividedQuad(new Vector3(-screenWidth + borderThickness, -screenHeight+borderThickness, backWallDistance),
            new Vector3(+screenWidth - borderThickness, -screenHeight+borderThickness, backWallDistance),
            new Vector3(-screenWidth + borderThickness, +screenHeight-borderThickness, backWallDistance),
            new Vector3(+screenWidth - borderThickness, +screenHeight-borderThickness, backWallDistance),
            meshSubdivisionsX, meshSubdivisionsY);
        backWall.GetComponent<MeshFilter>().mesh = backMesh;

        // Here bottomRight and topRight are the back corners, so the last grid column (vertices 2,
        // 5, 8 of a 3×3 grid) is the back edge that UpdateBoxMesh moves.
        Mesh leftWallMesh = CreateSubdividedQuad(
            new Vector3(-screenWidth + borderThickness, -screenHeight+borderThickness, 0),
            new Vector3(-screenWidth + borderThickness, -screenHeight+borderThickness, backWallDistance),
            new Vector3(-screenWidth + borderThickness, +screenHeight-borderThickness, 0),
            new Vector3(-screenWidth + borderThickness, +screenHeight-borderThickness, backWallDistance),
            meshSubdivisionsX, meshSubdivisionsY);
        this.leftWall.GetComponent<MeshFilter>().mesh = leftWallMesh;

        // Corner order mirrors the left wall: the back edge is the first column here (vertices 0,
        // 3, 6).
        Mesh rightWallMesh = CreateSubdividedQuad(
            new Vector3(screenWidth - borderThickness, -screenHeight+borderThickness, backWallDistance),
            new Vector3(screenWidth - borderThickness, -screenHeight+borderThickness, 0),
            new Vector3(screenWidth - borderThickness, +screenHeight-borderThickness, backWallDistance),
            new Vector3(screenWidth - borderThickness, +screenHeight-borderThickness, 0),
            meshSubdivisionsX, meshSubdivisionsY);
        this.rightWall.GetComponent<MeshFilter>().mesh = rightWallMesh;

        // The floor's top row (6, 7, 8) lies at the back; the ceiling's corners are ordered the
        // other way, putting its bottom row (0, 1, 2) at the back.
        Mesh floorMesh = CreateSubdividedQuad(
            new Vector3(-screenWidth + borderThickness, -screenHeight+borderThickness, 0),
            new Vector3(screenWidth - borderThickness, -screenHeight+borderThickness, 0),
            new Vector3(-screenWidth + borderThickness, -screenHeight+borderThickness, backWallDistance),
            new Vector3(screenWidth - borderThickness, -screenHeight+borderThickness, backWallDistance),
            meshSubdivisionsX, meshSubdivisionsY);
        this.floor.GetComponent<MeshFilter>().mesh = floorMesh;

        Mesh ceilingMesh = CreateSubdividedQuad(
            new Vector3(-screenWidth + borderThickness, screenHeight-borderThickness, backWallDistance),
            new Vector3(screenWidth - borderThickness, screenHeight-borderThickness, backWallDistance),
            new Vector3(-screenWidth + borderThickness, screenHeight-borderThickness, 0),
            new Vector3(screenWidth - borderThickness, screenHeight-borderThickness, 0),
            meshSubdivisionsX, meshSubdivisionsY);
        this.ceiling.GetComponent<MeshFilter>().mesh = ceilingMesh;

    }

    /// <summary>
    /// Makes a quad primitive under the box with default local pose (worldPositionStays false);
    /// CreateBox replaces its built-in mesh. Two-sided shadows let the single-sided quad cast from
    /// either face, and the Ignore Raycast layer keeps default-mask raycasts from hitting it.
    /// </summary>
    private GameObject CreateWall(string name, Material material, Transform parent)
    {
        GameObject wallObj = GameObject.CreatePrimitive(PrimitiveType.Quad);
        wallObj.name = name;
        wallObj.transform.SetParent(parent, false);
        wallObj.GetComponent<MeshRenderer>().material = material;
        wallObj.GetComponent<MeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.TwoSided;
        wallObj.layer = LayerMask.NameToLayer("Ignore Raycast");
        return wallObj;
    }

    /// <summary>
    /// Builds a grid by bilinear interpolation of four corners: each row lerps along the left and
    /// right edges, then across between them; UVs are the same fractions, running 0 to 1 over the
    /// quad.
    /// </summary>
    private Mesh CreateSubdividedQuad(Vector3 bottomLeft, Vector3 bottomRight, Vector3 topLeft, Vector3 topRight, int subdivisionsX, int subdivisionsY)
    {
        Mesh wallMesh = new Mesh();

        int vertexCountX = subdivisionsX + 1;
        int vertexCountY = subdivisionsY + 1;
        Vector3[] vertices = new Vector3[vertexCountX * vertexCountY];
        Vector2[] uv = new Vector2[vertices.Length];
        // Six indices (two triangles) per cell; with 2×2 subdivisions that is 9 vertices, 8
        // triangles and 24 indices.
        int[] triangles = new int[subdivisionsX * subdivisionsY * 6];

        // Interpolate vertices on the quad surface
        for (int y = 0; y < vertexCountY; y++)
        {
            float vy = (float)y / subdivisionsY;
            Vector3 leftInterp = Vector3.Lerp(bottomLeft, topLeft, vy);
            Vector3 rightInterp = Vector3.Lerp(bottomRight, topRight, vy);

            for (int x = 0; x < vertexCountX; x++)
            {
                float vx = (float)x / subdivisionsX;
                // Row-major layout, index = y * vertexCountX + x, so row 0 is the
                // bottomLeft–bottomRight edge and the last row the topLeft–topRight edge.
                vertices[(y * vertexCountX) + x] = Vector3.Lerp(leftInterp, rightInterp, vx);
                uv[(y * vertexCountX) + x] = new Vector2(vx, vy);
            }
        }

        // Create triangles from the interpolated vertices
        int triangleIndex = 0;
        for (int y = 0; y < subdivisionsY; y++)
        {
            for (int x = 0; x < subdivisionsX; x++)
            {
                // Each cell uses its lower-left vertex, the one to its right and the two above;
                // both triangles share one winding, so the corner order passed in decides which
                // side is the front.
                int vertexIndex = (y * vertexCountX) + x;
                int nextVertexIndex = vertexIndex + 1;
                int topVertexIndex = vertexIndex + vertexCountX;
                int topNextVertexIndex = topVertexIndex + 1;

                triangles[triangleIndex++] = vertexIndex;
                triangles[triangleIndex++] = topVertexIndex;
                triangles[triangleIndex++] = nextVertexIndex;

                triangles[triangleIndex++] = nextVertexIndex;
                triangles[triangleIndex++] = topVertexIndex;
                triangles[triangleIndex++] = topNextVertexIndex;
            }
        }

        wallMesh.vertices = vertices;
        wallMesh.uv = uv;
        wallMesh.triangles = triangles;
        // Normals and bounds are derived from the final positions; stale bounds would misplace
        // culling.
        wallMesh.RecalculateNormals();
        wallMesh.RecalculateBounds();
        return wallMesh;
    }

    void Update()
    {
        // Re-fits every frame, so a back wall moved by any means is followed on the next frame.
        if (leftWall != null || rightWall != null || backWall != null || floor != null || ceiling != null)
        {
            UpdateBoxMesh();
        }
    }

    public void ChangeBackWallZ(float value)
    {
        // Only the transform moves; the mesh already sits at backWallDistance inside the object,
        // so the plane ends at value + backWallDistance in the box's space, e.g. 0.5 + 2 = 2.5.
        backWall.transform.localPosition = new Vector3(0, 0, value);

        UpdateBoxMesh();
    }

    /// <summary>
    /// Moves the back edge of each inner wall onto the matching back wall vertices, going through
    /// world space because each mesh is in its own object's local space and the back wall transform
    /// may have moved. Front edges and middle vertices keep their CreateBox positions.
    /// </summary>
    public void UpdateBoxMesh()
    {
        Mesh leftMesh = leftWall.GetComponent<MeshFilter>().mesh;
        Mesh rightMesh = rightWall.GetComponent<MeshFilter>().mesh;
        Mesh bottomMesh = floor.GetComponent<MeshFilter>().mesh;
        Mesh topMesh = ceiling.GetComponent<MeshFilter>().mesh;

        Vector3[] worldVerts = ConvertLocalToWorldVerts(backWall);

        Vector3[] newWorldVerts = ConvertLocalToWorldVerts(leftWall);
        // Left wall's back column takes the back wall's left column, top (6) down to bottom (0).
        newWorldVerts[8] = worldVerts[6];
        newWorldVerts[5] = worldVerts[3];
        newWorldVerts[2] = worldVerts[0];
        leftMesh.vertices = ConvertWorldToLocalVerts(leftWall, newWorldVerts);
        leftMesh.RecalculateBounds();
        leftMesh.RecalculateNormals();

        newWorldVerts = ConvertLocalToWorldVerts(rightWall);
        // Right wall's back column (6, 3, 0) takes the back wall's right column (8, 5, 2).
        newWorldVerts[6] = worldVerts[8];
        newWorldVerts[3] = worldVerts[5];
        newWorldVerts[0] = worldVerts[2];
        rightMesh.vertices = ConvertWorldToLocalVerts(rightWall, newWorldVerts);
        rightMesh.RecalculateBounds();
        rightMesh.RecalculateNormals();

        newWorldVerts = ConvertLocalToWorldVerts(floor);
        // Floor's back row takes the back wall's bottom row; the ceiling's back row below takes
        // its top row.
        newWorldVerts[6] = worldVerts[0];
        newWorldVerts[7] = worldVerts[1];
        newWorldVerts[8] = worldVerts[2];
        bottomMesh.vertices = ConvertWorldToLocalVerts(floor, newWorldVerts);
        bottomMesh.RecalculateBounds();
        bottomMesh.RecalculateNormals();
        newWorldVerts = ConvertLocalToWorldVerts(ceiling);
        newWorldVerts[0] = worldVerts[6];
        newWorldVerts[1] = worldVerts[7];
        newWorldVerts[2] = worldVerts[8];
        topMesh.vertices = ConvertWorldToLocalVerts(ceiling, newWorldVerts);
        topMesh.RecalculateBounds();
        topMesh.RecalculateNormals();

    }

    /// <summary>
    /// Returns world-space copies of the mesh vertices in mesh order; ConvertWorldToLocalVerts
    /// reverses this for a given transform.
    /// </summary>
    public Vector3[] ConvertLocalToWorldVerts(GameObject obj)
    {
        Vector3[] newLocalVerts = obj.GetComponent<MeshFilter>().mesh.vertices;
        Vector3[] newVerts = new Vector3[newLocalVerts.Length];
        for (int i = 0; i < newLocalVerts.Length; i++)
        {
            newVerts[i] = obj.transform.TransformPoint(newLocalVerts[i]);
        }

        return newVerts;
    }

    public Vector3[] ConvertWorldToLocalVerts(GameObject obj, Vector3[] worldVerts)
    {
        Vector3[] newLocalVerts = new Vector3[worldVerts.Length];
        for (int i = 0; i < worldVerts.Length; i++)
        {
            newLocalVerts[i] = obj.transform.InverseTransformPoint(worldVerts[i]);
        }

        return newLocalVerts;
    }
}
