/*
 * Keeps the process-wide list of installed applications as ApplicationModel entries and raises
 * events when entries are added, replaced, deleted or changed. Add and Refresh build entries from
 * name, version and RegistryKey data, while server replies and the local update cache set each
 * entry's major and minor update flags. RecalculateNumberOfUpdates counts those flags and reports
 * the totals through three events. The static constructor wires the total event to a pass that
 * groups entries by server software id and leaves update flags only on the highest installed
 * version in each group. The Applications list doubles as the lock for reads and writes, and
 * readers get array snapshots from ApplicationModelList.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using static AlbeLix.Tools.Application.Static;
using Microsoft.Win32;
using UpdateYeti.Controller.Net.Transfer;
using UpdateYeti.Model.CachedUpdates;
using UpdateYeti.Model.Delegates;
using UpdateYeti.Model.Software;

namespace UpdateYeti.Model
{
    public static class InstalledSoftwareListManager
    {
        /// <summary>
        /// Guards only _recalculatingNumberOfUpdates; the application list is locked on
        /// Applications itself.
        /// </summary>
        private static readonly object SyncLock;
        /// <summary>
        /// True while a CheckModelForSameApplicationsOfDifferentVersion pass runs, so a call that
        /// arrives during the pass, on this or another thread, returns at once.
        /// </summary>
        private static bool _recalculatingNumberOfUpdates;

        static InstalledSoftwareListManager()
        {
            SyncLock = new object();

            // RecalculateNumberOfUpdates raises NumberOfUpdatesChanged last, after the major and
            // minor counts, so the same-software check runs after counts were already reported and
            // works on flags taken before it cleared any.
            NumberOfUpdatesChanged += CheckModelForSameApplicationsOfDifferentVersion;
        }

        internal static event ApplicationModelEntryDeleted ModelEntryDeleted;
        private static void InvokeModelEntryDeleted(ApplicationModel deletedApplicationModelEntry)
        {
            // Copying the delegate to a local first means a handler removed on another thread
            // between the null check and the call cannot turn it into a call on null.
            ApplicationModelEntryDeleted handler = ModelEntryDeleted;
            if (handler != null) handler(deletedApplicationModelEntry);
        }

        internal static event ApplicationModelEntrySecurityStateChanged SecurityLevelChanged;
        private static void InvokeSecurityLevelChanged(ApplicationModel changedApplicationModelEntry)
        {
            ApplicationModelEntrySecurityStateChanged handler = SecurityLevelChanged;
            if (handler != null) handler(changedApplicationModelEntry);
        }

        internal static event ApplicationModelEntryChanged ModelEntryChanged;
        private static void InvokeModelEntryChanged(ApplicationModel changedApplicationModelEntry)
        {
            ApplicationModelEntryChanged handler = ModelEntryChanged;
            if (handler != null) handler(changedApplicationModelEntry);
            // After listeners see the changed entry, update counts are recomputed over the whole
            // live list, which raises the count events and so also the same-software check.
            RecalculateNumberOfUpdates(Applications);
        }

        internal static event ApplicationAddedToApplicationList ApplicationAddedToApplicationList;
        private static void InvokeApplicationAddedToApplicationList(ApplicationModel applicationModel)
        {
            ApplicationAddedToApplicationList handler = ApplicationAddedToApplicationList;
            if (handler != null) handler(applicationModel);
        }

        internal static event ApplicationListChanged ApplicationListChanged;

        internal static event NumberOfUpdatesChanged NumberOfMajorUpdatesChanged;
        internal static event NumberOfUpdatesChanged NumberOfUpdatesChanged;
        private static void InvokeNumberOfUpdatesChanged(int numberOfUpdates)
        {
            NumberOfUpdatesChanged handler = NumberOfUpdatesChanged;
            if (handler != null) handler(numberOfUpdates);
        }
        private static void InvokeNumberOfMajorUpdatesChanged(int numberOfUpdates)
        {
            NumberOfUpdatesChanged handler = NumberOfMajorUpdatesChanged;
            if (handler != null) handler(numberOfUpdates);
        }
        internal static event NumberOfUpdatesChanged NumberOfMinorUpdatesChanged;
        private static void InvokeNumberOfMinorUpdatesChanged(int numberOfUpdates)
        {
            NumberOfUpdatesChanged handler = NumberOfMinorUpdatesChanged;
            if (handler != null) handler(numberOfUpdates);
        }

        private static void InvokeApplicationListChanged(List<ApplicationModel> applicationList)
        {
            ApplicationListChanged handler = ApplicationListChanged;
            if (handler != null) handler(applicationList);
        }

        /// <summary>
        /// Handlers receive the live Applications list itself rather than a snapshot, and Add and
        /// Remove change that list under lock(Applications).
        /// </summary>
        public static void OnApplicationListChanged()
        {
            if (Applications == null)
                return;

            InvokeApplicationListChanged(Applications);
        }

        private static readonly List<ApplicationModel> Applications = new List<ApplicationModel>();
        public static ApplicationModel[] ApplicationModelList
        {
            get
            {
                // The copy is taken under the list lock, so callers can enumerate it while entries
                // are added or removed; changes after the call are not seen.
                lock (Applications)
                {
                    if (Applications != null)
                    {
                        return Applications.ToArray();
                    }

                    return new ApplicationModel[0];
                }
            }
        }

        /// <summary>
        /// Builds a new entry with the security level stored for this name and version, replaces
        /// any existing entry with the same name and version, then announces it; matching uses
        /// ordinal, case-sensitive string equality, and entries with a null name or version never
        /// match.
        /// </summary>
        internal static void Add(string applicationName, string publisher, string applicationVersionString, RegistryKey uninstallKey, string displayIconPath, string uninstallStringPath, string updateInfoUrl, string aboutInfoUrl)
        {
            ApplicationSecurityLevel applicationSecurityLevel = SoftwareSecurityStateManager.LoadApplicationSecurityLevel(applicationName, applicationVersionString);

            ApplicationModel applicationModel = new ApplicationModel(
                applicationName,
                publisher,
                applicationVersionString,
                uninstallKey,
                displayIconPath,
                uninstallStringPath,
                applicationSecurityLevel,
                updateInfoUrl,
                aboutInfoUrl);

            // Matches are collected under the lock and removed afterwards, since Remove changes
            // the list and removing inside this foreach would throw.
            List<ApplicationModel> deleteList = new List<ApplicationModel>();
            lock (Applications)
            {
                foreach (ApplicationModel am in Applications)
                {
                    if(am.ApplicationName != null &&
                       am.ApplicationName.Equals(applicationName) &&
                       am.ApplicationVersionString != null &&
                       am.ApplicationVersionString.Equals(applicationVersionString))
                    {
                        deleteList.Add(am);
                    }
                }
            }
            foreach (ApplicationModel am in deleteList)
            {
                Remove(am);
            }

            lock (Applications)
            {
                Applications.Add(applicationModel);
                // Subscribing here and unsubscribing in Remove keeps only listed entries wired to
                // the manager's change and security events.
                applicationModel.EntryChanged += InvokeModelEntryChanged;
                applicationModel.SecurityLevelChanged += InvokeSecurityLevelChanged;
            }
            // Both events fire after the lock is released; ApplicationListChanged again passes the
            // live list.
            InvokeApplicationAddedToApplicationList(applicationModel);
            InvokeApplicationListChanged(Applications);
        }


        /// <summary>
        /// Replaces entries whose uninstall key has the same ToString() text as key but a different
        /// version with a fresh entry built from the given values; when no entry has this key,
        /// nothing is added.
        /// </summary>
        public static void Refresh(string displayName, string publisher, string majorMinorVersion, RegistryKey key, String displayIconFileString, String uninstallStringPath, string updateInfoUrl, string aboutInfoUrl)
        {
            if (String.IsNullOrEmpty(majorMinorVersion))
                return;

            if (key == null)
                return;


            List<ApplicationModel> deleteList = new List<ApplicationModel>();
            lock (Applications)
            {
                foreach (ApplicationModel am in Applications)
                {
                    if (am.UninstallKey == null) continue;

                    if (!am.UninstallKey.ToString().Equals(key.ToString()))
                        continue;

                    // break, not continue: once a same-version entry is met, later entries are not
                    // examined, though mismatches already queued are still replaced. For example,
                    // entries at key K with versions 1.0 then 2.0, refreshed with 2.0, queue only
                    // 1.0.
                    if (majorMinorVersion.Equals(am.ApplicationVersionString))
                        break;

                    deleteList.Add(am);
                }
            }
            foreach (ApplicationModel am in deleteList)
            {
                Remove(am);
                // Add runs once per removed entry; because Add first drops entries with the same
                // name and version, two removed entries give two Add calls but still one entry for
                // displayName and majorMinorVersion, with the added and list events raised twice.
                Add(displayName, publisher, majorMinorVersion, key, displayIconFileString, uninstallStringPath, updateInfoUrl, aboutInfoUrl);
            }
        }

        /// <summary>
        /// Unlinks an entry and raises ModelEntryDeleted while still holding the lock; an entry not
        /// in the list is ignored with no event.
        /// </summary>
        private static void Remove(ApplicationModel applicationModel)
        {
            lock (Applications)
            {
                if (Applications.Contains(applicationModel))
                {
                    Applications.Remove(applicationModel);
                    applicationModel.EntryChanged -= InvokeModelEntryChanged;
                    applicationModel.SecurityLevelChanged -= InvokeSecurityLevelChanged;
                    // Counts change only if the removed entry carried an update flag, so only then
                    // are they recomputed; the nested lock in RecalculateNumberOfUpdates succeeds
                    // because Monitor locks are reentrant on the same thread.
                    if (applicationModel.MajorUpdateAvailable || applicationModel.MinorUpdateAvailable)
                    {
                        RecalculateNumberOfUpdates(Applications);
                    }
                    InvokeModelEntryDeleted(applicationModel);
                }
            }
        }


        public static void ClearSoftwareList()
        {
            lock (Applications)
            {
                // Removal runs over a copy because Remove deletes from Applications, and each
                // removal raises its own ModelEntryDeleted and possibly a recount.
                List<ApplicationModel> copyOfApplications = new List<ApplicationModel>();
                copyOfApplications.AddRange(Applications);
                foreach (ApplicationModel am in copyOfApplications)
                {
                    Remove(am);
                }

                foreach(ApplicationModel am in copyOfApplications)
                {
                    am.EntryChanged -= InvokeModelEntryChanged;
                    am.SecurityLevelChanged -= InvokeSecurityLevelChanged;
                }
            }
            // The final recount reports counts for whatever is left, zero unless entries were
            // added after the lock was released, even when no removed entry had an update flag.
            RecalculateNumberOfUpdates(Applications);
            InvokeApplicationListChanged(Applications);
        }

        /// <summary>
        /// Linear search over a snapshot for an exact Id match; returns null when none matches.
        /// </summary>
        public static ApplicationModel GetApplicationEntry(double id)
        {
            foreach (ApplicationModel applicationModel in ApplicationModelList)
            {
                if (applicationModel.Id == id)
                    return applicationModel;
            }
            return null;
        }

        /// <summary>
        /// Each entry counts once, with a major flag winning over a minor one. For example, entries
        /// flagged (major and minor), (minor) and (none) give major 1, minor 1, total 2. The three
        /// events fire in that order while lock(Applications) is held, so their handlers, the
        /// same-software check included, run under that lock.
        /// </summary>
        public static void RecalculateNumberOfUpdates(IEnumerable<ApplicationModel> applications)
        {
            lock (Applications)
            {
                int numberOfMajorUpdates = 0;
                int numberOfMinorUpdates = 0;

                foreach (ApplicationModel applicationModel in applications)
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
            // Replies whose ClientApplicationId matches no listed entry are dropped.
            ApplicationModel applicationModel = GetApplicationEntry(softwareClass.ClientApplicationId);
            if(applicationModel == null)
            {
                return;
            }

            applicationModel.ServerSoftwareId = softwareClass.ServerSoftwareId;
            applicationModel.ServerSoftwareVersion = softwareClass.NewVersion;

            // The server icon URL is kept only for entries without a local icon, and the reply's
            // version only fills an empty local version.
            if (applicationModel.IconIsMissing && !String.IsNullOrEmpty(softwareClass.IconUrl))
            {
                applicationModel.IconUrlFromServer = softwareClass.IconUrl;
            }

            if (String.IsNullOrEmpty(applicationModel.ApplicationVersionString) &&
                !String.IsNullOrEmpty(softwareClass.ClientApplicationVersion))
            {
                applicationModel.ApplicationVersionString = softwareClass.ClientApplicationVersion;
            }

            applicationModel.MinorUpdateAvailable = softwareClass.MinorUpdateAvailable;
            applicationModel.MajorUpdateAvailable = softwareClass.MajorUpdateAvailable;

            // A reported update is written to the cache, keyed by name and the version string as
            // it now stands, so RefreshModelInformationFromCachedUpdateInfos and later replies
            // without a flag can restore it.
            if (applicationModel.MinorUpdateAvailable ||
                applicationModel.MajorUpdateAvailable)
            {
                CachedUpdatesDao.RefreshInfos(applicationModel.ApplicationName,
                                              applicationModel.ApplicationVersionString,
                                              applicationModel.ServerSoftwareVersion,
                                              applicationModel.MajorUpdateAvailable,
                                              applicationModel.MinorUpdateAvailable,
                                              applicationModel.ServerSoftwareId);
            }
            else
            {
                // When the reply reports no update, a cached update for the same name and version
                // restores a flag: major always, minor only when C.CheckForMinorUpdates is true,
                // otherwise the cache entry is deleted. Whenever a cache entry exists, its server
                // id and version overwrite those just taken from the reply.
                String key = CachedUpdate.GetKey(applicationModel.ApplicationName,
                                                 applicationModel.ApplicationVersionString);

                CachedUpdate cachedUpdate = CachedUpdatesDao.Load(key);
                if (cachedUpdate != null)
                {
                    if (cachedUpdate.MajorUpdateAvailable)
                    {
                        applicationModel.MajorUpdateAvailable = true;
                    }
                    else if (cachedUpdate.MinorUpdateAvailable &&
                             C.CheckForMinorUpdates)
                    {
                        applicationModel.MinorUpdateAvailable = true;
                    }
                    else
                    {
                        CachedUpdatesDao.Delete(cachedUpdate);
                    }
                    applicationModel.ServerSoftwareId = cachedUpdate.ServerSoftwareId;
                    applicationModel.ServerSoftwareVersion = cachedUpdate.ServerSoftwareVersion;
                }
            }
        }

        /// <summary>
        /// Restores update flags from the cache for entries that have none yet; entries already
        /// flagged are skipped so cached data never overrides them.
        /// </summary>
        public static void RefreshModelInformationFromCachedUpdateInfos()
        {
            Dictionary<String, ApplicationModel> truncatedApplicationModels = new Dictionary<string, ApplicationModel>();

            if (ApplicationModelList == null)
                throw new Exception("ApplicationList is null!");

            foreach (ApplicationModel applicationModel in ApplicationModelList)
            {
                if (applicationModel == null)
                {
                    continue;
                }

                if (applicationModel.MajorUpdateAvailable || applicationModel.MinorUpdateAvailable)
                {
                    continue;
                }

                String key = CachedUpdate.GetKey(applicationModel.ApplicationName, applicationModel.ApplicationVersionString);
                // Entries sharing a name and version share a key; the last one in the snapshot
                // replaces earlier ones, so only it can receive cached flags.
                if(truncatedApplicationModels.ContainsKey(key))
                    truncatedApplicationModels.Remove(key);
                truncatedApplicationModels.Add(key, applicationModel);
            }

            IEnumerable<CachedUpdate> cachedUpdates = CachedUpdatesDao.GetAll();
            foreach (CachedUpdate cachedUpdate in cachedUpdates)
            {
                // Outdated cache entries are deleted whether or not a listed entry matches them.
                if (cachedUpdate.Outdated)
                {
                    CachedUpdatesDao.Delete(cachedUpdate);
                    continue;
                }
                String tmpKey = cachedUpdate.Key;
                if (!truncatedApplicationModels.ContainsKey(tmpKey))
                {
                    continue;
                }

                ApplicationModel applicationModel = truncatedApplicationModels[tmpKey];
                // Same precedence as the reply path: major first, then minor only with
                // C.CheckForMinorUpdates, else the cache entry is deleted, though its server id
                // and version are still copied.
                if (cachedUpdate.MajorUpdateAvailable)
                {
                    applicationModel.MajorUpdateAvailable = true;
                }
                else if (cachedUpdate.MinorUpdateAvailable &&
                         C.CheckForMinorUpdates)
                {
                    applicationModel.MinorUpdateAvailable = true;
                }
                else
                {
                    CachedUpdatesDao.Delete(cachedUpdate);
                }
                applicationModel.ServerSoftwareId = cachedUpdate.ServerSoftwareId;
                applicationModel.ServerSoftwareVersion = cachedUpdate.ServerSoftwareVersion;
            }
        }

        /// <summary>
        /// Groups entries by ServerSoftwareId and passes each group of two or more, such as two
        /// installed versions matched to the same server product, to
        /// CheckApplicationGroupPointingToTheSameUpdate.
        /// </summary>
        public static void CheckModelForSameApplicationsOfDifferentVersion(int numberOfUpdates)
        {
            //SETTING FLAG
            bool setFlag = false;
            try
            {
                try
                {
                    lock (SyncLock)
                    {
                        if (_recalculatingNumberOfUpdates)
                            return;

                        _recalculatingNumberOfUpdates = true;
                        setFlag = true;
                    }

                    Dictionary<String, List<ApplicationModel>> applicationsGroupedByServerSoftware =
                        new Dictionary<string, List<ApplicationModel>>();


                    // Works on a snapshot, so entries added or removed during the pass are not
                    // grouped.
                    ApplicationModel[] applicationModels = ApplicationModelList;
                    foreach (ApplicationModel applicationModel in applicationModels)
                    {
                        if (applicationModel == null)
                        {
                            continue;
                        }

                        String serverSoftwareId = applicationModel.ServerSoftwareId;

                        // Entries with no server software id are never grouped and keep their
                        // flags.
                        if (String.IsNullOrEmpty(serverSoftwareId))
                        {
                            continue;
                        }

                        if (!applicationsGroupedByServerSoftware.ContainsKey(serverSoftwareId))
                        {
                            List<ApplicationModel> myList = new List<ApplicationModel>() { applicationModel };
                            applicationsGroupedByServerSoftware.Add(serverSoftwareId, myList);
                        }
                        else
                        {
                            List<ApplicationModel> myList = applicationsGroupedByServerSoftware[serverSoftwareId];
                            if (!myList.Contains(applicationModel))
                                myList.Add(applicationModel);
                        }


                    }

                    foreach (KeyValuePair<String, List<ApplicationModel>> pair in applicationsGroupedByServerSoftware)
                    {
                        if (pair.Value.Count < 2)
                        {
                            continue;
                        }

                        CheckApplicationGroupPointingToTheSameUpdate(pair.Key, pair.Value);
                    }
                }
                catch (Exception exception)
                {
                    // Errors are logged and swallowed, so a failure here does not reach the
                    // RecalculateNumberOfUpdates call that raised the event.
                    Logger.Log(exception);
                }
            }
            finally
            {
                lock (SyncLock)
                {
                    // Only the call that set the flag clears it; a nested call that returned at
                    // once leaves it set for the pass still running.
                    if (setFlag)
                        _recalculatingNumberOfUpdates = false;
                }
            }
        }


        /// <summary>
        /// Clears both update flags and empties ServerSoftwareVersion on every group member except
        /// the highest version, so one update shows per server product. For example, with versions
        /// 7.0 and 8.1 of the same product both flagged, 7.0 loses its flag and 8.1 keeps it.
        /// </summary>
        private static void CheckApplicationGroupPointingToTheSameUpdate(String key, List<ApplicationModel> appList)
        {
            var highestVersionObj = GetHighestVersionApp(appList);
             foreach (ApplicationModel applicationModel in appList)
            {
                if (highestVersionObj == null || highestVersionObj == applicationModel)
                    continue;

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

        private static ApplicationModel GetHighestVersionApp(IEnumerable<ApplicationModel> appList)
        {
            ApplicationModel highestVersionObj = null;
            foreach (ApplicationModel applicationModel in appList)
            {
                highestVersionObj = GetHigherVersionObject(highestVersionObj, applicationModel);
            }
            return highestVersionObj;
        }

        /// <summary>
        /// Picks the later of two entries: one with an empty version loses to any versioned one,
        /// when both are empty the second argument is taken, and equal versions keep the one
        /// already held, so the first in the list wins ties.
        /// </summary>
        private static ApplicationModel GetHigherVersionObject(ApplicationModel highestVersionObj, ApplicationModel applicationModel)
        {
            if (highestVersionObj == null)
                return applicationModel;

            if (String.IsNullOrEmpty(highestVersionObj.ApplicationVersionString))
                return applicationModel;

            if (String.IsNullOrEmpty(applicationModel.ApplicationVersionString))
                return highestVersionObj;

            String hvoVersion = highestVersionObj.ApplicationVersionString;
            String aVersion = applicationModel.ApplicationVersionString;

            if (IsVersionStringBigger(aVersion, hvoVersion))
                return applicationModel;

            return highestVersionObj;
        }

        /// <summary>
        /// Compares digit runs left to right as integers, with any run of non-digits as a
        /// separator. For example, 1.10.2 versus 1.9 splits into [1,10,2] and [1,9] and returns
        /// true at 10 &gt; 9. Only parts both strings have are compared, so 1.2.1 versus 1.2 is
        /// false in both directions.
        /// </summary>
        private static bool IsVersionStringBigger(String first, String second)
        {
            String[] firstSplitted = Regex.Split(first, "[^0-9]+");
            String[] secondSplitted = Regex.Split(second, "[^0-9]+");

            int minLength = firstSplitted.Length < secondSplitted.Length ? firstSplitted.Length : secondSplitted.Length;

            for (int i = 0; i < minLength; i++)
            {
                String firstPart = firstSplitted[i];
                String secondPart = secondSplitted[i];

                int firstNumber;
                int secondNumber;
                // A part that fails to parse counts as 0, such as the empty first part left by a
                // leading non-digit or a run too long for Int32. So v2.0 versus 1.0 compares 0
                // with 1 and returns false.
                Int32.TryParse(firstPart, out firstNumber);
                Int32.TryParse(secondPart, out secondNumber);

                if(firstNumber > secondNumber)
                    return true;

                if(secondNumber > firstNumber)
                    return false;
            }

            // Equal on every compared part means not bigger, which makes GetHigherVersionObject
            // keep its current entry on ties.
            return false;
        }
    }
}
