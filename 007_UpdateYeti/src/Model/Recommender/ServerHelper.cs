/*
 * Performs the server round trips for recommendations and program lists. Create, update and delete
 * send a JSON array under the data key "recommendation" through a GarmeToCall with default
 * settings. Reads go through UpdateYetiApiCall. Responses are XML carrying JSON in an "sr"
 * element, which DeserializeCallToObjects extracts and parses. The download methods store results
 * in PersistentStore under "list" or "recommendations" and log exceptions instead of throwing.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using GarmeTo;
using static AlbeLix.Tools.Application.Static;
using PelbeLio.ApiDefaults;
using Newtonsoft.Json;
using UpdateYeti.Api;
using UpdateYeti.Controls.Recommender;
using UpdateYeti.Model.Recommender.JsonObjects;

namespace UpdateYeti.Model.Recommender
{
    internal class ServerHelper
    {
        /// <summary>
        /// Only the lengths of these two constants are used, by StripXml, to cut a fixed prefix and
        /// suffix off a response.
        /// </summary>
        private const string TrimStart = "<?xml version='1.0' encoding='utf-8'?>\r\n<xml><sr><![CDATA[";
        private const string TrimEnd = "\"]]</sr></xml>";

        /// <summary>
        /// Returns null for a null or empty array without making a call. UploadToServer pairs the
        /// returned ids with its inputs by position.
        /// </summary>
        public static UidObject[] CreateRecommendation(Recommendation[] recommendations)
        {
            if (recommendations == null || recommendations.Length <= 0)
            {
                return null;
            }

            GarmeToCall call = new GarmeToCall() {Settings = ApiDefaults.DefaultSettings()};
            call.ResponseExecution = ApiDefaults.DefaultResponseExecution(call.Settings);

            string json = JsonConvert.SerializeObject(recommendations);
            Logger.Log(json);
            call.Settings.data.Add("recommendation", json);
            call.Settings.Command = "CreateRecommendation";
            call.Call();

            return DeserializeCallToObjects<UidObject[]>(call);
        }

        /// <summary>
        /// Returns one slot per input, each holding that input's Uid and result. If the response
        /// gives no parsable result, every slot stays null. For example, two inputs and a response
        /// of [true,false] give Result true for the first and false for the second.
        /// </summary>
        public static UploadResult[] UpdateRecommendation(Recommendation[] recommendations)
        {
            if (recommendations == null || recommendations.Length <= 0) { return null; }

            GarmeToCall call = new GarmeToCall() { Settings = ApiDefaults.DefaultSettings() };
            call.ResponseExecution = ApiDefaults.DefaultResponseExecution(call.Settings);

            string json = JsonConvert.SerializeObject(recommendations);
            Logger.Log(json);
            call.Settings.data.Add("recommendation", json);
            call.Settings.Command = "UpdateRecommenation";
            call.Call();

            bool[] result = DeserializeCallToObjects<bool[]>(call);

            UploadResult[] uploadResult = new UploadResult[recommendations.Length];
            if (result != null)
                for(int i = 0; i<recommendations.Length;i++){
                    uploadResult[i] = new UploadResult() {Result = result[i], Uid = recommendations[i].Uid};
                }
            return uploadResult;
        }

        /// <summary>
        /// The response is not read, so the caller gets no indication of success.
        /// </summary>
        public static void DeleteRecommendation(Recommendation recommendation)
        {
            Recommendation[] recommendations = new[] { recommendation };

            GarmeToCall call = new GarmeToCall() { Settings = ApiDefaults.DefaultSettings() };
            call.ResponseExecution = ApiDefaults.DefaultResponseExecution(call.Settings);

            string json = JsonConvert.SerializeObject(recommendations);
            Logger.Log(json);
            call.Settings.data.Add("recommendation", json);
            call.Settings.Command = "RemoveRecommenation";
            call.Call();
        }

        /// <summary>
        /// Stores the stripped response text under "list" without parsing it. A null or too-short
        /// response makes StripXml throw, and that exception is caught and logged below.
        /// </summary>
        public static void DownloadAllPrograms()
        {
            UpdateYetiApiCall call = new UpdateYetiApiCall();
            call.Settings.Command = "GetAllPrograms";
            call.Call();

            try
            {
                string json = StripXml(call.Response);
                // The sentinel reply leaves the stored list as it was.
                if (json == "Command not found"){ return; }
                PersistentStore.Set("list", json);
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
                Logger.Log("Incomplete XML");
            }
        }

        /// <summary>
        /// Writes only the Programs array to the same "list" key that DownloadAllPrograms uses, so
        /// whichever download finishes last decides the stored list. It then calls
        /// ApplicationBaseInfoList.Create.
        /// </summary>
        public static void DownloadTopPrograms()
        {
            UpdateYetiApiCall call = new UpdateYetiApiCall();
            call.Settings.Command = "GetTopPrograms";
            call.Call();

            try
            {
                TopProgram topProgram = DeserializeCallToObjects<TopProgram>(call);

                if (topProgram == null) { return; }

                string json = JsonConvert.SerializeObject(topProgram.Programs);
                PersistentStore.Set("list", json);
                ApplicationBaseInfoList.Create();
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
                Logger.Log("Incomplete XML");
            }
        }

        /// <summary>
        /// Merges server entries into the local list. Every local entry is first marked
        /// NotUploaded. A remote entry found by Equals replaces the local one as Uploaded only when
        /// their hash codes match; otherwise the local entry stays NotUploaded. Unknown remote
        /// entries are appended as Uploaded. Local entries the server lacks stay NotUploaded, so
        /// the next bulk upload sends them.
        /// </summary>
        public static void DownloadRecommendations()
        {
            UpdateYetiApiCall call = new UpdateYetiApiCall();
            call.Settings.Command = "GetAllRecommendation";
            call.Call();

            try
            {
                Recommendation[] remoteRecommendations = DeserializeCallToObjects<Recommendation[]>(call);

                // An absent response or the sentinel reply leaves the local list and its flags
                // untouched.
                if (remoteRecommendations == null) { return; }

                foreach (Recommendation localRecommendation in RecommendationModel.Recommendations)
                {
                    localRecommendation.Uploaded = UploadedType.NotUploaded;
                }

                foreach (Recommendation recommendation in remoteRecommendations)
                {
                    if (RecommendationModel.Recommendations.Contains(recommendation))
                    {
                        int index = RecommendationModel.Recommendations.IndexOf(recommendation);
                        Recommendation localRecommendationAtIndex = RecommendationModel.Recommendations[index];

                        if (localRecommendationAtIndex.GetHashCode() == recommendation.GetHashCode())
                        {
                            recommendation.Uploaded = UploadedType.Uploaded;
                            RecommendationModel.Recommendations[index] = recommendation;
                        }
                        else
                        {
                            RecommendationModel.Recommendations[index].Uploaded = UploadedType.NotUploaded;
                        }
                        
                    }
                    else
                    {
                        recommendation.Uploaded = UploadedType.Uploaded;
                        RecommendationModel.Recommendations.Add(recommendation);
                    }
                }

                string json = JsonConvert.SerializeObject(RecommendationModel.Recommendations);
                PersistentStore.Set("recommendations", json);
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
                Logger.Log("Incomplete XML");
            }
        }

        /// <summary>
        /// Returns null for a missing call or response, empty "sr" content, or the sentinel reply.
        /// Malformed XML or JSON throws to the caller: the download methods catch it, but the
        /// create and update calls do not.
        /// </summary>
        public static T DeserializeCallToObjects<T>(GarmeToCall call) where T : class
        {
            if (call == null || call.Response == null) { return null; }

            string json = GetStringContentFromXml(call.Response);
            
            if (String.IsNullOrWhiteSpace(json) || json == "Command not found") 
            {
                Logger.Log("No serializable data found: " + call.Response);
                return null; 
            }

            return JsonConvert.DeserializeObject<T>(json);
        }

        [Obsolete("Please use GetStringContentFromXml(string xml) instead")]
        private static string StripXml(string xml)
        {
            return xml.Substring(TrimStart.Length, xml.Length - (TrimStart.Length + TrimEnd.Length));
        }

        /// <summary>
        /// Returns the text of the first "sr" child of the root, with CDATA content included. It
        /// returns null when the root or that element is missing.
        /// </summary>
        private static string GetStringContentFromXml(string xml)
        {
            XDocument data = XDocument.Parse(xml);

            if (data.Root == null) { return null; }

            XElement element = data.Root.Element("sr");

            if (element == null) { return null; }

            return element.Value;
        }
    }
}
