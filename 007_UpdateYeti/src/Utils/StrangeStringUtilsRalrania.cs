/*
 * String helpers for version text. One checks that two strings agree on which of a set of words
 * they contain. The others pull the runs of digits out of a string as numbers, with the first
 * number taken as the major version.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace UpdateYeti.Utils {
    class StrangeStringUtilsRalrania {
        public static bool checkSameWordInStrings(string string1, string string2, bool toLowerCase, List<string> sameWords) {
            string workString1, workString2;
            if (toLowerCase) {
                workString1 = string1.ToLowerInvariant();
                workString2 = string2.ToLowerInvariant();
            }
            else {
                workString1 = string1;
                workString2 = string2;
            }
            foreach (string sameWord in sameWords) {
                string workSameWord;
                if (toLowerCase) {
                    workSameWord = sameWord.ToLowerInvariant();
                }
                else {
                    workSameWord = sameWord;
                }
                // Returns false as soon as a word appears in one string but not the other. With
                // words ["beta"], "1.0 beta" against "1.0" gives false; an empty word list gives
                // true.
                if(!(workString1.Contains(workSameWord) == workString2.Contains(workSameWord)))
                {
                    return false;
                }
            }
            return true;
        }

        public static long getMajorVersion(string versionString) {
            List<long> mylist = extractNumbersFromString(versionString);
            // A string with no digits yields major version 0.
            if (mylist.Count == 0) return 0;
            return mylist[0];
        }

        public static List<long> extractNumbersFromString(string versionString) {
            if (versionString.Length == 0) return new List<long>();
            // Splits on runs of non-digits. "v2.10-rc3" gives ["", "2", "10", "3"]; the empty
            // piece is skipped and the result is [2, 10, 3]. A run too large for a long makes
            // Parse throw, and that number is dropped.
            string[] numbers = System.Text.RegularExpressions.Regex.Split(versionString, @"[^0-9]+");
            List<long> returnValues = new List<long>();
            for (int i = 0; i < numbers.Length; i++) {
                try {
                    if(numbers[i] != null)
                        if (numbers[i].Trim() != "")
                            returnValues.Add(Int64.Parse(numbers[i]));
                } catch(Exception) { }
            }
            return returnValues;
        }
    }
}
