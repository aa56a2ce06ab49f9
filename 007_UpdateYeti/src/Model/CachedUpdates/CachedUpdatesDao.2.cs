/*
 * Stores CachedUpdate records in Static.PersistentStore as groups of flat entries, one per field,
 * each named by the record's Key plus a suffix such as .ApplicationName. RefreshInfos is the
 * update path: it looks up the record for an application and client version, then creates it,
 * replaces its values while keeping its creation date, or removes it when its last change is older
 * than the limit. Load rebuilds a record from those entries and gives null when one is missing or
 * the store throws. GetAll finds records through their .Key entries, and the Delete methods remove
 * entries by prefix.
 */
using System;
using System.Collections.Generic;
using AlbeLix.Interfaces;
using AlbeLix.Tools.Application;
using ZenviRio;

namespace UpdateYeti.Model.CachedUpdates
{
    internal static class CachedUpdatesDao
    {
        public static IEnumerable<CachedUpdate> GetAll()
        {
            List<CachedUpdate> result = new List<CachedUpdate>();

            IList<ISettingEntry> settingEntries = Static.PersistentStore.GetEntriesThatStartWith(CachedUpdate.KEY_PREFIX);
            foreach (SettingEntry settingEntry in settingEntries)
            {
                // Each saved record writes one entry ending in .Key whose value is the record's
                // key, so this visits stored records through that entry; a null from Load is added
                // to the list as it is.
                if (settingEntry.Key.EndsWith(".Key"))
                {
                    string key = settingEntry.Value;
                    CachedUpdate cachedUpdate = Load(key);
                    result.Add(cachedUpdate);
                }
            }

            return result;
        }

        public static void Save(IEnumerable<CachedUpdate> objects)
        {
            foreach (CachedUpdate cachedUpdate in objects)
            {
                Save(cachedUpdate);
            }
        }

        public static void RefreshInfos(string applicationName, string clientSoftwareVersion, string serverSoftwareVersion,  bool majorUpdateAvailable, bool minorUpdateAvailable, string serverSoftwareId)
        {
            // Without a server ID nothing is stored, matching the check in Save.
            if (string.IsNullOrEmpty(serverSoftwareId))
            {
                return;
            }

            var key = CachedUpdate.GetKey(applicationName, clientSoftwareVersion);
            var cachedUpdate = Load(key);
            if (cachedUpdate == null)
            {
                cachedUpdate = new CachedUpdate(applicationName, clientSoftwareVersion, serverSoftwareVersion, majorUpdateAvailable, minorUpdateAvailable, serverSoftwareId);
                Save(cachedUpdate);
            }
            else if (DateTime.Now - cachedUpdate.LastChangedDate > CachedUpdate.MaxInfoExistanceTimeSpan)
            {
                // An expired record is only removed; the new values are not saved on this call, so
                // the next call finds no record and creates a fresh one.
                Delete(cachedUpdate);
            }
            else
            {
                // The record is rebuilt with the new values but keeps its original creation date,
                // so Outdated keeps counting from the first time the record was stored.
                var oldDate = cachedUpdate.CreationDate;
                cachedUpdate = new CachedUpdate(applicationName, clientSoftwareVersion, serverSoftwareVersion, majorUpdateAvailable, minorUpdateAvailable, serverSoftwareId);
                cachedUpdate.CreationDate = oldDate;
                Save(cachedUpdate);
            }
        }

