/*
 * Builds startup settings from the string-typed entries of a settings collection. Each entry's
 * default value is copied by reflection onto a same-named property of a new AppInformation and of
 * Settings.Default. An entry with no matching Settings property goes into Static.Dictionary
 * instead. The filled AppInformation is stored on C.AppInfo, the licence type is written to the
 * dictionary, and Defaults.DefaultStaticInitialization runs last.
 */
using AlbeLix.Models;
using AlbeLix.Models.Enums;
using AlbeLix.Properties;
using AlbeLix.Tools.Application;
using PelbeLio.Factories;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace UpdateYeti.Utils {
    public class StaticInitializer {

        /// <param name="baseValues">The original OriginalSettings from the App.settings</param>
        public static AppInformation InitializeSettings(LicenseTypeEnum LicenseType, SettingsPropertyCollection baseValues) {

            AppInformation appInformation = new AppInformation();
            foreach (SettingsProperty item in baseValues) {
                // Only string entries are handled, because DefaultValue is later cast to string
                // and assigned to string-valued targets.
                if (item.PropertyType != typeof(string))
                    continue;

                Type AppInformationType = typeof(AppInformation);
                if (AppInformationType.GetProperty(item.Name) != null) {
                    var appInformationProperty = AppInformationType.GetProperty(item.Name);
                    // AdaptValue returns its input unchanged, so the raw default value is what
                    // gets set.
                    var temp = AdaptValue((string)item.DefaultValue, appInformationProperty.Name);
                    appInformationProperty.SetValue(appInformation, temp, null);
                } else {
                }
                //do the same now for Settings.Default
                var SettingsType = typeof(Settings);
                if (SettingsType.GetProperty(item.Name) != null) {
                    var SettingsProperty = typeof(Settings).GetProperty(item.Name);
                    var temp = AdaptValue((string)item.DefaultValue, SettingsProperty.Name);
                    SettingsProperty.SetValue(Settings.Default, temp, null);
                } else {
                    // A key already in the dictionary keeps its earlier value; a duplicate entry
                    // does not overwrite it.
                    if (!Static.Dictionary.ContainsKey(item.Name))
                        Static.Dictionary.Add(item.Name, (item.DefaultValue as string));
                }
            }
            C.AppInfo = appInformation;

            //Set to be used Dictionary Values:
            Static.Dictionary["LicenseType"] = LicenseType;

            Defaults.DefaultStaticInitialization();
            return appInformation;
        }
        private static string AdaptValue(string settingsPropertyDefaultValue, string piName) {
            var adaptedValue = settingsPropertyDefaultValue;
            return adaptedValue;
        }

        /// <summary>
        /// Looks up the property name in the replacements and returns that value; otherwise it
        /// returns the default unchanged.
        /// </summary>
        private static string FilterTargetValue(string defaultvalue, string piName, Dictionary<string, string> replacements) {
            if (replacements.ContainsKey(piName)) {
                return replacements[piName];
            } else {
                return defaultvalue;
            }
        }
    }
}
