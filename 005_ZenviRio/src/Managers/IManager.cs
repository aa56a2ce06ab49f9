/*
 * Declares the storage kinds a settings store can use and the contract each storage back-end
 * meets. A back-end is first bound to an application folder by an Init overload. It then reads,
 * lists, sets and removes entries by key and category, and can delete or reset its backing file.
 */
using System.Collections.Generic;
using AlbeLix.Interfaces;

namespace ZenviRio.Managers
{
    public enum ManagerType
    {
        MANAGER_TYPE_XML,
        MANAGER_TYPE_REGISTRY,
        MANAGER_TYPE_MSACCESS,
        MANAGER_TYPE_INI
    }

    internal interface IManager
    {
        bool Init(string appName, SettingsKeeper instance, bool useLocalAppdata = true);

        bool Init(string appName, string fileName, SettingsKeeper instance, bool useLocalAppdata = true);

        bool Init(string appName, string directoryPath);

        bool RemoveSettingsFile(string appName);

        bool CreateNewSettingsFile(string appName, bool overwriteExistingFile);

        SettingEntry GetEntry(string key, string category);

        IList<ISettingEntry> GetEntriesThatStartWith(string pattern, string category);

        List<SettingEntry> GetAllEntries(string category);

        bool SetEntry(SettingEntry se);

        bool RemoveEntry(SettingEntry se);

        string GetSettingsFileLocation(bool pathOnly);
    }
}
