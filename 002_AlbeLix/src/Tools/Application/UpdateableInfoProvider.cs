using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace AlbeLix.Tools.Application
{
    /// <summary>
    /// The rules the server can update without a new program version: a plist, packed as
    /// info.plist.zip, which DefaultApiInfoFileUpdater downloads into local app data. Keys that are
    /// missing read as empty.
    /// </summary>
    public class UpdateableInfoProvider
    {
        public const string InfoFileName = "info.plist.zip";
        public const string InfoEntryName = "info.plist";

        private static UpdateableInfoProvider _instance;
        private Dictionary<string, object> _infos = new Dictionary<string, object>();

        private UpdateableInfoProvider()
        {
            Update();
        }

        public static UpdateableInfoProvider Instance
        {
            get { return _instance ?? (_instance = new UpdateableInfoProvider()); }
        }

        /// <summary>
        /// Dictionary&lt;string, object&gt; of the plist: nested dictionaries stay dictionaries, arrays
        /// are List&lt;object&gt;.
        /// </summary>
        public object Infos
        {
            get { return _infos; }
        }

        /// <summary>
        /// -1 while no info file has been read.
        /// </summary>
        public int InfoVersion
        {
            get { return _infos.ContainsKey("InfoVersion") ? Convert.ToInt32(_infos["InfoVersion"]) : -1; }
        }

        /// <summary>
        /// Reads the info file again; without a readable file the rules read before stay.
        /// </summary>
        public void Update()
        {
            var path = ApplicationTools.GetLocalAppDataPath() + InfoFileName;
            if (!File.Exists(path) || Static.ZipHelper == null) return;
            try
            {
                _infos = Static.ZipHelper.PlistFromZipFile(path, InfoEntryName, null);
            }
            catch (Exception ex)
            {
                Static.Logger.Log(ex);
            }
        }

        public List<string> GetListOfStrings(string key)
        {
            var list = Get(key) as List<object>;
            return list == null ? new List<string>() : list.Select(item => Convert.ToString(item)).ToList();
        }

        public Dictionary<string, string> GetDictionaryOfStrings(string key)
        {
            var dictionary = Get(key) as Dictionary<string, object>;
            return dictionary == null ? new Dictionary<string, string>() : dictionary.ToDictionary(pair => pair.Key, pair => Convert.ToString(pair.Value));
        }

        public bool GetBool(string key)
        {
            var value = Get(key);
            return value != null && Convert.ToBoolean(value);
        }

        /// <summary>
        /// The characters of a string value, or the first character of each string in a list.
        /// </summary>
        public char[] GetArrayOfChar(string key)
        {
            var text = Get(key) as string;
            if (text != null) return text.ToCharArray();
            return GetListOfStrings(key).Where(item => item.Length > 0).Select(item => item[0]).ToArray();
        }

        private object Get(string key)
        {
            object value;
            return _infos.TryGetValue(key, out value) ? value : null;
        }
    }
}
