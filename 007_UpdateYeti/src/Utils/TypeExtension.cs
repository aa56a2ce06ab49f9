/*
 * Decides whether a value of one type can be cast to another. The check passes by assignability,
 * by a fixed table of built-in numeric widening conversions, or by a public static op_Implicit or
 * op_Explicit on the source type that returns the target. The static constructor fills that table
 * before IsCastableTo first runs; it is keyed by target type and lists the source types that widen
 * to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;


namespace UpdateYeti.Utils {
    public static class TypeExtension {
        /// <summary>
        /// Maps a target type to the source types that convert to it implicitly.
        /// </summary>
        private static Dictionary<Type, List<Type>> dict;

        public static bool IsCastableTo(this Type from, Type to) {
            // Covers identity, base classes, implemented interfaces and boxing to object.
            if (to.IsAssignableFrom(from)) {
                return true;
            }
            // typeof(int).IsCastableTo(typeof(long)) is true here via the table; long to int is
            // not listed.
            if (dict.ContainsKey(to) && dict[to].Contains(from)) {
                return true;
            }

            // Operators are searched only on the source type, so one declared only on the target
            // is not found. decimal declares an explicit operator returning int, so
            // typeof(decimal).IsCastableTo(typeof(int)) is true here.
            return from.GetMethods(BindingFlags.Static | BindingFlags.Public).
                                Any(
                                    m => m.ReturnType == to &&
                                    (m.Name == "op_Implicit" ||
                                    m.Name == "op_Explicit")
                                );
        }

        static TypeExtension() {
            dict = new Dictionary<Type, List<Type>>();
            dict.Add(typeof(decimal), new List<Type> {
            typeof(sbyte),typeof(byte),
            typeof(short),typeof(ushort),
            typeof(int),typeof(uint),
            typeof(long),typeof(ulong),typeof(char)
            });
            dict.Add(typeof(double), new List<Type> {
            typeof(sbyte),typeof(byte),
            typeof(short),typeof(ushort),
            typeof(int),typeof(uint),
            typeof(long),typeof(ulong),typeof(char),typeof(float)
            });
            dict.Add(typeof(float), new List<Type> {
            typeof(sbyte),typeof(byte),
            typeof(short),typeof(ushort),
            typeof(int),typeof(uint),
            typeof(long),typeof(ulong),typeof(char),typeof(float)
            });
            dict.Add(typeof(ulong), new List<Type> {
            typeof(byte),typeof(ushort),typeof(uint),typeof(char),
            });
            dict.Add(typeof(long), new List<Type> {
            typeof(sbyte),typeof(byte), typeof(short), typeof(ushort), typeof(int),
            typeof(uint),typeof(char)
            });
            dict.Add(typeof(uint), new List<Type> {
            typeof(byte),typeof(ushort),typeof(char)
            });
            dict.Add(typeof(int), new List<Type> {
            typeof(sbyte),typeof(byte),typeof(short),typeof(ushort),typeof(char)
            });
            dict.Add(typeof(ushort), new List<Type> {
            typeof(byte),typeof(char)
            });
            dict.Add(typeof(short), new List<Type> {
            typeof(sbyte),typeof(byte)
            });
        }
    }
}
