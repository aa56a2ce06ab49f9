using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using AlbeLix.Interfaces;
using Newtonsoft.Json;

namespace AlbeLix.Tools.Language
{
    /// <summary>
    /// The language manager: every language file (*.lang) in one folder. The current language
    /// follows the UI culture until it is set; with no file for that culture it is a language
    /// without entries, so the texts' own defaults apply.
    /// </summary>
    public class AbFlexTrans : ILanguageManager
    {
        public const string FileExtension = ".lang";

        private readonly string _folder;
        private readonly List<ILanguageInfo> _allLanguages = new List<ILanguageInfo>();
        private ILanguageInfo _currentLanguage;

        public AbFlexTrans(string folder)
        {
            _folder = folder;
            if (!Directory.Exists(folder)) return;
            foreach (var path in Directory.GetFiles(folder, "*" + FileExtension).OrderBy(p => p))
            {
                try
                {
                    _allLanguages.Add(new LanguageInfo(new Uri(Path.GetFullPath(path))));
                }
                catch (Exception ex)
                {
                    if (Application.Static.Logger != null) Application.Static.Logger.Log(ex);
                }
            }
        }

        public List<ILanguageInfo> AllLanguages
        {
            get { return _allLanguages; }
        }

        public ILanguageInfo GetLanguage(string languageName)
        {
            return _allLanguages.FirstOrDefault(language => language.Name == languageName);
        }

        public ILanguageInfo CurrentLanguage
        {
            get
            {
                if (_currentLanguage == null)
                {
                    var culture = CultureInfo.CurrentUICulture;
                    _currentLanguage = _allLanguages.FirstOrDefault(language => language.LanguageCultureName == culture.Name)
                                       ?? _allLanguages.FirstOrDefault(language => language.LanguageCultureName != null &&
                                                                                   language.LanguageCultureName.Split('-')[0] == culture.TwoLetterISOLanguageName)
                                       ?? new LanguageInfo { Name = culture.NativeName, LanguageCultureName = culture.Name, LanguageCultureString = culture.DisplayName };
                }
                return _currentLanguage;
            }
            set
            {
                _currentLanguage = value;
                InvokeCurrentLanguageChanged(value, EventArgs.Empty);
            }
        }

        /// <summary>
        /// One list for every manager: a downloaded file replaces the manager, and the texts that
        /// subscribed to the one before follow the language chosen on the new one.
        /// </summary>
        private static EventHandler _currentLanguageChanged;

        public event EventHandler CurrentLanguageChanged
        {
            add { _currentLanguageChanged += value; }
            remove { _currentLanguageChanged -= value; }
        }

        public void InvokeCurrentLanguageChanged(ILanguageInfo lang, EventArgs e)
        {
            var handler = _currentLanguageChanged;
            if (handler != null) handler(lang, e);
        }

        /// <summary>
        /// Deletes the language files of the folder, and nothing else that lies there.
        /// </summary>
        public void DeleteDownloadedLangFiles()
        {
            if (Directory.Exists(_folder))
            {
                foreach (var path in Directory.GetFiles(_folder, "*" + FileExtension))
                {
                    File.Delete(path);
                }
            }
            _allLanguages.Clear();
            _currentLanguage = null;
        }

        public static void WriteToFile(ILanguageInfo language, string path)
        {
            File.WriteAllText(path, JsonConvert.SerializeObject(language, Formatting.Indented));
        }
    }
}
