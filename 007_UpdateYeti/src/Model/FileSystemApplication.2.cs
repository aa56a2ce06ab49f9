/*
 * Scans install locations and builds one FileSystemApplication per top-level subfolder, guessing
 * each one's main executable and uninstaller from the .exe files inside it.
 * FindStuffInProgramsDirectory gathers the roots (both Program Files folders, configured known
 * locations, and stored additional folders) and calls FindEntries on each. FindEntries handles
 * every immediate subfolder of a root on parallel workers. It applies folder forwarding, the
 * ignore lists and recursion into collection folders, then constructs an instance per folder. The
 * constructor lists .exe files and picks Exe by comparing their names with the folder name.
 * FileSize is computed lazily through folderSize, and the static lists are only read, so the
 * parallel workers share them.
 */
using AlbeLix.Tools.Application.Static;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading.Tasks;
using UpdateYeti.Utils.Test;

namespace UpdateYeti.Model
{
    public class FileSystemApplication
    {
        /// <summary>
        /// Compared by exact, case-sensitive name equality in FindEntries; a matching subfolder is
        /// skipped without a log entry.
        /// </summary>
        static IEnumerable<String> ignoredFolders = C.U.GetListOfStrings("IgnoreFolders");
        /// <summary>
        /// Keys are matched as a suffix of a folder's full path, and values are comma-separated
        /// subfolder names; the constructor and FindEntries use an existing listed subfolder in
        /// place of the matched folder.
        /// </summary>
        static Dictionary<String, String> _folderForwarding = C.U.GetDictionaryOfStrings("FolderForwarding");
        /// <summary>
        /// Entries starting with the literal token %localappdata% are resolved under the local
        /// application data folder; all others are appended to the system drive root.
        /// </summary>
        static IEnumerable<String> KnownSoftwareLocations = C.U.GetListOfStrings("KnownSoftwareLocations");
        /// <summary>
        /// Substrings tested against a folder's full path; any hit makes FindEntries log the folder
        /// as IGNORED and skip it.
        /// </summary>
        static IEnumerable<String> IgnoreItemsIfInPath = C.U.GetListOfStrings("IgnoreIfItemsInPath");
        /// <summary>
        /// Folder names whose subfolders FindEntries scans recursively as separate applications.
        /// </summary>
        static IEnumerable<String> KnownCollectionFolders = C.U.GetListOfStrings("KnownCollectionFolders");
        /// <summary>
        /// folderSize uses these two values to redirect a path ending in "Google" to its "\Chrome"
        /// subfolder, e.g. "C:\Program Files\Google" becomes "C:\Program Files\Google\Chrome" when
        /// that exists.
        /// </summary>
        private const String Google = "Google";
        private const String Chrome = "\\Chrome";
        private const String Star = " * ";
        public String Folderpath { get; set; }
        public String Foldername { get; set; }

        private static Dictionary<String, String> FolderForwarding
        {
            get
            {
                return _folderForwarding;
            }
        }

        public override String ToString()
        {
            return Folderpath;
        }

        /// <summary>
        /// -1 means not yet computed; folderSize returns 0 on failure, so a failed scan is cached
        /// as 0 and not retried.
        /// </summary>
        private long _fileSize = -1;
        public long FileSize
        {
            get
            {
                if (_fileSize < 0)
                {
                    _fileSize = folderSize(Folderpath);
                }
                return _fileSize;
            }
        }
        private List<string> _exePaths = new List<string>();
        public List<String> ExePaths
        {
            get
            {
                return _exePaths;
            }
            set
            {
                _exePaths = value;
            }
        }
        public String Exe { get; set; }
        public String UnInstallerPath { get; set; }
        bool _isX86 = true;

