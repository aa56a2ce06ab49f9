/*
 * Stores each CachedUpdate in the settings store as a group of entries named by its Key plus a
 * field suffix such as ".ApplicationName", and rebuilds objects from those groups. RefreshInfos
 * decides whether a record is added, replaced with its original creation time kept, or deleted
 * after going unchanged too long. Load returns null for an incomplete or unreadable group, and
 * Save skips objects without a server software ID.
 */
using System;
using System.Collections.Generic;
using static AlbeLix.Tools.Application.Static;

namespace UpdateYeti.Model.CachedUpdates
{
    /// <summary>
    /// Executes storing, retrieving and deleting CachedUpdates on/from settings file
    /// </summary>
    internal static class CachedUpdatesDao
    {
        /// <summary>
        /// Every record has one ".Key" entry beside its field entries, so filtering on that suffix
        /// visits each record once; the stored value is the key itself and goes to Load unchanged.
        /// </summary>
        public static IEnumerable<CachedUpdate> GetAll()
        {
            var updates = new List<CachedUpdate>();
            var settingEntries = PersistentStore.GetEntriesThatStartWith(CachedUpdate.KEY_PREFIX);
            foreach (ZenviRio.SettingEntry settingEntry in settingEntries)
            {
                if (!settingEntry.Key.EndsWith(".Key")) continue;//die Dinger landen doppelt im String Array

                var cachedUpdateKey = settingEntry.Value;// als erstes wird der Schlüssel wiederhergestellt

                var cachedUpdate = Load(cachedUpdateKey);// dann können alle CachedUpdate-Objekte geholt werden

                updates.Add(cachedUpdate);// und der Liste zugefügt
            }

            return updates;
        }

        /// <summary>
        /// Speichert eine Liste von CachedUpdates
        /// </summary>
        /// <param name="objects">Die zu speichernden CachedUpdates</param>
        public static void Save(IEnumerable<CachedUpdate> objects)
        {
            // Items with a null or empty ServerSoftwareId are skipped by the private Save without
            // notice.
            foreach (var cachedUpdate in objects)
            {
                Save(cachedUpdate);
            }
        }

        /// <summary>
        /// Merges a fresh server lookup into the record whose key comes from the application name
        /// and client version. Example: a record created at 08:00 and refreshed at 10:00 keeps
        /// CreationDate 08:00, so Outdated turns true after 14:00 with the six-hour span.
        /// </summary>
        public static void RefreshInfos(string applicationName, string clientSoftwareVersion,
                string serverSoftwareVersion, bool majorUpdateAvailable, bool minorUpdateAvailable, string serverSoftwareId)
        {
            // Without a server ID nothing is loaded, saved or deleted.
            if (string.IsNullOrEmpty(serverSoftwareId)) return;

            var key = CachedUpdate.GetKey(applicationName, clientSoftwareVersion);

            // A partly written or unreadable group also loads as null, so it is overwritten with a
            // new record here.
            var cachedUpdate = Load(key);
            if (cachedUpdate == null)
            {
                cachedUpdate = new CachedUpdate(applicationName, clientSoftwareVersion, serverSoftwareVersion, majorUpdateAvailable, minorUpdateAvailable, serverSoftwareId);
                Save(cachedUpdate);
            }
            else
            {
                // The LastChangedDate read back is the time of the last Save, because Save always
                // writes the current time; a record older than six hours is removed, and the
                // values passed in are not stored on this call.
                if (DateTime.Now - cachedUpdate.LastChangedDate > CachedUpdate.MaxInfoExistanceTimeSpan)
                {
                    Delete(cachedUpdate);
                }
                else
                {
                    // The new object gets fresh dates from its constructor, so the old
                    // CreationDate is copied over to keep the expiry measured from the first
                    // lookup.
                    var oldDate = cachedUpdate.CreationDate;
                    
                    cachedUpdate = new CachedUpdate(applicationName, clientSoftwareVersion, serverSoftwareVersion, majorUpdateAvailable, minorUpdateAvailable, serverSoftwareId);
                    
                    cachedUpdate.CreationDate = oldDate;
                    
                    Save(cachedUpdate);
                }
            }
        }

