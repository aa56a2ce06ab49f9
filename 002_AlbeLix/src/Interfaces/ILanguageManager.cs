/*
 * Declares the available language infos, lookup by name, the current language with a change event,
 * and removal of downloaded language files.
 */
using System;
using System.Collections.Generic;

namespace AlbeLix.Interfaces {
	public interface ILanguageManager {
		/// <value>All languages.</value>
		List<ILanguageInfo> AllLanguages { get; }

		ILanguageInfo GetLanguage(string languageName);

		/// <value>The current language.</value>
		ILanguageInfo CurrentLanguage { get; set; }

		/// <value>The current language changed.</value>
		event EventHandler CurrentLanguageChanged;

		void InvokeCurrentLanguageChanged(ILanguageInfo lang, EventArgs e);

		void DeleteDownloadedLangFiles();
	}
}