        /// <summary>
        /// Never throws: any failure is logged at the end and leaves a partly filled instance.
        /// ExePaths gets the folder's own top-level .exe files first, then the recursive results of
        /// each subfolder.
        /// </summary>
        public FileSystemApplication(DirectoryInfo folder)
        {
            try
            {
                Foldername = folder.Name;
                Folderpath = folder.FullName;
                var files = ExePath(Folderpath, true);
                if (files != null && files.Count() != 0)
                {
                    ExePaths.AddRange(files);
                }

                DirectoryInfo[] dirs = null;
                var hasForwarding = false;

                // With forwarding, the subdirectories of the forwarded subfolder are scanned
                // instead of the folder's own; if several listed subfolders exist, the last one
                // found wins.
                foreach (var item in FolderForwarding)
                {
                    if (folder.FullName.EndsWith(item.Key))
                    {
                        var xfolders = item.Value.Split(',');
                        foreach (var p in xfolders)
                        {
                            var cp = folder.FullName + "\\" + p;
                            if (Directory.Exists(cp))
                            {
                                hasForwarding = true;
                                dirs = new DirectoryInfo(cp).GetDirectories();
                            }
                        }
                    }
                }
                if (!hasForwarding)
                {
                    dirs = folder.GetDirectories();
                }

                // A subfolder whose scan throws is skipped silently, and files then keeps its
                // previous value; the Contains check below keeps ExePaths free of repeated paths
                // either way.
                foreach (var dir in dirs)
                {
                    try
                    {
                        files = ExePath(dir.FullName);
                    }
                    catch (Exception)
                    {

                    }
                    if (files != null && files.Count() != 0)
                    {
                        foreach (var file in files)
                        {
                            if (!ExePaths.Contains(file))
                            {
                                ExePaths.Add(file);
                            }
                        }
                    }
                }

                if (ExePaths.Count() == 0)
                {
                    Logger.Log("No .exe files found" + Foldername);
                }
                else
                {
                    // Selection pass over ExePaths. guess holds the latest item that passed none
                    // of the tests and is used only if Exe stays empty.
                    String guess = null;
                    bool foundInPath = false;
                    foreach (var item in ExePaths)
                    {
                        var fileName = Path.GetFileName(item);
                        var fileNameOnly = Path.GetFileNameWithoutExtension(item);
                        if (fileName == null || fileNameOnly == null)
                        {
                            continue;
                        }

                        // "unins" is matched case-sensitively and "unwise" case-insensitively; a
                        // later uninstaller overwrites an earlier one, and uninstallers are still
                        // collected after an exact match.
                        if (fileName.StartsWith("unins") || fileName.ToLowerInvariant().StartsWith("unwise"))
                        {
                            UnInstallerPath = item;
                            continue;
                        }
                        if (foundInPath)
                        {
                            continue;
                        }
                        // Exact match ignoring case, with or without the folder name's spaces:
                        // folder "Foo Bar" matches "foobar.exe" or "Foo Bar.exe". After an exact
                        // match, later non-uninstaller items are skipped.
                        if (fileNameOnly.ToLowerInvariant() == Foldername.ToLowerInvariant() || fileNameOnly.ToLowerInvariant() == Foldername.ToLowerInvariant().Replace(" ", ""))
                        {
                            Exe = item;
                            foundInPath = true;
                            continue;
                        }
                        // The first candidate always fills an empty Exe, and later items replace
                        // it when their name contains the folder name. Every item path contains
                        // the folder's own path, so for a folder name without spaces the path test
                        // holds for each item, and the last one wins unless an exact match came
                        // first.
                        if (Exe == null || fileName.ToLowerInvariant().Contains(Foldername.ToLowerInvariant()) ||
                            item.ToLowerInvariant().Contains(Foldername.ToLowerInvariant().Replace(" ", "")))
                        {
                            Exe = item;
                            continue;
                        }
                        guess = item;

                    }
                    if (String.IsNullOrWhiteSpace(Exe))
                    {
                        Exe = guess;
                    }
                    // files here is the list from the last folder scanned in the loop above, not
                    // the whole of ExePaths.
                    if (String.IsNullOrWhiteSpace(Exe) && files != null && files.Count() > 0)
                    {
                        Exe = files[0];
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Log("ERROR201 in FindStuffInProgramsDirectory: " + exception);
            }
        }

        /// <summary>
        /// Each root has its own try block, so a failure on one root still lets the others be
        /// scanned. Results are appended with no deduplication across roots.
        /// </summary>
        public static List<FileSystemApplication> FindStuffInProgramsDirectory()
        {
            List<FileSystemApplication> result = new List<FileSystemApplication>();
            String pf;
            try
            {
                pf = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                // Replaces the empty list, so a failure here leaves result empty but still usable
                // for the appends below.
                result = FindEntries(pf);
            }
            catch (Exception exception)
            {
                Logger.Log("ERROR01 in FindStuffInProgramsDirectory: " + exception);
            }
            String pfx86;
            try
            {
                pfx86 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
                if (!String.IsNullOrWhiteSpace(pfx86))
                {
                    result.AddRange(FindEntries(pfx86));
                }
            }
            catch (Exception exception)
            {
                Logger.Log("ERROR02 in FindStuffInProgramsDirectory: " + exception);
            }

            // Path.GetPathRoot gives a root such as "C:\", so a known location "Games" resolves to
            // "C:\Games".
            var driveLetter = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System));
            var local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

            // Each stored key carries the folder path after the prefix, e.g.
            // "AdditionalFolder_D:\Tools" names "D:\Tools".
            var directoryEntries = PersistentStore.GetEntriesThatStartWith("AdditionalFolder_");

            // One exception here ends both loops, so the remaining known and stored locations are
            // not scanned.
            try
            {
                foreach (var item in KnownSoftwareLocations)
                {
                    if (item.StartsWith("%localappdata%"))
                    {
                        // The token is case-sensitive: "%localappdata%\Programs" becomes the local
                        // application data path followed by "\Programs".
                        if (Directory.Exists(local + item.Replace("%localappdata%", String.Empty)))
                        {
                            result.AddRange(FindEntries(local + item.Replace("%localappdata%", String.Empty)));
                        }
                    }
                    else if (Directory.Exists(driveLetter + item))
                    {
                        result.AddRange(FindEntries(driveLetter + item));
                    }
                }

                foreach (var item in directoryEntries)
                {
                    var fPathFromStore = item.Key.Substring("AdditionalFolder_".Length);
                    // Empty or missing stored paths are skipped instead of being passed to
                    // FindEntries.
                    if (String.IsNullOrWhiteSpace(fPathFromStore) || !Directory.Exists(fPathFromStore))
                    {
                        continue;
                    }
                    result.AddRange(FindEntries(fPathFromStore));
                }
            }
            catch (Exception exception)
            {
                if (C.SilentLoggingActivated)
                {
                    C.ReportBug(exception, true);
                }
                else
                {
                    Logger.Log("NoReport: " + exception);
                }
            }
            if (result.Count == 0)
            {
                Logger.Log("WTF? Nothing here?");
            }
            return result;
        }

