/*
 * Reshapes a mask mesh to follow a page corner as the page turns. AdaptMask places the top-left
 * (TOP_MASK) or bottom-left (BOTTOM_MASK) page corner under both page1BackRoot and page1FrontRoot
 * in world space. Once the front corner has moved at least one world unit past the back corner
 * vertically (down for top, up for bottom), it moves two or three mesh vertices onto the back
 * page's edge lines at the front corner's position, restoring them once when the gap closes. Each
 * moved vertex drags a partner vertex along in x and z but keeps the partner's default y. The
 * vertex array is uploaded only when something changed, and Start must run first to cache the mesh
 * and its default vertices.
 */
using UnityEngine;

public class DynamicGradientMask : MonoBehaviour
{
    /// <summary>
    /// Chooses which corner and which vertex set AdaptMask edits: 3, 5 and 7 for the top mask; 1, 4
    /// and 6 for the bottom mask.
    /// </summary>
    public MaskType type;
    public Transform page1BackRoot; //[backward/position(CHANGING)]
    public Transform page1FrontRoot; //[forward/position(CHANGING)]
    
    private Transform myTransform;
    private Mesh myMesh;
    /// <summary>
    /// Vertex positions as loaded in Start. Mesh.vertices returns a new array each call, so this
    /// array and currentPositions are separate copies.
    /// </summary>
    private Vector3[] defaultPositions;
    /// <summary>
    /// Working vertex array, edited in place and assigned back to the mesh by AdaptMask.
    /// </summary>
    private Vector3[] currentPositions;
    /// <summary>
    /// Page size in local units; half of it locates the page corner relative to each page root.
    /// </summary>
    private Vector3 pageSize;
    /// <summary>
    /// Set whenever a vertex is moved or reset, and cleared after the upload, so unchanged frames
    /// skip the assignment to myMesh.vertices.
    /// </summary>
    private bool updateMesh;
    /// <summary>
    /// True while the fold geometry is applied, so the vertices are restored exactly once after the
    /// corners come back within one unit.
    /// </summary>
    private bool resetMesh;

    public enum MaskType
    {
        TOP_MASK = 0,
        BOTTOM_MASK = 1
    }

    /// <summary>
    /// Not a Unity message method, so it runs only when called, and only after Start has cached the
    /// mesh and vertex arrays.
    /// </summary>
    public void AdaptMask()
    {
        if (type == MaskType.TOP_MASK)
        {
            AdaptTopMask();
        }
        else
        {

            AdaptBottomMask();
        }

        if (updateMesh)
        {
            myMesh.vertices = currentPositions;

            updateMesh = false;
        }
    }
    
