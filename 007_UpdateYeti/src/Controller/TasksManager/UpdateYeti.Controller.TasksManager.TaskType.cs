/*
 * Lists task kinds with explicit values 0 through 8, so each member keeps its number even if
 * members are reordered or inserted.
 */
namespace UpdateYeti.Controller.TasksManager
{
    internal enum TaskType
    {
        DetectInstalledSoftware = 0,
        SendApplicationInfosToServer = 1,
        UninstallApplication = 2,
        CallInfoHomepage = 3,
        CallUpdatesHomepage = 4,
        CallRecommendationsHomepage = 5,
        CallAlternativesHomepage = 6,
        GetApplicationIcon = 7,
        ProcessCachedUpdateInformation = 8
    }
}
