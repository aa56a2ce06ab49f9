/*
 * Maps each TaskType to a single call into the software finder, network, website or icon code,
 * passing the task's ApplicationModel where that call takes one. It is called by the central task
 * manager from timer threads, under that manager's per-kind execution locks, so any exception
 * thrown here is caught and logged there. Task types with no case in the switch do nothing.
 */
using UpdateYeti.Controller.Net;
using UpdateYeti.Controller.Software.Finder;
using UpdateYeti.Controller.Software.Icons;
using UpdateYeti.Model.NetMessages;


namespace UpdateYeti.Controller.TasksManager
{
    /// <summary>
    /// executes the specific tasks
    /// </summary>
    static class TaskExecutor
    {
        #region Constructors

        /// <summary>
        /// static constructor
        /// </summary>
        static TaskExecutor()
        {
        }

        #endregion Constructors

        /// <summary>
        /// performs the task described in the given TaskDescription
        /// </summary>
        /// <param name="description">the description of the task</param>
        public static void ExecuteTask(TaskDescription description)
        {
            AlbeLix.Tools.Application.Static.Logger.Log("LEFT OUT");

            switch (description.TaskType)
            {

                case TaskType.DetectInstalledSoftware:
                    RegistrySearcher.FindSoftwareFromUninstallEntries();
                    break;



                case TaskType.SendApplicationInfosToServer:
                    // The message status queues are cleared first, and the software information is
                    // sent to the server only afterwards.
                    NetMessageStatusManager.ClearQueues();
                    PostConnector.SendSoftwareInformationToServer();
                    break;
                
                
                case TaskType.CallInfoHomepage:
                    // These calls pass SoftwareModelEntry, which is null for a task built with the
                    // one-argument TaskDescription constructor. Only the recommendations call
                    // takes no model.
                    WebsiteCaller.CallInfoHomepage(description.SoftwareModelEntry);
                    break;
                
                case TaskType.CallUpdatesHomepage:
                    WebsiteCaller.CallUpdateHomepage(description.SoftwareModelEntry);
                    break;
                
                case TaskType.CallRecommendationsHomepage:
                    WebsiteCaller.CallRecommendationsHomepage();
                    break;
                
                case TaskType.CallAlternativesHomepage:
                    WebsiteCaller.CallAlternativesHomepage(description.SoftwareModelEntry);
                    break;
                
                
                
                case TaskType.ProcessCachedUpdateInformation:
                    break;


                case TaskType.GetApplicationIcon:
                    // A task without a model makes ApplyApplicationIcon read ApplicationName from
                    // null. The exception is logged by the task manager, and TaskFinished is not
                    // raised.
                    IconManager.ApplyApplicationIcon(description.SoftwareModelEntry);
                    break;
            }

        }

        /// <summary>
        /// enqueues the processing of the cached update-informations when no server requests are open
        /// </summary>
        private static void OpenServerRequestsChanged(int number)
        {
            if (number == 0)
            {
                var description = new TaskDescription(TaskType.ProcessCachedUpdateInformation);
                description.PerformTask();
            }
        }
    }
}
