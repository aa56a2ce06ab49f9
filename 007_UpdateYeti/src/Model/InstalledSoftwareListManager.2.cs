/*
 * Keeps the process-wide list of installed applications and reports each change through static
 * events. Entries come in through Add and Refresh, which replace older entries of the same
 * application, and leave through Remove and ClearSoftwareList; while an entry is listed, its
 * change and security events are forwarded. Update flags come from a server response or from the
 * cached-update store, and every forwarded entry change recounts major and minor updates. The
 * recount's total event starts a guarded pass that, among entries sharing a server software id,
 * leaves update flags only on the highest installed version. The list itself is the lock for most
 * work.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using AlbeLix.Tools.Application.Static;
using Microsoft.Win32;
using UpdateYeti.Controller.Net.Transfer;
using UpdateYeti.Controller.Database;
using UpdateYeti.Model.Software;

namespace UpdateYeti.Model
{
    public static class InstalledSoftwareListManager
    {
        /// <summary>
        /// Guards only the reentrance flag of the duplicate check, not the application list.
        /// </summary>
        private static readonly object SyncLock = new object();

        // ReSharper disable once InconsistentNaming
        private static readonly List<ApplicationModel> Applications;

        static InstalledSoftwareListManager()
        {
            Applications = new List<ApplicationModel>();
            // Wires the duplicate check to the total-count event, so every recount, including one
            // with no change, also runs the check.
            NumberOfUpdatesChanged += CheckModelForSameApplicationsOfDifferentVersion;
        }

        internal static event Delegates.ApplicationModelEntryDeleted ModelEntryDeleted;

        private static void InvokeModelEntryDeleted(ApplicationModel deletedApplicationModelEnry)
        {
            ModelEntryDeleted?.Invoke(deletedApplicationModelEnry);
        }

        internal static event Delegates.ApplicationModelEntrySecurityStateChanged SecurityLevelChanged;

        private static void InvokeSecurityLevelChanged(ApplicationModel applicationModelEnry)
        {
            SecurityLevelChanged?.Invoke(applicationModelEnry);
        }

        internal static event Delegates.ApplicationModelEntryChanged ModelEntryChanged;

        private static void InvokeModelEntryChanged(ApplicationModel changedApplicationModelEnry)
        {
            ModelEntryChanged?.Invoke(changedApplicationModelEnry);
            // After forwarding one entry's change, the counts are rebuilt over the whole list,
            // which in turn starts the duplicate check.
            RecalculateNumberOfUpdates(Applications);
        }

        internal static event Delegates.ApplicationAddedToApplicationList ApplicationAddedToApplicationList;

        private static void InvokeApplicationAddedToApplicationList(ApplicationModel applicationModel)
        {
            ApplicationAddedToApplicationList?.Invoke(applicationModel);
        }

        internal static event Delegates.ApplicationListChanged ApplicationListChanged;

        internal static event Delegates.NumberOfUpdatesChanged NumberOfMajorUpdatesChanged;

        internal static event Delegates.NumberOfUpdatesChanged NumberOfUpdatesChanged;

        private static void InvokeNumberOfUpdatesChanged(int numberOfUpdates)
        {
            NumberOfUpdatesChanged?.Invoke(numberOfUpdates);
        }

        private static void InvokeNumberOfMajorUpdatesChanged(int numberOfUpdates)
        {
            NumberOfMajorUpdatesChanged?.Invoke(numberOfUpdates);
        }

        internal static event Delegates.NumberOfUpdatesChanged NumberOfMinorUpdatesChanged;

        private static void InvokeNumberOfMinorUpdatesChanged(int numberOfUpdates)
        {
            NumberOfMinorUpdatesChanged?.Invoke(numberOfUpdates);
        }

        private static void InvokeApplicationListChanged(List<ApplicationModel> applicationList)
        {
            ApplicationListChanged?.Invoke(applicationList);
        }

        public static void OnApplicationListChanged()
        {
            if (Applications == null) return;
            InvokeApplicationListChanged(Applications);
        }

        public static ApplicationModel[] ApplicationModelList
        {
            get
            {
                lock (Applications)
                {
                    // ToArray gives a fresh snapshot per call, so callers can iterate without
                    // holding the lock while other threads add or remove entries.
                    return Applications != null ? Applications.ToArray() : new ApplicationModel[0];
                }
            }
        }

        internal static void Add(string applicationName, string publisher, string applicationVersionString,
            RegistryKey uninstallKey, string displayIconPath, string uninstallStringPath, string updateInfoUrl, string aboutInfoUrl)
        {
            // The stored security level is looked up by name and version before the model exists,
            // so a re-added entry keeps its earlier level.
            var securityLevel = SoftwareSecurityStateManager.LoadApplicationSecurityLevel(applicationName, applicationVersionString);
            var applicationModel = new ApplicationModel(applicationName, publisher, applicationVersionString,
                uninstallKey, displayIconPath, uninstallStringPath, securityLevel, updateInfoUrl, aboutInfoUrl);

            // Collects entries with the same name and the same version string, which the new model
            // replaces; entries of other versions stay.
            var allVersions = new List<ApplicationModel>();
            lock (Applications)
            {
                foreach (var model in Applications)
                {
                    if (model.ApplicationName.Equals(applicationName) && model.ApplicationVersionString.Equals(applicationVersionString))
                    {
                        allVersions.Add(model);
                    }
                }
            }

            // Removal happens outside the first lock; Remove takes the lock itself and raises
            // ModelEntryDeleted for each one.
            foreach (var model in allVersions)
            {
                Remove(model);
            }

            lock (Applications)
            {
                Applications.Add(applicationModel);
                // Subscribing here lets changes on a single entry reach listeners and the update
                // recount; Remove detaches both handlers again.
                applicationModel.EntryChanged += InvokeModelEntryChanged;
                applicationModel.SecurityLevelChanged += InvokeSecurityLevelChanged;
            }

            InvokeApplicationAddedToApplicationList(applicationModel); // Background event to inform started application list manager
            // Passes the live list rather than a snapshot from ApplicationModelList.
            InvokeApplicationListChanged(Applications);
        }

        public static void Refresh(string displayName, string publisher, string majorMinorVersion, RegistryKey key, string displayIconFileString,
            string unintallStringPath, string updateInfoUrl, string aboutInfoUrl)
        {
            // Nothing happens without a version or a registry key, since the key is what ties an
            // entry to this refresh.
            if (string.IsNullOrEmpty(majorMinorVersion)) return;
            if (key == null) return;

            var affectedApps = new List<ApplicationModel>();
            lock (Applications)
            {
                foreach (var application in Applications)
                {
                    // Keys are matched by ToString, which for a RegistryKey gives its full path,
                    // so two separately opened handles on the same key match.
                    if (application.UninstallKey != null && application.UninstallKey.ToString().Equals(key.ToString()))
                    {
                        // The scan stops at the first entry of this key whose version already
                        // matches; entries collected before it are still refreshed, later ones are
                        // not looked at.
                        if (majorMinorVersion.Equals(application.ApplicationVersionString)) break;
                        affectedApps.Add(application);
                    }
                }
            }
            foreach (var app in affectedApps)
            {
                Remove(app);
                // Add runs once per affected entry; with two affected entries the second Add
                // removes the model added by the first, because both share name and version.
                Add(displayName, publisher, majorMinorVersion, key, displayIconFileString, unintallStringPath, updateInfoUrl, aboutInfoUrl);
            }
        }

        private static void Remove(ApplicationModel applicationModel)
        {
            lock (Applications)
            {
                if (Applications.Contains(applicationModel))
                {
                    Applications.Remove(applicationModel);
                    applicationModel.EntryChanged -= InvokeModelEntryChanged;
                    applicationModel.SecurityLevelChanged -= InvokeSecurityLevelChanged;
                    // Counts are rebuilt only when the removed entry carried an update flag, since
                    // otherwise the totals cannot change.
                    if (applicationModel.MajorUpdateAvailable || applicationModel.MinorUpdateAvailable)
                    {
                        RecalculateNumberOfUpdates(Applications);
                    }
                    // The deleted event is raised while the lock is still held.
                    InvokeModelEntryDeleted(applicationModel);
                }
            }
        }

        public static void ClearSoftwareList()
        {
            List<ApplicationModel> applicationsToRemove;
            lock (Applications)
            {
                applicationsToRemove = new List<ApplicationModel>();
                applicationsToRemove.AddRange(Applications);

                // Remove takes the same lock again; Monitor locks are reentrant on one thread, so
                // this does not deadlock.
                foreach (var application in applicationsToRemove)
                {
                    Remove(application);
                }

                // Remove has already detached both handlers; removing a handler that is not
                // attached has no effect.
                foreach (var application in applicationsToRemove)
                {
                    application.EntryChanged -= InvokeModelEntryChanged;
                    application.SecurityLevelChanged -= InvokeSecurityLevelChanged;
                }
            }

            // The list is empty here, so listeners get 0 for major, minor and total counts.
            RecalculateNumberOfUpdates(Applications);
            InvokeApplicationListChanged(Applications);
        }

        /// <summary>
        /// Searches a snapshot in list order and returns the first entry whose Id equals the given
        /// value exactly, or null if none does.
        /// </summary>
        public static ApplicationModel GetApplicationEntry(double id)
        {
            foreach (var entry in ApplicationModelList)
            {
                if (entry.Id == id) return entry;
            }
            return null;
        }

        /// <summary>
        /// Counts over whatever collection is passed, under the list lock. An entry with both flags
        /// counts as major only: entries {major}, {major and minor} and {minor} give major 2, minor
        /// 1, total 3. The events fire in the order major, minor, total, and the total event runs
        /// the duplicate check on this thread, still inside the lock.
        /// </summary>
        public static void RecalculateNumberOfUpdates(IEnumerable<ApplicationModel> applications)
        {
            lock (Applications)
            {
                var numberOfMajorUpdates = 0;
                var numberOfMinorUpdates = 0;
                foreach (var applicationModel in applications)
                {
                    if (applicationModel.MajorUpdateAvailable)
                    {
                        numberOfMajorUpdates++;
                    }
                    else if (applicationModel.MinorUpdateAvailable)
                    {
                        numberOfMinorUpdates++;
                    }
                }
                InvokeNumberOfMajorUpdatesChanged(numberOfMajorUpdates);
                InvokeNumberOfMinorUpdatesChanged(numberOfMinorUpdates);
                InvokeNumberOfUpdatesChanged(numberOfMajorUpdates + numberOfMinorUpdates);
            }
        }

        public static void RefreshModelInformationFromWebResponse(SoftwareMessage softwareClass)
        {
            // The response is matched to a local entry through the client id sent with it; unknown
            // ids are ignored.
            var applicationModel = GetApplicationEntry(softwareClass.ClientApplicationId);
            if (applicationModel == null) return;

            applicationModel.ServerSoftwareId = softwareClass.ServerSoftwareId;
            applicationModel.ServerSoftwareVersion = softwareClass.NewVersion;
            // A server icon URL is kept only when the local entry has no icon, and the server's
            // version only fills an empty local version.
            if (applicationModel.IconIsMissing && !string.IsNullOrEmpty(softwareClass.IconUrl))
            {
                applicationModel.IconUrlFromServer = softwareClass.IconUrl;
            }
            if (string.IsNullOrEmpty(applicationModel.ApplicationVersionString) && !string.IsNullOrEmpty(softwareClass.ClientApplicationVersion))
            {
                applicationModel.ApplicationVersionString = softwareClass.ClientApplicationVersion;
            }
            applicationModel.MinorUpdateAvailable = softwareClass.MinorUpdateAvailable;
            applicationModel.MajorUpdateAvailable = softwareClass.MajorUpdateAvailable;

            // A reported update is written to the cache under the entry's name and version, so it
            // survives later responses that report none.
            if (applicationModel.MinorUpdateAvailable || applicationModel.MajorUpdateAvailable)
            {
                CachedUpdates.CachedUpdatesDao.RefreshInfos(applicationModel.ApplicationName, applicationModel.ApplicationVersionString,
                    applicationModel.ServerSoftwareVersion, applicationModel.MajorUpdateAvailable,
                    applicationModel.MinorUpdateAvailable, applicationModel.ServerSoftwareId);
            }
            else
            {
                // With no update in the response, a cached one is restored: a major update always,
                // a minor one only while minor checks are enabled, and otherwise the cache record
                // is deleted. Server id and version are then taken from the cache record,
                // overwriting those just set from the response.
                var key = CachedUpdates.CachedUpdate.GetKey(applicationModel.ApplicationName, applicationModel.ApplicationVersionString);
                var cachedUpdate = CachedUpdates.CachedUpdatesDao.Load(key);
                if (cachedUpdate != null)
                {
                    if (cachedUpdate.MajorUpdateAvailable)
                    {
                        applicationModel.MajorUpdateAvailable = true;
                    }
                    else if (cachedUpdate.MinorUpdateAvailable && Options.CheckForMinorUpdates)
                    {
                        applicationModel.MinorUpdateAvailable = true;
                    }
                    else
                    {
                        CachedUpdates.CachedUpdatesDao.Delete(cachedUpdate);
                    }
                    applicationModel.ServerSoftwareId = cachedUpdate.ServerSoftwareId;
                    applicationModel.ServerSoftwareVersion = cachedUpdate.ServerSoftwareVersion;
                }
            }
        }

        public static void RefreshModelInformationFromCachedUpdateInfos()
        {
            // Maps the cache key of each entry without update flags to that entry; if two entries
            // give the same key, the later one in the list wins.
            var dict = new Dictionary<string, ApplicationModel>();
            if (ApplicationModelList == null) throw new Exception("ApplicationList is null!");
            foreach (var model in ApplicationModelList)
            {
                if (model != null && !model.MajorUpdateAvailable && !model.MinorUpdateAvailable)
                {
                    var key = CachedUpdates.CachedUpdate.GetKey(model.ApplicationName, model.ApplicationVersionString);
                    if (dict.ContainsKey(key)) dict.Remove(key);
                    dict.Add(key, model);
                }
            }
            var cachedUpdates = CachedUpdates.CachedUpdatesDao.GetAll();
            foreach (var update in cachedUpdates)
            {
                // Outdated records are deleted whatever the list holds.
                if (update.Outdated)
                {
                    CachedUpdates.CachedUpdatesDao.Delete(update);
                }
                else
                {
                    var key = update.Key;
                    // Only entries without flags are in the map, so the cache never changes
                    // entries that already have an update; major is restored before minor, and a
                    // minor record is deleted when minor checks are off.
                    if (dict.ContainsKey(key))
                    {
                        var model = dict[key];
                        if (update.MajorUpdateAvailable)
                        {
                            model.MajorUpdateAvailable = true;
                        }
                        else if (update.MinorUpdateAvailable && Options.CheckForMinorUpdates)
                        {
                            model.MinorUpdateAvailable = true;
                        }
                        else
                        {
                            CachedUpdates.CachedUpdatesDao.Delete(update);
                        }
                        model.ServerSoftwareId = update.ServerSoftwareId;
                        model.ServerSoftwareVersion = update.ServerSoftwareVersion;
                    }
                }
            }
        }

        /// <summary>
        /// Set while a duplicate check runs; read and written only under SyncLock.
        /// </summary>
        private static bool _recalculatingNumberOfUpdates;

        /// <summary>
        /// This method should ensure, that an Application with the same publisher, name and version does not appear twice on the table.
        /// Sometimes it's possible, that an application is added two times.
        /// </summary>
        // ReSharper disable once UnusedParameter.Global
        public static void CheckModelForSameApplicationsOfDifferentVersion(int numberOfUpdates)
        {
            var setFlag = false;
            try
            {
                lock (SyncLock)
                {
                    // A call arriving while a check runs, from another thread or from a handler
                    // reached through the check's own changes, returns without work.
                    if (_recalculatingNumberOfUpdates) return;
                    _recalculatingNumberOfUpdates = true;
                    setFlag = true;
                }

                var appInfoList = new Dictionary<string, List<ApplicationModel>>();
                var fullAppList = ApplicationModelList;

                // Entries are grouped by ServerSoftwareId alone; entries without a server id are
                // never grouped, and List.Contains keeps one entry from being added twice to its
                // group.
                foreach (var app in fullAppList)
                {
                    if (app == null) continue;
                    var serverVersionId = app.ServerSoftwareId;
                    if (string.IsNullOrEmpty(serverVersionId)) continue;

                    if (!appInfoList.ContainsKey(serverVersionId))
                    {
                        var myList = new List<ApplicationModel>() {app};
                        appInfoList.Add(serverVersionId, myList);
                    }
                    else
                    {
                        var myList = appInfoList[serverVersionId];
                        if (!myList.Contains(app)) myList.Add(app);
                    }
                }

                foreach (var appGroup in appInfoList)
                {
                    // Only groups of two or more entries can hold a duplicate.
                    if (appGroup.Value.Count >= 2)
                    {
                        CheckApplicationGroupPointingToTheSameUpdate(appGroup.Key, appGroup.Value);
                    }
                }
            }
            catch (Exception exception)
            {
                // Exceptions are logged and swallowed, so the event that triggered the check is
                // not interrupted.
                Logger.Log(exception);
            }
            finally
            {
                lock (SyncLock)
                {
                    // The flag is reset in finally, so a thrown exception cannot leave the check
                    // switched off for good. Only the call that set it resets it, so a call that
                    // returned at once leaves the running check guarded.
                    if (setFlag) _recalculatingNumberOfUpdates = false;
                }
            }
        }

        /// <summary>
        /// Clears both update flags and blanks the server version on every entry of the group
        /// except the highest version, so one update is reported once. For installed "7.1" and
        /// "7.2" with the same server id, only "7.2" keeps its flags. The key parameter is not
        /// read.
        /// </summary>
        private static void CheckApplicationGroupPointingToTheSameUpdate(string key, List<ApplicationModel> appList)
        {
            var higherVersionObj = GetHighestVersionApp(appList);
            foreach (var applicationModel in appList)
            {
                if (higherVersionObj != null && !ReferenceEquals(higherVersionObj, applicationModel))
                {
                    if (applicationModel.MajorUpdateAvailable)
                    {
                        applicationModel.MajorUpdateAvailable = false;
                        applicationModel.ServerSoftwareVersion = "";
                    }
                    if (applicationModel.MinorUpdateAvailable)
                    {
                        applicationModel.MinorUpdateAvailable = false;
                        applicationModel.ServerSoftwareVersion = "";
                    }
                }
            }
        }

        /// <summary>
        /// Folds the list from left to right; on equal versions the earlier entry is kept, because
        /// a tie is not counted as bigger.
        /// </summary>
        private static ApplicationModel GetHighestVersionApp(IEnumerable<ApplicationModel> appList)
        {
            ApplicationModel highestVersionObj = null;

            foreach (var applicationModel in appList)
            {
                highestVersionObj = GetHigherVersionObject(highestVersionObj, applicationModel);
            }

            return highestVersionObj;
        }

        private static ApplicationModel GetHigherVersionObject(ApplicationModel highestVersionObj, ApplicationModel applicationModel)
        {
            if (highestVersionObj == null) return applicationModel;
            // An entry without a version string is replaced by the next one, and one without a
            // version never replaces one that has a version; for "", "2.0", "1.5" the result is
            // "2.0".
            if (string.IsNullOrEmpty(highestVersionObj.ApplicationVersionString)) return applicationModel;
            if (string.IsNullOrEmpty(applicationModel.ApplicationVersionString)) return highestVersionObj;
            var highestVersionString = highestVersionObj.ApplicationVersionString;
            var currentVersionString = applicationModel.ApplicationVersionString;
            if (!IsVersionStringBigger(currentVersionString, highestVersionString)) return highestVersionObj;
            return applicationModel;
        }

        /// <summary>
        /// Splits both strings at runs of non-digits and compares the numbers pairwise up to the
        /// shorter length, so "1.10" beats "1.9" (10 &gt; 9) and "10.0.1" beats "9.9". A part that
        /// fails to parse, such as the empty first part of "v1.2" or a number above int.MaxValue,
        /// counts as 0.
        /// </summary>
        private static bool IsVersionStringBigger(string first, string second)
        {
            var firstArray = Regex.Split(first, "[^0-9]+");
            var secondArray = Regex.Split(second, "[^0-9]+");
            var lastRow = firstArray.Length < secondArray.Length ? firstArray.Length : secondArray.Length;
            for (var index = 0; index < lastRow; index++)
            {
                int firstInt;
                int secondInt;
                int.TryParse(firstArray[index], out firstInt);
                int.TryParse(secondArray[index], out secondInt);
                if (firstInt > secondInt) return true;
                if (secondInt > firstInt) return false;
            }
            // Equal common parts return false, so extra parts are ignored: "1.2.1" is not bigger
            // than "1.2".
            return false;
        }
    }
}
