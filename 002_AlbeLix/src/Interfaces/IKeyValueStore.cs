using System.Collections.Generic;

namespace AlbeLix.Interfaces {
	public interface IKeyValueStore {
		/// <returns>The set successful.</returns>
		bool Set<T>(string key, T value);

		/// <summary>
		/// Returns defaultValue when the key cannot be read as T.
		/// </summary>
		T Get<T>(string key, T defaultValue);

		/// <returns>The entries that start with.</returns>
		/// <param name="prefix">Prefix.</param>
		IList<ISettingEntry> GetEntriesThatStartWith(string prefix);

		/// <param name="key">Key.</param>
		bool RemoveEntry(string key);
	}
}
