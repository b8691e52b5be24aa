// Stand-in for TriLib (model import, a paid asset): reads glTF files with SharpGLTF and builds the model's GameObject tree.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SharpGLTF.Schema2;
using TriLibCore.General;
using TriLibCore.Interfaces;
using UnityEngine;
using Animation = UnityEngine.Animation;
using Mesh = UnityEngine.Mesh;

namespace TriLibCore
{
    public class AssetLoaderOptions
    {
        public bool UseUnityNativeNormalCalculator;
        public AlphaMaterialMode AlphaMaterialMode = AlphaMaterialMode.CutoutAndTransparent;
    }

    public class AssetLoaderContext
    {
        public string Filename;
        public AssetLoaderOptions Options;
        public GameObject WrapperGameObject;
        public GameObject RootGameObject;
        public IRootModel RootModel;
    }

    public interface IContextualizedError
    {
        Exception GetInnerException();
    }

    public static class AssetLoader
    {
        static readonly string[] readable = { ".gltf", ".glb" };

        /// <summary>
        /// Both arguments are ignored and the options keep their field defaults, while TriLib's
        /// version uses them when building its defaults.
        /// </summary>
        public static AssetLoaderOptions CreateDefaultLoaderOptions(bool generateAssets = false, bool suppressWarnings = false) => new AssetLoaderOptions();

        /// <summary>
        /// Returns at once; the callbacks run on later frames: onProgress, onLoad and
        /// onMaterialsLoad, or onError alone when the file is missing, unreadable or unsupported.
        /// </summary>
        public static AssetLoaderContext LoadModelFromFile(string path, Action<AssetLoaderContext> onLoad = null, Action<AssetLoaderContext> onMaterialsLoad = null,
            Action<AssetLoaderContext, float> onProgress = null, Action<IContextualizedError> onError = null, GameObject wrapperGameObject = null, AssetLoaderOptions assetLoaderOptions = null)
        {
            AssetLoaderContext context = new AssetLoaderContext
            {
                Filename = path,
                Options = assetLoaderOptions ?? CreateDefaultLoaderOptions(),
                WrapperGameObject = wrapperGameObject
            };
            Load(context, onLoad, onMaterialsLoad, onProgress, onError);
            return context;
        }

        static async void Load(AssetLoaderContext context, Action<AssetLoaderContext> onLoad, Action<AssetLoaderContext> onMaterialsLoad,
            Action<AssetLoaderContext, float> onProgress, Action<IContextualizedError> onError)
        {
            await Task.Yield();
            ModelRoot model;
            try
            {
                model = Read(context.Filename);
            }
            catch (Exception ex)
            {
                onError?.Invoke(new ContextualizedError(ex));
                return;
            }
            onProgress?.Invoke(context, 0.5f);

            await Task.Yield();
            Build(context, model);
            onProgress?.Invoke(context, 1f);
            onLoad?.Invoke(context);

            await Task.Yield();
            // onMaterialsLoad runs although no material or texture was made, so the renderers have
            // none; TriLib loads the model's materials before this call.
            onMaterialsLoad?.Invoke(context);
        }

        static ModelRoot Read(string path)
        {
            if (!File.Exists(path))
                throw new FileNotFoundException("Could not find the model file.", path);
            string extension = Path.GetExtension(path).ToLowerInvariant();
            if (!readable.Contains(extension))
                throw new NotSupportedException($"This importer reads only glTF files (.gltf, .glb), not '{extension}'.");
            return ModelRoot.Load(path);
        }

