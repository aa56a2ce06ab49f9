/*
 * Nine members, implicitly numbered 0 to 8 in declared order; inserting or reordering members
 * shifts the numbers of those after it.
 */
namespace UpdateYeti.Controller.TasksManager
{
    internal enum TaskType
    {
        DetectInstalledSoftware,
        SendApplicationInfosToServer,
        UninstallApplication,
        CallInfoHomepage,
        CallUpdatesHomepage,
        CallRecommendationsHomepage,
        CallAlternativesHomepage,
        GetApplicationIcon,
        ProcessCachedUpdateInformation
    }
}
