/*
 * Void handler signature taking one TaskType and returning nothing to the caller.
 */
namespace UpdateYeti.Controller.Delegates
{
    internal delegate void TaskFinished( UpdateYeti.Controller.TasksManager.TaskType taskType );
}
