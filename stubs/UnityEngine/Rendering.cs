// Stand-in for Unity's scene components (Camera, Light, ReflectionProbe, meshes and renderers, materials): state only, no rendering.
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    public enum PrimitiveType
    {
        Sphere,
        Capsule,
        Cylinder,
        Cube,
        Plane,
        Quad
    }

    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        /// <summary>
        /// Read-only and taken from the whole screen here, whereas Unity's Camera.aspect can be set
        /// and follows the camera's viewport.
        /// </summary>
        public float aspect => (float)Screen.width / Screen.height;

        /// <summary>The first enabled camera tagged MainCamera.</summary>
        public static Camera main
        {
            get
            {
                foreach (var scene in SceneManagement.SceneManager.LoadedScenes)
                    foreach (GameObject go in scene.AllObjects())
                    {
                        Camera camera = go.GetComponent<Camera>();
                        if (camera != null && go.tag == "MainCamera" && camera.isActiveAndEnabled)
                            return camera;
                    }
                return null;
            }
        }
    }

    public class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public float spotAngle { get; set; } = 30f;
    }

    public class ReflectionProbe : Behaviour
    {
        public Vector3 size { get; set; } = new Vector3(10f, 10f, 10f);
    }

    public class Material : Object
    {
        public Material(string name)
        {
            this.name = name;
        }
    }

    public class Texture2D : Object
    {
    }

    public class Sprite : Object
    {
    }

    public static class RenderSettings
    {
        public static Material skybox { get; set; }
    }

    public static class DynamicGI
    {
        /// <summary>Nothing is rendered, so there is no lighting to refresh.</summary>
        public static void UpdateEnvironment()
        {
        }
    }

    public static class LayerMask
    {
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

        public static int NameToLayer(string layerName) => System.Array.IndexOf(names, layerName);
    }

    public class Mesh : Object
    {
        Vector3[] vertices0 = new Vector3[0];

        /// <summary>Returns a copy, as Unity does.</summary>
        public Vector3[] vertices
        {
            get => (Vector3[])vertices0.Clone();
            set => vertices0 = (Vector3[])value.Clone();
        }

        public Vector2[] uv { get; set; } = new Vector2[0];
        public int[] triangles { get; set; } = new int[0];
        public int vertexCount => vertices0.Length;
        public Bounds bounds { get; private set; }

        /// <summary>
        /// Does nothing and the stub keeps no normals, whereas Unity recomputes normals from the
        /// triangles and vertices.
        /// </summary>
        public void RecalculateNormals()
        {
        }

        public void RecalculateBounds()
        {
            if (vertices0.Length == 0)
            {
                bounds = new Bounds();
                return;
            }
            Bounds b = new Bounds(vertices0[0], Vector3.zero);
            foreach (Vector3 v in vertices0)
                b.Encapsulate(v);
            bounds = b;
        }
    }

    public class MeshFilter : Component
    {
        Mesh mesh0;

        /// <summary>
        /// The getter returns the very object sharedMesh holds; Unity's mesh getter duplicates a
        /// shared mesh on first access.
        /// </summary>
        public Mesh mesh
        {
            get => mesh0;
            set
            {
                mesh0 = value;
                mesh0?.RecalculateBounds();
            }
        }

        public Mesh sharedMesh
        {
            get => mesh0;
            set => mesh = value;
        }
    }

    public class Renderer : Component
    {
        /// <summary>
        /// A plain property here; Unity's material getter instantiates a copy of a shared material
        /// for this renderer.
        /// </summary>
        public Material material { get; set; }
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;

        protected virtual Mesh RenderedMesh => GetComponent<MeshFilter>()?.mesh;

        /// <summary>World-space bounds of the rendered mesh.</summary>
        public Bounds bounds
        {
            get
            {
                Mesh mesh = RenderedMesh;
                if (mesh == null || mesh.vertexCount == 0)
                    return new Bounds(transform.position, Vector3.zero);
                Vector3[] world = mesh.vertices.Select(v => transform.TransformPoint(v)).ToArray();
                Bounds b = new Bounds(world[0], Vector3.zero);
                foreach (Vector3 v in world)
                    b.Encapsulate(v);
                return b;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Transform[] bones { get; set; } = new Transform[0];
        public Mesh sharedMesh { get; set; }

        protected override Mesh RenderedMesh => sharedMesh;
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On,
        TwoSided,
        ShadowsOnly
    }
}

namespace UnityEngine.Rendering.PostProcessing
{
    public sealed class PostProcessLayer : Behaviour
    {
    }
}
