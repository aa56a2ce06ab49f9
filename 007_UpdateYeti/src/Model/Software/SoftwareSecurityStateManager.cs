/*
 * Stores a security level per program name and version in PersistentStore, with SendAndUpdate as
 * the default that is kept as a missing entry. Saving SendAndUpdate removes the entry; saving any
 * other level writes its enum name. SoftwareSecurityStateSettingSaved fires after either case.
 * Loading maps the stored text back to the enum, and anything unknown gives the default.
 */
using static AlbeLix.Tools.Application.Static;
using System;
using System.Text;
using UpdateYeti.Model.Delegates;

namespace UpdateYeti.Model.Software
{
    internal static class SoftwareSecurityStateManager
    {
        internal static event SoftwareSecurityStateSettingSaved SoftwareSecurityStateSettingSaved;

        private static void InvokeSoftwareSecurityStateSettingSaved(string applicationName,
            string applicationVersion, ApplicationSecurityLevel securityStateSetting)
        {
            // The handler is copied first, so an unsubscribe between the null check and the call
            // cannot leave a null delegate.
            SoftwareSecurityStateSettingSaved handler = SoftwareSecurityStateSettingSaved;
            if (handler != null) handler(applicationName, applicationVersion, securityStateSetting);
        }

        internal static void SaveApplicationSecurityLevel(string applicationName,
            string applicationVersion, ApplicationSecurityLevel applicationSecurityLevel)
        {
            string key = GetApplicationSecuritySettingKey(applicationName, applicationVersion);
            // With no usable key, nothing is stored and no event fires.
            if (string.IsNullOrEmpty(key)) return;
            switch (applicationSecurityLevel)
            {
                case ApplicationSecurityLevel.SendAndUpdate:
                    string s = PersistentStore.Get<string>(key, string.Empty);
                    // If no entry exists, the level is already the default, so the method returns
                    // without raising the event.
                    if (s == string.Empty) return;
                    PersistentStore.RemoveEntry(key);
                    break;
                default:
                    // Other levels are always written, and the event fires even when the stored
                    // value is unchanged.
                    PersistentStore.Set(key, applicationSecurityLevel.ToString());
                    break;
            }
            InvokeSoftwareSecurityStateSettingSaved(applicationName, applicationVersion, applicationSecurityLevel);
        }

        internal static ApplicationSecurityLevel LoadApplicationSecurityLevel(string applicationName,
            string applicationVersion)
        {
            string key = GetApplicationSecuritySettingKey(applicationName, applicationVersion);
            if (string.IsNullOrEmpty(key)) return ApplicationSecurityLevel.SendAndUpdate;
            string s = PersistentStore.Get<string>(key, string.Empty);
            if (s == string.Empty) return ApplicationSecurityLevel.SendAndUpdate;
            // Matching ignores case in the current culture, so sendandnoupdate also gives
            // SendAndNoUpdate.
            if (s.Equals(ApplicationSecurityLevel.NoSendingAndNoUpdate.ToString(), StringComparison.CurrentCultureIgnoreCase))
            {
                return ApplicationSecurityLevel.NoSendingAndNoUpdate;
            }
            if (s.Equals(ApplicationSecurityLevel.SendAndNoUpdate.ToString(), StringComparison.CurrentCultureIgnoreCase))
            {
                return ApplicationSecurityLevel.SendAndNoUpdate;
            }
            if (s.Equals(ApplicationSecurityLevel.SendAndUpdate.ToString(), StringComparison.CurrentCultureIgnoreCase))
            {
                return ApplicationSecurityLevel.SendAndUpdate;
            }
            return ApplicationSecurityLevel.SendAndUpdate;
        }

        private static string GetApplicationSecuritySettingKey(string name, string version)
        {
            // A missing name always gives an empty key, even when a version is present.
            if (string.IsNullOrEmpty(name) && string.IsNullOrEmpty(version)) return "";
            var sb = new StringBuilder();
            if (!string.IsNullOrEmpty(name)) sb.Append(name);
            else return "";
            // Name and version are joined directly: Editor and 2.0 give Editor2.0_SECURITYLEVEL,
            // while a missing version gives Editor_SECURITYLEVEL.
            if (!string.IsNullOrEmpty(version)) sb.Append(version);
            sb.Append("_SECURITYLEVEL");
            return sb.ToString();
        }
    }
}
