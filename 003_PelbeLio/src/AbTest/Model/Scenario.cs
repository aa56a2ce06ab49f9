/*
 * Models one A/B-test scenario as a Json.NET-serializable record: a key, a positive probability
 * value, entry and exit counters, and a list of named signal counters. The trigger methods change
 * these counters in place. SetAction stores an optional Action and StartAction runs it. CompareTo
 * orders scenarios by ordinal comparison of their keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace PelbeLio.AbTest.Model
{
    public class Scenario : IComparable
    {
        private Action mAction;
        [JsonProperty(PropertyName = "isDefaultScenario")]
        public bool IsDefaultScenario { get; set; }

        [JsonProperty(PropertyName = "key")]
        public string Key { get; set; }

        [JsonProperty(PropertyName = "probability")]
        public int Probability { get; set; }

        [JsonProperty(PropertyName = "entered")]
        public int TimesEntered { get; set; }

        [JsonProperty(PropertyName = "exited")]
        public int TimesExited { get; set; }

        [JsonProperty(PropertyName = "signals")]
        public List<Signal> Signals { get; set; }

        /// <summary>
        /// The properties are assigned first and then checked. A blank key, a null or empty signal
        /// list, or a probability below 1 throws ApplicationException.
        /// </summary>
        public Scenario(string key, List<Signal> signals, int probability = 1, bool isDefaultScenario = false)
        {
            Key = key;
            Signals = signals;
            Probability = probability;
            IsDefaultScenario = isDefaultScenario;

            if (string.IsNullOrWhiteSpace(key))
            {
                throw new ApplicationException("No Scenario key provided");
            }

            if (signals == null || signals.Count == 0)
            {
                throw new ApplicationException("No Signals provided");
            }

            if (probability <= 0)
            {
                throw new ApplicationException("Probability must be higher than zero");
            }
        }

        public void TriggerEntered()
        {
            TimesEntered++;
        }

        public void TriggerExited()
        {
            TimesExited++;
        }

        public void TriggerSignal(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentException(key);
            }

            // First throws InvalidOperationException when no signal has this key. If several
            // signals share the key, only the first match is incremented. The key comparison is
            // case-sensitive.
            Signals.First(x => x.Key.Equals(key)).Value++;
        }

        public void SetAction(Action action)
        {
            mAction = action;
        }

        /// <summary>
        /// SetAction must be called first, because with no stored action, invoking mAction throws
        /// NullReferenceException.
        /// </summary>
        public void StartAction(AsyncCallback callback)
        {
            mAction();
        }

        /// <summary>
        /// Returns -1 for null, so a scenario sorts before null, and any argument that is not a
        /// Scenario fails the cast. For example, keys "A" and "b" compare ordinally as 65 before
        /// 98, which gives -1.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null)
            {
                return -1;
            }

            var other = (Scenario) obj;

            if (Key == other.Key)
            {
                return 0;
            }

            if (string.CompareOrdinal(Key, other.Key) < 0)
            {
                return -1;
            }

            return 1;
        }

        public static Scenario CreateScenario(string key, List<Signal> signals, int probability, bool isDefaultScenario = false)
        {
            return new Scenario(key, signals, probability, isDefaultScenario);
        }
    }
}
