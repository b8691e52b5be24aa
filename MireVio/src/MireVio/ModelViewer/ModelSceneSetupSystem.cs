using UnityEngine;

namespace MireVio.ModelViewer
{
    /// <summary>
    /// Fits a loaded model to the view and sets up its animations.
    /// </summary>
    public class ModelSceneSetupSystem : ISceneSetupSystem
    {
        public void SetupModelInScene(GameObject model, string[] animationNames, ModelLoadContext context)
        {
            Camera camera = Camera.main;
            if (camera != null)
                camera.FitToBounds2(model, 3);

            MV_AnimationManager animations = model.AddComponent<MV_AnimationManager>();
            animations.SetupAnimations(animationNames, context.godClass.ipc, context.godClass.isLkg);
        }
    }
}
