/*
 * Gives the application a typed key-value settings store on top of an IManager that ManagerFactory
 * picks by ManagerType and the constructor initialises. Every call into the manager runs under one
 * lock object, so concurrent callers on the same instance take turns. The typed setters turn
 * values into strings ("1"/"0" for bool, ToString for numbers) stored as SettingEntry values, and
 * the matching GetValue overloads parse them back, falling back to the caller's default. Set<T>
 * and Get<T> route by type to those overloads. Other serializable types are instead written as
 * separate XML files in the local application data folder, named after the key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using AlbeLix.Interfaces;
using AlbeLix.Tools.Application;
using ZenviRio.Managers;
using ZenviRio.Managers.Impl;

namespace ZenviRio {
    public class SettingsKeeper : IKeyValueStore {
        private readonly IManager _manager;

	    public string AppName {
		    get { return _appName; }
	    }
	    /// <summary>
	    /// Starts as the company name, but every constructor overwrites it with appName.
	    /// </summary>
	    private readonly string _appName = COMPANY_NAME;
	    public const string COMPANY_NAME = "Obrotia";

        private readonly object _syncLock = new object();

        public SettingsKeeper(ManagerType type, string appName, bool useLocalAppdata = true) {
            lock (_syncLock) {
                _manager = ManagerFactory.CreateManager(type, appName);
                _appName = appName;
                _manager.Init(_appName, this, useLocalAppdata);
            }
        }

        public SettingsKeeper(ManagerType type, string fileName, string appName, bool useLocalAppdata = true) {
            lock (_syncLock) {
                _manager = ManagerFactory.CreateManager(type, appName);
                _appName = appName;
                _manager.Init(_appName, fileName, this, useLocalAppdata);
            }
        }

        /// <summary>
        /// Always uses the file-based manager type, which needs this directory-based Init.
        /// </summary>
        public SettingsKeeper(string appName, string directoryPath) {
            lock (_syncLock) {
                _manager = ManagerFactory.CreateManager(ManagerType.MANAGER_TYPE_INI, appName);
                _appName = appName;
                _manager.Init(_appName, directoryPath);
            }
        }

        public SettingsKeeper(ManagerType type, string appName, string directoryPath) {
            lock (_syncLock) {
                _manager = ManagerFactory.CreateManager(type, appName);
                _appName = appName;
                _manager.Init(_appName, directoryPath);
            }
        }

        public string GetSettingLocation(bool pathOnly) {
            string result;
            lock (_syncLock) {
                result = _manager.GetSettingsFileLocation(pathOnly);
            }
            return result;
        }

        public bool SetEntry(string key, string value) {
            return SetEntry(key, null, value);
        }

        /// <summary>
        /// The checks run in order, so string, bool, enum, int, long, float, double and DateTime
        /// take the string-entry path, and only other serializable types reach the XML file branch.
        /// There is no long or float overload of SetEntry, so long and float values bind to the
        /// double overload through implicit conversion.
        /// </summary>
        public bool Set<T>(string key, T value) {

            if (typeof(T) == typeof(string)) {
                return SetEntry(key, (string)(object)value);
            }

            if (typeof(T) == typeof(bool)) {
                return SetEntry(key, (bool)(object)value);
            }

            if (typeof(T).IsEnum || typeof(T) == typeof(int)) {
                // Enums are stored as their int value, and this unboxing cast needs an enum whose
                // underlying type is int.
                return SetEntry(key, (int)(object)value);
            }

            if (typeof(T) == typeof(long)) {
                return SetEntry(key, (long)(object)value);
            }

            if (typeof(T) == typeof(float)) {
                return SetEntry(key, (float)(object)value);
            }

            if (typeof(T) == typeof(double)) {
                return SetEntry(key, (double)(object)value);
            }

            if (typeof(T) == typeof(DateTime)) {
                return SetEntry(key, (DateTime)(object)value);
            }

            if (typeof(T).IsSerializable) {
                try {
                    var path = ApplicationTools.GetLocalAppDataPath();
                    if (!Directory.Exists(path)) {
                        Directory.CreateDirectory(path);
                    }

                    // For key "layout" the file is "layout.xml" in the local application data
                    // folder. A null key falls back to the type name, for example
                    // "WindowState.xml".
                    var filename = Path.Combine(ApplicationTools.GetLocalAppDataPath(), key ?? typeof(T).Name);
                    if (!filename.EndsWith(".xml")) {
                        filename += ".xml";
                    }
                    var serializer = new XmlSerializer(typeof(T));
                    lock (_syncLock) {
                        // Deleting first matters because FileMode.OpenOrCreate does not truncate,
                        // so a shorter new document would otherwise leave the old document's
                        // trailing bytes at the end.
                        if (File.Exists(filename)) {
                            File.Delete(filename);
                        }

                        using (var wr = new FileStream(filename, FileMode.OpenOrCreate))
                            serializer.Serialize(wr, value);
                    }
                    return true;
                } catch (Exception e) {
                    Static.Logger.Log("Serialization Problem: ");
                    Static.Logger.Log(e);
                    return false;
                }
            }

            throw new ApplicationException("Unsupported Type " + typeof(T) +
                                           " for SettingsKeeper, use something ISerializable or string, bool, int, float, double, DateTime");
        }

        public T Get<T>(string key, T defaultValue) {
            // Primitive types and string report IsSerializable as true, so this early return does
            // not fire for them. The typed GetValue below then supplies the default itself when
            // the entry is missing.
            if (this.GetEntry(key) == null && !typeof(T).IsSerializable) {
                return defaultValue; 
            }

            if (typeof(T) == typeof(string)) {
                return (T)(object)GetValue(key, (string)(object)defaultValue);
            }

            if (typeof(T) == typeof(bool)) {
                return (T)(object)GetValue(key, (bool)(object)defaultValue);
            }

            if (typeof(T).IsEnum || typeof(T) == typeof(int)) {
                return (T)(object)GetValue(key, (int)(object)defaultValue);
            }

            if (typeof(T) == typeof(long)) {
                // Long values were stored through the double overload, so they are read back as
                // double and truncated to long.
                return (T)(object)(long)GetValue(key, (double)(long)(object)defaultValue);
            }

            if (typeof(T) == typeof(float)) {
                return (T)(object)GetValue(key, (float)(object)defaultValue);
            }

            if (typeof(T) == typeof(double)) {
                return (T)(object)GetValue(key, (double)(object)defaultValue);
            }

            if (typeof(T) == typeof(DateTime)) {
                return (T)(object)GetValue(key, (DateTime)(object)defaultValue);
            }

            // A missing or unreadable file is logged and yields defaultValue. The "does not exist"
            // exception is thrown only to reach that shared catch.
            if (typeof(T).IsSerializable) {
                try {

                    var filename = Path.Combine(ApplicationTools.GetLocalAppDataPath(), key ?? typeof(T).Name);
                    if (!filename.EndsWith(".xml")) {
                        filename += ".xml";
                    }

                    var serializer = new XmlSerializer(typeof(T));
                    lock (_syncLock) {
                        if (File.Exists(filename)) {
                            using (var rd = new FileStream(filename, FileMode.OpenOrCreate)) {
                                return (T)serializer.Deserialize(rd);
                            }
                        }
                    }
                    throw new ApplicationException("File " + filename + "for serializable type " + typeof(T).Name + " does not exist.");
                } catch (Exception e) {
                    Static.Logger.Log("Serialization Problem: ");
                    Static.Logger.Log(e);
                    return defaultValue;
                }
            }

            throw new ApplicationException("Unsupported Type " + typeof(T) + " forSettingsKeeper");
        }

        public bool SetEntry(string key, int value) {
            return SetEntry(key, value.ToString());
        }

        public bool SetEntry(string key, bool value) {
            return SetEntry(key, value ? "1" : "0");
        }

        public bool SetEntry(string key, double value) {
            return SetEntry(key, value.ToString());
        }

        public bool SetEntry(string key, DateTime value) {
            return SetEntry(key, null, value);
        }

        public bool SetEntry(string key, string category, int value) {
            return SetEntry(key, category, value.ToString());
        }

        public bool SetEntry(string key, string category, double value) {
            return SetEntry(key, category, value.ToString());
        }

        /// <summary>
        /// Once one removal fails, &amp;&amp; skips RemoveEntry for all remaining entries, so they
        /// stay in place and the method returns false.
        /// </summary>
        public bool ClearAllEntries() {
            bool result = true;
            var allEntries = GetAllEntries();
            foreach (var entry in allEntries) {
                result = result && RemoveEntry(entry);
            }
            return result;
        }

        /// <summary>
        /// Works on a new manager from the factory, not on the manager of any SettingsKeeper
        /// instance.
        /// </summary>
        public static bool RemoveSettingsFile(ManagerType type, string appName) {
            var manager = ManagerFactory.CreateManager(type, appName);
            return manager.RemoveSettingsFile(appName);
        }

        public static bool CreateNewSettingsFile(ManagerType type, string appName, bool overwriteExistingFile) {
            var manager = ManagerFactory.CreateManager(type, appName);
            return manager.CreateNewSettingsFile(appName, overwriteExistingFile);
        }

        public SettingEntry GetEntry(string key) {
            return GetEntry(key, null);
        }

        public IList<ISettingEntry> GetEntriesThatStartWith(string pattern) {
            return GetEntriesThatStartWith(pattern, null);
        }

        public List<SettingEntry> GetAllEntries() {
            return GetAllEntries(null);
        }
        
        public SettingEntry GetEntry(string key, string category) {
            SettingEntry result;
            lock (_syncLock) {
                result = _manager.GetEntry(key, category);
            }
            return result;
        }

        public IList<ISettingEntry> GetEntriesThatStartWith(string pattern, string category) {
            IList<ISettingEntry> result;
            lock (_syncLock) {
                result = _manager.GetEntriesThatStartWith(pattern, category);
            }
            return result;
        }

        public List<SettingEntry> GetAllEntries(string category) {
            List<SettingEntry> result;
            lock (_syncLock) {
                result = _manager.GetAllEntries(category);
            }
            return result;
        }

        public bool SetEntry(string key, string category, DateTime value) {
            // Date entries carry a null Value, while text entries carry a null DateValue, so each
            // kind is read back only by its matching GetValue.
            return SetEntry(new SettingEntry(key, category, null, value));
        }

        public bool SetEntry(string key, string category, string value) {
            return SetEntry(new SettingEntry(key, category, value, null));
        }

        public bool SetEntry(SettingEntry se) {
            bool result;
            lock (_syncLock) {
                result = _manager.SetEntry(se);
            }
            return result;
        }

        /// <summary>
        /// A key with a stored entry is removed through the manager. Otherwise the key is treated
        /// as the name of an XML file written by Set&lt;T&gt; and that file is deleted; the method
        /// returns false if neither exists. Each GetEntry call takes the lock separately, so the
        /// entry is looked up twice.
        /// </summary>
        public bool RemoveEntry(string key) {
            if (GetEntry(key) != null) {
                bool result;
                lock (_syncLock) {
                    result = _manager.RemoveEntry(GetEntry(key));
                }
                return result;
            } else {
                var filename = Path.Combine(ApplicationTools.GetLocalAppDataPath(), key);
                if (!filename.EndsWith(".xml")) {
                    filename += ".xml";
                }
                if (File.Exists(filename)) {
                    lock (_syncLock) {
                        File.Delete(filename);
                    }
                    return true;
                }
                return false;
            }
        }

        public bool RemoveEntry(SettingEntry se) {
            bool result;
            lock (_syncLock) {
                result = _manager.RemoveEntry(se);
            }
            return result;
        }

        /// <summary>
        /// Returns the default both when the key is missing and when the stored text is not an
        /// integer: "42" yields 42, while "12.5" or "abc" yield defaultValue. Number parsing in
        /// these overloads uses the current culture, as ToString did when the value was stored.
        /// </summary>
        public int GetValue(string key, int defaultValue) {
            var entry = GetEntry(key);
            if (entry != null) {
                var value = 0;
                var parsed = Int32.TryParse(entry.Value, out value);
                if (parsed) return value;
            }
            return defaultValue;
        }

        public float GetValue(string key, float defaultValue) {
            var entry = GetEntry(key);
            if (entry != null) {
                var value = 0f;
                var parsed = Single.TryParse(entry.Value, out value);
                if (parsed) return value;
            }
            return defaultValue;
        }

        public double GetValue(string key, double defaultValue) {
            var entry = GetEntry(key);
            if (entry != null) {
                var value = 0d;
                var parsed = Double.TryParse(entry.Value, out value);
                if (parsed) return value;
            }
            return defaultValue;
        }

        public bool GetValue(string key, bool defaultValue) {
            var entry = GetEntry(key);
            // Only the exact text "1" reads as true. Any other stored value, including null, reads
            // as false rather than as the default.
            if (entry != null) return entry.Value == "1" ? true : false;
            return defaultValue;
        }
        
        public string GetValue(string key, string defaultValue) {
            var entry = GetEntry(key);
            // An existing entry with a null Value returns null rather than the default, which
            // happens for entries written with only a date.
            if (entry != null) return entry.Value;
            return defaultValue;
        }

        public DateTime GetValue(string key, DateTime defaultValue) {
            var entry = GetEntry(key);
            // Only DateValue is consulted, so a date stored as text through the string overload is
            // not recognised.
            if (entry != null && entry.DateValue != null) return (DateTime)entry.DateValue;
            return defaultValue;
        }
    }
}
