/*
 * Defines a named integer counter that scenarios use, plus factories that build signals from key
 * strings, each starting at zero.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace PelbeLio.AbTest.Model
{
    public class Signal
    {
        [JsonProperty(PropertyName = "key")]
        public string Key { get; set; }

        [JsonProperty(PropertyName = "value")]
        public int Value { get; set; }

        public Signal(string key, int value = 0)
        {
            Key = key;
            Value = value;

            if (string.IsNullOrWhiteSpace(key))
            {
                throw new ApplicationException("No Signal key provided");
            }
        }

        /// <summary>
        /// Json.NET can use this public parameterless constructor when deserializing, and that path
        /// skips the key check.
        /// </summary>
        public Signal()
        {
        }

        public static Signal CreateSignal(string key, int value = 0)
        {
            return new Signal(key, value);
        }

        /// <summary>
        /// A null or empty list throws, and a blank key throws from the constructor partway through
        /// the loop. Duplicate keys produce separate signals.
        /// </summary>
        public static List<Signal> CreateSignalList(List<string> keyList)
        {
            if (keyList == null || keyList.Count == 0)
            {
                throw new ApplicationException("No keys provided");
            }

            List<Signal> signalList = new List<Signal>();

            foreach (var key in keyList)
            {
                signalList.Add(CreateSignal(key));
            }

            return signalList;
        }
    }
}
