/*
 * Counts named events per day in the persistent store and turns them into a report object for
 * sending. Each count is stored under the prefix, the current short date and the item key.
 * CreateAnalytics first drops keyless entries, then parses the remaining ones into items alongside
 * the install date and client OS. AnalyticsSentSuccessfully is meant to follow a successful send
 * and deletes every prefixed entry, so counting restarts from zero.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using AlbeLix.Interfaces;
using AlbeLix.Models.BugReports;
using AlbeLix.Tools;
using AlbeLix.Tools.Application;
using AlbeLix.Tools.Windows;

using Newtonsoft.Json;

namespace PelbeLio.ApiDefaults.Model
{
	public class UserAnalytics
	{
		public UserAnalytics()
		{
			Items = new List<AnalyticsItem>();
		}

		[JsonProperty("InstallDateUnix")]
		public string InstallDateTimeUnix { get; set; }
		[JsonProperty("InstallDate")]
		public string InstallDate { get; set; }
		[JsonProperty("AnalyticsItems")]
		public List<AnalyticsItem> Items { get; set; }
		[JsonProperty("ClientOs")]
		public ClientOS ClientOs { get; set; }
	}

	public class AnalyticsItem
	{
		public string Key { get; set; }
		public string Value { get; set; }
		public string Date { get; set; }
	}

	public class Analytics
	{
		public static object Transaction = new object();
		private static object internalLock = new object();

		private static List<string> _dontIncrementAnymore = new List<string>();

		public static void Increment(string itemKey, int by = 1)
		{
			string itemNameKey = "ANTIX_PREF_" + DateTimeTools.ShortDateStringInvariantCulture(DateTime.Now) + "_" + itemKey;

			lock (Transaction)
			{
				lock (internalLock)
				{
					// A missing entry reads as 0, so the first increment of a key on a new day
					// stores by. Transaction is public, so callers can hold it to group several
					// updates; internalLock also serialises against the read and delete passes.
					var value = Static.PersistentStore.Get(itemNameKey, 0);
					value += by;
					Static.PersistentStore.Set(itemNameKey, value);
				}
			}
		}

		/// <summary>
		/// Only increments once :)
		/// </summary>
		/// <param name="itemKey"></param>
		/// <param name="by"></param>
		public static void IncrementOnce(string itemKey, int by = 1)
		{
			// The set lives only in memory, so "once" holds per process run and not across
			// restarts; the key is recorded only after Increment returns.
			lock (_dontIncrementAnymore)
			{
				if (!_dontIncrementAnymore.Contains(itemKey))
				{
					Increment(itemKey, by);
					_dontIncrementAnymore.Add(itemKey);
				}
			}
		}

		public static UserAnalytics CreateAnalytics()
		{
			ClearDatabase();

			var analytics = new UserAnalytics();
			analytics.InstallDateTimeUnix =
				DateTimeTools.DateTimeToUnixTimestamp(ApplicationTools.FirstInstallDateTime).ToString(
					CultureInfo.InvariantCulture);
			analytics.InstallDate = DateTimeTools.ShortDateStringInvariantCulture(ApplicationTools.FirstInstallDateTime);
			analytics.ClientOs = OSVersionInfo.GetClientOsData();

			lock (internalLock)
			{
				var entries = Static.PersistentStore.GetEntriesThatStartWith("ANTIX_PREF_");
				foreach (var entry in entries)
				{
					try
					{
						var entryWithoutPrefix = entry.Key.Replace("ANTIX_PREF_", string.Empty);

						// Only the first underscore splits date from key, so keys containing
						// underscores stay whole; with no underscore, IndexOf gives -1, Remove
						// throws, and the catch skips the entry.
						var indexOfFirstUnderscore = entryWithoutPrefix.IndexOf("_");

						var date = entryWithoutPrefix.Remove(indexOfFirstUnderscore).TrimEnd('_');
						var key = entryWithoutPrefix.Remove(0, indexOfFirstUnderscore).TrimStart('_');

						// Entries with a blank key or a date shorter than eight characters are
						// left out of the report.
						if (string.IsNullOrWhiteSpace(key) || date.Length < 8) continue;

						analytics.Items.Add(new AnalyticsItem { Key = key, Value = entry.Value, Date = date });
					}
					catch (Exception)
					{
					}
				}
			}

			return analytics;
		}

		public static void AnalyticsSentSuccessfully()
		{
			lock (internalLock)
			{
				var entries = Static.PersistentStore.GetEntriesThatStartWith("ANTIX_PREF_");
				foreach (var entry in entries)
				{
					Static.PersistentStore.RemoveEntry(entry.Key);
				}
			}
		}

		/*
		 * The Database gets cluttered with entries like
		 * ANTIX_PREF_11/28/2014_ with no key to it. These are removed here.
		 */
		private static void ClearDatabase()
		{
			var keysToRemove = new List<string>();
			foreach (var entry in Static.PersistentStore.GetEntriesThatStartWith("ANTIX_PREF_"))
			{
				var fullEntryKey = entry.Key;
				// 11 prefix characters plus a ten-character date plus the joining underscore gives
				// 22, so an entry exactly 22 long has an empty remainder and is removed.
				var startIndex = "ANTIX_PREF_".Length + "11/28/2014".Length + 1;
				var length = fullEntryKey.Length - startIndex; 
				var theRest = fullEntryKey.Substring(startIndex, length);

				if (theRest.Length == 0)
				{
					keysToRemove.Add(fullEntryKey);					
				}
			}

			foreach (var s in keysToRemove)
			{
				Static.PersistentStore.RemoveEntry(s);
			}
		}
	}
}