    private void AdaptTopMask()
    {
        // Top-left page corner, (-w/2, h/2) in page space, placed in world space once by the back
        // root and once by the front root.
        Vector3 wsFirstCornerBack = page1BackRoot.TransformPoint(new Vector3(-pageSize.x, pageSize.y, 0f) * 0.5f);
        Vector3 wsFirstCornerFront = page1FrontRoot.TransformPoint(new Vector3(-pageSize.x, pageSize.y, 0f) * 0.5f);
        Vector2 secondPoint = new Vector2(wsFirstCornerFront.x, wsFirstCornerFront.y);
        Vector2 diff = new Vector2(secondPoint.x - wsFirstCornerBack.x, secondPoint.y - wsFirstCornerBack.y);

        // The fold is only built once the front corner sits at least one world unit below the back
        // corner; smaller gaps fall through to the reset branch.
        if (wsFirstCornerBack.y - secondPoint.y >= 1f)
        {
            resetMesh = true;

            Vector3 pFourth = new Vector3();
            Vector3 pThird = new Vector3();
            Vector3 pSecond = new Vector3();

            // Front corner is left of the back corner. pSecond slides from the back corner along
            // the back page's up axis to the front corner's height, pThird is the back corner
            // itself, and pFourth slides along the right axis to that same height. For example,
            // back (0,5), front (-2,3), up (0.6,0.8) and right (0.8,-0.6) give diff (-2,-2),
            // pSecond (-1.5,3) and pFourth (2.67,3).
            if (wsFirstCornerBack.x > secondPoint.x)
            {
                pSecond = wsFirstCornerBack;
                pSecond.y = secondPoint.y;
                pSecond.x += (page1BackRoot.up.x / page1BackRoot.up.y) * diff.y;
                pSecond.z = myTransform.position.z;

                // If sliding along up lands left of the front corner's x, pSecond instead slides
                // along up until it reaches the front corner's x, adjusting y.
                if (pSecond.x < secondPoint.x)
                {
                    pSecond = wsFirstCornerBack;
                    pSecond.x = secondPoint.x;
                    pSecond.y += (page1BackRoot.up.y / page1BackRoot.up.x) * diff.x;
                    pSecond.z = myTransform.position.z;
                }

                pThird = wsFirstCornerBack;
                pThird.z = myTransform.position.z;

                pFourth = wsFirstCornerBack;
                pFourth.y = secondPoint.y;
                pFourth.x += (page1BackRoot.right.x / page1BackRoot.right.y) * diff.y;
                pFourth.z = myTransform.position.z;

                // Vertices 7, 5 and 3 take the three points, and their partners 6, 4 and 1 follow
                // in x and z only.
                SetVertexWorldSpace(7, pSecond);
                SetVertexWorldSpace(5, pThird);
                SetVertexWorldSpace(3, pFourth);

                // Recorded only for the scene-view spheres drawn by OnDrawGizmos; mode 1 means all
                // three points are set.
                data = new GizmoData();
                data.mode = 1;
                data.p1 = pFourth;
                data.p2 = pThird;
                data.p3 = pSecond;
            }
            else
            {
                // Front corner is at or right of the back corner. Both points lie on the back
                // page's right axis, one at the front corner's x (pSecond) and one at its height
                // (pThird), and vertex 3 returns to its default.
                pSecond = wsFirstCornerBack;
                pSecond.x = secondPoint.x;
                pSecond.y += (page1BackRoot.right.y / page1BackRoot.right.x) * diff.x;
                pSecond.z = myTransform.position.z;

                pThird = wsFirstCornerBack;
                pThird.y = secondPoint.y;
                pThird.x += (page1BackRoot.right.x / page1BackRoot.right.y) * diff.y;
                pThird.z = myTransform.position.z;

                SetVertexWorldSpace(7, pSecond);
                SetVertexWorldSpace(5, pThird);
                ResetVertex(3);

                data = new GizmoData();
                data.mode = 2;
                data.p2 = pThird;
                data.p3 = pSecond;
            }
        }
        else if (resetMesh)
        {
            // Runs on the first call after the fold ends, restoring the three edited vertices and
            // their partners.
            ResetVertex(3);
            ResetVertex(5);
            ResetVertex(7);

            resetMesh = false;
        }
    }

    private void AdaptBottomMask()
    {
        // Bottom-left page corner, (-w/2, -h/2) in page space. The rest mirrors AdaptTopMask, with
        // the vertical test reversed and vertices 6, 4 and 1.
        Vector3 wsSecCornerBack = page1BackRoot.TransformPoint(new Vector3(-pageSize.x, -pageSize.y, 0f) * 0.5f);
        Vector3 wsSecCornerFront = page1FrontRoot.TransformPoint(new Vector3(-pageSize.x, -pageSize.y, 0f) * 0.5f);
        Vector2 secondPoint = new Vector2(wsSecCornerFront.x, wsSecCornerFront.y);
        Vector2 diff = new Vector2(secondPoint.x - wsSecCornerBack.x, secondPoint.y - wsSecCornerBack.y);

        // Here the front corner must rise at least one world unit above the back corner.
        if (secondPoint.y - wsSecCornerBack.y >= 1f)
        {
            resetMesh = true;

            Vector3 pFourth = new Vector3();
            Vector3 pThird = new Vector3();
            Vector3 pSecond = new Vector3();

            if (wsSecCornerBack.x > secondPoint.x)
            {
                pSecond = wsSecCornerBack;
                pSecond.y = secondPoint.y;
                pSecond.x += (page1BackRoot.up.x / page1BackRoot.up.y) * diff.y;
                pSecond.z = myTransform.position.z;

                if (pSecond.x < secondPoint.x)
                {
                    pSecond = wsSecCornerBack;
                    pSecond.x = secondPoint.x;
                    pSecond.y += (page1BackRoot.up.y / page1BackRoot.up.x) * diff.x;
                    pSecond.z = myTransform.position.z;
                }

                pThird = wsSecCornerBack;
                pThird.z = myTransform.position.z;

                pFourth = wsSecCornerBack;
                pFourth.y = secondPoint.y;
                pFourth.x += (page1BackRoot.right.x / page1BackRoot.right.y) * diff.y;
                pFourth.z = myTransform.position.z;

                // Vertices 6, 4 and 1 are the partners of the top mask's 7, 5 and 3, so their
                // partners keep their default y here.
                SetVertexWorldSpace(6, pSecond);
                SetVertexWorldSpace(4, pThird);
                SetVertexWorldSpace(1, pFourth);

                data = new GizmoData();
                data.mode = 1;
                data.p1 = pFourth;
                data.p2 = pThird;
                data.p3 = pSecond;
            }
            else
            {
                pSecond = wsSecCornerBack;
                pSecond.x = secondPoint.x;
                pSecond.y += (page1BackRoot.right.y / page1BackRoot.right.x) * diff.x;
                pSecond.z = myTransform.position.z;

                pThird = wsSecCornerBack;
                pThird.y = secondPoint.y;
                pThird.x += (page1BackRoot.right.x / page1BackRoot.right.y) * diff.y;
                pThird.z = myTransform.position.z;

                SetVertexWorldSpace(6, pSecond);
                SetVertexWorldSpace(4, pThird);
                // Only two points exist in this case, so vertex 1 and its partner go back to their
                // defaults.
                ResetVertex(1);

                data = new GizmoData();
                data.mode = 2;
                data.p2 = pThird;
                data.p3 = pSecond;
            }
        }
        else if (resetMesh)
        {
            ResetVertex(1);
            ResetVertex(4);
            ResetVertex(6);

            resetMesh = false;
        }
    }

