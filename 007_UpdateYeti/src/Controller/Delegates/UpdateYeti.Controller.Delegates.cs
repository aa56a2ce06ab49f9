/*
 * Declares four callback signatures that each report a task lifecycle step by its TaskType value
 * alone, with no other data.
 */
namespace UpdateYeti.Controller.Delegates
{
    using UpdateYeti.Controller.TasksManager;

    internal delegate void TaskDequeued(TaskType taskType);
    internal delegate void TaskEnqueued(TaskType taskType);
    internal delegate void TaskFinished(TaskType taskType);
    internal delegate void TaskStarted(TaskType taskType);
}
