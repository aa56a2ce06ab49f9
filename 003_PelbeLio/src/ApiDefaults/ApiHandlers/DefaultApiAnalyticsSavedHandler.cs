/*
 * Processes the server's acknowledgement of uploaded analytics. Success stores the send time that
 * ApiDefaults.DefaultSettings reads for its send window, while failure postpones the next attempt
 * by one hour.
 */
using System;
using System.Xml.Linq;
using GarmeTo;
using static AlbeLix.Tools.Application.Static;
using PelbeLio.ApiDefaults.Model;

namespace PelbeLio.ApiDefaults.ApiHandlers
{
    public class DefaultApiAnalyticsSavedHandler
    {
        public virtual void HandleAnalyticsSaved(object sender, XElement xml)
        {
            string message = xml.Value;
            try
            {
                // A missing attribute, or a value other than true or false, throws here and lands
                // in the catch, which also postpones by an hour.
                bool success = bool.Parse(xml.Attribute("success").Value);

                if (success)
                {
                    PersistentStore.Set("SettingKey_LAST_A_SENT_DATETIME", DateTime.Now);

                    Analytics.AnalyticsSentSuccessfully();
                }
                else
                {
                    GarmeToCall.NextAnalyticsOnCallFineDateTime = DateTime.Now.AddHours(1);

                    if (!string.IsNullOrWhiteSpace(message))
                    {
                        Logger.Log(message);
                    }
                }
            }
            catch (Exception)
            {
                GarmeToCall.NextAnalyticsOnCallFineDateTime = DateTime.Now.AddHours(1);

                Logger.Log("Error updating alytics - " + message);
            }
        }
    }
}