    void Start()
    {
        pageSize = Page.LocalPageSize;
        myTransform = transform;
        // MeshFilter.mesh gives this object its own mesh instance, so vertex edits don't reach
        // other objects using the same mesh asset.
        myMesh = GetComponent<MeshFilter>().mesh;
        defaultPositions = myMesh.vertices;
        currentPositions = myMesh.vertices;
        updateMesh = false;
        resetMesh = false;
    }

    /// <summary>
    /// Converts the world point into mesh space and stores it at index. It then copies it to the
    /// partner vertex with the partner's default y, so each pair stays an edge parallel to the
    /// local y axis at the new x and z.
    /// </summary>
    void SetVertexWorldSpace(int index, Vector3 wsPosition)
    {
        int oppositeIndex = GetOppositeVertex(index);

        updateMesh = true;

        Vector3 newPosition = myTransform.InverseTransformPoint(wsPosition);

        currentPositions[index] = newPosition;
        newPosition.y = defaultPositions[oppositeIndex].y;
        currentPositions[oppositeIndex] = newPosition;
    }

    /// <summary>
    /// Restores both the vertex and its partner to the positions read in Start.
    /// </summary>
    void ResetVertex(int index)
    {
        int oppositeIndex = GetOppositeVertex(index);

        updateMesh = true;

        currentPositions[index] = defaultPositions[index];
        currentPositions[oppositeIndex] = defaultPositions[oppositeIndex];
    }

    /// <summary>
    /// Pairs are 0-2, 1-3, 4-5, 6-7 and 8-9; any other index returns -1.
    /// </summary>
    int GetOppositeVertex(int index)
    {
        int response = -1;

        switch (index)
        {
            case 0:
                response = 2;
                break;

            case 1:
                response = 3;
                break;

            case 2:
                response = 0;
                break;

            case 3:
                response = 1;
                break;

            case 4:
                response = 5;
                break;

            case 5:
                response = 4;
                break;

            case 6:
                response = 7;
                break;

            case 7:
                response = 6;
                break;

            case 8:
                response = 9;
                break;

            case 9:
                response = 8;
                break;
        }

        return response;
    }

    /// <summary>
    /// Last fold points kept for scene-view display; the default mode 0 draws nothing.
    /// </summary>
    GizmoData data;

    /// <summary>
    /// z is flattened to 0 before drawing. Mode 1 shows p1 red, p2 green and p3 blue; mode 2 shows
    /// only p2 and p3.
    /// </summary>
    void OnDrawGizmos()
    {
        data.p1.z = 0f;
        data.p2.z = 0f;
        data.p3.z = 0f;

        //!Debug: To see the triangle on scene view
        if (data.mode == 1)
        {
            Gizmos.color = Color.red;
            Gizmos.DrawSphere(data.p1, 0.05f);
            Gizmos.color = Color.green;
            Gizmos.DrawSphere(data.p2, 0.05f);
            Gizmos.color = Color.blue;
            Gizmos.DrawSphere(data.p3, 0.05f);
        }
        else if (data.mode == 2)
        {
            Gizmos.color = Color.green;
            Gizmos.DrawSphere(data.p2, 0.05f);
            Gizmos.color = Color.blue;
            Gizmos.DrawSphere(data.p3, 0.05f);
        }
    }

    private struct GizmoData
    {
        public int mode;
        public Vector3 p1;
        public Vector3 p2;
        public Vector3 p3;
    }
}
