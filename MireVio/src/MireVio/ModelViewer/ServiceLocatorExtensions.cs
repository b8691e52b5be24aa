/*
 * Returns the first system of type T whose Component sits in the given scene, so per-scene objects
 * pick their own instance; systems that are not Components are skipped, and null is returned when
 * none match.
 */
using UnityEngine.SceneManagement;

namespace MireVio.ModelViewer
{
    public static class ServiceLocatorExtensions
    {
        public static T GetSystemInCurrentScene<T>(this ServiceLocator locator, Scene scene) where T : class, ISystem
        {
            foreach (T system in locator.GetSystems<T>())
            {
                if(system is UnityEngine.Component comp)
                    if (comp.gameObject.scene == scene)
                        return system;
            }
            return default;
        }
    }
}
