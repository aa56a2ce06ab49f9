using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using AlbeLix.Models.Attributes;
using AlbeLix.Tools.Application;

namespace AlbeLix.Tools.Language
{
    /// <summary>
    /// Fills the text properties of the strings classes (LanguageStrings, Language) and of view
    /// models from the current language. A text the language file lacks is the property's German
    /// attribute when the language is German, else its DefaultValue.
    /// </summary>
    public static class LanguageFactory
    {
        public static void FillInstance(Type type, object instance, string prefix = "")
        {
            var language = Static.LanguageManager == null ? null : Static.LanguageManager.CurrentLanguage;
            foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                         .Where(p => p.PropertyType == typeof(string) && p.CanWrite && p.GetIndexParameters().Length == 0))
            {
                var text = (language == null ? null : language.GetEntry(prefix + property.Name)) ?? BuiltInText(property);
                if (text != null) property.SetValue(instance, text, null);
            }
        }

        /// <summary>
        /// Sets each named property of the model to the text of its key; a key the language file
        /// lacks takes the built-in text of the strings type's property named like the key's last
        /// part ("AbCore.PritaNix.CommonWords.Close" takes Close).
        /// </summary>
        public static void LocalizeVMFields(this object model, Type stringsType, Dictionary<string, string> fieldsAndKeys)
        {
            var language = Static.LanguageManager == null ? null : Static.LanguageManager.CurrentLanguage;
            foreach (var fieldAndKey in fieldsAndKeys)
            {
                var text = language == null ? null : language.GetEntry(fieldAndKey.Value);
                if (text == null)
                {
                    var fallback = stringsType.GetProperty(fieldAndKey.Value.Split('.').Last(), BindingFlags.Public | BindingFlags.Instance);
                    text = fallback == null ? null : BuiltInText(fallback);
                }
                var field = model.GetType().GetProperty(fieldAndKey.Key);
                if (text != null && field != null && field.CanWrite) field.SetValue(model, text, null);
            }
        }

        private static string BuiltInText(PropertyInfo property)
        {
            var german = property.GetCustomAttribute<GermanAttribute>();
            if (german != null && IsGerman()) return german.Value;
            var defaultValue = property.GetCustomAttribute<DefaultValueAttribute>();
            return defaultValue == null ? null : defaultValue.Value as string;
        }

        private static bool IsGerman()
        {
            var language = Static.LanguageManager == null ? null : Static.LanguageManager.CurrentLanguage;
            var culture = language != null && !string.IsNullOrEmpty(language.LanguageCultureName) ? language.LanguageCultureName : CultureInfo.CurrentUICulture.Name;
            return culture.StartsWith("de", StringComparison.OrdinalIgnoreCase);
        }
    }
}
