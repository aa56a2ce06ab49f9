/*
 * Maps a task's type to the controller call that carries it out, passing along the task's
 * application model where that call needs one. ExecuteTask runs on the task manager's timer
 * threads, which catch and log anything it throws. OpenServerRequestsChanged queues follow-up
 * processing once the count of open server requests reaches zero.
 */
using System;
using Logger = AlbeLix.Tools.Application.Static.Logger;
using UpdateYeti.Controller.Net;
using UpdateYeti.Controller.Software.Icons;
using UpdateYeti.Model.NetMessages;
using UpdateYeti.Model.Software;

namespace UpdateYeti.Controller.TasksManager
{
    static class TaskExecutor
    {
        static TaskExecutor()
        {
        }

        public static void ExecuteTask(TaskDescription description)
        {
            Logger.Log("LEFT OUT");
            switch (description.TaskType)
            {
                case TaskType.DetectInstalledSoftware:
                    Software.Finder.RegistrySearcher.FindSoftwareFromUninstallEntries();
                    break;
                case TaskType.SendApplicationInfosToServer:
                    // The message status queues are cleared before sending, so the new send starts
                    // from empty queues.
                    NetMessageStatusManager.ClearQueues();
                    Net.PostConnector.SendSoftwareInformationToServer();
                    break;
                case TaskType.CallInfoHomepage:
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
                case TaskType.GetApplicationIcon:
                    IconManager.ApplyApplicationIcon(description.SoftwareModelEntry);
                    break;
                // These two types, and any type not listed, complete without doing anything.
                case TaskType.UninstallApplication:
                    break;
                case TaskType.ProcessCachedUpdateInformation:
                    break;
            }
        }

        private static void OpenServerRequestsChanged(Int32 number)
        {
            if (number != 0) return;
            // last message processed. Process cached answers
            var description = new TaskDescription(TaskType.ProcessCachedUpdateInformation);
            description.PerformTask();
        }
    }
}
