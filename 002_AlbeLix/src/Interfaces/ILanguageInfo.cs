namespace AlbeLix.Interfaces {
	/// <summary>
	/// A language entry: its culture names, version, source file, and lookup of translated strings
	/// by key.
	/// </summary>
	public interface ILanguageInfo {
		/// <value>The name.</value>
		string Name { get; set; }

		/// <value>The version.</value>
		int Version { get; set; }

		/// <value>The name of the language culture.</value>
		string LanguageCultureName { get; set; }

		/// <value>The language culture string.</value>
		string LanguageCultureString { get; set; }

		/// <value>The name of the file.</value>
		string FileName { get; set; }

		/// <returns>The entry.</returns>
		/// <param name="key">Key.</param>
		string GetEntry(string key);
	}
}