        private static void Save(CachedUpdate cachedUpdate)
        {
            if (string.IsNullOrEmpty(cachedUpdate.ServerSoftwareId)) return;

            PersistentStore.Set(cachedUpdate.Key + ".Key", cachedUpdate.Key);
            PersistentStore.Set(cachedUpdate.Key + ".ApplicationName", cachedUpdate.ApplicationName);
            // Empty versions are stored as "-" because Load treats an empty client or server
            // version as a missing record; the application name gets no such substitute, so a
            // record with an empty name cannot be loaded.
            PersistentStore.Set(cachedUpdate.Key + ".ClientSoftwareVersion", string.IsNullOrEmpty(cachedUpdate.ClientSoftwareVersion) ? "-" : cachedUpdate.ClientSoftwareVersion);
            PersistentStore.Set(cachedUpdate.Key + ".CreationDate", cachedUpdate.CreationDate);
            // The object's own LastChangedDate is not used; every save stamps the current time.
            PersistentStore.Set(cachedUpdate.Key + ".LastChangedDate", DateTime.Now);
            PersistentStore.Set(cachedUpdate.Key + ".MajorUpdateAvailable", cachedUpdate.MajorUpdateAvailable);
            PersistentStore.Set(cachedUpdate.Key + ".MinorUpdateAvailable", cachedUpdate.MinorUpdateAvailable);
            PersistentStore.Set(cachedUpdate.Key + ".ServerSoftwareVersion", string.IsNullOrEmpty(cachedUpdate.ServerSoftwareVersion) ? "-" : cachedUpdate.ServerSoftwareVersion);
            PersistentStore.Set(cachedUpdate.Key + ".ServerSoftwareId", cachedUpdate.ServerSoftwareId);
        }

        /// <summary>
        /// Versucht, einen CachedUpdate zu Laden - geschieht es ohne Exceptions, wird
        /// das Objekt zurückgegeben, ansonsten <code>null</code>
        /// </summary>
        /// <param name="key">der Schlüssel</param>
        /// <returns>das Objekt oder <code>null</code></returns>
        internal static CachedUpdate Load(string key)
        {
            try
            {
                var applicationName = PersistentStore.Get(key + ".ApplicationName", string.Empty);
                // Each required field works as a presence check: an empty value ends the load with
                // null instead of building a partial object.
                if (string.IsNullOrEmpty(applicationName)) return null;
                var clientSoftwareVersion = PersistentStore.Get(key + ".ClientSoftwareVersion", string.Empty);
                if (string.IsNullOrEmpty(clientSoftwareVersion)) return null;
                
                var majorUpdateAvailable = PersistentStore.Get(key + ".MajorUpdateAvailable", false);
                var minorUpdateAvailable = PersistentStore.Get(key + ".MinorUpdateAvailable", false);
                var serverSoftwareVersion = PersistentStore.Get(key + ".ServerSoftwareVersion", string.Empty);
                if (string.IsNullOrEmpty(serverSoftwareVersion)) return null;
                var serverSoftwareId = PersistentStore.Get(key + ".ServerSoftwareId", "");


                //from https://technet.microsoft.com/de-de/library/k9e9kax8.aspx:
                //"Neue instanzierte Werteinstanzen initialisieren jedes Feld auf den Standardwert des entsprechenden einfachen Typs."
                var defVal = new DateTime();
                // A default DateTime (year 1, midnight) is the fallback, so getting it back means
                // the date entry is missing.
                var creationDate = PersistentStore.Get(key + ".CreationDate", defVal);
                if (creationDate == defVal) return null;
                var lastChangedDate = PersistentStore.Get(key + ".LastChangedDate", defVal);
                if (lastChangedDate == defVal) return null;
                
                
                
                // The constructor stamps both dates with the current time, so the stored dates are
                // assigned afterwards.
                var cachedUpdate = new CachedUpdate(applicationName, clientSoftwareVersion, serverSoftwareVersion,
						majorUpdateAvailable, minorUpdateAvailable, serverSoftwareId);
                cachedUpdate.CreationDate = creationDate;
                cachedUpdate.LastChangedDate = lastChangedDate;
                return cachedUpdate;
            }
            catch (Exception exc)
            {
                // The exception is logged and the method falls through to return null.
                Logger.Log(exc);
            }
            return null;
        }

        /// <summary>
        /// Löscht einen CachedUpdate
        /// </summary>
        /// <param name="cachedUpdate">ein bestimmter CachedUpdate</param>
        internal static void Delete(CachedUpdate cachedUpdate)
        {
            // The key comes from name and client version, so it names the same group Save wrote
            // for that pair.
            Delete(cachedUpdate.Key);
        }


        /// <summary>
        /// Löscht einen CachedUpdate mit dem spezifizierten Key
        /// </summary>
        /// <param name="key">der Schlüssel</param>
        private static void Delete(string key)
        {
            // Removes every entry whose name begins with the key, which includes all field entries
            // Save wrote for this record.
            var settingEntries = PersistentStore.GetEntriesThatStartWith(key);
            foreach (ZenviRio.SettingEntry settingEntry in settingEntries)
            {
                PersistentStore.RemoveEntry(settingEntry.Key);
            }
        }

        /// <summary>
        /// Löscht alle Cache-Entries
        /// </summary>
        public static void DeleteAll()
        {
            // Matches on the shared prefix, so the entries of every cached record are removed.
            var settingEntries = PersistentStore.GetEntriesThatStartWith(CachedUpdate.KEY_PREFIX);
            foreach (ZenviRio.SettingEntry settingEntry in settingEntries)
            {
                PersistentStore.RemoveEntry(settingEntry.Key);
            }
        }
    }
}
