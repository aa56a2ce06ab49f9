using System;
using System.Collections.Generic;
using System.IO;
using AlbeLix.Interfaces;
using AlbeLix.Tools.Internet;
using Newtonsoft.Json;

namespace AlbeLix.Tools.Language
{
    /// <summary>
    /// One language file: a JSON object with Name, Version, LanguageCultureName,
    /// LanguageCultureString and the translated texts in Entries, keyed like "AbCore.PritaNix.Yes".
    /// </summary>
    public class LanguageInfo : ILanguageInfo
    {
        public LanguageInfo()
        {
            Entries = new Dictionary<string, string>();
        }

        /// <summary>
        /// Loads the language file from a local path or downloads it from a URL; FileName is the
        /// last part of its address.
        /// </summary>
        public LanguageInfo(Uri uri) : this()
        {
            string json;
            if (uri.IsFile)
            {
                json = File.ReadAllText(uri.LocalPath);
                FilePath = uri.LocalPath;
            }
            else
            {
                using (var client = new WebClientGzip())
                {
                    json = client.DownloadString(uri);
                }
            }
            JsonConvert.PopulateObject(json, this);
            FileName = Path.GetFileName(Uri.UnescapeDataString(uri.AbsolutePath));
        }

        public string Name { get; set; }

        public int Version { get; set; }

        public string LanguageCultureName { get; set; }

        public string LanguageCultureString { get; set; }

        public Dictionary<string, string> Entries { get; set; }

        [JsonIgnore]
        public string FileName { get; set; }

        [JsonIgnore]
        public string FilePath { get; set; }

        /// <summary>
        /// Null when the file has no text for the key.
        /// </summary>
        public string GetEntry(string key)
        {
            string value;
            return key != null && Entries.TryGetValue(key, out value) ? value : null;
        }
    }
}
