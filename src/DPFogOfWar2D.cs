/*
 * Builds a 2D field-of-view mesh each frame by casting rays in a fan from the object's position
 * against the obstacle layers, then joining the end points into a triangle fan around the centre.
 * LateUpdate eases the drawn radius toward the requested one and calls DrawFieldOfView.
 * DrawFieldOfView samples evenly spaced ViewCast rays, refines the angle with FindEdge where
 * neighbouring rays disagree, and fills preallocated vertex, triangle and colour arrays. Start
 * must run first, since it caches the transform and creates the mesh that later frames rewrite.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode(), RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
public class DPFogOfWar2D : MonoBehaviour
{
    #region VarsMeshViewer
    //Variables
    private float _viewRadius = 32f;
    /// <summary>
    /// viewRadius is the requested radius; _viewRadius, the radius used for casting and colouring,
    /// follows it over time instead of jumping to it.
    /// </summary>
    public float viewRadius = 32f;
    [Range(0, 360)]
    public float viewAngle = 360f;
    [SerializeField] float meshResolution = 0.5f;
    [SerializeField] private int edgeResolveIterations = 4;
    [SerializeField] private float edgeDstThreshold = 0.4f;
    [SerializeField] private float radiusUpdateSpeed = 1f;

    [Range(0, 8)]
    [SerializeField] private float colorIntensity = 1f;

    //List
    List<Transform> visibleTargets = new List<Transform>();
    List<Vector3> viewPoints = new List<Vector3>();

    //References
    private MeshFilter viewMeshFilter;
    private MeshRenderer meshRenderer;
    private Mesh viewMesh;

    [SerializeField]
    private Material material;

    private Transform _transf;

    Vector3[] vertices = new Vector3[3000];
    int[] triangles = new int[9000];
    Color[] colors = new Color[3000];

    [SerializeField] private LayerMask obstacleMask;
    [SerializeField] private float maskCutawayDst;
    [SerializeField] private bool FadeColor;
    #endregion

    #region EventHandling
    public event Action<float> OnFOVRadiusChange;

    public void ChangeRadius(float x)
    {
        // Negative radii are clamped to zero before listeners are told, so subscribers receive the
        // clamped value. In play mode the drawn radius then eases toward it.
        viewRadius = Mathf.Max(x, 0f);
        OnFOVRadiusChange?.Invoke(viewRadius);
    }
    #endregion VarsMeshViewer

    #region MeshViewer
    void Start()
    {
        _transf = GetComponent<Transform>();
        meshRenderer = GetComponent<MeshRenderer>();
        viewMeshFilter = GetComponent<MeshFilter>();
        meshRenderer.sharedMaterial = material;
        viewMesh = new Mesh();
        viewMesh.name = "View Mesh";
        viewMeshFilter.mesh = viewMesh;
        _viewRadius = viewRadius;
    }

    //Update method
    void LateUpdate()
    {
        if (Application.isEditor)
        {
            _viewRadius = viewRadius;
        }
        else
        {
            // Outside the editor the radius moves at radiusUpdateSpeed units per second: at speed
            // 1, a change from 32 to 30 takes two seconds.
            _viewRadius = Mathf.MoveTowards(_viewRadius, viewRadius, radiusUpdateSpeed * Time.deltaTime);
        }

        DrawFieldOfView();

       

    }

    //Find all visible targets in the view mask
    List<Transform> FindVisibleTargets(LayerMask targetMask)
    {
        // The same list is cleared and returned on every call, so a caller holding an earlier
        // result sees it replaced by the next call.
        visibleTargets.Clear();
        Collider2D[] targetsInViewRadius = Physics2D.OverlapCircleAll(transform.position, _viewRadius, targetMask);

        for (int i = 0; i < targetsInViewRadius.Length; i++)
        {
            Transform target = targetsInViewRadius[i].transform;
            Vector3 dirToTarget = (target.position - transform.position).normalized;

            // A target counts only if its direction lies within half of viewAngle of the forward
            // axis and no obstacle ray reaches it first.
            if (Vector3.Angle(this.transform.forward, dirToTarget) < viewAngle / 2)
            {
                float dstToTarget = Vector3.Distance(transform.position, target.position);

                if (!Physics2D.Raycast(transform.position, dirToTarget, dstToTarget, obstacleMask))
                {
                    visibleTargets.Add(target);
                }
            }
        }

        return visibleTargets;
    }

    //Draw the Field Of View
    void DrawFieldOfView()
    {
        // With the defaults, 360 degrees at 0.5 rays per degree gives 180 steps of 2 degrees. The
        // loop below casts 181 rays because it includes both ends of the arc.
        int _raysCount = Mathf.RoundToInt(viewAngle * meshResolution);
        float _stepAngle = (viewAngle / (float)_raysCount);

        viewPoints.Clear();

        ViewCastInfo _oldViewCast = new ViewCastInfo();

        //Raycast and store the values

        for (int i = 0; i <= _raysCount; i++)
        {
            float angle = _transf.eulerAngles.z - viewAngle / 2 + _stepAngle * i;

            ViewCastInfo newViewCast = ViewCast(angle);

            if (i > 0)
            {

                bool edgeDstThresholdExceeded = Mathf.Abs(_oldViewCast.dst - newViewCast.dst) > edgeDstThreshold;

                // An edge is searched for when one ray hits and its neighbour misses, or when both
                // hit but at distances more than edgeDstThreshold apart.
                if (_oldViewCast.hit != newViewCast.hit || (_oldViewCast.hit && newViewCast.hit) && edgeDstThresholdExceeded)
                {

                    EdgeInfo edge = FindEdge(_oldViewCast, newViewCast);

                    // FindEdge leaves a point at the zero vector when its side never moved, so
                    // zero means there is no refined point to add.
                    if (edge.pointA != Vector3.zero) 
                    {
                        viewPoints.Add(edge.pointA);
                    }

                    if (edge.pointB != Vector3.zero) 
                    {
                        viewPoints.Add(edge.pointB);
                    }

                }

            }

            viewPoints.Add(newViewCast.point);

            _oldViewCast = newViewCast;

        }

        int _vertexCount = viewPoints.Count + 1;

        //Initialize the arrays to be filled with Mesh info
        Array.Clear(triangles, 0, triangles.Length);
        Array.Clear(colors, 0, colors.Length);

        vertices[0] = Vector3.zero;
        colors[0] = Color.white*colorIntensity;

        for (int i = 0; i < _vertexCount - 1; i++)
        {
            Vector3 vertexPos = _transf.InverseTransformPoint(viewPoints[i]);

            // Each view point is pushed outward, along its own direction from the centre, by
            // maskCutawayDst.
            vertices[i + 1] = vertexPos + vertexPos.normalized*maskCutawayDst;

            // With FadeColor, brightness falls linearly with the view point's distance (before the
            // cutaway) over the drawn radius, so a point at half of it gets half of colorIntensity;
            // a zero radius gives no colour.
            colors[i + 1] = FadeColor ? Color.white*colorIntensity*(_viewRadius > 0 ? 1.0f-vertexPos.magnitude/_viewRadius : 0) : Color.white*colorIntensity;
            

            // Consecutive points form triangle (0, i+1, i+2), so n view points give n-1 triangles.
            // The cleared tail of the array stays as all-zero index triples, which draw nothing.
            if (i < _vertexCount - 2)
            {
                triangles[i * 3] = 0;
                triangles[i * 3 + 1] = i + 1;
                triangles[i * 3 + 2] = i + 2;
            }
        }

        //Send the info to generate mesh
        viewMesh.Clear();

        viewMesh.vertices = vertices;
        viewMesh.triangles = triangles;
        viewMesh.colors = colors;

       

    }

    //Handle imprecisions in Raycasting
    EdgeInfo FindEdge(ViewCastInfo minViewCast, ViewCastInfo maxViewCast)
    {
        float minAngle = minViewCast.angle;
        float maxAngle = maxViewCast.angle;
        Vector3 minPoint = Vector3.zero;
        Vector3 maxPoint = Vector3.zero;

        for (int i = 0; i < edgeResolveIterations; i++)
        {
            // Each iteration halves the angular gap, so four iterations on a 2-degree step narrow
            // the edge to 0.125 degrees.
            float angle = (minAngle + maxAngle) / 2;
            ViewCastInfo newViewCast = ViewCast(angle);

            bool edgeDstThresholdExceeded = Mathf.Abs(minViewCast.dst - newViewCast.dst) > edgeDstThreshold;

            if (newViewCast.hit == minViewCast.hit && !edgeDstThresholdExceeded)
            {
                minAngle = angle;
                minPoint = newViewCast.point;
            }
            else
            {
                maxAngle = angle;
                maxPoint = newViewCast.point;
            }
        }

        return new EdgeInfo(minPoint, maxPoint);
    }

    //Send Raycast origin and return hit
    ViewCastInfo ViewCast(float globalAngle)
    {
        Vector3 dir = DirFromAngle(globalAngle, true);
        var hit = Physics2D.Raycast(_transf.position, dir, _viewRadius, obstacleMask);

        if (hit.collider != null)
        {
            
            return new ViewCastInfo(true, hit.point, hit.distance, globalAngle);
        }
        else
        {
            // On a miss, the point is placed at full radius in world space and its distance is the
            // radius, so open arcs reach the edge of the view.
            return new ViewCastInfo(false, _transf.position + dir * _viewRadius, _viewRadius, globalAngle);
        }
    }


    //Rotate by angles to calculate next Raycast direction
    public Vector3 DirFromAngle(float angleInDegrees, bool angleIsGlobal)
    {
        if (!angleIsGlobal)
        {
            angleInDegrees += _transf.eulerAngles.z;
        }

        // Angle 0 points along +y and 90 along +x; for local angles, the object's z rotation is
        // added first.
        return new Vector3(Mathf.Sin(angleInDegrees * Mathf.Deg2Rad), Mathf.Cos(angleInDegrees * Mathf.Deg2Rad), 0);

    }

    public Vector3 DirFromAngleEditor(float angleInDegrees, bool angleIsGlobal)
    {
        if (!angleIsGlobal)
        {
            // Uses transform rather than the cached _transf, which is set only in Start, so this
            // can be called before Start has run.
            angleInDegrees += transform.eulerAngles.z;
        }

        return new Vector3(Mathf.Sin(angleInDegrees * Mathf.Deg2Rad), Mathf.Cos(angleInDegrees * Mathf.Deg2Rad), 0);

    }

    #endregion MeshViewer


    #region HelperStructs

    /// <summary>
    /// Result of one ray: whether it hit an obstacle, its end point in world space, its length, and
    /// the global angle it was cast at.
    /// </summary>
    public struct ViewCastInfo
    {
        public bool hit;
        public Vector3 point;
        public float dst;
        public float angle;


        public ViewCastInfo(bool _hit, Vector3 _point, float _dst, float _angle)
        {
            hit = _hit;
            point = _point;
            dst = _dst;
            angle = _angle;

        }

    }

    public struct EdgeInfo
    {
        public Vector3 pointA;
        public Vector3 pointB;

        public EdgeInfo(Vector3 _pointA, Vector3 _pointB)
        {
            pointA = _pointA;
            pointB = _pointB;
        }
    }

    #endregion HelperStructs
}