        private static void Save(CachedUpdate cachedUpdate)
        {
            if (string.IsNullOrEmpty(cachedUpdate.ServerSoftwareId))
            {
                return;
            }

            // The .Key entry is what GetAll searches for, so it is written along with the field
            // entries.
            Static.PersistentStore.Set(cachedUpdate.Key + ".Key", cachedUpdate.Key);
            Static.PersistentStore.Set(cachedUpdate.Key + ".ApplicationName", cachedUpdate.ApplicationName);
            // An empty version is stored as "-" because Load treats an empty stored version as a
            // missing record.
            Static.PersistentStore.Set(cachedUpdate.Key + ".ClientSoftwareVersion", string.IsNullOrEmpty(cachedUpdate.ClientSoftwareVersion) ? "-" : cachedUpdate.ClientSoftwareVersion);
            Static.PersistentStore.Set(cachedUpdate.Key + ".CreationDate", cachedUpdate.CreationDate);
            // The stored last-changed date is the save time, not the object's LastChangedDate, so
            // every save restarts the expiry clock checked in RefreshInfos.
            Static.PersistentStore.Set(cachedUpdate.Key + ".LastChangedDate", DateTime.Now);
            Static.PersistentStore.Set(cachedUpdate.Key + ".MajorUpdateAvailable", cachedUpdate.MajorUpdateAvailable);
            Static.PersistentStore.Set(cachedUpdate.Key + ".MinorUpdateAvailable", cachedUpdate.MinorUpdateAvailable);
            Static.PersistentStore.Set(cachedUpdate.Key + ".ServerSoftwareVersion", string.IsNullOrEmpty(cachedUpdate.ServerSoftwareVersion) ? "-" : cachedUpdate.ServerSoftwareVersion);
            Static.PersistentStore.Set(cachedUpdate.Key + ".ServerSoftwareId", cachedUpdate.ServerSoftwareId);
        }


        internal static CachedUpdate Load(string key)
        {
            try
            {
                var applicationName = Static.PersistentStore.Get(key + ".ApplicationName", string.Empty);
                if (string.IsNullOrEmpty(applicationName))
                {
                    return null;
                }

                var clientSoftwareVersion = Static.PersistentStore.Get(key + ".ClientSoftwareVersion", string.Empty);
                if (string.IsNullOrEmpty(clientSoftwareVersion))
                {
                    return null;
                }

                var majorUpdateAvailable = Static.PersistentStore.Get(key + ".MajorUpdateAvailable", false);
                var minorUpdateAvailable = Static.PersistentStore.Get(key + ".MinorUpdateAvailable", false);
                var serverSoftwareVersion = Static.PersistentStore.Get(key + ".ServerSoftwareVersion", string.Empty);
                if (string.IsNullOrEmpty(serverSoftwareVersion))
                {
                    return null;
                }

                // Unlike the other strings, an empty server ID does not reject the record.
                var serverSoftwareId = Static.PersistentStore.Get(key + ".ServerSoftwareId", "");

                // DateTime's default value is the not-found marker for both dates; a stored value
                // equal to it is treated as missing too.
                var standard = new DateTime();

                var creationDate = Static.PersistentStore.Get(key + ".CreationDate", standard);
                if (creationDate == standard)
                {
                    return null;
                }

                var lastChangedDate = Static.PersistentStore.Get(key + ".LastChangedDate", standard);
                if (lastChangedDate == standard)
                {
                    return null;
                }

                CachedUpdate result = new CachedUpdate(applicationName, clientSoftwareVersion, serverSoftwareVersion,
                                                       majorUpdateAvailable, minorUpdateAvailable, serverSoftwareId)
                {
                    CreationDate = creationDate,
                    LastChangedDate = lastChangedDate,
                };
                return result;
            }
            catch (Exception e)
            {
                // Any store failure is logged and reported the same way as a missing record.
                Static.Logger.Log(e);
                return null;
            }
        }

        internal static void Delete(CachedUpdate cachedUpdate)
        {
            Delete(cachedUpdate.Key);
        }

        private static void Delete(string key)
        {
            // The trailing dot keeps a search for one key from matching a longer key that begins
            // with the same digits, such as a key ending in 123 against one ending in 1234.
            IList<ISettingEntry> settingEntries = Static.PersistentStore.GetEntriesThatStartWith(key + ".");
            foreach (SettingEntry settingEntry in settingEntries)
            {
                Static.PersistentStore.RemoveEntry(settingEntry.Key);
            }
        }

        public static void DeleteAll()
        {
            // Removes every entry that starts with the common prefix, clearing all records at
            // once.
            IList<ISettingEntry> settingEntries = Static.PersistentStore.GetEntriesThatStartWith(CachedUpdate.KEY_PREFIX);
            foreach (SettingEntry settingEntry in settingEntries)
            {
                Static.PersistentStore.RemoveEntry(settingEntry.Key);
            }
        }
    }
}
