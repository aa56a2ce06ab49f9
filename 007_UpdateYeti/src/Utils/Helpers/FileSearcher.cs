using System.Collections.Generic;
using System.IO;

namespace UpdateYeti.Utils.Helpers
{
    public static class FileSearcher
    {
        /// <summary>
        /// Every shortcut (*.lnk) in the folder and its subfolders; folders that cannot be read are
        /// skipped.
        /// </summary>
        public static IEnumerable<string> FindAllLinkFiles(string folder)
        {
            return Directory.EnumerateFiles(folder, "*.lnk", new EnumerationOptions { RecurseSubdirectories = true, IgnoreInaccessible = true });
        }
    }
}
