/*
 * Works with the Windows Task Scheduler through the TaskScheduler managed library. It registers a
 * task that starts an executable every two hours, reports the time until a task's next run,
 * deletes tasks and prints task details to the console. Each method opens its own TaskService in a
 * using block, so no connection is shared between calls. Tasks are addressed by name: registration
 * and deletion use the root folder, and ShowInfoAboutNamedTask reads the root folder's task
 * collection. Lookup failures either throw or, in deleteTask, are shown in a message box.
 */
using System;
using System.Linq;
using Microsoft.Win32.TaskScheduler;

namespace UpdateYeti.Utils {
    public class TaskSchedulerHelper {
        /// <summary>
        /// Registering under an existing name goes through RegisterTaskDefinition with the same
        /// name. The first run is two hours after registration, then every two hours: registered at
        /// 10:00, it runs at 12:00, 14:00 and so on.
        /// </summary>
        public static void RegisterAllTwoHoursTask(string TaskName, string exePath, string parameters = null, string currentFolderPath = null, string taskDescription = "No description available") {
            using (TaskService ts = new TaskService()) {
                Version v = ts.HighestSupportedVersion;
                // Trigger ids are set only when the service reports version 1.2 or later.
                bool isSupportedVersion = (v >= new Version(1, 2));

                // Create a new task definition and assign properties
                TaskDefinition td = ts.NewTask();
                
                // Set the task definition description
                td.RegistrationInfo.Description = taskDescription;

                // Set the task principal
                td.Principal.LogonType = TaskLogonType.InteractiveToken;

                // Create a time trigger
                TimeTrigger timetrigger = (TimeTrigger)td.Triggers.Add(new TimeTrigger());
                // DateTime.Now is local time, so the start boundary follows the machine's clock at
                // registration.
                timetrigger.StartBoundary = DateTime.Now + TimeSpan.FromHours(2);
                if (isSupportedVersion) timetrigger.Id = TaskName;
                // A zero duration repeats the pattern indefinitely.
                timetrigger.Repetition.Duration = TimeSpan.Zero;
                timetrigger.Repetition.Interval = TimeSpan.FromHours(2);
                // With StopAtDurationEnd false, a running instance is not stopped when a
                // repetition period ends.
                timetrigger.Repetition.StopAtDurationEnd = false;

                // Create an action that will launch the given executable whenever the trigger fires
                ExecAction action = new ExecAction(exePath, parameters, null);
                // The action is added before registration because the definition is stored as it
                // stands when RegisterTaskDefinition is called.
                td.Actions.Add(action);

                // Register the task in the root folder
                ts.RootFolder.RegisterTaskDefinition(TaskName, td);
            }
        }

        /// <exception cref="Exception"></exception>
        public static TimeSpan IsTaskScheduled(string taskName) {
            using (TaskService ts = new TaskService()){
                Microsoft.Win32.TaskScheduler.Task task = ts.GetTask(taskName);
                // The span is measured from the local clock at call time; a missing task throws
                // instead of returning a value.
                if (task != null) return (task.NextRunTime - DateTime.Now);
                throw new Exception("Task with name " + taskName + " is not scheduled");
            }
        }

        /// <exception cref="Exception"></exception>
        public static TimeSpan GetNextTaskRunTime(string taskName) {
            using (Microsoft.Win32.TaskScheduler.TaskService ts = new Microsoft.Win32.TaskScheduler.TaskService()) {
                Microsoft.Win32.TaskScheduler.Task task = ts.GetTask(taskName);
                // Same lookup and result as IsTaskScheduled.
                if (task != null) return (task.NextRunTime - DateTime.Now);
                throw new Exception("Task with name " + taskName + " is not scheduled");
            }
        }

