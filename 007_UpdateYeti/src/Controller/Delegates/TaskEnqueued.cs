/*
 * Void handler signature; subscribers learn only the TaskType, with no task object.
 */
namespace UpdateYeti.Controller.Delegates
{
    internal delegate void TaskEnqueued( UpdateYeti.Controller.TasksManager.TaskType taskType );
}
