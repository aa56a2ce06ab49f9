using UpdateYeti.Model.Software;

namespace UpdateYeti.Controller.TasksManager
{
    /// <summary>
    /// describes the tasks wich are done in the CenterTaskManager
    /// </summary>
    class TaskDescription
    {
        /// <summary>
        /// The type and the entry are fixed at construction. Urgent must be set before PerformTask,
        /// because the queue is chosen when the task is enqueued.
        /// </summary>
        readonly TaskType _taskType;
        readonly ApplicationModel _softwareModelEntry;


        /// <summary>
        /// checks if the given task is urgent
        /// </summary>
        public bool Urgent { get; set; }

        /// <summary>
        /// allows to access the description of the programm which should be modified
        /// </summary>
        public ApplicationModel SoftwareModelEntry => _softwareModelEntry;

        /// <summary>
        /// allows to access the type of the given task
        /// </summary>
        public TaskType TaskType => _taskType;

        #region Constructors

        /// <summary>
        /// creates a description for a simple task
        /// </summary>
        internal TaskDescription(TaskType taskType)
        {
            // Leaves SoftwareModelEntry null. Use this only for task types whose execution does
            // not read the entry.
            _taskType = taskType;
        }

        /// <summary>
        /// creates a description for a task that concerns a software-information
        /// </summary>
        internal TaskDescription(TaskType taskType, ApplicationModel softwareModelEntry)
        {
            _taskType = taskType;
            _softwareModelEntry = softwareModelEntry;
        }

        #endregion Constructors


        /// <summary>
        /// represents the execution-method of this description
        /// </summary>
        internal void PerformTask()
        {
            // This only enqueues the task. It runs later on a timer thread, so the caller is not
            // blocked.
            CentalTaskManager.PerformTask(this);
        }


    }
}
