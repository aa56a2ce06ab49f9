/*
 * Keeps application settings as an in-memory list of SettingEntry objects, mirrored to one XML
 * file under "<base folder>Obrotia\<appName>\". An Init overload must run first. It fixes the base
 * folder (local or roaming application data, or a given directory), creates the folders and loads
 * the file into the list. Reads only filter the list in memory, while SetEntry and RemoveEntry
 * change the list and then serialize the whole list back to the file. A failed load is retried
 * once after one second, and a failed save queues one background retry after two seconds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using AlbeLix.Interfaces;
using AlbeLix.Tools.Serialization;
using log4net;

namespace ZenviRio.Managers.Impl
{
    internal class XmlManager : IManager
    {
        /// <summary>
        /// The whole settings set. Load and RemoveEntry replace it with a new list object, so a
        /// list obtained earlier from GetAllEntries(null) stops tracking the store after either
        /// call.
        /// </summary>
        private List<SettingEntry> entries = new List<SettingEntry>();
        private string applicationName;
        /// <summary>
        /// Base folder that always ends in a separator as set by Init; GetFolderName appends
        /// "Obrotia\&lt;appName&gt;\" to it.
        /// </summary>
        private string appDataFolder;
        /// <summary>
        /// Optional base name of the XML file; when null or empty, GetFileName falls back to
        /// "&lt;appName&gt;.settings.xml".
        /// </summary>
        private string _fileName;

        public bool Init(String appName, SettingsKeeper instance, bool useLocalAppdata = true)
        {
            this.applicationName = appName;
            this.appDataFolder = useLocalAppdata ? GetLocalAppDataFolder() : GetAppDataFolder();
            InitFolderIfNecessary();
            return Load();
        }

        /// <summary>
        /// _fileName is set before Load runs, so Load reads "&lt;fileName&gt;.xml" instead of the
        /// default name.
        /// </summary>
        public bool Init(String appName, String fileName, SettingsKeeper instance, bool useLocalAppdata = true)
        {
            this._fileName = fileName;
            this.applicationName = appName;
            this.appDataFolder = useLocalAppdata ? GetLocalAppDataFolder() : GetAppDataFolder();
            InitFolderIfNecessary();
            return Load();
        }

        public bool Init(String appName, String directoryPath)
        {
            this.applicationName = appName;
            // The caller's directory replaces the application-data base, and a separator is added
            // if missing, so "D:\cfg" becomes "D:\cfg\" before "Obrotia" is appended.
            if (!directoryPath.EndsWith("\\"))
            {
                directoryPath += Path.DirectorySeparatorChar;
            }
            this.appDataFolder = directoryPath;
            InitFolderIfNecessary();
            return Load();
        }

        /// <summary>
        /// Deletes the file resolved from the state set by Init. It returns true whenever no file
        /// exists afterwards, including when none existed. An IO error is logged and reported as
        /// false.
        /// </summary>
        public bool RemoveSettingsFile(String appName)
        {
            var fileName = GetFileName();
            try
            {
                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
                return !File.Exists(fileName);
            }
            catch (Exception e)
            {
                logger.Warn("Unable to remove settings file '" + fileName + "': " + e, e);
            }
            return false;
        }
        
        public bool CreateNewSettingsFile(String appName, bool overwriteExistingFile)
        {
            // Nothing is written here; the file is only created by the next save, from the
            // entries held in memory, which an overwrite drops.
            if (overwriteExistingFile)
            {
                // The list is cleared even if the removal below fails, so the in-memory set is
                // empty either way.
                entries.Clear();
                if (!RemoveSettingsFile(appName))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Linear search that returns the first match. With a null category the key may sit in any
        /// category; otherwise category and key must both match exactly with ordinal comparison.
        /// Entries with a null key are skipped, and so are entries without a category when a
        /// category is given.
        /// </summary>
        public SettingEntry GetEntry(String key, String category)
        {
            if (key == null)
            {
                return null;
            }
            foreach (SettingEntry se in entries)
            {
                if (se.Key != null)
                {
                    if (category == null)
                    {
                        if (se.Key.Equals(key))
                        {
                            return se;
                        }
                    }
                    else
                    {
                        if (se.Category != null)
                        {
                            if (se.Category.Equals(category) && se.Key.Equals(key))
                            {
                                return se;
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Filters like GetEntry but collects every match into a new list, and a null pattern
        /// accepts every key. StartsWith uses the current culture, so the pattern "ab" matches the
        /// key "abc".
        /// </summary>
        public IList<ISettingEntry> GetEntriesThatStartWith(String pattern, String category)
        {
            IList<ISettingEntry> list = new List<ISettingEntry>();
            foreach (SettingEntry se in entries)
            {
                if (se.Key != null)
                {
                    if (category == null)
                    {
                        if (pattern == null || se.Key.StartsWith(pattern))
                        {
                            list.Add(se);
                        }
                    }
                    else
                    {
                        if (se.Category != null)
                        {
                            if (se.Category.Equals(category))
                            {
                                if (pattern == null || se.Key.StartsWith(pattern))
                                {
                                    list.Add(se);
                                }
                            }
                        }
                    }
                }
            }
            return list;
        }

        public List<SettingEntry> GetAllEntries(String category)
        {
            if (category == null)
            {
                // A null category returns the live list, not a copy. Edits made through it change
                // the stored set and reach the file on the next SetEntry or RemoveEntry.
                return entries;
            }
            List<SettingEntry> list = new List<SettingEntry>();
            foreach (SettingEntry se in entries)
            {
                // Unlike GetEntry, this branch also includes entries whose key is null.
                if (se.Category != null)
                {
                    if (se.Category.Equals(category))
                    {
                        list.Add(se);
                    }
                }
            }
            return list;
        }

        public bool SetEntry(SettingEntry se)
        {
            // Equal entries are removed first so se replaces them instead of being duplicated.
            // Equality compares keys only, so setting "x" in category A also replaces an "x" held
            // under category B. RemoveEntry already saves, so each set writes the file twice.
            RemoveEntry(se);
            entries.Add(se);
            return Save();
        }

        /// <summary>
        /// Builds a new list without every entry equal to se, so duplicates all go. The file is
        /// rewritten even when nothing matched. The result is true only if at least one entry was
        /// removed and the save succeeded.
        /// </summary>
        public bool RemoveEntry(SettingEntry se)
        {
            bool hit = false;
            List<SettingEntry> newEntries = new List<SettingEntry>();
            foreach (SettingEntry current in entries)
            {
                if (!current.Equals(se))
                {
                    newEntries.Add(current);
                }
                if (current.Equals(se))
                {
                    hit = true;
                }
            }
            entries = newEntries;
            return Save() ? hit : false;
        }

        public string GetSettingsFileLocation(bool pathOnly)
        {
            if (pathOnly)
            {
                // The folder path ends in a backslash, for example "C:\Data\Obrotia\Tool\".
                return GetFolderName();
            }
            return GetFileName();
        }

        /// <summary>
        /// A missing file leaves the current list unchanged and counts as success. On a read error
        /// it waits one second and tries once more. It then returns false even if that second read
        /// filled the list.
        /// </summary>
        private bool Load()
        {
            if (File.Exists(GetFileName()))
            {
                try
                {
                    // entries.GetType() supplies List<SettingEntry> as the target type, so entries
                    // must be non-null at this point.
                    entries = (List<SettingEntry>) SerializationHelper.Deserialize(entries.GetType(), GetFileName());
                }
                catch (Exception e)
                {
                    logger.Error("Error when reading setting values for " + applicationName + ": " + e, e);
                    Thread.Sleep(1000);
                    try
                    {
                        entries = (List<SettingEntry>) SerializationHelper.Deserialize(entries.GetType(), GetFileName());
                    }
                    catch (Exception)
                    {
                        logger.Error("Error when reading setting values for " + applicationName + " for another time: " + e, e);
                    }
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the serializer's own result when it does not throw. On an exception it returns
        /// false at once, after queuing a retry.
        /// </summary>
        private bool Save()
        {
            Exception ex = null;
            for (int i = 0; i < 4; i++)
            {
                try
                {
                    return SerializationHelper.Serialize(entries, GetFileName());
                }
                catch (Exception e)
                {
                    if (ex == null)
                    {
                        ex = e;
                        // The queued job reads the entries field when it runs two seconds later,
                        // so it writes any changes made in the meantime. If it fails too, it logs
                        // the first exception.
                        ThreadPool.QueueUserWorkItem(delegate
                        {
                            Thread.Sleep(2000);
                            try
                            {
                                SerializationHelper.Serialize(entries, GetFileName());
                            }
                            catch (Exception)
                            {
                                logger.Error("Error when saving setting values (tried once more): " + ex, ex);
                            }
                        });
                    }
                    return false;
                }
            }
            logger.Error("Error when saving setting values: " + ex, ex);
            return false;
        }

        /// <summary>
        /// Resolves the per-user, non-roaming application-data folder and adds a trailing
        /// backslash. It throws when the platform reports no such folder.
        /// </summary>
        private static String GetLocalAppDataFolder()
        {
            String applicationDataLocation = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            if (applicationDataLocation == null)
            {
                throw new Exception("Cannot find locaclappdata settings folder.");
            }
            if (string.IsNullOrEmpty(applicationDataLocation))
            {
                throw new Exception("Cannot find settings folder.");
            }
            if (!applicationDataLocation.EndsWith("\\"))
            {
                applicationDataLocation += "\\";
            }
            return applicationDataLocation;
        }

        /// <summary>
        /// Same as GetLocalAppDataFolder, but for the roaming application-data folder.
        /// </summary>
        private static String GetAppDataFolder()
        {
            String applicationDataLocation = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            if (applicationDataLocation == null)
            {
                throw new Exception("Cannot find appdata settings folder.");
            }
            if (string.IsNullOrEmpty(applicationDataLocation))
            {
                throw new Exception("Cannot find settings folder.");
            }
            if (!applicationDataLocation.EndsWith("\\"))
            {
                applicationDataLocation += "\\";
            }
            return applicationDataLocation;
        }

        private String GetFileName()
        {
            if (String.IsNullOrEmpty(_fileName))
            {
                return GetFolderName() + applicationName + ".settings.xml";
            }
            return GetFolderName() + _fileName + ".xml";
        }

        private String GetFolderName()
        {
            // Gives "<appDataFolder>Obrotia\<appName>\", with a trailing backslash so a file name
            // can follow directly.
            return appDataFolder + "Obrotia\\" + applicationName + "\\";
        }

        /// <summary>
        /// Creates "Obrotia" and then its application subfolder, skipping any that exist. Errors
        /// from the Directory calls propagate out of Init instead of making it return false.
        /// </summary>
        private bool InitFolderIfNecessary()
        {
            String path = appDataFolder;
            path += "Obrotia";
            if (!(Directory.Exists(path)))
            {
                Directory.CreateDirectory(path);
            }
            path = path + "\\" + applicationName;
            if (!(Directory.Exists(path)))
            {
                Directory.CreateDirectory(path);
            }
            return true;
        }

        /// <summary>
        /// One logger shared by all instances, named after this class.
        /// </summary>
        private static readonly log4net.ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
