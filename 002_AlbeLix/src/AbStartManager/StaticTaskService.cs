using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32.TaskScheduler;

namespace AbStartManager
{
    /// <summary>
    /// Looks up and removes tasks in the root folder of the local Task Scheduler.
    /// </summary>
    public static class StaticTaskService
    {
        public static List<string> TasksScheduledStartingWith(string prefix)
        {
            using (TaskService ts = new TaskService())
            {
                return ts.RootFolder.Tasks.Select(t => t.Name).Where(n => n.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)).ToList();
            }
        }

        /// <summary>
        /// Deletes every task whose name begins with prefix. Without the rights to delete a task,
        /// UnauthorizedAccessException is thrown.
        /// </summary>
        public static void UninstallTasks(string prefix)
        {
            using (TaskService ts = new TaskService())
            {
                foreach (string name in TasksScheduledStartingWith(prefix))
                {
                    ts.RootFolder.DeleteTask(name);
                }
            }
        }

        public static bool IsTaskScheduled(string name)
        {
            using (TaskService ts = new TaskService())
            {
                return ts.GetTask(name) != null;
            }
        }
    }
}
