/*
 * Applies special-case fixes to installed-program entries, recommender entries and server-side
 * version data. AdaptRegistryValue matches a program against the AdaptationRegistry entries, which
 * are loaded lazily from the updateable info. For a matched program it relocates the exe and
 * uninstaller with FindFile, settles bitness through AnalyzeBitness, and rewrites the uninstall
 * key and name. AdaptFileSystemEntry sends the program, by name, to handlers that correct version
 * strings or exe paths. The static highestJavaVersion is shared across calls: AdaptRegistryValue
 * and HandleJava both raise it, and HandleJava writes it as the version, so that result depends on
 * every Java entry processed before. AdaptServerInfos normalizes server version strings with
 * configured per-name and global replacements.
 */
using AlbeLix.Tools;
using AlbeLix.Tools.Application;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Text;
using UpdateYeti.Model.Comparing;
using UpdateYeti.Model.Recommender;
using UpdateYeti.Utils;

namespace UpdateYeti.Model.Software
{
    /// <summary> I know it looks shitty
    /// but i don't know how to do it better :D              
    /// </summary>
    public class SpecialRules
    {
        /// <summary>
        /// Highest Java version seen so far, across all programs passed through AdaptRegistryValue
        /// and HandleJava; it is only ever raised, never reset, and starts below any real version.
        /// </summary>
        private static string highestJavaVersion = "0.0.0.1";
        private static VersionNumberComparer VersionNumberComparer = new VersionNumberComparer();
        /// <summary>
        /// Backing field for the lazily built AdaptationRegistry property; it stays null until the
        /// property is first read.
        /// </summary>
        private static List<Dictionary<string, string>> _adaptationRegistry = null;
        // after one splitter follows the value to replace and after another ine it follows the replacement
        private static string[] splitter = new string[] { "__#__" };
        /// <summary>
        /// Read once, during static initialization; keys have the form "name__#__part", and each
        /// value replaces that part in the server version string of the named software.
        /// </summary>
        private static Dictionary<string, string> ReplaceTheseServerVersionStrings = UpdateableInfoProvider.Instance.GetDictionaryOfStrings("ReplaceTheseServerVersionStringsIfNameWith");
        /// <summary>
        /// Substrings that AdaptServerInfos turns into a dot; FilterJavaVersionNumber also loops
        /// over them.
        /// </summary>
        private static List<string> ReplaceTheseServerVersionStringsWithDot = UpdateableInfoProvider.Instance.GetListOfStrings("ReplaceTheseServerVersionStringsWithDot");

        /// <summary>
        /// Returns null for an empty pattern, so the caller ignores that clause. Otherwise it
        /// compares case-insensitively: a trailing '*' means prefix, a leading '*' means suffix,
        /// both mean contains, and none means equality. For example "*java*" matches "Oracle Java
        /// 8", and a lone "*" trims to an empty prefix, which matches anything.
        /// </summary>
        private static bool? DoesMatch(string appValue, string whitelistingValue)
        {
            var startWildcardFound = false;
            var endWildcardFound = false;

            if (whitelistingValue == "") return null;

            // Only the trailing stars are trimmed first, so "**x**" loses all stars at both ends
            // before the comparison.
            if (whitelistingValue.EndsWith("*"))
            {
                endWildcardFound = true;
                whitelistingValue = whitelistingValue.TrimEnd('*');
            }
            if (whitelistingValue.StartsWith("*"))
            {
                startWildcardFound = true;
                whitelistingValue = whitelistingValue.TrimStart('*');
            }

            if (startWildcardFound && endWildcardFound)
            {
                return appValue.ToLowerInvariant().Contains(whitelistingValue.ToLowerInvariant());
            }
            if (endWildcardFound)
            {
                return appValue.ToLowerInvariant().StartsWith(whitelistingValue.ToLowerInvariant());
            }
            if (startWildcardFound)
            {
                return appValue.ToLowerInvariant().EndsWith(whitelistingValue.ToLowerInvariant());
            }
            return appValue.ToLowerInvariant() == whitelistingValue.ToLowerInvariant();
        }

