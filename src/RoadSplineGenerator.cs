using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Turns GPX points into scene positions (one spline point per GPX point, metres about an origin
/// point) and builds a road mesh along them, coloured by grade.
/// </summary>
public class RoadSplineGenerator : MonoBehaviour
{
    [Header("Road")]
    [Tooltip("Longueur (m) gardée plate au début du tracé, à l'altitude du premier point")]
    public float forceFlatLengthAtStartMeters = 0f;
    public float roadWidth = 6f;
    public Material roadMaterial;

    private readonly List<Vector3> splinePoints = new List<Vector3>();
    private float totalLength;

    /// <summary>
    /// Génère la route avec le premier point GPX comme origine.
    /// </summary>
    public void GenerateRoad(List<GpxPoint> points)
    {
        GenerateRoadWithOrigin(points, points != null && points.Count > 0 ? points[0] : null);
    }

    /// <summary>
    /// Génère la route : X est, Z nord, Y altitude relative à l'origine.
    /// </summary>
    public void GenerateRoadWithOrigin(List<GpxPoint> points, GpxPoint origin)
    {
        splinePoints.Clear();
        totalLength = 0f;
        float flatDistance = 0f;
        for (int i = 0; points != null && origin != null && i < points.Count; i++)
        {
            Vector3 p = GeoUtils.LatLonToUnity(points[i], origin);
            if (i > 0)
            {
                Vector3 prev = splinePoints[i - 1];
                flatDistance += new Vector2(p.x - prev.x, p.z - prev.z).magnitude;
                // Points within the flat length (1 cm tolerance) keep the first point's height.
                if (flatDistance <= forceFlatLengthAtStartMeters + 0.01f) p.y = splinePoints[0].y;
                totalLength += Vector3.Distance(prev, p);
            }
            splinePoints.Add(p);
        }
        BuildMesh();
    }

    public int GetSplinePointCount() => splinePoints.Count;

    /// <summary>
    /// Index hors limites ramené au premier ou au dernier point ; zéro sans route.
    /// </summary>
    public Vector3 GetSplinePoint(int index)
    {
        if (splinePoints.Count == 0) return Vector3.zero;
        return splinePoints[Mathf.Clamp(index, 0, splinePoints.Count - 1)];
    }

    /// <summary>
    /// Somme des segments droits entre points, comme les parcourt BikePlayerControllerSummit.
    /// </summary>
    public float GetTotalSplineLength() => totalLength;

    /// <summary>
    /// Pente en pourcent du segment index → index + 1 (le dernier point prend celle du dernier
    /// segment) ; 0 sans segment ou sur un segment vertical.
    /// </summary>
    public float GetSlopeAtIndex(int index)
    {
        if (splinePoints.Count < 2 || index < 0) return 0f;
        index = Mathf.Min(index, splinePoints.Count - 2);
        Vector3 d = splinePoints[index + 1] - splinePoints[index];
        float horizontal = new Vector2(d.x, d.z).magnitude;
        return horizontal < 0.001f ? 0f : d.y / horizontal * 100f;
    }

    /// <summary>
    /// Même échelle que les profils de SummitSelector : vert clair en descente, vert, jaune dès
    /// 4 %, orange dès 6 %, rouge dès 8 %, noir dès 10 %.
    /// </summary>
    public Color GetColorForSlope(float slope)
    {
        if (slope < 0f) return new Color(0.6f, 1f, 0.6f);
        if (slope < 4f) return Color.green;
        if (slope < 6f) return Color.yellow;
        if (slope < 8f) return new Color(1f, 0.65f, 0f);
        if (slope < 10f) return Color.red;
        return Color.black;
    }

    private void BuildMesh()
    {
        int n = splinePoints.Count;
        var vertices = new Vector3[n * 2];
        var uv = new Vector2[n * 2];
        var colors = new Color[n * 2];
        var triangles = new int[Mathf.Max(0, n - 1) * 6];
        float distance = 0f;
        for (int i = 0; i < n; i++)
        {
            Vector3 forward = GetSplinePoint(i + 1) - GetSplinePoint(i - 1);
            forward.y = 0f;
            Vector3 right = Vector3.Cross(Vector3.up, forward).normalized * (roadWidth * 0.5f);
            if (i > 0) distance += Vector3.Distance(splinePoints[i - 1], splinePoints[i]);
            vertices[2 * i] = transform.InverseTransformPoint(splinePoints[i] - right);
            vertices[2 * i + 1] = transform.InverseTransformPoint(splinePoints[i] + right);
            uv[2 * i] = new Vector2(0f, distance / roadWidth);
            uv[2 * i + 1] = new Vector2(1f, distance / roadWidth);
            colors[2 * i] = colors[2 * i + 1] = GetColorForSlope(GetSlopeAtIndex(i));
            if (i == n - 1) continue;
            // Two triangles per segment, wound to face up: left, next left, next right; left,
            // next right, right.
            int t = i * 6, l = 2 * i;
            triangles[t] = l; triangles[t + 1] = l + 2; triangles[t + 2] = l + 3;
            triangles[t + 3] = l; triangles[t + 4] = l + 3; triangles[t + 5] = l + 1;
        }

        var filter = GetComponent<MeshFilter>();
        if (filter == null) filter = gameObject.AddComponent<MeshFilter>();
        var meshRenderer = GetComponent<MeshRenderer>();
        if (meshRenderer == null) meshRenderer = gameObject.AddComponent<MeshRenderer>();
        if (roadMaterial == null) roadMaterial = new Material(Shader.Find("Standard")) { name = "Road" };
        meshRenderer.sharedMaterial = roadMaterial;

        var mesh = new Mesh { name = "RoadMesh", vertices = vertices, uv = uv, colors = colors, triangles = triangles };
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        filter.sharedMesh = mesh;
    }
}
