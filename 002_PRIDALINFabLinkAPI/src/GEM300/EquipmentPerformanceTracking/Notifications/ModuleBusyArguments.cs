using System;

namespace PRIDALIN.FabLink.API.GEM300.EquipmentPerformanceTracking.Notifications
{
    /// <summary>
    /// Represents the arguments for the module busy event.
    /// </summary>
    public class ModuleBusyArguments
    {
        /// <summary>
        /// Initializes an instance of the <see cref="ModuleBusyArguments"/> class.
        /// </summary>
        /// <param name="moduleIdentifier">The identifier of the module.</param>
        /// <param name="taskName">The name of the task.</param>
        /// <param name="taskType">The task type.</param>
        public ModuleBusyArguments(String moduleIdentifier, String taskName, TaskType taskType)
        {
            // The task name is required as well as the module identifier.
            if (String.IsNullOrWhiteSpace(moduleIdentifier))
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(moduleIdentifier));

            if (String.IsNullOrWhiteSpace(taskName))
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(taskName));

            // The equipment task fields are optional and are set after construction.
            ModuleIdentifier = moduleIdentifier;
            TaskName = taskName;
            TaskType = taskType;
        }

        /// <summary>
        /// Gets the identifier of the module.
        /// </summary>
        public String ModuleIdentifier { get; }

        /// <summary>
        /// Gets the name of the task.
        /// </summary>
        public String TaskName { get; }

        /// <summary>
        /// Gets the task type.
        /// </summary>
        public TaskType TaskType { get; }

        /// <summary>
        /// Gets or sets the task name associated with the equipment.
        /// </summary>
        public String EquipmentTaskName { get; set; }

        /// <summary>
        /// Gets or sets the associated equipment task type.
        /// </summary>
        public TaskType? EquipmentTaskType { get; set; }
    }
}