        /// <summary>
        /// Finds the first AdaptationRegistry entry that matches the program. An entry matches when
        /// every clause it could decide came out true and at least one was decided. The clauses
        /// considered are ApplicationName, UpdateInfoUrl, Publisher and UninstallKey. A clause is
        /// skipped when the program's field is null or the pattern is empty. For a matching entry
        /// the method may relocate the exe and uninstaller, sets Is64bit, and rewrites UninstallKey
        /// and ApplicationName. Unmatched programs only get key-based bitness.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public static void AdaptRegistryValue (AppInfoViewModel software)
        {
            if (software == null) return;
            // Declared outside the entry loop, so an entry that turned out false leaves false
            // behind; the next entry therefore needs at least one true clause to match.
            bool? isMatch = null;
            bool pathFound = false;
            Dictionary<string, string> matchEntry = new Dictionary<string, string>();

            // Try matching appInfo values with values out of the updateable json
            foreach (var whiteListingEntry in AdaptationRegistry)
            {
                foreach (var clause in whiteListingEntry)
                {
                    bool? result = null;
                    switch (clause.Key)
                    {
                        case "ApplicationName":
                            if (software.ApplicationName == null) break;
                            result = DoesMatch(software.ApplicationName, whiteListingEntry["ApplicationName"]);
                            if (result != null) isMatch = result;
                            break;
                        case "UpdateInfoUrl":
                            if (software.UpdateInfoUrl == null) break;
                            result = DoesMatch(software.UpdateInfoUrl, whiteListingEntry["UpdateInfoUrl"]);
                            if (result != null) isMatch = result;
                            break;
                        case "Publisher":
                            if (software.Publisher == null) break;
                            result = DoesMatch(software.Publisher, whiteListingEntry["Publisher"]);
                            if (result != null) isMatch = result;
                            break;
                        case "UninstallKey":
                            if (software.UninstallKey == null) break;
                            result = DoesMatch(software.UninstallKey, whiteListingEntry["UninstallKey"]);
                            if (result != null) isMatch = result;
                            break;
                        default:
                            break;
                    }
                    // One failed clause rejects the whole entry, and the remaining clauses are not
                    // evaluated.
                    if (isMatch == false) break;
                }
                if (isMatch == true)
                {
                    matchEntry = whiteListingEntry;
                    break;
                }
            }

            // ApplicationAdaption Handling some special SoftwareAppsSoftwareApps
            // e.g. when their registry Value does not match their exe files... the OpenJDK not matching required Path (.exe) or OracleJDK being in C:\ProgramFiles\Common Files\\Oracle\...
            if (isMatch == true)
            {
                // An ExeName rule points the program at the exe that FindFile locates. Bitness is
                // then read from that file's header rather than from the registry key.
                if (matchEntry.ContainsKey("ExeName") && !string.IsNullOrWhiteSpace(matchEntry["ExeName"]))
                {
                    var correctPath = FindFile(matchEntry["ExeName"], software);

                    if (correctPath != null)
                    {
                        // Replaces the file-system info with one rooted at the found exe's folder,
                        // so the later UninstallExeName search starts from this exe.
                        software.FileSystemInfos = new FileSystemApplication(new DirectoryInfo(Path.GetDirectoryName(correctPath)));
                        software.FileSystemInfos.Exe = correctPath;
                        AnalyzeBitness(software, true);
                        pathFound = true;
                    }
                }
                // if uninstaller does not exist, update doesn't work
                if (matchEntry.ContainsKey("UninstallExeName") && !string.IsNullOrWhiteSpace(matchEntry["UninstallExeName"]))
                {
                    var correctUninstaller = FindFile(matchEntry["UninstallExeName"], software);
                    if (correctUninstaller != null) software.FileSystemInfos.UnInstallerPath = correctUninstaller;
                }
                // Without a found exe, bitness falls back to the wow6432node test on the original
                // uninstall key; this must happen before the key is rewritten, because the new key
                // no longer carries that marker.
                if (!pathFound)
                {
                    AnalyzeBitness(software, false);
                    pathFound = true;
                }
                // trying to find the path which holds in the order "i expect it here" (uninstall key)
                var magicString = "Uninstall\\";
                // The key is cut right after "Uninstall\" and the entry's NewRegistryValue plus a
                // bitness suffix is appended. For example, "...\Uninstall\{ABC}" with
                // NewRegistryValue "Java" on a 64-bit install becomes "...\Uninstall\Java_x64".
                var index = software.UninstallKey.IndexOf(magicString);
                string bitnessSuffix = "_x64";
                if (!software.Is64bit) bitnessSuffix = "_x86";
                software.UninstallKey = software.UninstallKey.Substring(0, index + magicString.Length) + matchEntry["NewRegistryValue"] + bitnessSuffix;

                // Special rules for changing ApplicationName
                // primariliy used for changing *64 bit installs into readble software names
                if (matchEntry.ContainsKey("ChangeApplicationName") && !string.IsNullOrWhiteSpace(matchEntry["ChangeApplicationName"]))
                {
                    software.ApplicationName = matchEntry["ChangeApplicationName"];
                }
            }
            // When Config Entry Empty -> Fallback, Autodetection Bitness
            if (!pathFound) AnalyzeBitness(software, false);


            // ApplicationVersionString Special Rules Java Support
            try
            {
                if (!String.IsNullOrWhiteSpace(software.ApplicationName) && !String.IsNullOrWhiteSpace(software.Publisher))
                {
                    // Only Oracle Java entries feed the shared highestJavaVersion; names
                    // containing "Auto" are excluded.
                    if (software.ApplicationName.Contains("Java") && software.Publisher.Contains("Oracle")
                        && !software.ApplicationName.Contains("Auto") // to avoid the oracle updater which is called Java Auto Updater
                        )
                    {
                        var version = FilterJavaVersionNumber(software.ApplicationVersionString);
                        // The stored value is replaced only when the comparer ranks it below the
                        // new version, so highestJavaVersion only increases.
                        if (version != null && VersionNumberComparer.Compare(SpecialRules.highestJavaVersion, version) == -1) highestJavaVersion = version;
                    }
                }
            }
            catch (Exception e)
            {
                Static.Logger.Log(e);
            }

        }

