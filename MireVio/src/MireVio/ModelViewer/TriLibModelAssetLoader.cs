using System.Linq;
using System.Threading.Tasks;
using TriLibCore;
using TriLibCore.General;

namespace MireVio.ModelViewer
{
    /// <summary>
    /// Loads models with TriLib, set up as the earlier viewer set it up.
    /// </summary>
    public class TriLibModelAssetLoader : IModelAssetLoader
    {
        public string[] SupportedFileExtensions { get; } = { ".fbx", ".obj", ".gltf", ".glb", ".stl", ".ply", ".3mf", ".dae", ".zip" };

        /// <summary>
        /// Completes once the model and its materials are loaded, or faults with the load error.
        /// </summary>
        public Task<ModelLoadResults> LoadModel(string filePath, ModelLoadContext context)
        {
            TaskCompletionSource<ModelLoadResults> completion = new TaskCompletionSource<ModelLoadResults>();

            AssetLoaderOptions assetLoaderOptions = AssetLoader.CreateDefaultLoaderOptions(false, true);
            assetLoaderOptions.UseUnityNativeNormalCalculator = true;
            assetLoaderOptions.AlphaMaterialMode = AlphaMaterialMode.None;

            AssetLoader.LoadModelFromFile(
                filePath,
                null,
                (AssetLoaderContext assetLoaderContext) => completion.SetResult(new ModelLoadResults
                {
                    filePath = filePath,
                    gameObject = assetLoaderContext.RootGameObject,
                    animationNames = assetLoaderContext.RootModel.AllAnimations.Select(animation => animation.Name).ToArray()
                }),
                null,
                (IContextualizedError error) => completion.SetException(error.GetInnerException()),
                null, assetLoaderOptions);

            return completion.Task;
        }
    }
}