        static void Build(AssetLoaderContext context, ModelRoot model)
        {
            GameObject root = new GameObject(Path.GetFileNameWithoutExtension(context.Filename));
            if (context.WrapperGameObject != null)
                root.transform.SetParent(context.WrapperGameObject.transform, false);

            Dictionary<Node, GameObject> nodes = new Dictionary<Node, GameObject>();
            foreach (Node node in model.DefaultScene.VisualChildren)
                BuildNode(node, root.transform, nodes);

            foreach (KeyValuePair<Node, GameObject> pair in nodes)
            {
                if (pair.Key.Mesh == null)
                    continue;
                Mesh mesh = BuildMesh(pair.Key.Mesh);
                if (pair.Key.Skin != null)
                {
                    SkinnedMeshRenderer skinned = pair.Value.AddComponent<SkinnedMeshRenderer>();
                    skinned.sharedMesh = mesh;
                    // Only the bone transforms are set, with no bind poses or bone weights on the
                    // mesh, unlike TriLib, which builds a skinned mesh that deforms.
                    skinned.bones = Enumerable.Range(0, pair.Key.Skin.JointsCount).Select(i => nodes[pair.Key.Skin.GetJoint(i).Joint].transform).ToArray();
                }
                else
                {
                    pair.Value.AddComponent<MeshFilter>().mesh = mesh;
                    pair.Value.AddComponent<MeshRenderer>();
                }
            }

            List<IAnimation> animations = new List<IAnimation>();
            if (model.LogicalAnimations.Count > 0)
            {
                Animation animation = root.AddComponent<Animation>();
                foreach (SharpGLTF.Schema2.Animation source in model.LogicalAnimations)
                {
                    // Clips hold only a name and a length with no curves, so they move nothing;
                    // TriLib fills its clips with the model's animation curves.
                    AnimationClip clip = new AnimationClip { name = source.Name ?? "Animation " + source.LogicalIndex, length = source.Duration };
                    animation.AddClip(clip, clip.name);
                    animation.clip ??= clip;
                    animations.Add(new ModelAnimation { Name = clip.name });
                }
            }

            context.RootGameObject = root;
            context.RootModel = new RootModel { AllAnimations = animations };
        }

        static void BuildNode(Node node, Transform parent, Dictionary<Node, GameObject> nodes)
        {
            GameObject go = new GameObject(node.Name ?? "Node " + node.LogicalIndex);
            go.transform.SetParent(parent, false);
            var local = node.LocalTransform;
            go.transform.localPosition = new Vector3(local.Translation.X, local.Translation.Y, local.Translation.Z);
            go.transform.localRotation = new Quaternion(local.Rotation.X, local.Rotation.Y, local.Rotation.Z, local.Rotation.W);
            go.transform.localScale = new Vector3(local.Scale.X, local.Scale.Y, local.Scale.Z);
            nodes[node] = go;
            foreach (Node child in node.VisualChildren)
                BuildNode(child, go.transform, nodes);
        }

        static Mesh BuildMesh(SharpGLTF.Schema2.Mesh source)
        {
            List<Vector3> vertices = new List<Vector3>();
            List<int> triangles = new List<int>();
            foreach (MeshPrimitive primitive in source.Primitives)
            {
                int offset = vertices.Count;
                // Only positions and triangle indices are read; normals, UVs, colours and the
                // UseUnityNativeNormalCalculator and AlphaMaterialMode options are ignored,
                // whereas TriLib imports these.
                vertices.AddRange(primitive.GetVertexAccessor("POSITION").AsVector3Array().Select(v => new Vector3(v.X, v.Y, v.Z)));
                foreach (var (a, b, c) in primitive.GetTriangleIndices())
                    triangles.AddRange(new[] { offset + a, offset + b, offset + c });
            }
            Mesh mesh = new Mesh { name = source.Name ?? "Mesh" };
            mesh.vertices = vertices.ToArray();
            mesh.triangles = triangles.ToArray();
            mesh.RecalculateBounds();
            return mesh;
        }

        sealed class ContextualizedError : IContextualizedError
        {
            readonly Exception inner;

            internal ContextualizedError(Exception inner)
            {
                this.inner = inner;
            }

            public Exception GetInnerException() => inner;

            public override string ToString() => inner.ToString();
        }

        sealed class RootModel : IRootModel
        {
            public List<IAnimation> AllAnimations { get; set; }
        }

        sealed class ModelAnimation : IAnimation
        {
            public string Name { get; set; }
        }
    }
}

namespace TriLibCore.General
{
    public enum AlphaMaterialMode
    {
        None,
        Cutout,
        Transparent,
        CutoutAndTransparent
    }
}

namespace TriLibCore.Interfaces
{
    using System.Collections.Generic;

    public interface IAnimation
    {
        string Name { get; set; }
    }

    public interface IRootModel
    {
        List<IAnimation> AllAnimations { get; set; }
    }
}

namespace TriLibCore.Extensions
{
    using UnityEngine;

    public static class GameObjectExtensions
    {
        /// <summary>World bounds of all renderers below the object.</summary>
        public static Bounds CalculateBounds(this GameObject gameObject)
        {
            Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>();
            if (renderers.Length == 0)
                return new Bounds(gameObject.transform.position, Vector3.zero);
            Bounds bounds = renderers[0].bounds;
            foreach (Renderer renderer in renderers)
                bounds.Encapsulate(renderer.bounds);
            return bounds;
        }
    }
}