        /// <summary>
        /// Decides Is64bit. On a 32-bit OS it is always false. With useExeFileCheck, the exe header
        /// decides. Otherwise a key containing "wow6432node" (case-insensitive) means 32-bit and
        /// any other key means 64-bit. If the check throws, for example on a null exe or key,
        /// Is64bit keeps its previous value.
        /// </summary>
        private static void AnalyzeBitness(AppInfoViewModel model, bool useExeFileCheck = false)
        {
            if (!Environment.Is64BitOperatingSystem)
            {
                model.Is64bit = false;
            }
            else if (useExeFileCheck)
            {
                try
                {
                    model.Is64bit = FileSystemTools.Is64bitExecutable(model.FileSystemInfos.Exe);
                }
                catch (Exception) { }
            }
            else
            {
                try
                {
                    model.Is64bit = !(model.UninstallKey.ToLowerInvariant().Contains("wow6432node"));
                }
                catch (Exception) { }
            }
        }

        /// <summary> I know it looks shitty
        /// but i don't know how to do it better :D              
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public static void AdaptFileSystemEntry(AppInfoViewModel model)
        {
            // Fixes up a program by name, and any failure is logged. The Java/AVG check and the
            // Panda-to-WISO chain are separate if-chains. A name can therefore get one handler
            // from each chain, but at most one from the second.
            if (model == null || String.IsNullOrWhiteSpace(model.ApplicationName)) return;

            try
            {
                if (model.ApplicationName.StartsWith("Java"))
                {
                    HandleJava(model);
                }
                else if (model.ApplicationName.Contains("AVG"))
                {
                    HandleAVG(model);
                }
                if (model.ApplicationName.StartsWith("Panda"))
                {
                    HandlePanda(model);
                }
                else if (model.ApplicationName.StartsWith("LingoPad"))
                {
                    HandleLingoPad(model);
                }
                else if (model.ApplicationName.StartsWith("VLC"))
                {
                    HandleVLC(model);
                }
                else if (model.ApplicationName.StartsWith("ROCCAT"))
                {
                    HandleRoccat(model);
                }
                else if (model.ApplicationName.StartsWith("Mozilla Firefox"))
                {
                    HandleFirefox(model);
                }
                else if (model.ApplicationName.Contains("WISO Internet Security"))
                {
                    HandleWiso(model);
                }
            }
            catch (Exception e)
            {
                Static.Logger.Log(e);
            }
        }

