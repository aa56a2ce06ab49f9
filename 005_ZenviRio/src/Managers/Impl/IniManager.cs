/*
 * Keeps settings as a list of SettingEntry objects in memory and persists the whole list as one
 * XML file named "<appName>.settings.xml" inside the directory passed to Init(appName,
 * directoryPath), the only Init overload that works here. That Init must run first: it sets the
 * application name and folder that every path depends on, creates the folder and loads any
 * existing file. Reads search the in-memory list. Every change rewrites the full file through
 * Save, which retries when the write throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using AlbeLix.Interfaces;
using log4net;
using AlbeLix.Tools.Serialization;

namespace ZenviRio.Managers.Impl {
    internal class IniManager : IManager {
        static readonly log4net.ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Load and RemoveEntry replace this list with a new one, so a list returned earlier by
        /// GetAllEntries(null) stops reflecting the store after the next removal or update.
        /// </summary>
        private List<SettingEntry> entries = new List<SettingEntry>();
        private string applicationName;
        private string appDataFolder;

        public bool Init(string appName, SettingsKeeper instance, bool useLocalAppdata = true) {
            throw new NotImplementedException("Not implemented for IniManager");
        }

        public bool Init(string appName, string fileName, SettingsKeeper instance, bool useLocalAppdata = true) {
            throw new NotImplementedException("Not implemented for IniManager");
        }

        /// <summary>
        /// Returns Load's result. A missing file still counts as success and leaves the store
        /// empty.
        /// </summary>
        public bool Init(string appName, string directoryPath) {
            applicationName = appName;
            appDataFolder = directoryPath;

            if (!Directory.Exists(appDataFolder)) {
                Directory.CreateDirectory(appDataFolder);
            }
            return Load();
        }

        public bool RemoveSettingsFile(string appName) {
            var xmlFileName = GetFileName();
            try {
                if (File.Exists(xmlFileName)) {
                    File.Delete(xmlFileName);
                }
                // Success is judged by checking the disk again afterwards, so a file that was
                // already absent also yields true.
                return !File.Exists(xmlFileName);
            } catch (Exception e) {
                logger.Warn("Unable to remove settings file '" + xmlFileName + "': " + e, e);
            }
            return false;
        }

        /// <summary>
        /// Without overwrite nothing is touched and the call succeeds; with overwrite the entries
        /// held in memory are dropped too, and it succeeds only if the old file is gone.
        /// </summary>
        public bool CreateNewSettingsFile(string appName, bool overwriteExistingFile) {
            if (overwriteExistingFile) entries.Clear();
            return !overwriteExistingFile || RemoveSettingsFile(appName);
        }

        /// <summary>
        /// With a null category only the key is compared, so the first entry with that key in list
        /// order wins whatever its category. Otherwise both key and category must match exactly,
        /// and entries without a category are skipped.
        /// </summary>
        public SettingEntry GetEntry(string key, string category) {
            if (key == null) return null;
            foreach (var entry in entries) {
                if (entry.Key == null) continue;
                if (category == null) {
                    if (entry.Key.Equals(key)) return entry;
                    continue;
                }

                if (entry.Category == null) continue;
                if (entry.Category.Equals(category) && entry.Key.Equals(key)) return entry;
            }
            return null;
        }

        /// <summary>
        /// A null pattern matches every key. A null category spans all categories; any other value,
        /// including an empty string, keeps only entries whose Category equals it.
        /// </summary>
        public IList<ISettingEntry> GetEntriesThatStartWith(string pattern, string category) {
            IList<ISettingEntry> result = new List<ISettingEntry>();
            foreach (var entry in entries) {
                if (entry.Key == null) continue;

                if (category == null) {
                    if (pattern == null || entry.Key.StartsWith(pattern)) result.Add(entry);
                    continue;
                }

                if (entry.Category == null || !entry.Category.Equals(category)) continue;
                if (pattern == null || entry.Key.StartsWith(pattern)) result.Add(entry);
            }
            return result;
        }

        public List<SettingEntry> GetAllEntries(string category) {
            // Returns the internal list itself, not a copy.
            if (category == null) return entries;
            var result = new List<SettingEntry>();
            foreach (var entry in entries) {
                if (entry.Category == null) continue;
                if (!entry.Category.Equals(category)) continue;
                result.Add(entry);
            }
            return result;
        }

        /// <summary>
        /// The replaced entry is dropped and the new one is appended at the end, so updated
        /// settings move to the back of the list. The file is written once by RemoveEntry and again
        /// here.
        /// </summary>
        public bool SetEntry(SettingEntry se) {
            RemoveEntry(se);
            entries.Add(se);
            return Save();
        }

        /// <summary>
        /// Removes every entry equal to se by SettingEntry.Equals and reports whether any matched.
        /// If saving fails it returns false, although the entries are already gone from memory.
        /// </summary>
        public bool RemoveEntry(SettingEntry se) {
            var result = false;
            var newEntries = new List<SettingEntry>();
            foreach (var entry in entries) {
                if (!entry.Equals(se)) {
                    newEntries.Add(entry);
                }
                if (entry.Equals(se)) result = true;
            }
            entries = newEntries;
            if (Save()) return result;
            return false;
        }

        public string GetSettingsFileLocation(bool pathOnly) {
            if (pathOnly) return GetFolderName();
            return GetFileName();
        }

        private bool Load() {
            var xmlFileName = GetFileName();
            // Check to see if settings file is there
            if (File.Exists(xmlFileName)) {
                // Attempt to deserialize
                try {
                    // On failure the assignment never happens, so the previous list stays in
                    // place.
                    entries = (List<SettingEntry>)SerializationHelper.Deserialize(entries.GetType(), xmlFileName);
                } catch (Exception e) {
                    logger.Error("Error when reading setting values for " + applicationName + ": " + e, e);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Makes up to four attempts with a one-second pause after each thrown exception, so a
        /// write that keeps failing blocks the caller for about four seconds. A Serialize call that
        /// returns false without throwing ends the loop at once.
        /// </summary>
        private bool Save() {
            var attempt = 0;
            Exception ex = null;
            while (attempt < 4) {
                try {
                    return SerializationHelper.Serialize(entries, GetFileName());
                } catch (Exception e) {
                    ex = e;
                    //Sometimes there are still access errors -> wait for errors to settle
                    System.Threading.Thread.Sleep(1000);
                }
                attempt++;
            }
            logger.Error("Error when saving setting values: " + ex, ex);
            return false;
        }

        private string GetFileName() {
            return Path.Combine(GetFolderName(), applicationName + ".settings.xml");
        }

        private string GetFolderName() {
            return appDataFolder;
        }
    }
}