        /// <summary>
        /// On .NET Framework this attribute lets the method's catch blocks also receive
        /// corrupted-state exceptions.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public static List<FileSystemApplication> FindEntries(string path, bool x86Folder = true)
        {
            // ConcurrentQueue because the parallel workers below enqueue at the same time; a
            // missing path yields an empty list.
            var list = new ConcurrentQueue<FileSystemApplication>();

            if (!Directory.Exists(path))
            {
                return list.ToList();
            }

            try
            {
                var top = new DirectoryInfo(path);

                var level1 = top.GetDirectories();

                // Runs once per first-level subfolder. Each failure is caught and logged per
                // folder, so one bad folder does not stop the others.
                Action<DirectoryInfo> action = (folder) =>
                {
                    try
                    {
                        // Replaces folder itself with the last existing forwarded subfolder, so
                        // the application is built from that subfolder's path and name.
                        foreach (var item in FolderForwarding)
                        {
                            if (folder.FullName.EndsWith(item.Key))
                            {
                                var xfolders = item.Value.Split(',');
                                foreach (var p in xfolders)
                                {
                                    var cp = folder.FullName + "\\" + p;
                                    if (Directory.Exists(cp))
                                    {
                                        folder = new DirectoryInfo(cp);
                                    }
                                }
                            }
                        }

                        if (!Directory.Exists(folder.FullName))
                        {
                            return;
                        }
                        bool doIgnore = false;
                        foreach (var item in ignoredFolders)
                        {
                            if (folder.Name == item)
                            {
                                doIgnore = true;
                            }
                        }

                        if (doIgnore)
                        {
                            return;
                        }
                        
                        // Hidden or system folders are skipped, as is a folder that has vanished.
                        if (!(folder.Exists && !folder.Attributes.HasFlag(FileAttributes.Hidden) && !folder.Attributes.HasFlag(FileAttributes.System)))
                        {
                            return;
                        }

                        bool ignoreIfFolderNameInPath = false;
                        foreach (var item in IgnoreItemsIfInPath)
                        {
                            if (folder.FullName.Contains(item))
                            {
                                ignoreIfFolderNameInPath = true;
                            }
                        }

                        if (!ignoreIfFolderNameInPath)
                        {
                            // A collection folder's subfolders become separate entries through
                            // recursion. The collection folder is then still built as an
                            // application in its own right below.
                            foreach (var item in KnownCollectionFolders)
                            {
                                if (folder.Name == item)
                                {
                                    foreach (var fsa in FindEntries(folder.FullName))
                                    {
                                        list.Enqueue(fsa);
                                    }
                                }
                            }

                            var app = new FileSystemApplication(folder);

                            // Drops only folders with no .exe and no entries at all; a folder with
                            // files but no executable is kept.
                            if (app.ExePaths.Count == 0 && Directory.Exists(app.Folderpath) && new DirectoryInfo(app.Folderpath).EnumerateFileSystemInfos().Count() < 1)
                            {
                                Logger.Log("Ignored " + folder + " for having no files!");
                                return;
                            }

                            bool isDuplicate = false;
                            // Enumerating a ConcurrentQueue works on a snapshot, so concurrent
                            // Enqueue calls do not break this loop. Duplicates are detected only
                            // by non-empty, case-sensitive equal Exe values.
                            foreach (var item in list)
                            {
                                if (!String.IsNullOrWhiteSpace(app.Exe))
                                {
                                    if (app.Exe == item.Exe)
                                    {
                                        isDuplicate = true;
                                        Logger.Log("Double Entry: " + app.Foldername);
                                    }
                                }
                            }


                            if (!isDuplicate)
                            {
                                // Every entry enqueued here gets IsX86 set to false, whatever the
                                // root or the x86Folder argument.
                                app.IsX86 = false;
                                list.Enqueue(app);
                            }
                            
                        }
                        else
                        {
                            Logger.Log("IGNORED: " + folder.FullName);
                        }
                    }
                    catch (UnauthorizedAccessException unauthorizedAccessException)
                    {
                        Logger.Log("WARN UnauthorizedAccessException (" + folder.FullName + "): " + Environment.NewLine + unauthorizedAccessException);
                        return;
                    }
                    catch (ArgumentException argumentException)
                    {
                        Logger.Log("WARN ArgumentException (" + folder.FullName + "): " + Environment.NewLine + argumentException);
                        return;
                    }
                    catch (DirectoryNotFoundException directoryNotFoundException)
                    {
                        Logger.Log("WARN DirectoryNotFoundException (" + folder.FullName + "): " + Environment.NewLine + directoryNotFoundException);
                        return;
                    }
                    catch (IOException ioExecption)
                    {
                        Logger.Log("WARN IOException (" + folder.FullName + "): " + Environment.NewLine + ioExecption);
                        return;
                    }
                    catch (IndexOutOfRangeException indexOutOfRangeException)
                    {
                        Logger.Log("WARN IndexOutOfRangeException (" + folder.FullName + "): " + Environment.NewLine + indexOutOfRangeException);
                        Logger.Log("List.Count:"+list.Count);
                        foreach (var item in list)
                        {
                            Logger.Log(item.Folderpath);
                        }

                        Logger.Log("NoReport: " + indexOutOfRangeException);
                    }
                    catch (Exception ex)
                    {
                        Logger.Log("ERROR This path did not work (" + folder.FullName + "): " + Environment.NewLine + ex);
                        Logger.Log("NoReport: " + ex);
                    }
                };

                // Blocks until every subfolder has been handled. The outer catch mostly covers a
                // failure to list the root, and the entries queued before it are still returned.
                Parallel.ForEach(level1, action);
            }
            catch (Exception ex)
            {
                Logger.Log("ERROR Top Level path did throw Exception " + ex.Message + " : " + Environment.NewLine + Environment.NewLine + path);
                if (C.SilentLoggingActivated)
                {
                    C.ReportBug(ex, true);
                }
                else
                {
                    Logger.Log("NoReport: " + ex);
                }
            }
            return list.ToList();
        }

