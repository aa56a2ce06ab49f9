using System.Collections.Generic;
using UpdateYeti.Utils;

namespace UpdateYeti.Model.Comparing
{
    public class VersionNumberComparer : IComparer<string>
    {
        public string ReturnHigherVersion(string versionA, string versionB)
        {
            // On a tie this returns versionB.
            return Compare(versionA, versionB) > 0 ? versionA : versionB;
        }

        /// <summary>
        /// parses a dot-separated Version-String to integer parts and compares them with the other given Version-String
        /// </summary>
        /// <returns>returns 1 if versionA is higher, -1 if versionB is higher and 0 if both are equal</returns>
        public int Compare(string versionA, string versionB)
        {
            List<int> posA = versionA.SplitToList<int>(new[] { ".", " " });
            List<int> posB = versionB.SplitToList<int>(new[] { ".", " " });

            // The shorter list is padded with zeros, so "1.2" and "1.2.0" compare as equal.
            if (posA.Count != 0)
            {
                while (posA.Count < posB.Count)
                {
                    posA.Add(0);
                }
            }
            else
            {
                // A version that parses to no parts sorts below any non-empty one. Two empty
                // versions fall through to 0.
                if (posB.Count > 0)
                    return -1;
            }

            if (posB.Count != 0)
            {
                while (posB.Count < posA.Count)
                {
                    posB.Add(0);
                }
            }
            else
            {
                if (posA.Count > 0)
                    return 1;
            }

            for (int i = 0; i < posA.Count; i++)
            {
                if (posA[i] > posB[i])
                    return 1;
                if (posB[i] > posA[i])
                    return -1;
            }

            return 0;
        }
    }
}
