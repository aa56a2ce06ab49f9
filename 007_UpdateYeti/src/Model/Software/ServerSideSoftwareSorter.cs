/*
 * Orders server-side software records by how well each matches one reference AppInfo, so a sort
 * puts the best candidate first. An exact name match wins, then an equal non-blank uninstall key,
 * then an equal non-blank about-info URL; otherwise the record sharing the longer common substring
 * with the reference application name ranks higher.
 */
using System.Collections.Generic;
using System.Text;

namespace UpdateYeti.Model.Software
{
    public class ServerSideSoftwareSorter : IComparer<ServersideSoftwareInfo>
    {
        public AppInfo AppInfoReference { get; set; }

        public ServerSideSoftwareSorter(AppInfo appInfo)
        {
            AppInfoReference = appInfo;
        }
        
        public int Compare(ServersideSoftwareInfo selfAppInfo, ServersideSoftwareInfo otherAppInfo)
        {
            if (selfAppInfo == otherAppInfo)
                return 0;

            string sequence = string.Empty;

            if (selfAppInfo.Name == AppInfoReference.ApplicationName) return -1;
            if (otherAppInfo.Name == AppInfoReference.ApplicationName) return 1;

            if (!string.IsNullOrWhiteSpace(selfAppInfo.UninstallKey) && selfAppInfo.UninstallKey == AppInfoReference.UninstallKey) return -1;
            if (!string.IsNullOrWhiteSpace(otherAppInfo.UninstallKey) && otherAppInfo.UninstallKey == AppInfoReference.UninstallKey) return 1;

			if (!string.IsNullOrWhiteSpace(selfAppInfo.AboutInfoUrl) && selfAppInfo.AboutInfoUrl == AppInfoReference.AboutInfoUrl) return -1;
            if (!string.IsNullOrWhiteSpace(otherAppInfo.AboutInfoUrl) && otherAppInfo.AboutInfoUrl == AppInfoReference.AboutInfoUrl) return 1;

            // Example: reference "Foo Editor", self "Foo Edit" (length 8) and other "Foo" (length
            // 3) give 3 - 8 = -5, so self sorts first; equal lengths give 0.
            return LongestCommonSubstring(otherAppInfo.Name, AppInfoReference.ApplicationName, out sequence) - LongestCommonSubstring(selfAppInfo.Name, AppInfoReference.ApplicationName, out sequence);
        }

        /// <summary>
        /// num[i, j] holds the length of the common run ending at str1[i] and str2[j], extended
        /// from the diagonal cell. Characters compare exactly and case-sensitively; a null or empty
        /// string gives 0 and an empty sequence.
        /// </summary>
        public int LongestCommonSubstring(string str1, string str2, out string sequence)
        {
            sequence = string.Empty;
            if (string.IsNullOrEmpty(str1) || string.IsNullOrEmpty(str2))
                return 0;

            int[,] num = new int[str1.Length, str2.Length];
            int maxlen = 0;
            int lastSubsBegin = 0;
            StringBuilder sequenceBuilder = new StringBuilder();

            for (int i = 0; i < str1.Length; i++)
            {
                for (int j = 0; j < str2.Length; j++)
                {
                    if (str1[i] != str2[j])
                        num[i, j] = 0;
                    else
                    {
                        if ((i == 0) || (j == 0))
                            num[i, j] = 1;
                        else
                            num[i, j] = 1 + num[i - 1, j - 1];

                        if (num[i, j] > maxlen)
                        {
                            maxlen = num[i, j];
                            int thisSubsBegin = i - num[i, j] + 1;
                            // Example with "abcd" and "xbcd": at 'b' the start moves from 0 to 1,
                            // so the builder is reset to "b"; 'c' and 'd' keep start 1 and are
                            // appended, giving "bcd" and maxlen 3.
                            if (lastSubsBegin == thisSubsBegin)
                            {//if the current LCS is the same as the last time this block ran
                                sequenceBuilder.Append(str1[i]);
                            }
                            else //this block resets the string builder if a different LCS is found
                            {
                                lastSubsBegin = thisSubsBegin;
                                sequenceBuilder.Length = 0; //clear it
                                sequenceBuilder.Append(str1.Substring(lastSubsBegin, (i + 1) - lastSubsBegin));
                            }
                        }
                    }
                }
            }

            sequence = sequenceBuilder.ToString();
            return maxlen;
        }
    }
}
