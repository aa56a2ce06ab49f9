using System;
using static AlbeLix.Tools.Application.Static;

namespace UpdateYeti.Model.CachedUpdates
{
    /// <summary>
    /// Dieses Objekt wird dazu verwendet, das Suchergebnis aus der Datenbank für eine 
    /// Softwareapplikation und die der ermittelten Applikationsversion aus der Registry
    /// zu speichern.
    /// 
    /// Diese Applikation soll aus Geschwindigkeitsgründen im Settingsfile
    /// gespeichert werden
    /// </summary>
    internal class CachedUpdate
    {
        /// <summary>
        /// Every settings entry of a cached update starts with this prefix, and GetAll and
        /// DeleteAll rely on it to find them.
        /// </summary>
        public const string KEY_PREFIX = "CachedUpdateInfos";

        private readonly string _applicationName;
        private readonly string _clientSoftwareVersion;
        private readonly string _serverSoftwareVersion;
        private readonly string _serverSoftwareId;
        private readonly bool _majorUpdateAvailable;
        private readonly bool _minorUpdateAvailable;

        private DateTime _creationDate;
        private DateTime _lastChangedDate;

        /// <summary>
        /// max. Verfallsdatum eines Suchergebnisses - da sich die Server side Appl.
        /// Informationen in der DB ändern können (Updates etc), soll ein altes Such-
        /// ergebnis nach <code>MaxInfoExistanceTimeSpan</code> verfallen
        /// </summary>
        internal static readonly TimeSpan MaxInfoExistanceTimeSpan = new TimeSpan(6, 0, 0);

        /// <summary>
        /// der key im settings.file
        /// </summary>
        private string _key;
        
        /// <summary>
        /// Client Applikationsname laut der Registry
        /// </summary>
        public string ApplicationName
        {
            get { return _applicationName; }
        }

        /// <summary>
        /// Mit Ausnahme von SaniityApps entspricht dies GenuineCurrentVersion aus der Registry, ein dem UpdateYeti
        /// bekannter Wert für die Applikationsversion
        /// </summary>
        public string ClientSoftwareVersion
        {
            get { return _clientSoftwareVersion; }
        }
        
        /// <summary>
        /// Serverseitige Applikationsversion (Live - für den Kunden angeboten) - oder keine vorhanden
        /// </summary>
        public string ServerSoftwareVersion
        {
            get { return _serverSoftwareVersion; }
        }

        /// <summary>
        /// Ob ein großes Update zur Verfügung steht
        /// </summary>
        public bool MajorUpdateAvailable
        {
            get { return _majorUpdateAvailable; }
        }

        /// <summary>
        /// Ob ein kleines Update zur Verfügung steht
        /// </summary>
        public bool MinorUpdateAvailable
        {
            get { return _minorUpdateAvailable; }
        }

        /// <summary>
        /// Erstellungsdatum des Suchergebnisses
        /// </summary>
        public DateTime CreationDate
        {
            get { return _creationDate; }
            // Settable so a loaded or refreshed entry can keep the persisted creation time instead
            // of the constructor's DateTime.Now.
            set { _creationDate = value; }
        }

        /// <summary>
        /// Ob ein Suchergebnis zu alt (verfallen) ist
        ///</summary>
        public bool Outdated
        {
            get
            {
                // Counts from CreationDate and compares strictly, so an entry exactly six hours
                // old is not yet outdated.
                return DateTime.Now - this.CreationDate > MaxInfoExistanceTimeSpan;
            }
        }

        /// <summary>
        /// Serverseitige ID der Client Applikation
        /// </summary>
        public string ServerSoftwareId
        {
            get { return _serverSoftwareId; }
        }
        
        /// <summary>
        /// Letztes Änderungsdatum des Suchergebnisses - wenn keine neuen Informationen abgefragt
        /// wurden, wird dieses Datum nicht verändert (Das Suchergebnis bleibt ja weiterhin aktuell)
        /// </summary>
        public DateTime LastChangedDate
        {
            get { return _lastChangedDate; }
            set { _lastChangedDate = value; }
        }

        /// <summary>
        /// Retrieves the Key to uniquely identify an instance
        /// </summary>
        public string Key
        {
            get
            {
                // Computed once from the name and client version given to the constructor; both
                // are readonly, so the stored key stays valid.
                if (string.IsNullOrEmpty(_key))
                {
                    _key = GetKey(_applicationName, _clientSoftwareVersion);
                }
                return _key;
            }
        }

        /// <summary>
        /// Neuinstanziierung mit den aktuellen Zeiten
        /// </summary>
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

        /// <summary>
        /// Null or empty parts become "-", others are trimmed and lowercased, so " Foo " and "foo"
        /// give the same key. The result is the prefix followed by the hash code of the joined
        /// string, which may carry a minus sign.
        /// </summary>
        internal static string GetKey(string applicationName, string clientSoftwareVersion)
        {
            var appName = string.IsNullOrEmpty(applicationName) ? "-" : applicationName.Trim().ToLower();
            var clientVersion = string.IsNullOrEmpty(clientSoftwareVersion) ? "-" : clientSoftwareVersion.Trim().ToLower();
            var key = appName + clientVersion; 
            return KEY_PREFIX + key.GetHashCode();
        }
        
        internal void ResetLastChangedDate()
        {
            _lastChangedDate = DateTime.Now;
        }
    }
}
