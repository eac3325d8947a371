// Stand-in for the Unity engine's rendering components: Renderer (world bounds from the mesh),
// MeshRenderer, MeshFilter, LineRenderer, CanvasRenderer, Light, Camera (Camera.main) and
// Animator. They hold their values; nothing is drawn.
using System.Linq;

namespace UnityEngine
{
    public enum LineAlignment { View, TransformZ }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }

        /// <summary>This renderer's own copy: reading clones the shared material unless it is already
        /// this renderer's copy; assigning stores a copy.</summary>
        public Material material
        {
            get
            {
                if (sharedMaterial != null && sharedMaterial.owner != this) sharedMaterial = Own(sharedMaterial);
                return sharedMaterial;
            }
            set => sharedMaterial = value == null ? null : Own(value);
        }
        Material Own(Material m) => new Material(m) { name = m.name.EndsWith(" (Instance)") ? m.name : m.name + " (Instance)", owner = this };

        /// <summary>World-space box around the MeshFilter's mesh, or a unit box at the object without one.</summary>
        public Bounds bounds
        {
            get
            {
                Mesh mesh = GetComponent<MeshFilter>()?.sharedMesh;
                return mesh == null ? new Bounds(transform.position, Vector3.one) : WorldBox(transform, mesh.bounds);
            }
        }

        internal static Bounds WorldBox(Transform t, Bounds local)
        {
            Vector3 min = local.min, max = local.max;
            var box = new Bounds(t.TransformPoint(min), Vector3.zero);
            for (int i = 1; i < 8; i++)
                box.Encapsulate(t.TransformPoint(new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z)));
            return box;
        }
    }

    public class MeshRenderer : Renderer { }
    public class CanvasRenderer : Component { }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
    }

    public class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[0];
        public bool useWorldSpace { get; set; } = true;
        public bool loop { get; set; }
        public LineAlignment alignment { get; set; }
        public float widthMultiplier { get; set; } = 1f;
        public int positionCount { get => positions.Length; set => System.Array.Resize(ref positions, value); }
        public void SetPosition(int index, Vector3 position) => positions[index] = position;
    }

    public class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public class Camera : Behaviour
    {
        /// <summary>The first enabled camera tagged MainCamera, else the first enabled camera.</summary>
        public static Camera main
        {
            get
            {
                Camera[] cams = FindObjectsOfType<Camera>().Where(c => c.enabled).ToArray();
                return cams.FirstOrDefault(c => c.CompareTag("MainCamera")) ?? cams.FirstOrDefault();
            }
        }
    }

    public class Animator : Behaviour
    {
        public float speed { get; set; } = 1f;
    }
}
