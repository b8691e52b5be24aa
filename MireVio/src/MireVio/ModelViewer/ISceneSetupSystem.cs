/*
 * Contract for a system that sets up a loaded model, with its animation names, in the scene.
 */
using UnityEngine;

namespace MireVio.ModelViewer
{
    public interface ISceneSetupSystem : ISystem
    {
        void SetupModelInScene(GameObject model, string[] animationNames, ModelLoadContext context);
    }
}
