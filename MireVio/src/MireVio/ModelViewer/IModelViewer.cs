/*
 * Declares the model viewer's contracts: records for a load attempt and a load result, callbacks
 * for them, the viewer's load and active-model events, a bootstrapper handed a ServiceLocator, and
 * asset loaders that load a file asynchronously and list the extensions they accept.
 */
using UnityEngine;
using UnityEngine.Events;
using System;
using System.Threading.Tasks;

namespace MireVio.ModelViewer
{
    [Serializable]
    public struct ModelLoadAttempt
    {
        public string filePath;
        public Exception exception;
    }

    [Serializable]
    public struct ModelLoadResults
    {
        public string filePath;
        public GameObject gameObject;
        public string[] animationNames;
    }

    public delegate void ModelLoadCallback(ModelLoadResults model);
    public delegate void ModelLoadStartCallback(ModelLoadAttempt model);

    public interface IModelViewer : ISystem
    {
        event ModelLoadStartCallback onModelLoadStarted;
        /// <summary>
        /// Failure reuses the start delegate, so its ModelLoadAttempt can carry the exception.
        /// </summary>
        event ModelLoadStartCallback onModelLoadFailed;
        event ModelLoadCallback onModelLoaded;
        event Action onActiveModelChanged;

        GameObject ActiveModel { get; }
        MV_AnimationManager ActiveAnimations { get; }
    }

    public interface IModelViewerBootstrapper
    {
        void Bootstrap(ServiceLocator locator);
    }

    public interface IModelAssetLoader : ISystem
    {
        Task<ModelLoadResults> LoadModel(string filePath, ModelLoadContext context);
        /// <summary>
        /// GetOSFileFilterArray drops each entry's first character, so entries are expected to
        /// begin with the dot, as in .fbx.
        /// </summary>
        string[] SupportedFileExtensions { get; }
    }
}
