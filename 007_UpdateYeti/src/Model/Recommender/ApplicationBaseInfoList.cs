/*
 * Loads a JSON-encoded list of application infos from PersistentStore on first access of List and
 * keeps it in a static field that every caller shares. Create accepts three stored shapes: a
 * nested array, a flat array, or an object whose values are the entries. Blank text gives an empty
 * list. After parsing, the entries are sorted by name, passed through SpecialRules, and reduced to
 * one entry per uninstall key. ListChanged is then raised so subscribers can re-read List.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlbeLix.Tools.Application;
using static AlbeLix.Tools.Application.Static;
using Newtonsoft.Json;
using UpdateYeti.Model.Software;

namespace UpdateYeti.Model.Recommender
{
    public class ApplicationBaseInfoList
    {
        public delegate void ApplicationBaseInfoListHandler();

        public static event ApplicationBaseInfoListHandler ListChanged;

        /// <summary>
        /// Null until Create runs. A later direct call to Create replaces it and raises ListChanged
        /// again.
        /// </summary>
        private static List<ApplicationBaseInfo> mList;

        public static List<ApplicationBaseInfo> List
        {
            get
            {
                // Lazy load: the first read of List, whether here or through
                // GetApplicationBaseInfo, triggers Create.
                if (mList == null)
                {
                    Create();
                }

                return mList;
            }
        }

        /// <summary>
        /// Returns the first entry whose Equals accepts the argument, or null when none does.
        /// </summary>
        public static ApplicationBaseInfo GetApplicationBaseInfo(ApplicationBaseInfo applicationBaseInfo)
        {
            return
                List.FirstOrDefault(
                    appInfo =>
                    appInfo.Equals(
                        applicationBaseInfo));
        }

        public static void Create()
        {
            string json;
            try
            {
                // Reads the "list" key. A missing value comes back as "", which takes the
                // empty-list branch.
                json = PersistentStore.Get("list", "");

                if (string.IsNullOrWhiteSpace(json))
                {
                    mList = new List<ApplicationBaseInfo>();
                }
                else if (json.StartsWith("[["))
                {
                    // Text starting with "[[" is a list of lists. Only the first inner list is
                    // kept.
                    var list =
                        JsonConvert
                            .DeserializeObject<List<List<ApplicationBaseInfo>>>(
                                                                                json
                                                                                );

                    mList = list[0];
                }
                else if (json.StartsWith("["))
                {
                    var list =
                        JsonConvert
                            .DeserializeObject <List<ApplicationBaseInfo>>(
                                    json
                                    );

                    mList = list;
                }
                else
                {
                    // Any other non-blank text is read as an object mapping keys to entries. The
                    // keys are discarded and only the values are kept.
                    var dict = JsonConvert
                        .DeserializeObject<Dictionary<string, ApplicationBaseInfo>
                            >(
                                        json
                                        );

                    mList = dict.Values.ToList();
                }

                // The sort runs before deduplication, so among entries sharing an uninstall key
                // the name that sorts first is the one kept.
                mList = mList.OrderBy(o => o.ApplicationName).ToList();
            }
            catch (JsonReaderException jsonReaderException)
            {
                // Malformed JSON is reported and leaves an empty list.
                C.ReportBug(jsonReaderException, C.SilentLoggingActivated);
                mList = new List<ApplicationBaseInfo>();
            }
            catch (JsonSerializationException exception)
            {
                C.ReportBug(exception, C.SilentLoggingActivated);
                try
                {
                    var removeIdObject = "\"_id\":{\"\\$id\":\"[0-9a-zA-Z]*\"},";
                    var replacedJson = string.Empty;
                    var regex = new System.Text.RegularExpressions.Regex(removeIdObject);
                }
                catch (Exception e)
                {
                    C.ReportBug(e, C.SilentLoggingActivated);
                }

                // On a type mismatch, mList keeps what a previous Create loaded, or becomes empty
                // when nothing was loaded yet.
                if (mList == null)
                {
                    mList = new List<ApplicationBaseInfo>();
                }
            }

            // Entries with a null uninstall key are dropped. For duplicate keys, the first entry
            // in sorted order wins: "Beta" and "Alpha" with the same key sort as Alpha, Beta, so
            // Alpha is kept.
            var uniqueKeyDictionary = new Dictionary<string, ApplicationBaseInfo> { };

            foreach (var applicationBaseInfo in mList)
            {
                // Applied to every entry, including those the key check then drops.
                SpecialRules.AdaptSoftwareRecommenderValue(applicationBaseInfo);

                if (applicationBaseInfo.ApplicationUninstallKey != null &&
                    !uniqueKeyDictionary.ContainsKey(applicationBaseInfo.ApplicationUninstallKey))
                {
                    uniqueKeyDictionary.Add(applicationBaseInfo.ApplicationUninstallKey, applicationBaseInfo);
                }
            }

            mList = uniqueKeyDictionary.Values.ToList();

            // The start builds the list before any view model follows it.
            if (ListChanged != null) ListChanged();
        }
    }
}
