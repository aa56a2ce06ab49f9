/*
 * Stores settings as string values under a per-application subkey of HKEY_CURRENT_USER. Each
 * SettingEntry is spread over up to three values whose names are the entry key plus a fixed suffix
 * for text, date or category. Init(appName, instance, useLocalAppdata) must run first, because it
 * builds the subkey path and creates the subkey. Reads always go back to the registry:
 * GetAllEntries regroups the suffixed values into entries, and GetEntry and
 * GetEntriesThatStartWith filter its result. Writes clear an entry's old values before setting the
 * new ones.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Serialization;
using AlbeLix.Interfaces;
using AlbeLix.Tools.Application;
using Microsoft.Win32;
using log4net;

namespace ZenviRio.Managers.Impl {
    internal class RegistryManager : IManager {
        static readonly log4net.ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// For key "Width" the three value names are "Width.ext.dateValue", "Width.ext.value" and
        /// "Width.ext.category". None of these suffixes ends with another, so ExtractKey can strip
        /// them without ambiguity.
        /// </summary>
        private const string DATE_VALUE_EXTENSION = ".ext.dateValue";
        private const string TEXT_VALUE_EXTENSION = ".ext.value";
        private const string CATEGORY_EXTENSION = ".ext.category";
        private string applicationName;
        private string keyname;

        public bool Init(string appName, SettingsKeeper instance, bool useLocalAppdata = true) {
            applicationName = appName;

            // For an application named "App" the key is Software\Obrotia\App under
            // HKEY_CURRENT_USER.
            keyname = "Software\\" + SettingsKeeper.COMPANY_NAME + "\\" + applicationName;
            if (Registry.CurrentUser.OpenSubKey(keyname) == null) {
                Registry.CurrentUser.CreateSubKey(keyname);
            }
            return true;
        }

        public bool Init(string appName, string fileName, SettingsKeeper instance, bool useLocalAppdata = true) {
            throw new NotImplementedException("Init method for MANAGER_TYPE_INI");
        }

        public bool Init(string appName, string directoryPath) {
            throw new NotImplementedException("Init method for MANAGER_TYPE_INI");
        }

        /// <summary>
        /// Deletes the subkey built in Init together with all its values. The appName argument is
        /// not consulted.
        /// </summary>
        public bool RemoveSettingsFile(string appName) {
            Registry.CurrentUser.DeleteSubKeyTree(keyname);
            return true;
        }

        /// <summary>
        /// With overwrite the subkey is deleted and then recreated empty. Without it, an existing
        /// subkey and its values are left as they are.
        /// </summary>
        public bool CreateNewSettingsFile(string appName, bool overwriteExistingFile) {
            if (overwriteExistingFile) RemoveSettingsFile(appName);
            if (Registry.CurrentUser.OpenSubKey(keyname) == null) {
                Registry.CurrentUser.CreateSubKey(keyname);
            }
            return true;
        }

        /// <summary>
        /// Returns the subkey path relative to HKEY_CURRENT_USER whether or not pathOnly is set.
        /// </summary>
        public string GetSettingsFileLocation(bool pathOnly){
            return keyname;
        }

        /// <summary>
        /// Only the key of se is used. The false argument to DeleteValue makes a missing value no
        /// error, so removing an absent entry still returns true. A null entry also counts as
        /// success.
        /// </summary>
        public bool RemoveEntry(SettingEntry se) {
            try {
                if (se == null) return true;
                var regKey = Registry.CurrentUser.OpenSubKey(keyname, true);
                if (regKey != null) {
                    regKey.DeleteValue(se.Key + TEXT_VALUE_EXTENSION, false);
                    regKey.DeleteValue(se.Key + DATE_VALUE_EXTENSION, false);
                    regKey.DeleteValue(se.Key + CATEGORY_EXTENSION, false);
                    regKey.Close();
                }
                return true;
            } catch (Exception e) {
                logger.Error("Error when removing entry from registry: " + e, e);
            }
            return false;
        }

        public bool SetEntry(SettingEntry se) {
            try {
                if (se == null) return true;
                // Clears the values of an earlier write first, so a date or category that the new
                // entry lacks does not survive.
                RemoveEntry(se);
                var regKey = Registry.CurrentUser.OpenSubKey(keyname, true);
                if (regKey == null) {
                    regKey = Registry.CurrentUser.CreateSubKey(keyname);
                }

                if (regKey != null) {
                    if (se.Value != null) regKey.SetValue(se.Key + TEXT_VALUE_EXTENSION, se.Value);
                    // The date is written with ToString and read back in GetAllEntries with
                    // DateTime.Parse, and both use the current culture.
                    if (se.DateValue != null) regKey.SetValue(se.Key + DATE_VALUE_EXTENSION, se.DateValue.ToString());
                    // An empty category is not stored, so such an entry reads back with a null
                    // Category.
                    if (se.Category != null && se.Category.Length > 0) regKey.SetValue(se.Key + CATEGORY_EXTENSION, se.Category);

                    regKey.Close();
                }
                return true;
            } catch (Exception e) {
                logger.Error("Error when removing entry from registry: " + e, e);
            }
            return false;
        }

        /// <summary>
        /// The key comparison is exact and case-sensitive. Category filtering happens inside
        /// GetAllEntries, where a null or empty category means all categories.
        /// </summary>
        public SettingEntry GetEntry(string key, string category) {
            List<SettingEntry> entries = GetAllEntries(category);
            foreach (var entry in entries) {
                if (entry.Key.Equals(key)) return entry;
            }
            return null;
        }

        public IList<ISettingEntry> GetEntriesThatStartWith(string pattern, string category) {
            IList<ISettingEntry> result = new List<ISettingEntry>();
            var entries = GetAllEntries(category);
            foreach (var entry in entries) {
                if (entry.Key.StartsWith(pattern)) result.Add(entry);
            }
            return result;
        }

        /// <summary>
        /// Builds one entry per distinct key by stripping the suffix from each value name. For
        /// example, values "Width.ext.value" = "800" and "Width.ext.category" = "Layout" become a
        /// single entry with key "Width", value "800" and category "Layout". Value names without a
        /// known suffix are ignored.
        /// </summary>
        public List<SettingEntry> GetAllEntries(string category) {
            var result = new List<SettingEntry>();
            IDictionary<string, SettingEntry> entriesDictionary = new Dictionary<string, SettingEntry>();
            var regKey = Registry.CurrentUser.OpenSubKey(keyname);
            if (regKey != null) {
                var valueNames = regKey.GetValueNames();
                foreach (var valueName in valueNames) {
                    if (IsSettingEntry(valueName)) {
                        var key = ExtractKey(valueName);
                        if (!entriesDictionary.ContainsKey(key)) {
                            var se = new SettingEntry();
                            se.Key = key;
                            entriesDictionary.Add(key, se);
                        }
                        var entry = entriesDictionary[key];
                        if (valueName.EndsWith(TEXT_VALUE_EXTENSION)) {
                            entry.Value = (string) regKey.GetValue(valueName);
                        }
                        if (valueName.EndsWith(CATEGORY_EXTENSION)) {
                            entry.Category = (string)regKey.GetValue(valueName);
                        }
                        try {
                            if (valueName.EndsWith(DATE_VALUE_EXTENSION)) {
                                // A date that cannot be parsed is logged and skipped, which leaves
                                // DateValue unset while the rest of the entry is still returned.
                                entry.DateValue = DateTime.Parse((string)regKey.GetValue(valueName));
                            }
                        } catch (Exception dateParseException) {
                            logger.Warn("Error when parsind date value: " + dateParseException, dateParseException);
                        }
                    }
                }
            }
            result.AddRange(entriesDictionary.Values);
            // An empty category is treated like null here and returns every entry, unlike the XML
            // manager, which filters on it.
            if (category != null && category.Length > 0) {
                var filtered = new List<SettingEntry>();
                foreach (var entry in result) {
                    if (entry.Category != null && entry.Category.Equals(category)) filtered.Add(entry);
                }
                result = filtered;
            }
            return result;
        }

        private static bool IsSettingEntry(string s) {
            if (s == null) return false;
            return (s.EndsWith(TEXT_VALUE_EXTENSION) || s.EndsWith(DATE_VALUE_EXTENSION) || s.EndsWith(CATEGORY_EXTENSION));
        }

        /// <summary>
        /// Returns an empty string for names without a known suffix, a case that IsSettingEntry
        /// already rules out in GetAllEntries.
        /// </summary>
        private static string ExtractKey(string s) {
            if (s == null) return s;
            if (s.EndsWith(TEXT_VALUE_EXTENSION)) return s.Substring(0, s.Length - TEXT_VALUE_EXTENSION.Length);
            if (s.EndsWith(DATE_VALUE_EXTENSION)) return s.Substring(0, s.Length - DATE_VALUE_EXTENSION.Length);
            if (s.EndsWith(CATEGORY_EXTENSION)) return s.Substring(0, s.Length - CATEGORY_EXTENSION.Length);
            return "";
        }
    }
}
