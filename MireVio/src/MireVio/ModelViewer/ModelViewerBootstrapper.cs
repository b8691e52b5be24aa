using UnityEngine;

namespace MireVio.ModelViewer
{
    /// <summary>
    /// Registers the scene's model viewer on Awake and, once per locator, the model loader and the
    /// scene setup. The viewer is removed again when this is destroyed.
    /// </summary>
    public class ModelViewerBootstrapper : MonoBehaviour, IModelViewerBootstrapper
    {
        [SerializeField] MV_LoadModel modelViewer;

        ServiceLocator locator;

        void Awake()
        {
            Bootstrap(ServiceLocator.Default);
        }

        void OnDestroy()
        {
            if (locator != null)
            {
                locator.RemoveSystem(modelViewer);
            }
        }

        public void Bootstrap(ServiceLocator locator)
        {
            this.locator = locator;
            locator.AddSystem(modelViewer);

            if (locator.GetSystem<IModelAssetLoader>() == null)
            {
                locator.AddSystem(new TriLibModelAssetLoader());
            }

            if (locator.GetSystem<ISceneSetupSystem>() == null)
            {
                locator.AddSystem(new ModelSceneSetupSystem());
            }
        }
    }
}
