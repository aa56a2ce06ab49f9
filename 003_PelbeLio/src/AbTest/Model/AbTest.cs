using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace PelbeLio.AbTest.Model
{
    /// <summary>
    /// Represents a generic AbTest.
    /// </summary>
    public class AbTest : IComparable
    {
        /// <summary>
        /// Underlying property.
        /// </summary>
        private Scenario mActiveScenario;

        /// <summary>
        /// Json.NET also builds stored tests through this constructor, so a stored list that breaks
        /// any rule below throws on load. Properties not matched by a parameter are set afterwards.
        /// </summary>
        public AbTest(string key, List<Scenario> scenarios, bool constant = false, DateTime? from = null, DateTime? to = null)
        {
            Key = key;
            Scenarios = scenarios;
            ConstantScenarioChoice = constant;
            ValidFrom = from;
            ValidTo = to;

            // Properties are assigned before validation. The rules are a non-blank key, at least
            // two scenarios and exactly one default scenario.
            if (string.IsNullOrWhiteSpace(key))
                throw new ApplicationException("No key was provided");

            if (scenarios == null || scenarios.Count < 2)
                throw new ApplicationException("Less than 2 scenarios have been provided");

            bool defaultScenarioFound = false;

            foreach (Scenario scenario in Scenarios)
            {
                if (scenario.IsDefaultScenario)
                {
                    if (defaultScenarioFound)
                        throw new ApplicationException("May only have one default scenario");

                    defaultScenarioFound = true;
                }
            }

            if (!defaultScenarioFound)
                throw new ApplicationException("Must have one default scenario");
        }

        /// <summary>
        /// Gets or sets currently active scenario.
        /// </summary>
        [JsonIgnore]
        public Scenario ActiveScenario
        {
            get { return mActiveScenario; }
            private set
            {
                mActiveScenario = value;
                IsActive = mActiveScenario != null;
                // Every non-null assignment counts an entry, even re-entering the same scenario.
                // Assigning null counts nothing here.
                if (IsActive) AbTestManager.Instance.IncrementScenarioEntered();
            }
        }

        /// <summary>
        /// Gets wether this tests is active, i.e. a scenario has been chosen.
        /// </summary>
        [JsonIgnore]
        public bool IsActive { get; private set; }

        /// <summary>
        /// Gets or sets the key for the test.
        /// </summary>
        [JsonProperty(PropertyName = "key")]
        public string Key { get; set; }

        /// <summary>
        /// Gets or sets wether once chosen test should always use same scenario instead of choosing based on probability every time.
        /// </summary>
        [JsonProperty(PropertyName = "constantScenarioChoice")]
        public bool ConstantScenarioChoice { get; set; }

        /// <summary>
        /// Gets or sets the constant scenario.
        /// </summary>
        [JsonProperty(PropertyName = "chosenConstantScenario")]
        public string ChosenConstantScenario { get; set; }

        /// <summary>
        /// Gets or sets the scenarios for this test.
        /// </summary>
        [JsonProperty(PropertyName = "scenarios")]
        public List<Scenario> Scenarios { get; set; }

        /// <summary>
        /// Gets or sets the valid from.
        /// </summary>
        [JsonProperty(PropertyName = "validFrom")]
        public DateTime? ValidFrom { get; set; }

        /// <summary>
        /// Gets or sets the valid till.
        /// </summary>
        [JsonProperty(PropertyName = "validTo")]
        public DateTime? ValidTo { get; set; }

        /// <summary>
        /// Given a key gets a scenario.
        /// </summary>
        /// <param name="scenarioKey">Key of the scenario to get.</param>
        /// <returns>A scenario that has the given key.</returns>
        public Scenario GetScenario(string scenarioKey)
        {
            // Throws InvalidOperationException when no scenario has the key. Returns null only
            // when Scenarios is null.
            return Scenarios?.First(x => x.Key.Equals(scenarioKey));
        }

        /// <summary>
        /// Enters a scenario, based on probability. Requests a random number between 0 and the sum of all the probability and then deducts the probability of the 
        /// scenario until the number is less than the sum, then that scenario is the one selected.
        /// Saves the choice if the constant scenario choice is true.
        /// </summary>
        /// <returns>The chosen scenario.</returns>
        public Scenario EnterScenarioBasedOnProbability()
        {
            // A saved choice skips the draw. If that key is no longer among Scenarios,
            // EnterScenario(string) throws.
            if (ConstantScenarioChoice && !string.IsNullOrWhiteSpace(ChosenConstantScenario))
            {
                return EnterScenario(ChosenConstantScenario);
            }

            int totalProbability = Scenarios.Sum(scenario => scenario.Probability);

            // Example: probabilities 20, 30 and 50 give a total of 100 and a draw in 0..99. A draw
            // of 0–19 picks the first, 20–49 the second and 50–99 the third. With a total of 0
            // nothing is picked and the current ActiveScenario is returned; a negative total
            // throws.
            int random = (new Random()).Next(totalProbability);
            int currentSum = 0;

            foreach (Scenario scenario in Scenarios)
            {
                currentSum += scenario.Probability;

                if (random < currentSum)
                {
                    if (ConstantScenarioChoice)
                    {
                        ChosenConstantScenario = scenario.Key;
                        // The choice is persisted before the scenario is entered. ActiveScenario
                        // and IsActive are not serialized.
                        AbTestStorageHelper.StoreTest(this, true);
                    }

                    EnterScenario(scenario);

                    break;
                }
            }

            return ActiveScenario;
        }

        /// <summary>
        /// Enters a scenario.
        /// </summary>
        /// <param name="scenario">Scenario to enter.</param>
        public void EnterScenario(Scenario scenario)
        {
            if (scenario == null)
            {
                throw new ArgumentException("scenario");
            }

            ActiveScenario = scenario;
        }

        /// <summary>
        /// Enters a scenario.
        /// </summary>
        /// <param name="key">Key of the scenario to enter.</param>
        /// <returns>The Scenario entered.</returns>
        private Scenario EnterScenario(string key)
        {
            var scenario = Scenarios.FirstOrDefault(x => x.Key.Equals(key));

            if (scenario == null)
            {
                throw new Exception("No scenario found with key: " + key);
            }

            ActiveScenario = scenario;
            return ActiveScenario;
        }

        /// <summary>
        /// Leaves the given test.
        /// </summary>
        /// <param name="key">Key of the Scenario to leave.</param>
        public void LeaveScenario(string key)
        {
            // The exit is counted even when no scenario is active.
            AbTestManager.Instance.IncrementScenarioExited();
            ActiveScenario = null;
        }

        #region Equality members

        public int CompareTo(object obj)
        {
            if (obj == null) return -1;
            var otherAbTest = (AbTest) obj;

            // Ordering and equality both compare Key ordinally, so they agree with each other.
            if (Key == otherAbTest.Key)
                return 0;
            if (string.CompareOrdinal(Key, otherAbTest.Key) < 0)
                return -1;
            return 1;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            return obj.GetType() == GetType() && Equals((AbTest) obj);
        }

        protected bool Equals(AbTest other)
        {
            return Key == other.Key;
        }

        public override int GetHashCode()
        {
            // Tests with the same key are equal whatever their scenarios. Key must not change
            // while a test sits in a hash-based collection.
            return Key.GetHashCode();
        }

        #endregion

        public override string ToString()
        {
            return "AbTest with Key: " + Key;
        }
    }
}
