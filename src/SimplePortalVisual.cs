/*
 * Builds a portal GameObject out of a flat emissive ring mesh, a child LineRenderer circle at the
 * ring's mid radius, and a pulse component. The factory assigns a Standard material to the ring's
 * MeshRenderer. The pulse component picks that material up in Awake and then rewrites its emission
 * colour every frame. Each call creates a new mesh and new materials, so portals don't share them.
 */
using UnityEngine;

/// <summary>
/// Minimal 2-colour portal: (1) a glowing ring  (2) a subtle halo ring.
/// No fancy UV/noise tricks.
/// </summary>
public static class SimplePortalFactory
{
    public static GameObject Create(
        float innerRadius = 2.5f,
        float outerRadius = 3.2f,
        Color? color      = null,
        int   segments    = 64)
    {
        // ------------------------------------------------------------------
        // Safety clamp & defaults
        // ------------------------------------------------------------------
        if (segments < 12)         segments = 12;
        // Bad radii are repaired rather than rejected: for example, inner 2.5 with outer 2.0
        // becomes outer 2.7, so the ring always has positive width.
        if (outerRadius <= innerRadius) outerRadius = innerRadius + 0.2f;
        Color col = color ?? new Color(1f, 0.6f, 0.6f, 1f); // soft pink

        // --- Ring -------------------------------------------------------
        var ringGO = new GameObject("SimplePortal");
        ringGO.layer = 0;                                      // default layer

        var mf  = ringGO.AddComponent<MeshFilter>();
        var mr  = ringGO.AddComponent<MeshRenderer>();

        mf.sharedMesh = GenerateRingMesh(innerRadius, outerRadius, segments);

        var mat = new Material(Shader.Find("Standard")) { color = col };
        mat.EnableKeyword("_EMISSION");
        // This starting emission of twice the colour only lasts until the first Update of the
        // pulse component, which overwrites it.
        mat.SetColor("_EmissionColor", col * 2f);
        // This has to be assigned before the pulse component is added, because that component's
        // Awake reads this sharedMaterial when AddComponent runs on an active object.
        mr.sharedMaterial = mat;

        // --- Aura line (optional) ---------------------------------------
        var auraGO = new GameObject("Aura");
        // Passing false keeps the local coordinates as they are, so the aura's local-space points
        // stay centred on the ring.
        auraGO.transform.SetParent(ringGO.transform, false);

        var line = auraGO.AddComponent<LineRenderer>();
        line.useWorldSpace = false;
        // Because the line loops, it closes the circle on its own, so segments points are enough
        // and the first point isn't repeated.
        line.loop = true;
        line.alignment = LineAlignment.TransformZ;    // aligned to the transform's Z axis
        line.widthMultiplier = 0.15f;
        line.material = new Material(Shader.Find("Sprites/Default"))
        {
            color = new Color(col.r, col.g, col.b, 0.75f)
        };
        line.positionCount = segments;

        for (int i = 0; i < segments; i++)
        {
            float theta = Mathf.PI * 2f * (i / (float)segments);
            // The circle sits midway between the radii; with the defaults that is (2.5 + 3.2) ×
            // 0.5 = 2.85.
            float x = Mathf.Cos(theta) * ((innerRadius + outerRadius) * 0.5f);
            float y = Mathf.Sin(theta) * ((innerRadius + outerRadius) * 0.5f);
            // The small Z offset moves the line off the ring's plane, so the two aren't drawn at
            // the same depth.
            line.SetPosition(i, new Vector3(x, y, -0.01f));   // slight Z offset
        }

        // --- Add pulse component ----------------------------------------
        ringGO.AddComponent<SimplePortalPulse>();

        return ringGO;
    }

    // ----------------------------------------------------------------------
    // Helper: generates a simple +Z-facing quad ring mesh.
    // ----------------------------------------------------------------------
    private static Mesh GenerateRingMesh(float innerRadius, float outerRadius, int segments)
    {
        // Vertices are stored in pairs: each inner vertex is at an even index and its outer
        // partner is at the next odd index. Each segment's quad uses six triangle indices.
        var verts   = new Vector3[segments * 2];
        var normals = new Vector3[verts.Length];
        var uvs     = new Vector2[verts.Length];
        var tris    = new int[segments * 6];

        for (int i = 0; i < segments; i++)
        {
            float t    = i / (float)segments;
            float ang  = t * Mathf.PI * 2f;
            float cos  = Mathf.Cos(ang);
            float sin  = Mathf.Sin(ang);

            int baseIdx = i * 2;
            // inner & outer vertices
            verts[baseIdx]     = new Vector3(cos * innerRadius, sin * innerRadius, 0f);
            verts[baseIdx + 1] = new Vector3(cos * outerRadius, sin * outerRadius, 0f);
            normals[baseIdx]   = normals[baseIdx + 1] = Vector3.forward;
            // U runs from 0 up to (segments − 1) / segments around the ring, and V goes from 0 on
            // the inner edge to 1 on the outer. There is no duplicated seam vertex, so the last
            // quad blends U back to 0.
            uvs[baseIdx]       = new Vector2(t, 0f);
            uvs[baseIdx + 1]   = new Vector2(t, 1f);

            // simple quad = two tris
            int next = (i + 1) % segments;
            int tIdx = i * 6;
            int v0 = baseIdx;             // inner cur
            int v1 = baseIdx + 1;         // outer cur
            // For the last segment, next wraps to 0; with 64 segments, i = 63 gives v2 = 1 and v3
            // = 0, which closes the ring.
            int v2 = next * 2 + 1;        // outer next
            int v3 = next * 2;            // inner next

            tris[tIdx + 0] = v0;
            tris[tIdx + 1] = v1;
            tris[tIdx + 2] = v2;

            tris[tIdx + 3] = v0;
            tris[tIdx + 4] = v2;
            tris[tIdx + 5] = v3;
        }

        var mesh = new Mesh
        {
            name      = "RingMesh",
            vertices  = verts,
            normals   = normals,
            uv        = uvs,
            triangles = tris
        };
        mesh.RecalculateBounds();   // ensures it isn't culled
        return mesh;
    }
}


/// <summary>
/// Pulses the portal’s emission each frame using a sine wave.
/// Attach automatically by SimplePortalFactory.
/// </summary>
public class SimplePortalPulse : MonoBehaviour
{
    public float pulseSpeed       = 1.5f;
    public float emissionMultiplierMin = 1.2f;
    public float emissionMultiplierMax = 2.5f;

    private Material portalMaterial;

    void Awake()
    {
        var mr = GetComponent<MeshRenderer>();
        // If there is no MeshRenderer, the material stays null and Update does nothing.
        if (mr != null) portalMaterial = mr.sharedMaterial;
    }

    void Update()
    {
        if (portalMaterial == null) return;

        // Sine mapped into 0-1; scale it into our range
        float t = (Mathf.Sin(Time.time * pulseSpeed) + 1f) * 0.5f; // 0-1 sine
        // The multiplier swings between the min and max values; at the midpoint with the defaults
        // it is 1.85. One full cycle lasts 2π / 1.5 ≈ 4.19 s.
        float m = Mathf.Lerp(emissionMultiplierMin, emissionMultiplierMax, t);

        // Emission is recomputed from the base colour each frame, so the multiplier never
        // compounds.
        Color baseColor = portalMaterial.color;
        portalMaterial.SetColor("_EmissionColor", baseColor * m);
    }
}
