/*
 * Runs queued tasks in the background, giving urgent tasks priority over normal ones. PerformTask
 * puts a TaskDescription on one of two queues and starts a 100 ms System.Timers.Timer on first
 * use. On each tick DequeueAndExecuterTask takes at most one task, urgent first, and hands it to
 * TaskExecutor. Each queue is guarded by a lock on the queue itself, while two separate lock
 * objects let one urgent and one normal task run at the same time, but never two of the same kind.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Logger = AlbeLix.Tools.Application.Static.Logger;
using UpdateYeti.Controller.Delegates;

namespace UpdateYeti.Controller.TasksManager
{
    static class CentalTaskManager
    {
        /// <summary>
        /// Held for the whole run of a normal task, so overlapping timer ticks wait here instead of
        /// running normal tasks in parallel.
        /// </summary>
        private static readonly object SyncLockExecuteTasks = new object();
        /// <summary>
        /// The counterpart lock for urgent tasks; because it is separate, an urgent task can run
        /// while a normal one is still executing.
        /// </summary>
        private static readonly object SyncLockExecuteUrgentTasks = new object();
        private static readonly Queue<TaskDescription> TaskQueue = new Queue<TaskDescription>();
        private static readonly Queue<TaskDescription> UrgentTaskQueue = new Queue<TaskDescription>();
        /// <summary>
        /// System.Timers.Timer raises Elapsed on thread-pool threads and does not wait for a
        /// previous handler, so ticks can overlap while a long task runs.
        /// </summary>
        private static readonly System.Timers.Timer DequeueTaskTimer = new System.Timers.Timer(100);

        /// <summary>
        /// The helpers below raise these events on the calling thread: a timer thread for dequeue,
        /// start and finish, and the caller of PerformTask, while it holds a queue lock, for
        /// enqueue.
        /// </summary>
        internal static event TaskStarted TaskStarted;
        private static void InvokeTaskStarted(TaskType taskType)
        {
            if (TaskStarted != null)
            {
                TaskStarted(taskType);
            }
        }

        internal static event TaskEnqueued TaskEnqueued;
        private static void InvokeTaskEnqueued(TaskType taskType)
        {
            if (TaskEnqueued != null)
            {
                TaskEnqueued(taskType);
            }
        }

        internal static event TaskDequeued TaskDequeued;
        private static void InvokeTaskDequeued(TaskType taskType)
        {
            if (TaskDequeued != null)
            {
                TaskDequeued(taskType);
            }
        }

        internal static event TaskFinished TaskFinished;
        private static void InvokeTaskFinished(TaskType taskType)
        {
            if (TaskFinished != null)
            {
                TaskFinished(taskType);
            }
        }

        // returns the actual amount of outstanding tasks
        public static int TasksEqueued
        {
            // Takes the urgent lock before the normal one; no other method here holds both at
            // once.
            get
            {
                int count;
                lock (UrgentTaskQueue)
                {
                    lock (TaskQueue)
                    {
                        count = UrgentTaskQueue.Count + TaskQueue.Count;
                    }
                }
                return count;
            }
        }

        private static bool _dequeueTaskTimerInitialized;
        private static void InitDequeueTimer()
        {
            // The handler is attached here, and the timer then keeps ticking for the rest of the
            // process, even when both queues are empty.
            _dequeueTaskTimerInitialized = true;
            DequeueTaskTimer.Elapsed += DequeueAndExecuterTask;
            DequeueTaskTimer.Start();
        }

        internal static void PerformTask(TaskDescription taskDescription)
        {
            if (!_dequeueTaskTimerInitialized)
            {
                InitDequeueTimer();
            }
            if (taskDescription.Urgent)
            {
                lock (UrgentTaskQueue)
                {
                    UrgentTaskQueue.Enqueue(taskDescription);
                    // Raised while the queue lock is held, so handlers run before any tick can
                    // dequeue this task.
                    InvokeTaskEnqueued(taskDescription.TaskType);
                }
            }
            else
            {
                lock (TaskQueue)
                {
                    TaskQueue.Enqueue(taskDescription);
                    InvokeTaskEnqueued(taskDescription.TaskType);
                }
            }
        }

        private static void DequeueAndExecuterTask(Object sender, System.Timers.ElapsedEventArgs e)
        {
            Logger.Log("LEFT OUT");
            TaskDescription taskDescription = null;
            lock (UrgentTaskQueue)
            {
                try
                {
                    if (UrgentTaskQueue.Count > 0)
                    {
                        taskDescription = UrgentTaskQueue.Dequeue();
                        InvokeTaskDequeued(taskDescription.TaskType);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log(ex);
                }
            }
            // The normal queue is read only when no urgent task was waiting, so at most one task
            // is taken per tick; at 100 ms per tick that is about ten tasks a second at most.
            if (taskDescription == null)
            {
                lock (TaskQueue)
                {
                    try
                    {
                        if (TaskQueue.Count != 0)
                        {
                            taskDescription = TaskQueue.Dequeue();
                            InvokeTaskDequeued(taskDescription.TaskType);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(ex);
                    }
                }
            }
            if (taskDescription == null)
            {
                return;
            }
            if (taskDescription.Urgent)
            {
                lock (SyncLockExecuteUrgentTasks)
                {
                    // A task that throws is logged, and TaskFinished is not raised for it,
                    // although TaskStarted was.
                    try
                    {
                        InvokeTaskStarted(taskDescription.TaskType);
                        TaskExecutor.ExecuteTask(taskDescription);
                        InvokeTaskFinished(taskDescription.TaskType);
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(ex);
                    }
                }
            }
            else
            {
                lock (SyncLockExecuteTasks)
                {
                    try
                    {
                        InvokeTaskStarted(taskDescription.TaskType);
                        TaskExecutor.ExecuteTask(taskDescription);
                        InvokeTaskFinished(taskDescription.TaskType);
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(ex);
                    }
                }
            }
        }
    }
}
