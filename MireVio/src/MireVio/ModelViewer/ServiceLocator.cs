using System.Collections.Generic;
using System.Linq;

namespace MireVio.ModelViewer
{
    /// <summary>
    /// Holds the viewer's systems, found by type. Default is the one the scenes share.
    /// </summary>
    public class ServiceLocator
    {
        public static ServiceLocator Default { get; } = new ServiceLocator();

        readonly List<ISystem> systems = new List<ISystem>();

        public void AddSystem(ISystem system)
        {
            systems.Add(system);
        }

        public void RemoveSystem(ISystem system)
        {
            systems.RemoveAll(registered => ReferenceEquals(registered, system));
        }

        /// <summary>
        /// Every registered system of type T, in the order they were added.
        /// </summary>
        public IEnumerable<T> GetSystems<T>() where T : class, ISystem
        {
            return systems.OfType<T>().ToList();
        }

        /// <summary>
        /// The first registered system of type T, or null when there is none.
        /// </summary>
        public T GetSystem<T>() where T : class, ISystem
        {
            return systems.OfType<T>().FirstOrDefault();
        }
    }
}
