/*
 * A void handler signature whose only argument is a TaskType value.
 */
namespace UpdateYeti.Controller.Delegates
{
    internal delegate void TaskDequeued( UpdateYeti.Controller.TasksManager.TaskType taskType );
}
