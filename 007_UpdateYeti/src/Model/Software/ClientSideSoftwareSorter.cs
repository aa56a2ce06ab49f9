using System;
using System.Collections.Generic;

namespace UpdateYeti.Model.Software
{
    /// <summary>
    /// Sort order for the list: entries with a name first, then those not locally ignored, then
    /// those linked to server info, then those with an update, then CompareUpdateable, then by
    /// name.
    /// </summary>
    public class ClientSideSoftwareSorter : IComparer<AppInfoViewModel>
    {
        public MainModel MainModelReference { get; set; }

        public ClientSideSoftwareSorter(MainModel main)
        {
            MainModelReference = main;
        }

        private static bool interesting = false;

        /// <summary>
        /// Create main list out of local software infos in the presentation layer: 
        /// 
        /// 1. AppInfoViewModel w/ linked updates -> ServerSideSoftwareInfos must have the same list of downloadable components
        /// 2. AppInfoViewModel w/o linked updates, but w/ match in server software infos: linking of currentAppInfo<code>(SelfAppInfo)<code> and match<->ServerSideSoftwareInfo is executed
        /// 3. AppInfoViewModel w/o linked updates AND no match in server software infos: add additional entry for failed match with currentAppInfo<code>(SelfAppInfo)<code> only
        /// 
        /// In other words: 
        /// 
        /// 1. AppInfoViewModel with links have from now on matching update infos
        /// 2. AppInfoViewModel without link but with server infos are being matched For AppInfoViewModel
        /// 3. AppInfoViewModel with Software not found on the server are being enlisted
        /// </summary>
        public int Compare(AppInfoViewModel self, AppInfoViewModel other)
        {
            if (self == other)
                return 0;

            interesting = false;

            string word = @"phrase";
            string secondWord = @"smideo";

            if (!string.IsNullOrWhiteSpace(self.ApplicationName) && self.ApplicationName.ToLowerInvariant().Contains(word)) interesting = true;

            if (!string.IsNullOrWhiteSpace(self.ApplicationName) && self.ApplicationName.ToLowerInvariant().Contains(word))
                if (!string.IsNullOrWhiteSpace(other.ApplicationName) && other.ApplicationName.ToLowerInvariant().Contains(secondWord)) interesting = true;

            if (!string.IsNullOrWhiteSpace(self.ApplicationName) && self.ApplicationName.ToLowerInvariant().Contains(word))
                if (!string.IsNullOrWhiteSpace(other.ApplicationName) && other.ApplicationName.ToLowerInvariant().Contains(secondWord)) interesting = true;


            if (string.IsNullOrWhiteSpace(other.ApplicationName)) return -1;
            if (string.IsNullOrWhiteSpace(self.ApplicationName)) return 1;

            if (self.IsLocallyIgnored && !other.IsLocallyIgnored) return 1;
            if (!self.IsLocallyIgnored && other.IsLocallyIgnored) return -1;

            //links first - links on the top, without links will follow
            if (self.LinkedServerInfo != null && other.LinkedServerInfo == null) return -1;
            if (other.LinkedServerInfo != null && self.LinkedServerInfo == null) return 1;

            if (string.IsNullOrWhiteSpace(self.ApplicationName) && string.IsNullOrWhiteSpace(other.ApplicationName)) return 0;

            if (self.HasUpdate && !other.HasUpdate) return -1;
            if (other.HasUpdate && !self.HasUpdate) return 1;

            if ((self.HasUpdate && other.HasUpdate) || (!self.HasUpdate && !other.HasUpdate))
            {
                var tmp = CompareUpdateable(self, other);
                if (tmp != 0)
                    return tmp;
            }
            // Current-culture comparison, so the final order can differ between system locales.
            return self.ApplicationName.CompareTo(other.ApplicationName);

        }

        /// <summary>
        /// Only reached when both or neither have an update, so the ±1000 terms cancel and the
        /// smaller weights decide; negative puts self first. With updates: plain before
        /// self-updating (+100) before paid (+200). Without updates: self-updating (-10) and paid
        /// (-1) move ahead. Example, both with updates, self self-updating, other paid:
        /// -1000+100+1000-200 = -100, so self comes first.
        /// </summary>
        private int CompareUpdateable(AppInfoViewModel self, AppInfoViewModel other)
        {
            int i = 0;
            if (self.HasUpdate)
            {
                i -= 1000;
                if (self.IsSelfAutoupdating) i += 100;
                if (self.IsPaidUpdate) i += 200;
            }
            else
            {
                if (self.IsSelfAutoupdating) i -= 10;
                if (self.IsPaidUpdate) i -= 1;
            }
            if (other.HasUpdate)
            {
                i += 1000;
                if (other.IsSelfAutoupdating) i -= 100;
                if (other.IsPaidUpdate) i -= 200;
            }
            else
            {
                if (other.IsSelfAutoupdating) i += 10;
                if (other.IsPaidUpdate) i += 1;
            }
            return i;
        }
    }
}
