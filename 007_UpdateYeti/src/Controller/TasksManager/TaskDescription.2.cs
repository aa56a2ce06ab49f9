/*
 * Describes one unit of work for the task manager: a fixed task type, an optional application
 * model and a settable urgency flag, which PerformTask hands to CentalTaskManager for queueing.
 */
using UpdateYeti.Model.Software;

namespace UpdateYeti.Controller.TasksManager
{
    class TaskDescription
    {
        private readonly TaskType _taskType;
        private readonly ApplicationModel _softwareModelEntry;

        public bool Urgent { get; set; }

        public ApplicationModel SoftwareModelEntry
        {
            get { return _softwareModelEntry; }
        }

        public TaskType TaskType
        {
            get
            {
                return _taskType;
            }
        }

        /// <summary>
        /// Leaves SoftwareModelEntry null, and Urgent starts false, so the task goes to the normal
        /// queue.
        /// </summary>
        internal TaskDescription(TaskType taskType)
        {
            _taskType = taskType;
        }

        internal TaskDescription(TaskType taskType, ApplicationModel softwareModelEntry)
        {
            _taskType = taskType;
            _softwareModelEntry = softwareModelEntry;
        }

        internal void PerformTask()
        {
            CentalTaskManager.PerformTask(this);
        }
    }
}
