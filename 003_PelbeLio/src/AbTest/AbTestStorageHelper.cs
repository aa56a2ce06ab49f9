using System;
using System.Collections.Generic;
using System.Linq;
using static AlbeLix.Tools.Application.Static;
using PelbeLio.AbTest.Model;
using Newtonsoft.Json;

namespace PelbeLio.AbTest
{
    /// <summary>
    /// Helps by writing, and reading from disk.
    /// </summary>
    class AbTestStorageHelper
    {
        /// <summary>
        /// Key for reading/writing to disk.
        /// </summary>
        private const string StoreKey = "AbTest_Tests";

        /// <summary>
        /// One lock guards every read-modify-write of the stored list, so two writers in this
        /// process cannot drop each other's additions.
        /// </summary>
        private static readonly object storeLock = new object();

        /// <summary>
        /// Gets all tests from disk. (If any)
        /// Returns an empty list otherwise.
        /// Note: Throws exception if deserialization fails of the tests.
        /// </summary>
        /// <returns></returns>
        private static List<Model.AbTest> GetTestsFromDisk()
        {
            // A missing entry yields "", which, like whitespace, means no tests are stored and
            // gives an empty list.
            var tests = PersistentStore.Get<string>(StoreKey, "");

            if (!string.IsNullOrWhiteSpace(tests))
                return JsonConvert.DeserializeObject<List<Model.AbTest>>(tests);

            return new List<Model.AbTest>();
        }

        /// <summary>
        /// Writes tests to disk.
        /// </summary>
        /// <param name="abTests">AbTest to write to disk.</param>
        private static void WriteTestsToDisk(List<Model.AbTest> abTests)
        {
            var serialize = JsonConvert.SerializeObject(abTests);

            PersistentStore.Set(StoreKey, serialize);
        }

        /// <summary>
        /// Adds a tests to disk.
        /// </summary>
        /// <param name="test">Test to add.</param>
        private static void AddTest(Model.AbTest test)
        {
            lock (storeLock)
            {
                List<Model.AbTest> tests = GetTestsFromDisk();
                tests.Add(test);
                WriteTestsToDisk(tests);
            }
        }

        /// <summary>
        /// Updates a tests from disk. Adds it to disk if does not exist.
        /// </summary>
        /// <param name="test">Test to update.</param>
        private static void UpdateTest(Model.AbTest test)
        {
            lock (storeLock)
            {
                List<Model.AbTest> tests = GetTestsFromDisk();

                // Only the first test with the same key is removed. When none matches, Remove gets
                // null and removes nothing, so the test is simply appended. A replaced test moves
                // to the end of the list.
                tests.Remove(tests.FirstOrDefault(x => x.Key.Equals(test.Key)));

                tests.Add(test);
                WriteTestsToDisk(tests);
            }
        }

        /// <summary>
        /// Gets the test for a given key.s
        /// </summary>
        /// <param name="key">Key for the test. Correlates to the Key Property on the Test in case of evaluating.</param>
        /// <returns>The test for the given key.</returns>
        public static Model.AbTest GetTest(string key)
        {
            lock (storeLock)
            {
                List<Model.AbTest> tests = GetTestsFromDisk();

                if (tests.Count < 1)
                {
                    // An empty store and an unknown key both return null, but only the empty case
                    // is logged.
                    Logger.Log("GT Code #1");

                    return null;
                }

                // Keys match with ordinal, case-sensitive equality.
                return tests.FirstOrDefault(abTest => key.Equals(abTest.Key));
            }
        }

        /// <summary>
        /// Stores a test.
        /// </summary>
        /// <param name="abTest">The test to store.</param>
        /// <param name="overwrite">Should the test be overwritten if one exists with the same key.</param>
        public static void StoreTest(Model.AbTest abTest, bool overwrite = false)
        {
            // Without overwrite, an already stored key throws. With it, the stored entry is
            // replaced.
            var test = GetTest(abTest.Key);

            if (test != null)
            {
                if (overwrite)
                    UpdateTest(abTest);
                else
                    throw new Exception("AbTest already existing. Value: " + abTest);
            }
            else
            {
                AddTest(abTest);
            }
        }
    }
}
