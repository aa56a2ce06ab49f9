/*
 * Builds the request for calls to the UpdateYeti server API on top of GarmeToCall. The constructor
 * loads default settings, points them at the configured API URL and wraps an
 * UpdateYetiResponseExecution in the default response execution. Callers then put payload entries
 * into Settings.data: the serialized software list, A/B test data, a result limit or a user search
 * text. The command constants are the operation names that Settings.Command can carry.
 */
using System;
using System.Collections.Generic;
using GarmeTo;
using GarmeTo.Tools;
using PelbeLio.AbTest;
using PelbeLio.ApiDefaults;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UpdateYeti.Model.Software;
using UpdateYeti.Utils;

namespace UpdateYeti.Api
{
    public class UpdateYetiApiCall : GarmeToCall
    {
        public const string commandSearch = "Search";
        public const string commandFetch = "Fetch";
        public const string commandVoteConnection = "Vote-Connection";
        public const string commandVoteWrongConnection = "Vote-WrongConnection";
        public const string commandVoteWrongVersion = "Vote-WrongVersion";
        public const string commandVotePaidUpgrade = "Vote-PaidUpgrade";
        public const string commandVoteNoPaidUpgrade = "Vote-NoPaidUpgrade";
        public const string commandVoteSelfUpdate = "Vote-SelfUpdate";
        public const string commandVoteNoSelfUpdate = "Vote-NoSelfUpdate";
        public const string commandUserSearch = "UserSearch";
        public const string commandUserSearchUrl = "UserSearchUrl";
        public const string recommenderaction = "GetRecommendationForMe";
        public const string KEY_LASTUPDATE = "API_KEY_LAST_CALL";


        public UpdateYetiApiCall() : base(null)
        {
            // AdaptSettings writes into Settings, so it must run after this assignment, and the
            // response execution must be built after it so that it receives the adapted settings.
            Settings = PelbeLio.ApiDefaults.ApiDefaults.DefaultSettings(false);
            AdaptSettings();
            ResponseExecution = PelbeLio.ApiDefaults.ApiDefaults.DefaultResponseExecution(Settings, new UpdateYetiResponseExecution(Settings));
            Console.WriteLine(ApiHelper.GetRequestStringForTesting(Settings));
        }


        /// <summary>
        /// The `as` cast yields null when ResponseExecution is not an UpdateYetiResponseExecution
        /// instance.
        /// </summary>
        public UpdateYetiResponseExecution UyResponseExecution => ResponseExecution as UpdateYetiResponseExecution;

        /// <summary>
        /// This is a public, mutable static list, so any code can change it for every instance.
        /// </summary>
        public static List<string> CommandNames = new List<string>()
        {
            "Fetch",
            "Search",
            "Vote-Connection",
            "Vote-WrongVersion",
            "Vote-PaidUpgrade",
            "Vote-SelfUpdate",
            "UserSearch",
            "Vote-WrongConnection"
        };

        public void AdaptSettings()
        {
            // The URL comes from application settings, and every call adds the "CHIP" entry with
            // the value "no".
            Settings.ApiUrl = Properties.Settings.Default.UpdateYetiApiUrl;
            Settings.data.Add("CHIP", "no");
        }

        private string _userSearchCommand;

        public string UserSearchCommand
        {
            get { return _userSearchCommand; }
            set
            {
                // Assigning this switches the call to the user search command and sets the search
                // text, replacing any earlier one.
                Settings.Command = commandUserSearch;
                Settings.data["usersearch"] = value;
                _userSearchCommand = value;
            }
        }

        public void AttachSoftwareDataToCall(List<AppInfo> Software)
        {
            // Null properties are left out, and the DerivedTypeFilterContractResolver set up for
            // AppInfoViewModel decides which members reach the JSON.
            var serialized = JsonConvert.SerializeObject(Software, new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                ContractResolver = new DerivedTypeFilterContractResolver<AppInfoViewModel>()
            });
            Settings.data.Add("software", serialized);
            // The default limit of 30 is added only when no limit is already present, so an
            // earlier Limit call is kept.
            if (Settings.data["limit"] == null)
                Settings.data.Add("limit", "30");
        }


        public void AttachAbTestInformationToCall()
        {
            // The "ABTest" entry is added only when an A/B test is loaded; otherwise the request
            // has no such entry.
            var abTest = AbTestManager.Instance.GetLoadedAbTest();
            if (abTest != null)
            {
                var data = JsonConvert.SerializeObject(abTest);
                Settings.data.Add("ABTest", data);
            }
        }

        public void Limit(int limitResponseItems)
        {
            // Removing the old entry first lets the new value replace it. A value of zero or less
            // leaves no limit at all, so Limit(0) followed by AttachSoftwareDataToCall falls back
            // to 30.
            Settings.data.Remove("limit");
            if (limitResponseItems > 0)
                Settings.data.Add("limit", limitResponseItems.ToString());
        }
    }
}
