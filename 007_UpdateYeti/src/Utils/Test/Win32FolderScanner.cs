using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace UpdateYeti.Utils.Test
{
    /// <summary>
    /// Lists all files below a folder with their sizes, through FindFirstFile/FindNextFile on
    /// Windows (fast, no FileInfo per file) and the framework's enumeration elsewhere.
    /// </summary>
    public class Win32FolderScanner
    {
        /// <summary>
        /// This layout must match the native WIN32_FIND_DATAW that FindFirstFile fills: Unicode, a
        /// 260-character name and a 14-character short name. Changing the field order or sizes
        /// garbles every field after the change.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct Win32FindData
        {
            public FileAttributes dwFileAttributes;
            public System.Runtime.InteropServices.ComTypes.FILETIME ftCreationTime;
            public System.Runtime.InteropServices.ComTypes.FILETIME ftLastAccessTime;
            public System.Runtime.InteropServices.ComTypes.FILETIME ftLastWriteTime;
            /// <summary>
            /// The size is split into two halves, size = high * 2^32 + low. For example, high 1 and
            /// low 5 give 4294967301.
            /// </summary>
            public uint nFileSizeHigh;
            public uint nFileSizeLow;
            public uint dwReserved0;
            public uint dwReserved1;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string cFileName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
            public string cAlternateFileName;
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr FindFirstFile(string fileName, out Win32FindData data);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool FindNextFile(IntPtr handle, out Win32FindData data);

        [DllImport("kernel32.dll")]
        private static extern bool FindClose(IntPtr handle);

        public IEnumerable<Win32FindData> FindAllFilesIn(string folder)
        {
            var files = new List<Win32FindData>();
            // On Windows, cFileName holds only the bare file name. Elsewhere it holds the full
            // path, and the attributes and times stay default.
            if (OperatingSystem.IsWindows())
            {
                Scan(folder, files);
                return files;
            }
            foreach (var file in new DirectoryInfo(folder).EnumerateFiles("*", new EnumerationOptions { RecurseSubdirectories = true, IgnoreInaccessible = true }))
            {
                files.Add(new Win32FindData { cFileName = file.FullName, nFileSizeHigh = (uint)(file.Length >> 32), nFileSizeLow = (uint)file.Length });
            }
            return files;
        }

        private static void Scan(string folder, List<Win32FindData> files)
        {
            Win32FindData data;
            var handle = FindFirstFile(Path.Combine(folder, "*"), out data);
            // An invalid handle (-1) means the folder is missing or unreadable, and it is skipped
            // silently.
            if (handle == new IntPtr(-1)) return;
            try
            {
                do
                {
                    // The entries . and .. are skipped so the scan does not revisit the same
                    // folder or its parent. Reparse points are skipped so junctions and links
                    // cannot loop or lead outside the tree.
                    if ((data.dwFileAttributes & FileAttributes.Directory) == 0)
                    {
                        files.Add(data);
                    }
                    else if (data.cFileName != "." && data.cFileName != ".." && (data.dwFileAttributes & FileAttributes.ReparsePoint) == 0)
                    {
                        Scan(Path.Combine(folder, data.cFileName), files);
                    }
                } while (FindNextFile(handle, out data));
            }
            finally
            {
                // Inside finally so the handle is closed even when a nested Scan throws.
                FindClose(handle);
            }
        }
    }
}