        private static void HandleAVG(AppInfoViewModel model)
        {
        }

        /// <summary>
        /// Builds a version from the numbers in each exe's folder path, raises highestJavaVersion
        /// with it, and then writes the shared highest value into this program. That value can come
        /// from an earlier Java program as well.
        /// </summary>
        private static void HandleJava(AppInfoViewModel model)
        {
            try
            {
                foreach (var path in model.FileSystemInfos.ExePaths)
                {
                    var removedPath = path;
                    // Numbers found in the file name are removed from the whole path first, so
                    // only the folder numbers remain; every occurrence of those digits anywhere in
                    // the path is removed.
                    var numbers = StrangeStringUtilsRalrania.extractNumbersFromString(new FileInfo(path).Name);
                    foreach (var numb in numbers)
                    {
                        removedPath = removedPath.Replace(numb.ToString(), string.Empty);
                    }
                    // Strips "x86" so that the folder name "Program Files (x86)" contributes no 86
                    // to the version.
                    if (path.Contains("x86")) removedPath = removedPath.Replace("x86", string.Empty);
                    var pathNumbers = StrangeStringUtilsRalrania.extractNumbersFromString(removedPath);
                    var version = string.Join(".", pathNumbers);
                    if (pathNumbers.Count == 1)
                    {
                        version = "1." + pathNumbers[0].ToString() + ".0.0";
                    }

                    version = FilterJavaVersionNumber(version);
                    if (version != null && VersionNumberComparer.Compare(SpecialRules.highestJavaVersion, version) == -1) highestJavaVersion = version;
                }
                model.ApplicationVersionString = highestJavaVersion;
            }
            catch(Exception e)
            {
                Static.Logger.Log(e);
            }
        }

        private static void HandleWiso(AppInfoViewModel model)
        {
            model.ApplicationVersionString = "2008";
        }

        private static void HandleFirefox(AppInfoViewModel model)
        {
            try
            {
                string filePath = FindFile("firefox.exe", model);
                var info = FileVersionInfo.GetVersionInfo(filePath);
                // Keeps whichever of the registry version and the firefox.exe file version the
                // comparer ranks higher. If no file is found, the call fails, the failure is
                // logged, and the version stays unchanged.
                model.ApplicationVersionString = new VersionNumberComparer().ReturnHigherVersion(model.ApplicationVersionString, info.FileVersion);
            }
            catch(Exception e)
            {
                Static.Logger.Log(e);
            }
        }

        /// <summary>
        /// Turns a digit run into dotted form. For example, "0.0.123" trims to "123", which becomes
        /// "1.2.3." and then "1.2.3" after the trailing dot is removed.
        /// </summary>
        private static void HandleRoccat(AppInfoViewModel model)
        {
            try
            {
                var version = model.ApplicationVersionString;
                // TrimStart removes any mix of leading zeros and dots. An all-zero version becomes
                // empty, so Remove(-1) throws, the exception is logged, and the version is left as
                // it was.
                version = version.TrimStart(new char[] { '0', '.' });
                StringBuilder sb = new StringBuilder();

                foreach (char c in version)
                {
                    sb.Append(c);
                    sb.Append(".");
                }
                version = sb.ToString();
                model.ApplicationVersionString = version.Remove(version.Length - 1);
            }
            catch (Exception e)
            {
                Static.Logger.Log(e);
            }
        }

