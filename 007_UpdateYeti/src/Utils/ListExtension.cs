/*
 * Splits a string on the given separators and converts each piece to T with Convert.ChangeType.
 */
using System;
using System.Collections.Generic;

namespace UpdateYeti.Utils {
    public static class ListExtension {
        public static List<T> SplitToList<T>(this string s,params string[] separator) {
            return SplitToList<T>(s,StringSplitOptions.None, separator);
        }
        public static List<T> SplitToList<T>(this string s, StringSplitOptions options, params string[] separator) {
            string[] parts = s.Split(separator,options);
            List<T> list = new List<T>();
            foreach (string oneString in parts) {
                // When T is int, blank pieces and pieces that fail int.TryParse are dropped:
                // "1,,x,3" split on "," gives [1, 3]. For any other T, every piece is converted,
                // so a bad piece throws.
                if (typeof(T) == typeof(int)) {
                    int temp;
                    if (string.IsNullOrWhiteSpace(oneString)) continue;
                    if (int.TryParse(oneString, out temp))
                        list.Add((T)Convert.ChangeType(oneString, typeof(T)));
                    continue;
                }
                list.Add((T)Convert.ChangeType(oneString, typeof(T)));
            }
            return list;
        }
    }
}
