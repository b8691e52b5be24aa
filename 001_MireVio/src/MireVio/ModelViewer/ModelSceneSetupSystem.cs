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
            if (Camera.main != null)
                Camera.main.FitToBounds2(model, 3);

            MV_AnimationManager animations = model.AddComponent<MV_AnimationManager>();
            animations.SetupAnimations(animationNames, context.godClass.ipc, context.godClass.isLkg);
        }
    }
}