        /// <summary>
        /// Points the exe at vlc.exe and reads its bitness from the file. If anything throws,
        /// Is64bit falls back to the OS bitness.
        /// </summary>
        private static void HandleVLC(AppInfoViewModel model)
        {
            try
            {
                string filePath = FindFile("vlc.exe", model);
                model.FileSystemInfos.Exe = filePath;
                model.Is64bit = FileSystemTools.Is64bitExecutable(filePath);
            }
            catch (Exception)
            {
                model.Is64bit = Environment.Is64BitOperatingSystem;
            }
        }

        private static void HandleLingoPad(AppInfoViewModel model)
        {
            try
            {
                string filePath = FindFile("LingoPad.exe", model);
                if (filePath == null) return;

                FileVersionInfo info = FileVersionInfo.GetVersionInfo(filePath);
                // A four-part registry version is replaced by the file's full FileVersion. Any
                // other form gets the file's ProductPrivatePart appended as a last part.
                var notStandardNumbers = model.ApplicationVersionString.Split(new char[] { '.' }); // standard is a.b.c.d
                // because Lingo does not support "getVersionString()"
                if (notStandardNumbers.Length == 4) model.ApplicationVersionString = info.FileVersion; // e.g. 2.1.0.1508
                else model.ApplicationVersionString = model.ApplicationVersionString + "." + info.ProductPrivatePart.ToString(); //e.g. 2.1
            }
            catch(Exception e)
            {
                Static.Logger.Log(e);
            }
        }

        /// <summary>
        /// Takes the version from a VERSION.INI file found next to the program or in a sibling
        /// folder. If no such file is found, the version is left unchanged.
        /// </summary>
        private static void HandlePanda(AppInfoViewModel model)
        {
            try
            {
                string versionIniPath = FindFile("VERSION.INI", model);
                if (String.IsNullOrWhiteSpace(versionIniPath)) return;

                IEnumerable<string> lines = File.ReadLines(versionIniPath);

                // Every "VERSION=" line overwrites the previous one, so the last such line in the
                // file wins. The value after the first '=' is used, so "VERSION=18.07" yields
                // "18.07".
                foreach (string line in lines)
                {
                    if (line.StartsWith("VERSION="))
                    {
                        model.ApplicationVersionString = line.Substring(line.IndexOf("=") + 1);
                    }
                }
            } catch (Exception e)
            {
                Static.Logger.Log(e);
            }
        }

        /// <summary>
        /// Looks for fileName starting from the known exe, or otherwise from the display icon path,
        /// or from the uninstall path. It checks the folder of that path first, then each direct
        /// subfolder of that folder's parent, one level deep and not recursive. It returns null
        /// when there is no start path or no hit.
        /// </summary>
        private static string FindFile(String fileName, AppInfoViewModel model)
        {
            string SearchedPath;
            if (model?.FileSystemInfos?.Exe != null)   // try find the application file
            {
                SearchedPath = model.FileSystemInfos.Exe;
            }
            else   // otherwise do a full text search in the uninstall, and display icon path
            {
                SearchedPath = String.IsNullOrWhiteSpace(model.DisplayIconPath) ? model.UninstallPath : model.DisplayIconPath; //DisplayIcon is most likely when available
                if (String.IsNullOrWhiteSpace(SearchedPath)) return null;
            }
            DirectoryInfo parentDir = null;
            try
            {
                // GetParent of a file path gives its folder. For example, "C:\Program
                // Files\App\bin\app.exe" gives "...\App\bin".
                parentDir = Directory.GetParent(SearchedPath);
            }
            catch (Exception)   //this can happen e.g. with exes/unintaller in System32 for example
            {
                return null;
            }

            //PRIO 1: expect it in the same folder
            string tryPath = Path.Combine(parentDir.FullName, fileName);

            if (File.Exists(tryPath)) return tryPath;

            //PRIO 3: expect the desired file in any subdir of the corresponding folder:
            //ASSUMPTION: The folder the APP is installed into is unique e.g. C:\ProgramData\Mozilla Firefox
            //  even if its name was only "Mozilla" this still would be sufficient to identify it. Or as last resort
            //  we use the Publishername+appname, but this should almost never be the case.
            // SOLUTION Take parent dir and search in it for the named file.
            DirectoryInfo parentParentDir = parentDir.Parent;
            // Continuing that example, every child of "...\App" is tried, such as
            // "...\App\lib\<fileName>". The first folder in enumeration order that holds the file
            // wins.
            DirectoryInfo[] SearchSpace = parentParentDir.GetDirectories();

            foreach (DirectoryInfo Item in SearchSpace)
            {
                tryPath = Path.Combine(Item.FullName, fileName);
                if (File.Exists(tryPath)) return tryPath;
            }

            return null;
        }

