using System;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using Microsoft.Win32.TaskScheduler;

namespace AbStartManager
{
    /// <summary>
    /// A task that starts one program with arguments, built up and then registered in the root
    /// folder of the local Task Scheduler.
    /// </summary>
    public class Task
    {
        private readonly string name;
        private readonly string exePath;
        private readonly string args;
        private readonly string description;
        private DailyTrigger trigger;

        public Task(string name, string exePath, string args, string description)
        {
            this.name = name;
            this.exePath = exePath;
            this.args = args;
            this.description = description;
        }

        /// <summary>
        /// Runs the task every given number of days, first at start.
        /// </summary>
        public void CreateDailyTrigger(int days, DateTime start, bool enabled)
        {
            trigger = new DailyTrigger((short)days) { StartBoundary = start, Enabled = enabled };
        }

        /// <summary>
        /// Throws TaskNotRunningException when the Task Scheduler service is not running. Without
        /// shouldThrowSecurityException, missing rights leave the task unregistered silently.
        /// overwriteExisting replaces a task of the same name; allowHardTerminate
        /// lets Windows end the started program once it runs past the task's time limit.
        /// </summary>
        public void RegisterTask(bool shouldThrowSecurityException, bool overwriteExisting = true, bool allowHardTerminate = true)
        {
            try
            {
                using (TaskService ts = new TaskService())
                {
                    TaskDefinition td = ts.NewTask();
                    td.RegistrationInfo.Description = description;
                    td.Principal.LogonType = TaskLogonType.InteractiveToken;
                    td.Settings.AllowHardTerminate = allowHardTerminate;
                    if (trigger != null) td.Triggers.Add(trigger);
                    td.Actions.Add(new ExecAction(exePath, args, null));
                    ts.RootFolder.RegisterTaskDefinition(name, td, overwriteExisting ? TaskCreation.CreateOrUpdate : TaskCreation.Create, null, null, TaskLogonType.InteractiveToken);
                }
            }
            catch (UnauthorizedAccessException)
            {
                if (shouldThrowSecurityException) throw;
            }
            catch (COMException ex) when (!SchedulerRunning())
            {
                throw new TaskNotRunningException("The Task Scheduler service is not running.", ex);
            }
        }

        private static bool SchedulerRunning()
        {
            // "Schedule" is the service name of the Windows Task Scheduler.
            using (ServiceController sc = new ServiceController("Schedule"))
            {
                return sc.Status == ServiceControllerStatus.Running;
            }
        }
    }
}
