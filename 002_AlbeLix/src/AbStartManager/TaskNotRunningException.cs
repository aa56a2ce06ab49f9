using System;

namespace AbStartManager
{
    /// <summary>
    /// Thrown when a task cannot be registered because the Task Scheduler service is not running.
    /// </summary>
    public class TaskNotRunningException : Exception
    {
        public TaskNotRunningException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