        /// <summary>
        /// Normalizes a Java version from the numbers found in the string. Two numbers give null,
        /// so the caller ignores the version. Four numbers drop the first. A three-number list
        /// whose last number is above 99 and ends in 0 has that number divided by ten. For example,
        /// the list 1,8,0,2010 becomes 8,0,2010 and then "8.0.201".
        /// </summary>
        private static string FilterJavaVersionNumber(string applicationVersionString)
        {
            string versionString = null;
            foreach (var toReplace in ReplaceTheseServerVersionStringsWithDot)
            {
                if (applicationVersionString.Contains(toReplace))
                {
                    versionString = applicationVersionString.Replace(toReplace, ".");
                }
            }

            // The count checks that follow use the numbers taken from the raw input string.
            var foundNumbersInVersion = StrangeStringUtilsRalrania.extractNumbersFromString(applicationVersionString);
            if (foundNumbersInVersion.Count == 2) return null;
            if (foundNumbersInVersion.Count == 4)
            {
                foundNumbersInVersion.RemoveAt(0);
            }

            if (foundNumbersInVersion.Count == 3)
            {
                if (foundNumbersInVersion[2] > 99 && foundNumbersInVersion[2] % 10 == 0)
                {
                    foundNumbersInVersion[2] = foundNumbersInVersion[2] / 10;
                }
            }
            versionString = String.Join(".", foundNumbersInVersion);
            return versionString;
        }

        /// <summary>
        /// Parses the "AdaptationRegistry" list from the updateable info into string dictionaries
        /// on first read. The list is assigned before parsing, so a cast failure leaves the entries
        /// parsed so far cached, and parsing is not retried.
        /// </summary>
        private static List<Dictionary<string, string>> AdaptationRegistry
        {
            get
            {
                if (_adaptationRegistry == null)
                {

                    try { 
                        _adaptationRegistry = new List<Dictionary<string, string>>();
                        var ApplicationAdaptionRegistry = (List<object>)((Dictionary<string, object>)UpdateableInfoProvider.Instance.Infos)["AdaptationRegistry"];

                        foreach (var entry in ApplicationAdaptionRegistry)
                        {
                            var entryDict = (Dictionary<string, object>)entry;
                            var registerListing = new Dictionary<string, string>();
                            foreach (var listingPair in entryDict)
                            {

                                // Each value is cast to string, so a non-string value throws and
                                // stops loading at that entry.
                                registerListing.Add(listingPair.Key, (string)listingPair.Value);
                            }
                            _adaptationRegistry.Add(registerListing);
                        }
                    } catch (Exception e)
                    {
                        Console.WriteLine(e.ToString());
                    }
                }
                return _adaptationRegistry;
            }

        }