        public bool IsX86
        {
            get
            {
                return _isX86;
            }
            set
            {
                _isX86 = value;
            }
        }
        /// <summary>
        /// Returns the summed byte size of the files the scanner reports, or 0 if scanning throws.
        /// Depending on C.SilentLoggingActivated, the exception goes to C.ReportBug or is logged as
        /// "NoReport".
        /// </summary>
        public static long folderSize(string folder)
        {
            long folderSize = 0;

            if (folder.EndsWith(Google))
            {
                var right = folder + Chrome;
                if (Directory.Exists(right))
                {
                    return FileSystemApplication.folderSize(right);
                }
            }

            IEnumerable<UpdateYeti.Utils.Test.Win32FolderScanner.Win32FindData> files = null;
            try
            {
                var xyz = new Win32FolderScanner();
                files = xyz.FindAllFilesIn(folder);

                var allsizes = new ConcurrentQueue<long>();
                Parallel.ForEach(files, (file) =>
                {
                    // Joins the two 32-bit halves of a file size: high 1 and low 5 give 4294967296
                    // + 5 = 4294967301 bytes.
                    allsizes.Enqueue(((long)file.nFileSizeHigh << 32) + file.nFileSizeLow);
                });
                folderSize = allsizes.Sum();
                return folderSize;
            }
            catch (Exception ex)
            {
                // The names of the files found are logged only when files was obtained and
                // C.SilentLoggingActivated is set.
                if (files != null && C.SilentLoggingActivated)
                {
                    Logger.Log("[ERROR] files that we went through: ");
                    var builder = new StringBuilder();
                    foreach (var item in files)
                    {
                        builder.AppendLine(item.cFileName);
                    }
                    Logger.Log(builder.ToString());
                }
                if (C.SilentLoggingActivated)
                {
                    C.ReportBug(ex, true);
                }
                else
                {
                    Logger.Log("NoReport: " + ex);
                }
                return folderSize;
            }
        }

        /// <summary>
        /// Returns null for a missing folder, which callers check for. Otherwise it returns the
        /// .exe files either directly in the folder or in the whole subtree.
        /// </summary>
        public static String[] ExePath(String folder, bool onlyTopLevel = false)
        {
            if (!Directory.Exists(folder))
            {
                return null;
            }
            if (onlyTopLevel)
            {
                return Directory.GetFiles(folder, "*.exe", SearchOption.TopDirectoryOnly);
            }
            return Directory.GetFiles(folder, "*.exe", SearchOption.AllDirectories);
        }
    }
}