        public static void deleteTask(string taskName) {
            try {
                using (TaskService ts = new TaskService()) {
                    ts.RootFolder.DeleteTask(taskName);
                }
            } catch(Exception ex) {
                // Failures are shown to the user in a message box and not rethrown, so callers
                // carry on whether or not the task existed.
                System.Windows.MessageBox.Show(ex.ToString());
            }
        }
        public static void ShowInfoAboutNamedTask(string taskName) {
            using (TaskService ts = new TaskService()) {
                TaskFolder tf = ts.RootFolder;
                // The task is taken from the root folder's collection by name, so a task in a
                // subfolder is not reached this way.
                Microsoft.Win32.TaskScheduler.Task task = tf.Tasks[taskName];
                Console.WriteLine("\nTask " + taskName + " will run at " + task.NextRunTime.ToString());
                Console.WriteLine("\nTask " + taskName + " triggers:");
                for (int i = 0; i < task.Definition.Triggers.Count; i++)
                    Console.WriteLine("  {0}: {1}", i, task.Definition.Triggers[i]);
                Console.WriteLine("\nTask " + taskName + " actions:");
                for (int i = 0; i < task.Definition.Actions.Count; i++)
                    Console.WriteLine("  {0}: {1}", i, task.Definition.Actions[i]);

            }
        }
        public static void ConsoleOutAllTheTasks() {
            // Get the service on the local machine
            string user = System.Security.Principal.WindowsIdentity.GetCurrent().Name;
            using (TaskService ts = new TaskService()) {
                Version v = ts.HighestSupportedVersion;
                bool isSupportedVersion = (v >= new Version(1, 2));

                // A null version prints as empty rather than throwing.
                Console.WriteLine("Highest version: " + (v == null ? null : v.ToString()));
                Console.WriteLine("Server: {0} ({1})", ts.TargetServer, ((ts.Connected) ? "Connected" : "Disconnected"));

                // Display the running tasks.
                Console.WriteLine("Running tasks:");
                // Passing true includes hidden running tasks in the listing.
                foreach (var t in ts.GetRunningTasks(true)) {
                    if (t != null) {
                        Console.WriteLine("+ {0}, {1} ({2})", t.Name, t.Path, t.State);
                        // The current action is printed only when the version's minor number is
                        // above 0.
                        if (v.Minor > 0)
                            Console.WriteLine("  Current Action: " + t.CurrentAction);
                    }
                }

                // Get the root folder for tasks
                TaskFolder tf = ts.RootFolder;

                Console.WriteLine("\nRoot folder tasks ({0}):", tf.Tasks.Count);
                foreach (var td in tf.Tasks) {
                    // Each task is wrapped on its own, so one unreadable task is skipped and
                    // listing continues with the next.
                    try {
                        Console.WriteLine("+ {0}, {1} ({2})", td.Name, td.Definition.RegistrationInfo.Author,
                            td.State);
                        foreach (var trg in td.Definition.Triggers)
                            Console.WriteLine(" + {0}", trg);
                        foreach (var act in td.Definition.Actions)
                            Console.WriteLine(" = {0}", act);
                    } catch {
                        /* ignored */
                    }
                }

                Console.WriteLine("\n***Checking folder enum***");
                // Check out subfolders
                TaskFolderCollection subs = tf.SubFolders;
                if (subs.Count > 0) {
                    Console.WriteLine("\nSub folders:");
                    try {
                        foreach (var fld in subs) Console.WriteLine("+ {0}", fld.Path);
                    } catch (Exception exception) {
                        Console.WriteLine(exception.ToString());
                    }
                }

                // The "Microsoft" subfolder lookup runs only on version 1.2 or later; a
                // NotSupportedException is ignored and other errors are printed.
                if (isSupportedVersion) {
                    Console.WriteLine("\n***Checking folder retrieval***");
                    try {
                        TaskFolder sf = tf.SubFolders["Microsoft"];
                        Console.WriteLine("\nSubfolder path: " + sf.Path);
                    } catch (NotSupportedException) {
                    } catch (Exception exception) {
                        Console.WriteLine(exception.ToString());
                    }
                }
            }
        }

    }
}