        /// <summary>
        /// The recommender's program list gets the renaming AdaptRegistryValue gives installed
        /// programs, so a recommendation's uninstall key and name meet the installed program's: the
        /// first AdaptationRegistry entry whose name and uninstall-key clauses match gives the new
        /// key (its bitness read from the key, as AnalyzeBitness does without an exe) and name.
        /// </summary>
        public static void AdaptSoftwareRecommenderValue(ApplicationBaseInfo info)
        {
            if (info == null || info.ApplicationUninstallKey == null) return;
            foreach (var entry in AdaptationRegistry)
            {
                // Reset for each entry here, so an entry's result does not depend on earlier
                // entries.
                bool? isMatch = null;
                foreach (var clause in entry)
                {
                    bool? result = null;
                    // Only name and uninstall-key clauses are checked, and other clauses are
                    // ignored. An entry that also has a Publisher or UpdateInfoUrl clause can
                    // therefore match here on name and key alone.
                    if (clause.Key == "ApplicationName" && info.ApplicationName != null) result = DoesMatch(info.ApplicationName, clause.Value);
                    if (clause.Key == "UninstallKey") result = DoesMatch(info.ApplicationUninstallKey, clause.Value);
                    if (result != null) isMatch = result;
                    if (isMatch == false) break;
                }
                if (isMatch != true) continue;

                var magicString = "Uninstall\\";
                var index = info.ApplicationUninstallKey.IndexOf(magicString);
                // The key is rewritten only when it contains "Uninstall\" and the entry provides
                // NewRegistryValue.
                if (index >= 0 && entry.ContainsKey("NewRegistryValue"))
                {
                    var is64bit = Environment.Is64BitOperatingSystem && !info.ApplicationUninstallKey.ToLowerInvariant().Contains("wow6432node");
                    info.ApplicationUninstallKey = info.ApplicationUninstallKey.Substring(0, index + magicString.Length) + entry["NewRegistryValue"] + (is64bit ? "_x64" : "_x86");
                }
                if (entry.ContainsKey("ChangeApplicationName") && !string.IsNullOrWhiteSpace(entry["ChangeApplicationName"]))
                {
                    info.ApplicationName = entry["ChangeApplicationName"];
                }
                // Only the first matching entry is applied.
                return;
            }
        }

        /// <summary>
        /// Rewrites a server-side version in place and returns the same object, or null for a null
        /// input. Only one rule is applied: the first per-name replacement that fits wins. Failing
        /// that, the first listed substring the version contains is turned into a dot.
        /// </summary>
        public static ServersideSoftwareInfoViewModel AdaptServerInfos(ServersideSoftwareInfoViewModel model)
        {
            if (model == null) return null;
            
            if (!string.IsNullOrWhiteSpace(model.Version))
            {
                foreach (var replacementEntry in ReplaceTheseServerVersionStrings)
                {
                    // The key is split on "__#__": the first part is compared exactly with the
                    // model name, and the second part is the text to replace. For example, the key
                    // "App__#__-b" with the value "." turns "1.2-b3" into "1.2.3".
                    var softwareName = replacementEntry.Key.Split(splitter, StringSplitOptions.None)[0];
                    if (model.Name == softwareName)
                    {
                        var replacedVersionPart = replacementEntry.Key.Split(splitter, StringSplitOptions.None)[1];
                        if (model.Version.Contains(replacedVersionPart))
                        {
                            // Returning here means the dot replacements below are skipped for this
                            // model.
                            model.Version = model.Version.Replace(replacedVersionPart, replacementEntry.Value);
                            return model;
                        }
                    }
                }
            }

            if (!string.IsNullOrWhiteSpace(model.Version))
            {
                foreach (string toBeReplaced in ReplaceTheseServerVersionStringsWithDot)
                {
                    if (model.Version.Contains(toBeReplaced))
                    {
                        model.Version = model.Version.Replace(toBeReplaced, ".");
                        // Only the first contained substring is replaced, although every
                        // occurrence of it in the version is replaced.
                        return model;
                    }
                }
            }

            return model;
        }
    }
}
