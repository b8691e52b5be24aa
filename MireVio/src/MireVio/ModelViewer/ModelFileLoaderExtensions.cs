/*
 * Helpers that turn loader extension lists into a file-browser ExtensionFilter, test whether one
 * loader accepts an extension, and merge the extensions of many loaders into one list.
 */
using Crosstales.FB;
using MireVio.DualMonitorApplication;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Text;

namespace MireVio.ModelViewer
{
    public static class ModelFileLoaderExtensions
    {
        public static string GetOSFileFilterString(string[] fileExtensions)
        {
            return "";
        }

        public static string[] GetOSFileFilterArray(string[] fileExtensions)
        {
            string[] filterArray = new string[fileExtensions.Length];
            for (int i = 0; i < filterArray.Length; i++)
            {
                // Strips the leading character, so ".fbx" becomes "fbx"; an empty entry makes
                // Substring throw ArgumentOutOfRangeException.
                filterArray[i] = fileExtensions[i].Substring(1);
            }
            return filterArray;
        }

        public static ExtensionFilter GetOSFileFilter(this string[] fileExtensions)
        {
            return new ExtensionFilter(GetOSFileFilterString(fileExtensions), GetOSFileFilterArray(fileExtensions));
        }

        public static bool SupportsFileExtension(this IModelAssetLoader system, string fileExtension)
        {
            string[] supportedFileExtensions = system.SupportedFileExtensions;
            // Both sides are lowered before comparing, so ".FBX" matches a loader listing ".fbx";
            // no match, or an empty list, returns false.
            string lowerFileExtension = fileExtension.ToLower();

            foreach (string extension in supportedFileExtensions)
            {
                if (extension.ToLower() == lowerFileExtension)
                {
                    return true;
                }
            }

            return false;
        }

        public static string[] GetAllFileSupportedExtensions(this IEnumerable<IModelAssetLoader> loaders)
        {
            List<string> extensions = new List<string>();

            foreach (IModelAssetLoader loader in loaders)
            {
                foreach (string ext in loader.SupportedFileExtensions)
                {
                    // Duplicates are dropped by exact, case-sensitive match, keeping first-seen
                    // order; ".fbx" and ".FBX" from two loaders would both be kept.
                    if (!extensions.Contains(ext))
                    {
                        extensions.Add(ext);
                    }
                }
            }

            return extensions.ToArray();
        }

        static readonly Lazy<StringBuilder> Buffer = new Lazy<StringBuilder>(() => new StringBuilder(256));
    }
}
