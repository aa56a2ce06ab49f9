/*
 * Finds installed programs by scanning install roots and turning each subfolder into a
 * FileSystemApplication that records its executables, a best-guess main exe and an uninstaller.
 * FindStuffInProgramsDirectory gathers the roots and calls FindEntries on each. FindEntries visits
 * each root's subfolders in parallel, applies forwarding, the ignore lists and recursion into
 * collection folders, and builds each entry with the constructor, which searches for exes and
 * ranks them. Static lists and maps loaded once from C.U are shared, read-only, by all calls.
 * FileSize is computed by folderSize on its first read and cached.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading.Tasks;
using AlbeLix.Tools.Application;
using UpdateYeti.Utils.Test;

namespace UpdateYeti.Model {
    public class FileSystemApplication {
        private const string Google = "Google";
        private const string Chrome = @"\Chrome";
        private const string Star = " * ";
        public string Folderpath { get; set; }
        public string Foldername { get; set; }
        /// <summary>
        /// -1 means the size has not been computed yet. folderSize returns 0 when its scan fails,
        /// and that 0 is cached like a real size and never recomputed.
        /// </summary>
        private long _fileSize = -1;
        public long FileSize { get { if (_fileSize < 0) { _fileSize = folderSize(Folderpath); } return _fileSize; } }

        private List<string> _exePaths = new List<string>();
        public List<string> ExePaths { get { return _exePaths; } set { _exePaths = value; } }

        public string Exe { get; set; }
        public string UnInstallerPath { get; set; }

        /// <summary>
        /// Collects every exe directly in the folder, then every exe at any depth below its
        /// children, and picks Exe and UnInstallerPath from the combined list. Errors are logged
        /// and the partly filled object is still returned.
        /// </summary>
        public FileSystemApplication(DirectoryInfo folder) {
            try {
                Foldername = folder.Name;
                Folderpath = folder.FullName;

                string[] exes = ExePath(Folderpath, true);
                if (exes != null && exes.Count() != 0) ExePaths.AddRange(exes);
                DirectoryInfo[] folders = null;
                bool recognized = false;
                // Keys are path suffixes and values are comma-separated subfolder names. Each
                // existing subfolder overwrites folders, so the last one wins. Example: key "Foo"
                // with value "bin,app", where both exist, scans the children of Foo\app.
                foreach (var forwarding in FolderForwarding) {
                    if (folder.FullName.EndsWith(forwarding.Key)) {
                        string[] subfolders = forwarding.Value.Split(',');
                        foreach (string subfolder in subfolders) {
                            string subfolderPath = folder.FullName + "\\" + subfolder;
                            if (Directory.Exists(subfolderPath)) {
                                recognized = true;
                                folders = new DirectoryInfo(subfolderPath).GetDirectories();
                            }
                        }
                    }
                }
                // Without a forwarding match, the folder's own immediate children are scanned.
                if (!recognized) folders = folder.GetDirectories();

                foreach (DirectoryInfo childFolder in folders) {
                    // A child that throws is skipped silently. exes then still holds the previous
                    // result, and the Contains check below keeps those paths from being added
                    // twice.
                    try {
                        exes = ExePath(childFolder.FullName);
                    } catch (Exception) {
                    }
                    if (exes != null && exes.Count() != 0) {
                        foreach (var s in exes) {
                            if (!ExePaths.Contains(s)) ExePaths.Add(s);
                        }
                    }
                }

                // Returning here leaves Exe and UnInstallerPath null.
                if (ExePaths.Count() == 0) {
                    Static.Logger.Log("No .exe files found" + Foldername);
                    return;
                }

                string exeTemp = null;
                bool foundRightFolderName = false;
                foreach (string executable in ExePaths) {
                    string fileNameWithExtension = Path.GetFileName(executable);
                    string fileName = Path.GetFileNameWithoutExtension(executable);

                    if (fileNameWithExtension == null || fileName == null) continue;

                    // The "unins" prefix is case-sensitive and the "unwise" test is not. The last
                    // uninstaller in list order wins. Uninstallers are never chosen as Exe, and
                    // they are still recorded after an exact name match.
                    if (fileNameWithExtension.StartsWith("unins") ||
                        fileNameWithExtension.ToLowerInvariant().StartsWith("unwise")) {
                        UnInstallerPath = executable;
                        continue;
                    }
                    // After an exact folder-name match, no later exe can replace Exe.
                    if (foundRightFolderName) {
                        continue;
                    }
                    // Get the most fitting exe
                    if (fileName.ToLowerInvariant() == Foldername.ToLowerInvariant() ||
                        fileName.ToLowerInvariant() == Foldername.ToLowerInvariant().Replace(" ", String.Empty)) {
                        Exe = executable;
                        foundRightFolderName = true;
                        continue;
                    }
                    // The first candidate is always taken. A later one replaces it if its file
                    // name contains the folder name, or if its full path contains the folder name
                    // without spaces. Every path lies under Folderpath, so when Foldername has no
                    // spaces the path test matches and each later candidate overwrites Exe.
                    if (Exe == null || fileNameWithExtension.ToLowerInvariant().Contains(Foldername.ToLowerInvariant())
                        || executable.ToLowerInvariant().Contains(Foldername.ToLowerInvariant().Replace(" ", String.Empty))
                        ) Exe = executable;
                    else {
                        // The last exe that did not match is kept as a fallback for when Exe stays
                        // empty.
                        exeTemp = executable;
                    }
                }

                if (String.IsNullOrWhiteSpace(Exe))
                    Exe = exeTemp;

                // At this point exes holds the last list scanned: the last child's, or the
                // top-level list when there were no children.
                if (String.IsNullOrWhiteSpace(Exe) && exes != null && exes.Count() > 0) {
                    Exe = exes[0];
                }
            } catch (Exception e) {
                Static.Logger.Log("ERROR201 in FindStuffInProgramsDirectory: " + e.ToString());
            }

        }

        public override string ToString() {
            return Folderpath;
        }

        /// <summary>
        /// These static lists are read from C.U once, when the type is first used, and are only
        /// read afterwards.
        /// </summary>
        private static IEnumerable<string> ignoredFolders = C.U.GetListOfStrings("IgnoreFolders");
        /// <summary>
        /// Starts as true, but FindEntries sets it to false on every entry it enqueues.
        /// </summary>
        private bool _isX86 = true;
        private static Dictionary<string, string> _folderForwarding = C.U.GetDictionaryOfStrings("FolderForwarding");
        private static Dictionary<string, string> FolderForwarding {
            get { return _folderForwarding; }
        }
        private static IEnumerable<string> KnownSoftwareLocations = C.U.GetListOfStrings("KnownSoftwareLocations");
        private static IEnumerable<string> IgnoreItemsIfInPath = C.U.GetListOfStrings("IgnoreIfItemsInPath");
        private static IEnumerable<string> KnownCollectionFolders = C.U.GetListOfStrings("KnownCollectionFolders");

        /// <summary>
        /// Roots are scanned in this order: ProgramFiles, ProgramFilesX86 (skipped when blank),
        /// KnownSoftwareLocations, then stored AdditionalFolder_ entries. The first two have
        /// separate try blocks, so a failure in one root keeps the results from the other. Results
        /// are appended without cross-root deduplication.
        /// </summary>
        public static List<FileSystemApplication> FindStuffInProgramsDirectory() {
            List<FileSystemApplication> list = new List<FileSystemApplication>();
            try {
                string programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                list = FindEntries(programFiles);
            } catch (Exception e) {
                Static.Logger.Log("ERROR01 in FindStuffInProgramsDirectory: " + e.ToString());
            }

            try {
                string programFilesX86 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
                if (!String.IsNullOrWhiteSpace(programFilesX86)) list.AddRange(FindEntries(programFilesX86));
            } catch (Exception e) {
                Static.Logger.Log("ERROR02 in FindStuffInProgramsDirectory: " + e.ToString());
            }
            // The root of the system folder's drive, e.g. "C:\". Non-%localappdata% locations are
            // appended to it directly, so they are written relative to that root.
            var systemDriveRoot = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System));
            var localappdata = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            var settingEntries = Static.PersistentStore.GetEntriesThatStartWith("AdditionalFolder_");
            try {
                foreach (string location in KnownSoftwareLocations) {

                    // Example: "%localappdata%\Programs" becomes the LocalApplicationData path
                    // followed by "\Programs".
                    if (location.StartsWith("%localappdata%")) {
                        if (Directory.Exists(localappdata + location.Replace("%localappdata%", String.Empty)))
                            list.AddRange(FindEntries(localappdata + location.Replace("%localappdata%", String.Empty)));
                    } else if (Directory.Exists(systemDriveRoot + location))
                        list.AddRange(FindEntries(systemDriveRoot + location));
                }
                foreach (var settingsEntry in settingEntries) {
                    // The folder path is stored in the key after the prefix, and the value is not
                    // used. Example: "AdditionalFolder_D:\Apps" gives "D:\Apps".
                    string path = settingsEntry.Key.Substring("AdditionalFolder_".Length);
                    if (!String.IsNullOrWhiteSpace(path) && Directory.Exists(path))
                        list.AddRange(FindEntries(path));
                }

            } catch (Exception e) {
                // One try covers both loops, so an exception in either one stops both. What was
                // already added is kept.
                if (C.SilentLoggingActivated) C.ReportBug(e, true);
                else {
                    Static.Logger.Log("NoReport: " + e);
                }
            }
            if (list.Count == 0)
                Static.Logger.Log("WTF? Nothing here?");
            return list;
        }


        /// <summary>
        /// On .NET Framework this attribute lets the catch blocks below also receive
        /// corrupted-state exceptions.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public static List<FileSystemApplication> FindEntries(string path, bool x86Folder = true) {

            // A concurrent queue because the parallel body enqueues from several threads. Result
            // order is not deterministic.
            ConcurrentQueue<FileSystemApplication> list = new ConcurrentQueue<FileSystemApplication>();
            if (!Directory.Exists(path)) return list.ToList();
            try {
                DirectoryInfo directoryInfo = new DirectoryInfo(path);
                // Each subfolder is handled on its own. A return inside the lambda acts like
                // continue, and per-folder exceptions are logged without stopping the other
                // folders.
                Parallel.ForEach(directoryInfo.GetDirectories(), folder => {
                    try {
                        //if we Got forwarded then we need to go here
                        foreach (var folderInfo in FolderForwarding) {
                            if (folder.FullName.EndsWith(folderInfo.Key)) {
                                string[] folders = folderInfo.Value.Split(',');
                                foreach (string subfolder in folders) {
                                    string subfolderPath = folder.FullName + "\\" + subfolder;
                                    if (Directory.Exists(subfolderPath)) {
                                        // Unlike the constructor, this replaces the folder itself,
                                        // so the entry is named after the forwarded subfolder. The
                                        // last existing subfolder wins.
                                        folder = new DirectoryInfo(subfolderPath);
                                    }
                                }
                            }
                        }
                        //Check again for folder like C:\ProgramData that does not exist in some systems
                        if (!Directory.Exists(folder.FullName)) return;
                        //Check for folder we know to be bullshit
                        bool skipFolder = false;
                        // Names are compared exactly, with case, against the folder's own name.
                        foreach (string folderName in ignoredFolders) {
                            if (folder.Name == folderName) {
                                skipFolder = true;
                            }
                        }
                        if (skipFolder) return;

                        // Hidden or system folders produce no entry and no log line.
                        if (folder.Exists && !folder.Attributes.HasFlag(FileAttributes.Hidden) &&
                            !folder.Attributes.HasFlag(FileAttributes.System)) {

                            bool shouldIgnore = false;
                            // Folders whose path contains "Windows10PrivacyFix" are exempt from
                            // the path-substring ignore list.
                            if (!folder.FullName.Contains("Windows10PrivacyFix")) {
                                foreach (string ignoreItem in IgnoreItemsIfInPath) {
                                    if (folder.FullName.Contains(ignoreItem))
                                        shouldIgnore = true;
                                }
                            }
                            if (!shouldIgnore) {
                                //Collection Folder and Duplicate Folder checks
                                foreach (string collectionFolder in KnownCollectionFolders) {
                                    if (folder.Name == collectionFolder) {
                                        // Each child of a collection folder becomes its own entry
                                        // through recursion. The collection folder itself still
                                        // falls through and gets an entry too.
                                        foreach (FileSystemApplication nestedEntry in FindEntries(folder.FullName)) {
                                            list.Enqueue(nestedEntry);
                                        }
                                    }
                                }

                                FileSystemApplication fileSystemApplication = new FileSystemApplication(folder);

                                //We need to return folders that have no files but a subfolder such as OptionalFeatures
                                if (fileSystemApplication.ExePaths.Count == 0 && Directory.Exists(fileSystemApplication.Folderpath) && (new DirectoryInfo(fileSystemApplication.Folderpath)).EnumerateFileSystemInfos().Count() < 1) {
                                    Static.Logger.Log("Ignored " + folder + " for having no files!");

                                    return;
                                }
                                bool isDuplicate = false;
                                foreach (FileSystemApplication queuedEntry in list) {
                                    // Two entries are duplicates when they resolve to the same Exe
                                    // path. An empty Exe never counts as a duplicate.
                                    if (!String.IsNullOrWhiteSpace(fileSystemApplication.Exe)
                                        && fileSystemApplication.Exe == queuedEntry.Exe) {
                                        isDuplicate = true;
                                        Static.Logger.Log("Double Entry: " +
                                                                                      fileSystemApplication.Foldername);
                                    }
                                }
                                if (!isDuplicate) {
                                    // Every entry enqueued here, including those from recursion,
                                    // is marked as not x86.
                                    fileSystemApplication.IsX86 = false;
                                    list.Enqueue(fileSystemApplication);
                                }
                            } else {
                                Static.Logger.Log("IGNORED: " + folder.FullName);
                            }
                        }
                        return;
                    }
                    catch (UnauthorizedAccessException e) {
                        Static.Logger.Log("WARN UnauthorizedAccessException (" + folder.FullName + "): " + System.Environment.NewLine + e.ToString());
                    }
                    catch (ArgumentException e) {
                        Static.Logger.Log("WARN ArgumentException (" + folder.FullName + "): " + System.Environment.NewLine + e.ToString());
                    }
                    catch (DirectoryNotFoundException e) {
                        Static.Logger.Log("WARN DirectoryNotFoundException (" + folder.FullName + "): " + System.Environment.NewLine + e.ToString());
                    }
                    catch (IOException e) {
                        Static.Logger.Log("WARN IOException (" + folder.FullName + "): " + System.Environment.NewLine + e.ToString());
                    }
                    catch (IndexOutOfRangeException e) {
                        // For this exception the log also lists every entry queued so far.
                        Static.Logger.Log("WARN IndexOutOfRangeException (" + folder.FullName + "): " + System.Environment.NewLine + e.ToString());
                        Static.Logger.Log("List.Count:" + list.Count);
                        foreach (var s in list) {
                            Static.Logger.Log(s.Folderpath);
                        }
                        Static.Logger.Log("NoReport: " + e);
                    }
                    catch (Exception e) {
                        Static.Logger.Log("ERROR This path did not work (" + folder.FullName + "): " + System.Environment.NewLine + e.ToString());
                        Static.Logger.Log("NoReport: " + e);
                    }
                }); //end of Parallel
            } catch (Exception e) {
                Static.Logger.Log("ERROR Top Level path did throw Exception " + e.Message + " : " + System.Environment.NewLine + System.Environment.NewLine + path);
                if (C.SilentLoggingActivated) C.ReportBug(e, true);
                else {
                    Static.Logger.Log("NoReport: " + e);
                }

            }
            return list.ToList();
        }

        /// <summary>
        /// Defaults to true. FindEntries sets it to false on the entries it returns.
        /// </summary>
        public bool IsX86 {
            get { return _isX86; }
            set { _isX86 = value; }
        }

        /// <summary>
        /// Sums the sizes of the files that Win32FolderScanner finds under the folder. Returns 0 if
        /// the scan throws before the sum is assigned.
        /// </summary>
        public static long folderSize(string folder) {
            long size = 0;

            // Special handling for Google Chrome as they have incorrectly designed their Updatemechanism
            // according to http://stackoverflow.com/a/13492788/1200847
            if (folder.EndsWith(Google)) {
                // Example: "...\Google" is measured as "...\Google\Chrome" when that folder
                // exists. Otherwise the Google folder itself is measured.
                string newFolder = folder + Chrome;
                if (Directory.Exists(newFolder)) return folderSize(newFolder);
            }

            IEnumerable<Win32FolderScanner.Win32FindData> files = null;

            try {
                Win32FolderScanner scanner = new Win32FolderScanner();
                files = scanner.FindAllFilesIn(folder);

                ConcurrentQueue<long> sizes = new ConcurrentQueue<long>();
                // Each size is rebuilt from its high and low 32-bit halves. For example, high 1
                // and low 5 give 4294967296 + 5 = 4294967301.
                Parallel.ForEach(files, file => sizes.Enqueue((((long)file.nFileSizeHigh) << 32) + file.nFileSizeLow));
                size = sizes.Sum();
                return size;
            }
            catch (Exception e) {
                // With silent logging active, the names of the files found are logged before the
                // error is reported.
                if (files != null && C.SilentLoggingActivated) {
                    Static.Logger.Log("[ERROR] files that we went through: ");

                    var sb = new StringBuilder();
                    foreach (var file in files) {
                        sb.AppendLine(file.cFileName);
                    }
                    Static.Logger.Log(sb.ToString());
                }
                if (C.SilentLoggingActivated) C.ReportBug(e, true);
                else {
                    Static.Logger.Log("NoReport: " + e);
                }
                return size;
            }
        }

        /// <summary>
        /// Returns null when the folder does not exist, otherwise the full paths of its *.exe
        /// files. By default it searches every subdirectory, and with onlyTopLevel only the folder
        /// itself.
        /// </summary>
        public static string[] ExePath(string folder, bool onlyTopLevel = false) {
            if (!Directory.Exists(folder)) return null;
            return onlyTopLevel ? Directory.GetFiles(folder, "*.exe", SearchOption.TopDirectoryOnly) : Directory.GetFiles(folder, "*.exe", SearchOption.AllDirectories);
        }

    }
}
