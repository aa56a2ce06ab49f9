using System;
using System.Collections.Generic;
using System.Linq;
using PelbeLio.AbTest.Model;
using AlbeLix.Tools.Application;

namespace PelbeLio.AbTest
{
	/// <summary>
	/// Singleton
	/// </summary>
	public class AbTestManager
	{
		private static readonly object mTestManagerLock = new object();

		public const string SettingsPrefix = "AbTest_";

		// remember to use mutex for thread safe operations
		private static volatile AbTestManager mInstance;
		private AbTest.Model.AbTest mAbTest;
		private Dictionary<string, Action> mScenarioActions; 

		public static AbTestManager Instance
		{
			get
			{
				if (mInstance == null)
				{
					lock (mTestManagerLock)
					{
						if (mInstance == null)
						{
							mInstance = new AbTestManager();
						}
					}
				}

				return mInstance;
			}
		}

		/// <summary>
		/// Loads the AbTest that is provided by calling the Load function. 
		/// In Order to do this first call AddTest to tell the AbTestManager to store it or just call it directly and set overwrite to false.
		/// After that EnterScenario or EnterScenarioBasedOnProbability can be called 
		/// </summary>
		/// <param name="test">The AbTest</param>
		/// <returns>True if initialisation was succesfull</returns>
		public bool InitAbTest(AbTest.Model.AbTest test, Dictionary<string, Action> dict)
		{
			// Validate Parameters
			string errorText = null;

			if (test == null)
			{
				errorText = "No AbTest provided.";
			}

			if (dict == null || dict.Count == 0)
			{
				errorText = "No scenarios provided.";
			}

			// Each scenario needs exactly one action, so the counts must match; keys are not
			// compared here.
			if (test != null && dict != null && test.Scenarios.Count != dict.Count)
			{
				errorText = "Wrong amout of scenarios provided.";
			}

			// Only the last failing check's message survives, since each check overwrites
			// errorText.
			if (!string.IsNullOrEmpty(errorText))
			{
				throw new ApplicationException(errorText + " Cancelling initialisation of AbTest");
			}

			// Reached only when test and dict are non-null; a test whose Scenarios is null would
			// already have thrown above.
			var testLoaded = LoadTest(test.Key);
			
			if (!testLoaded)
			{
				Static.Logger.Log("No test with key " + test.Key + " found. Add test");
				// now add the test without overwriting it (if it exists)
				try
				{
					// Stores without overwriting, so a counter-carrying copy already on disk is
					// kept; the reload then runs the date checks.
					AddTest(test);
					testLoaded = LoadTest(test.Key);
					
					if (!testLoaded)
					{
						Static.Logger.Log("Test could not be loaded. Key: " + test.Key);
					}
				}
				catch (Exception e)
				{
					Static.Logger.Log("Could not add AbTest");
					Static.Logger.Log(e);
				}
			}

			// Got a valid test now -> init and start it
			if (testLoaded)
			{
				// Actions are kept only once a test is loaded, so GetScenarioAction returns null
				// until then.
				mScenarioActions = dict;
				try
				{
					// init it
					var scenario = EnterScenarioBasedOnProbability();
					// Null when the loaded test fails ValidateTest; no action runs and the method
					// still returns true.
					if (scenario != null)
					{
						var scenarioAction = GetScenarioAction(scenario.Key);
						if (scenarioAction != null)
						{
							scenarioAction();
						}
						else
						{
							Static.Logger.Log("No matching scenario found");
						}
					}

					Static.Logger.Log("ATM initialized");
				}
				catch (Exception e)
				{
					// A throwing scenario action is logged here and does not change the return
					// value.
					Static.Logger.Log("Could not load Scenario. " + e.Message);
				}
			}
			else
			{
				Static.Logger.Log("ATM not initialized");
			}

			return testLoaded;
		}


		/// <summary>
		/// Adds the Test to the ATM and stores it to disk
		/// </summary>
		/// <param name="abTest"></param>
		/// <param name="overwrite"></param>
		public void AddTest(AbTest.Model.AbTest abTest, bool overwrite = false)
		{
			AbTestStorageHelper.StoreTest(abTest, overwrite);
		}

		public bool LoadTest(string abTestKey)
		{
			if (string.IsNullOrWhiteSpace(abTestKey))
			{
				Static.Logger.Log("LT Code #1.1");
				// invalid key?
				return false;
			}

			var test = AbTestStorageHelper.GetTest(abTestKey);
			if (test != null)
			{
				var loadSuccess = LoadTest(test);
				if (loadSuccess)
				{
					return true;
				}
			}

			Static.Logger.Log("LT Code #1.2");
			return false;
		}
		
		/// <summary>
		/// Loads the provided <see cref="Model.AbTest"/> if it is valid and within its validity period.
		/// </summary>
		/// <returns>true if loading was successful</returns>
		public bool LoadTest(AbTest.Model.AbTest abTest)
		{
			// Make sure AbTest is valid
			if (!ValidateTest(abTest))
			{
				Static.Logger.Log("LT Code #2.1");
				return false;
			}

			// If AbTest is valid, check for ValidFrom if valid
			if (abTest.ValidFrom != null)
			{
				// Nullable comparison: a null ValidFrom or ValidTo never rejects, so an open-ended
				// range is allowed.
				if (abTest.ValidFrom > DateTime.Now)
				{
					Static.Logger.Log("LT Code #2.2");
					return false;	
				}
			}

			// Check for ValidTo if valid
			if (abTest.ValidTo != null)
			{
				if (abTest.ValidTo < DateTime.Now)
				{
					Static.Logger.Log("LT Code #2.3");
					return false;
				}
			}

			// Loading replaces any test already held, even when the same key is loaded again.
			if (mAbTest != null)
			{
				UnloadTest();	
			}

			// AbTest is valid, set this object now.
			mAbTest = abTest;

			return true;
		}

