/*
 * Same shape as the other task delegates: one TaskType argument, void result.
 */
namespace UpdateYeti.Controller.Delegates
{
    internal delegate void TaskStarted( UpdateYeti.Controller.TasksManager.TaskType taskType );
}
