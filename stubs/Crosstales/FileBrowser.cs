// Stand-in for the Crosstales file browser: the open dialog reads the chosen path from the player's input.
using System;
using System.Linq;

namespace Crosstales.Common.Util
{
    public abstract class Singleton<T> where T : Singleton<T>, new()
    {
        static T instance;

        public static T Instance => instance ??= new T();
    }
}

namespace Crosstales.FB
{
    using Crosstales.Common.Util;

    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;

        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
            Name = filterName;
            Extensions = filterExtensions;
        }
    }

    public class FileBrowser : Singleton<FileBrowser>
    {
        public bool AllowSyncCalls { get; set; }

        /// <summary>
        /// Prints the title and the filters' extensions and reads the path from the next line of
        /// input; an empty line, or the end of input, cancels and returns "".
        /// </summary>
        public string OpenSingleFile(string title, string directory, string defaultName, params ExtensionFilter[] extensions)
        {
            Console.WriteLine($"{title} [{string.Join(", ", extensions.SelectMany(e => e.Extensions))}]:");
            return Console.In.ReadLine()?.Trim() ?? "";
        }
    }
}