		/// <summary>
		/// Unloads Test in order to re/start it
		/// </summary>
		public void UnloadTest()
		{
			mAbTest = null;
		}

		/// <summary>
		/// Query whether the manager has already loaded a valid AbTest and whether the AbTest itself is valid </summary>
		/// <returns></returns>
		public bool IsTestLoaded()
		{
			// Re-validates on every call, so scenarios or signals changed after loading can make
			// this false.
			return mAbTest != null && ValidateTest(mAbTest);
		}

		public AbTest.Model.AbTest GetLoadedAbTest()
		{
			return mAbTest;
		}

		/// <summary>
		/// Enter a scenario from scenario key 
		/// <remarks>Scenario has to exist and AbTest has to be loaded</remarks>
		/// </summary>
		public void EnterScenario(string scenarioKey)
		{
			// does abTest exist?
			if (mAbTest == null)
			{
				throw new Exception("No AbTest loaded");
			}

			// does Scenario exist?
			Scenario scenario = mAbTest.GetScenario(scenarioKey);

			if (scenario == null)
			{
				throw new Exception("No Scenario found for key " + scenarioKey);
			}

			mAbTest.EnterScenario(scenario);
		}

		/// <summary>
		/// Selecting a scenario based on Probabilities of the Scenarios
		/// <remarks>AbTest has to be loaded</remarks>
		/// </summary>
		/// <returns>The selected scenario</returns>
		public Scenario EnterScenarioBasedOnProbability()
		{
			if (!IsTestLoaded())
			{
				return null;
			}
			return mAbTest.EnterScenarioBasedOnProbability();
		}

		public Scenario GetActiveScenario()
		{
			if (IsTestLoaded() && mAbTest.IsActive)
			{
				return mAbTest.ActiveScenario;
			} 

			return null;
		}

		public Action GetScenarioAction(string key)
		{
			if (mScenarioActions != null)
			{
				// Returns the first pair whose key equals the given key, compared
				// case-sensitively.
				foreach (var scenarioAction in mScenarioActions.Where(scenarioAction => scenarioAction.Key.Equals(key)))
				{
					return scenarioAction.Value;
				}
			}

			return null;
		}

		/// <summary>
		/// Increments the active scenario counter and stores AbTest
		/// </summary>
		public void IncrementScenarioEntered()
		{
			// Throws NullReferenceException when no test is loaded or no scenario is active;
			// callers must enter a scenario first.
			var scenario = mAbTest.ActiveScenario;

			scenario.TimesEntered += 1;

			// Every increment writes the whole test to storage with overwrite, so counters survive
			// restarts.
			AbTestStorageHelper.StoreTest(mAbTest, true);
		}

		/// <summary>
		/// Increments the inactive scenario counter and stores AbTest
		/// </summary>
		public void IncrementScenarioExited()
		{
			var scenario = mAbTest.ActiveScenario;
				
			scenario.TimesExited += 1;

			AbTestStorageHelper.StoreTest(mAbTest, true);
		}

		/// <summary>
		/// Increments the counter of a <see cref="Signal"/>
		/// </summary>
		/// <param name="signalKey"></param>
		public void IncrementSignalForCurrentScenario(string signalKey)
		{
			var scenario = mAbTest.ActiveScenario;
			if (scenario == null)
			{
				throw new Exception("No active scenario found. Signal key: " + signalKey);
			}

			foreach (var signal in mAbTest.ActiveScenario.Signals)
			{
				// Every signal with a matching key is incremented, not just the first; an unknown
				// key changes nothing but still stores.
				if (signal.Key.Equals(signalKey))
				{
					signal.Value += 1;
				}
			}

			AbTestStorageHelper.StoreTest(mAbTest, true);
		}

		/// <summary>
		/// Gets the value of a <see cref="Signal"/> from the <paramref name="signalKey"/> belonging to the active <see cref="Scenario"/>
		/// <remarks>Use this function to get access to the <see cref="Signal"/></remarks>
		/// </summary>
		/// <param name="signalKey">The key which identifies a <see cref="Signal"/></param>
		/// <returns>The value of the <see cref="Signal"/></returns>
		public int GetSignalValueForCurrentScenario(string signalKey)
		{
			var scenario = mAbTest.ActiveScenario;
			if (scenario == null)
			{
				throw new Exception("No active scenario found. Signal key: " + signalKey);
			}

			foreach (var signal in mAbTest.ActiveScenario.Signals)
			{
				if (signal.Key.Equals(signalKey))
				{
					return signal.Value;
				}
			}

			// -1 means the key was not found, since counts start at zero and only go up.
			return -1;
		}

		/// <summary>
		/// Validates the Test. Empty sets of scenarios and missing signals are not valid.
		/// </summary>
		/// <param name="test">The <see cref="Model.AbTest"/> to validate</param>
		/// <returns></returns>
		private static bool ValidateTest(AbTest.Model.AbTest test)
		{
			// test validity  returns true if
			// - scenarios contained within test is not empty or null
			// - signals contained within each scenario is not null
			bool valid = true;

			if (test != null && test.Scenarios != null && test.Scenarios.Count > 0)
			{
				foreach (var scenario in test.Scenarios)
				{
					// Count can never be negative, so an empty signal list passes; only a null
					// list fails.
					if (scenario.Signals == null || scenario.Signals.Count < 0)
					{
						valid = false;
						break;
					}
				}
			}
			else
			{
				valid = false;
			}

			return valid;
		}
	}
}
