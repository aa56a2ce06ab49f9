using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;

namespace UpdateYeti.Model.Software
{
    public class ServersideSoftwareInfo
    {
        /// <summary>
        /// ID of the client side chip
        /// </summary>
        [JsonProperty("chipID")]
        public string ChipID { get; set; }

        [JsonProperty("Vote-Connection")]
        public int VoteConnection { get; set; }

        [JsonProperty("Vote-PaidUpgrade")]
        public int VotePaidUpgrade { get; set; }

        [JsonProperty("Vote-SelfUpdate")]
        public int VoteSelfUpdate { get; set; }

        [JsonProperty("Vote-WrongConnection")]
        public int VoteWrongConnection { get; set; }

        [JsonProperty("aboutInfoUrl")]
        public string AboutInfoUrl { get; set; }

        [JsonProperty("uninstallKey")]
        public string UninstallKey { get; set; }

        [JsonProperty("updateInfoUrl")]
        public string UpdateInfoUrl { get; set; }

        /// <summary>
        /// ServerID
        /// </summary>
        [JsonProperty("_id")]
        public MongoId _Id { get; set; }

        /// <summary>
        /// this is the game changer in the interface - nobody else evaluates this value.
        /// BA only works with used-editable Juserfile strings
        /// </summary>
        [JsonProperty("jsonformat")]
        public string Jsonformat { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// is only used for internal evaluations, not for any order
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        private string _version;

        /// <summary>
        /// the mongo version of the bajs, arf
        /// </summary>
        [JsonProperty("version")]
        public string Version
        {
            get { return _version; }
            // Strips prefixes and noise from server version strings; null or whitespace is stored
            // unchanged. Example: "v2015.4.1" becomes "2015.4.1", then the leading year is
            // dropped, giving "4.1".
            set
            {
                var newValue = value;
                if (!string.IsNullOrWhiteSpace(newValue))
                {
                    var version = "version";
                    var v = "v";
                    var separatorChar = ".";

                    // The prefix checks ignore case. The later Contains checks are case-sensitive
                    // and cut everything up to the first match, but only when no digit comes
                    // before it, so a suffix such as "dev", "preview" or "version" keeps the number.
                    if (newValue.StartsWith(version, true, CultureInfo.InvariantCulture))
                        newValue = newValue.Remove(0, version.Length);
                    if (newValue.StartsWith(v, true, CultureInfo.InvariantCulture))
                        newValue = newValue.Remove(0, v.Length);
                    newValue = newValue.Trim(',', '.');
                    newValue = newValue.Trim();
                    if (newValue.Contains(version))
                    {
                        var index = newValue.IndexOf(version);
                        if (newValue.IndexOfAny("0123456789".ToCharArray(), 0, index) < 0)
                            newValue = newValue.Remove(0, index + version.Length);
                    }
                    if (newValue.Contains(v))
                    {
                        var index = newValue.IndexOf(v);
                        if (newValue.IndexOfAny("0123456789".ToCharArray(), 0, index) < 0)
                            newValue = newValue.Remove(0, index + v.Length);
                    }
                    newValue = newValue.Trim(',', '.');
                    newValue = newValue.Trim();

                    if (newValue.Contains(separatorChar))
                    {
                        var index = newValue.IndexOf(separatorChar);
                        // A first separator at index 4, preceded by a number from 1970 to 2039, is
                        // taken as a year; the year and its dot are removed.
                        if (index == 4)
                        {
                            var potYear = newValue.Substring(0, 4);
                            int year = -1;
                            if (int.TryParse(potYear, out year))
                            {
                                if (year > 1969 && year < 2040)
                                {
                                    newValue = newValue.Remove(0, 5);
                                }
                            }
                        }
                    }

                    // For each configured substring, everything up to and including its first
                    // occurrence is removed.
                    foreach (var i in C.U.GetListOfStrings("IgnoredVersionSubStrings"))
                    {
                        if (newValue.Contains(i))
                        {
                            var index = newValue.IndexOf(i);
                            newValue = newValue.Remove(0, index + i.Length);
                        }
                    }

                }
                _version = newValue;
            }
        }

        /// <summary>
        /// human readable why software can be used - and also why is is free or not free ^^
        /// e.g. can be free from 1,0 to 2,0 - upgrade to 3.0 is paid
        /// </summary>
        [JsonProperty("license")]
        public string License { get; set; }

        [JsonProperty("author")]
        public Author Author { get; set; }

        /// <summary>
        /// Typed as object so any JSON shape for "added" deserializes.
        /// </summary>
        [JsonProperty("added")]
        public object Added { get; set; }

        [JsonProperty("updated")]
        public int Updated { get; set; }
        
        [JsonProperty("url")]
        public string Url { get; set; }

        
        [JsonProperty("filesize")]
        public string Filesize { get; set; }

        [JsonProperty("icon")]
        public Icon Icon { get; set; }

		/// <summary>
		/// Public field without JsonProperty; Json.NET still serializes it under its own name.
		/// </summary>
		public bool Duplicate = false;
    }
}
