/*
 * Runs queued tasks in the background. PerformTask puts a TaskDescription on an urgent or a normal
 * queue and, on its first call, starts a 100 ms System.Timers.Timer. On each tick the timer's
 * Elapsed handler takes at most one task, checking the urgent queue first, and hands it to
 * TaskExecutor. Events carrying the task type are raised at enqueue, dequeue, start and finish.
 * Each queue is locked on its own instance, and execution is serialized per kind by two separate
 * lock objects. An urgent and a normal task can therefore run at once on different pool threads,
 * but two tasks of the same kind cannot.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using UpdateYeti.Controller.Delegates;

namespace UpdateYeti.Controller.TasksManager
{
    static class CentalTaskManager
    {
        /// <summary>
        /// Serializes execution of normal tasks and is held for the whole run of one task.
        /// </summary>
        private static readonly object SyncLockExecuteTasks = new object();
        /// <summary>
        /// Separate from the normal execution lock, so a long normal task does not hold up an
        /// urgent one.
        /// </summary>
        private static readonly object SyncLockExecuteUrgentTasks = new object();
        static internal event TaskStarted TaskStarted;

        /// <summary>
        /// The delegate is copied to a local before the null check, so a handler removed on another
        /// thread between check and call cannot cause a null reference; the other Invoke methods
        /// follow the same pattern.
        /// </summary>
        static void InvokeTaskStarted(TaskType taskType)
        {
            TaskStarted handler = TaskStarted;
            if (handler != null) handler(taskType);
        }

        static internal event TaskEnqueued TaskEnqueued;

        static void InvokeTaskEnqueued(TaskType taskType)
        {
            TaskEnqueued handler = TaskEnqueued;
            if (handler != null) handler(taskType);
        }

        static internal event TaskDequeued TaskDequeued;

        static void InvokeTaskDequeued(TaskType taskType)
        {
            TaskDequeued handler = TaskDequeued;
            if (handler != null) handler(taskType);
        }

        static internal event TaskFinished TaskFinished;

        static void InvokeTaskFinished(TaskType taskType)
        {
            TaskFinished handler = TaskFinished;
            if (handler != null) handler(taskType);
        }


        private static readonly Queue<TaskDescription> TaskQueue = new Queue<TaskDescription>();
        
        private static readonly Queue<TaskDescription> UrgentTaskQueue = new Queue<TaskDescription>();

        /// <summary>
        /// Elapsed fires on thread-pool threads and does not wait for the previous handler, so
        /// ticks that arrive during a long task block on the execution lock.
        /// </summary>
        private static readonly Timer DequeueTaskTimer = new Timer(100);

        private static bool _dequeueTaskTimerInitialized;

        /// <summary>
        /// returns the number of unperformed tasks in the queues
        /// </summary>
        public static int TasksEqueued
        {
            get
            {
                // Both locks are held so the sum reflects both queues at one moment. The dequeue
                // handler takes these locks one after the other and never nests them, so this
                // nesting does not contend with it in reverse order.
                lock (UrgentTaskQueue)
                {
                    lock (TaskQueue)
                    {
                        return UrgentTaskQueue.Count + TaskQueue.Count;
                    }
                }
            }
        }

        /// <summary>
        /// initializes the task executer
        /// </summary>
        private static void InitDequeueTimer()
        {
            _dequeueTaskTimerInitialized = true;
            DequeueTaskTimer.Elapsed += DequeueAndExecuterTask;
            DequeueTaskTimer.Start();
        }

        /// <summary>
        /// takes a TaskDescription and enqueues it to the Queue
        /// </summary>
        internal static void PerformTask(TaskDescription taskDescription)
        {
            // The timer is started lazily on the first enqueue, so no ticks run before any task
            // exists.
            if (!_dequeueTaskTimerInitialized)
                InitDequeueTimer();


            if (taskDescription.Urgent)
            {
                lock (UrgentTaskQueue)
                {
                    UrgentTaskQueue.Enqueue(taskDescription);
                    // Raised inside the queue lock, so handlers run before any other thread can
                    // enqueue to or dequeue from this queue.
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

        /// <summary>
        /// Dequeue and execute Tasks from the Task-Queue/UrgendTask-Queue
        /// </summary>
        private static void DequeueAndExecuterTask(object sender, ElapsedEventArgs e)
        {
            AlbeLix.Tools.Application.Static.Logger.Log("LEFT OUT");

            TaskDescription taskDescription = null;

            lock (UrgentTaskQueue)
            {
                try
                {

                    // Urgent tasks always go first, because a normal task is only dequeued on a
                    // tick that found the urgent queue empty. For example, with 1 urgent and 3
                    // normal tasks queued, tick 1 runs the urgent one and ticks 2 to 4 run the
                    // normal ones.
                    if (UrgentTaskQueue.Count > 0)
                    {
                        taskDescription = UrgentTaskQueue.Dequeue();
                        InvokeTaskDequeued(taskDescription.TaskType);
                    }
                }
                catch (Exception ex)
                {
                    AlbeLix.Tools.Application.Static.Logger.Log(ex);
                }
            }

            if (taskDescription == null)
            {
                lock (TaskQueue)
                {
                    try
                    {
                        // Returning here also releases the lock; with both queues empty the tick
                        // does nothing.
                        if (TaskQueue.Count == 0)
                            return;

                        taskDescription = TaskQueue.Dequeue();
                        InvokeTaskDequeued(taskDescription.TaskType);
                    }
                    catch (Exception ex)
                    {
                        AlbeLix.Tools.Application.Static.Logger.Log(ex);
                    }
                }
            }

            // Still null if a Dequeue threw and was only logged.
            if (taskDescription == null)
                return;

            //execute Task 
            if (taskDescription.Urgent)
            {
                lock (SyncLockExecuteUrgentTasks)
                {
                    try
                    {
                        // TaskFinished is raised only when ExecuteTask returns normally. An
                        // exception skips it and is logged, so listeners then see TaskStarted
                        // without a matching TaskFinished.
                        InvokeTaskStarted(taskDescription.TaskType);
                        TaskExecutor.ExecuteTask(taskDescription);
                        InvokeTaskFinished(taskDescription.TaskType);
                    }
                    catch (Exception ex)
                    {
                        AlbeLix.Tools.Application.Static.Logger.Log(ex);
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
                        AlbeLix.Tools.Application.Static.Logger.Log(ex);
                    }
                }
            }

        }
    }
}
