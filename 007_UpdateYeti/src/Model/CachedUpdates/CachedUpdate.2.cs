/*
 * Holds one cached update answer for an application and client version: the server's version and
 * ID, whether a major or minor update exists, and when the record was created and last changed.
 * The descriptive values are fixed at construction, while the two dates can be set afterwards,
 * which is how CachedUpdatesDao restores a stored record. Key derives the storage prefix from the
 * name and client version through GetKey. Both age checks measure against the six-hour
 * MaxInfoExistanceTimeSpan.
 */
using System;
using AlbeLix.Tools.Application;

namespace UpdateYeti.Model.CachedUpdates
{
    internal class CachedUpdate
    {
        /// <summary>
        /// Every storage key begins with this text, so a prefix search on it reaches all cached
        /// records.
        /// </summary>
        public const string KEY_PREFIX = "CachedUpdateInfos";

        /// <summary>
        /// Maximum time span between last changed date and now
        /// </summary>
        internal static readonly TimeSpan MaxInfoExistanceTimeSpan = new TimeSpan(6, 0, 0);

        private readonly string _applicationName;
        private readonly string _clientSoftwareVersion;
        private readonly string _serverSoftwareVersion;

        private readonly string _serverSoftwareId;

        private readonly bool _majorUpdateAvailable;

        private readonly bool _minorUpdateAvailable;

        private DateTime _creationDate;
        private DateTime _lastChangedDate;

        private string _key;

        public string ApplicationName
        {
            get { return _applicationName; }
        }

        public string ClientSoftwareVersion
        {
            get { return _clientSoftwareVersion; }
        }

        public string ServerSoftwareVersion
        {
            get { return _serverSoftwareVersion; }
        }

        public bool MajorUpdateAvailable
        {
            get { return _majorUpdateAvailable; }
        }

        public bool MinorUpdateAvailable
        {
            get { return _minorUpdateAvailable; }
        }

        public DateTime CreationDate
        {
            get { return _creationDate; }
            set { _creationDate = value; }
        }

        public bool Outdated
        {
            get
            {
                // The comparison is strict: a record created exactly six hours ago is not yet
                // outdated, while one created six hours and one minute ago is.
                var timeSpan = DateTime.Now - CreationDate;
                return timeSpan > MaxInfoExistanceTimeSpan;
            }
        }

        public string ServerSoftwareId
        {
            get { return _serverSoftwareId; }
        }

        public DateTime LastChangedDate
        {
            get { return _lastChangedDate; }
            set { _lastChangedDate = value; }
        }

        public string Key
        {
            get
            {
                // Computed on first read and kept; its inputs are readonly, so the stored value
                // cannot drift from them.
                if (string.IsNullOrEmpty(_key))
                {
                    _key = GetKey(_applicationName, _clientSoftwareVersion);
                }

                return _key;
            }
        }

        internal CachedUpdate(string applicationName, string clientSoftwareVersion, string serverSoftwareVersion, bool majorUpdateAvailable, bool minorUpdateAvailable, string serverSoftwareId)
        {
            _applicationName = applicationName;
            _clientSoftwareVersion = clientSoftwareVersion;
            _serverSoftwareVersion = serverSoftwareVersion;
            _majorUpdateAvailable = majorUpdateAvailable;
            _minorUpdateAvailable = minorUpdateAvailable;
            _serverSoftwareId = serverSoftwareId;
            _creationDate = DateTime.Now;
            _lastChangedDate = DateTime.Now;
        }

        internal static string GetKey(string applicationName, string clientSoftwareVersion)
        {
            // Null or empty parts become "-", others are trimmed and lowercased, so " MyApp " with
            // a null version yields "myapp-" before hashing. The parts are joined without a
            // separator, so ("ab","c") and ("a","bc") produce the same text and the same key.
            var applicationNameKey = string.IsNullOrEmpty(applicationName) ? "-" : applicationName.Trim().ToLower();
            var clientVersionKey = string.IsNullOrEmpty(clientSoftwareVersion) ? "-" : clientSoftwareVersion.Trim().ToLower();
            var result = applicationNameKey + clientVersionKey;
            // Only the hash code of the joined text follows the prefix, so different texts with
            // equal hash codes share one key.
            result = KEY_PREFIX + result.GetHashCode();

            return result;
        }

        internal void ResetLastChangedDate()
        {
            _lastChangedDate = DateTime.Now;
        }
    }
}
