using System;
using System.Collections.Generic;
using System.Linq;

namespace AlbeLix.Tools.Collections
{
    public static class DictionaryHelper
    {
        /// <summary>
        /// The known commands among the arguments, written "-name" or "-name=value", with their
        /// values (empty without one); names are matched ignoring case.
        /// </summary>
        public static Dictionary<string, string> CommandLineArgsToDictionary(string[] args, List<string> knownCommands)
        {
            var result = new Dictionary<string, string>();
            foreach (var arg in args ?? new string[0])
            {
                var parts = arg.Split(new[] { '=' }, 2);
                var command = knownCommands.FirstOrDefault(known => string.Equals(known, parts[0], StringComparison.OrdinalIgnoreCase));
                if (command != null && !result.ContainsKey(command))
                {
                    result.Add(command, parts.Length > 1 ? parts[1] : string.Empty);
                }
            }
            return result;
        }
    }
}
