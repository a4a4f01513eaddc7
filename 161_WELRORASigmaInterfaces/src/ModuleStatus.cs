using System;

namespace WELRORA.SigmaInterfaces {

    /// <summary>
    /// Encapsulates details about each Equipment Status change.
    /// This is meant to become a complete log file that can be analyzed and checked against anomalies.
    /// </summary>
    public class ModuleStatus {

        /// <summary>
        ///     The current task type the module is engaged in.
        /// </summary>
        public TaskType TaskType { get; set; }

        /// <summary>
        ///     A reason why the Module is blocked.
        /// </summary>
        public BlockedReason BlockedReason { get; set; }

        /// <summary>
        ///     A new Equipment State of the module.
        /// </summary>
        public EPTState State { get; set; }

        /// <summary>
        ///     Previous Equipment State of the module
        /// </summary>
        public EPTState PreviousEPTState { get; set; }

        /// <summary>
        ///     Timestamp of the change (when was this change detected)
        /// </summary>
        public DateTime Clock { get; set; }

        /// <summary>
        ///     Time in seconds the module has spent in on EPTState
        /// </summary>
        public double EPTStateTime { get; set; }

        /// <summary>
        ///     Current activity of the module
        /// </summary>
        public string TaskName { get; set; }

        /// <summary>
        ///     Previous task that the module has performed
        /// </summary>
        public string PreviousTaskName { get; set; }

        /// <summary>
        /// Explanation for the <see cref="BlockedReason"/>.
        /// </summary>
        public string BlockedReasonText { get; set; }

        /// <summary>
        ///     Previous task type the module has performed.
        /// </summary>
        public TaskType PreviousTaskType { get; set; }

        /// <summary>
        /// A convenience <see cref="string"/> for identifying a module, holding the value as <see cref="IPublishesModuleStatusChangedEvents.Name"/>.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        ///     EPT Transition that has occurred in the module during this time period.
        /// </summary>
        public Transition Transition { get; set; }

        /// <summary>
        /// Represents the status of a module (sensor/peripheral) at any given moment.
        /// </summary>
        /// <param name="state">The <see cref="EPTState"/> of the this <see cref="IPublishesModuleStatusChangedEvents"/>.</param>
        /// <param name="taskType">The <see cref="TaskType"/> of this <see cref="IPublishesModuleStatusChangedEvents"/>.</param>
        /// <param name="taskName">Set it. (FTM)</param>
        /// <param name="module">The module that whose status this instance pertains to.</param>
        /// <param name="blockedReason">If not blocked, supply <see cref="BlockedReason.NotBlocked"/>.</param>
        /// <param name="blockedReasonText">Passed on, free text for a reason of blocking by the parent.</param>
        public ModuleStatus(EPTState state, TaskType taskType, string taskName, IPublishesModuleStatusChangedEvents module , BlockedReason blockedReason = BlockedReason.NotBlocked, string blockedReasonText = "") {
            // The previous-state and previous-task fields are read from the module before it is
            // updated at the end of the constructor, so this order matters: moving the module
            // updates earlier would make each status record its new values as the previous ones.
            State = state;
            TaskType = taskType;
            PreviousEPTState = module.CurrentEPTState;
            Clock = DateTime.Now;
            // Measured from the module's start time of its previous state, which is why this runs
            // before TimeOfStartCurrentEPTState is reset further down.
            EPTStateTime = TimeSpentInEptState(module);
            PreviousTaskName = module.CurrentTaskName;
            PreviousTaskType = module.CurrentTaskType;
            TaskName = taskName;
            Name = module.Name;
            BlockedReason = blockedReason;
            BlockedReasonText = blockedReasonText;
            // Must run before CurrentEPTState is overwritten, because the transition is worked out
            // from the module's old state and the new State.
            Transition = DetermineEPTTransition(module);
            // Creating a ModuleStatus changes the module it is given, so each instance should be
            // built exactly once per real change. Building one just for inspection would reset the
            // module's state timer.
            module.CurrentTaskType = TaskType;
            module.CurrentEPTState = state;
            module.TimeOfStartCurrentEPTState = DateTime.Now;
            module.CurrentTaskName = taskName;
        }

        /// <summary>
        /// How long was the module in the current state?.
        /// </summary>
        /// <returns>The time in seconds since the module entered its current state, or 0 when unknown.</returns>
        private double TimeSpentInEptState(IPublishesModuleStatusChangedEvents module) {
            // A module that has never entered a state has no start time, and its first status then
            // reports 0 seconds. Example: a state entered 2.5 s ago gives 2.5.
            return module.TimeOfStartCurrentEPTState == null ? 0.0 : (DateTime.Now - module.TimeOfStartCurrentEPTState.Value).TotalSeconds;
        }

        /// <summary>
        /// Determines the Transition that has occurred in the EPT State Machine that brought the module to this change.
        /// </summary>
        /// <returns>The <see cref="Transition"/> that called to this event.</returns>
        private Transition DetermineEPTTransition(IPublishesModuleStatusChangedEvents module) {
            // Each check compares the new State with the module's current state before the update.
            // Combinations not listed here, such as Idle to Idle, fall through to Transition1.
            if (State == EPTState.NoState && module.CurrentEPTState == EPTState.Idle)
                return Transition.Transition1;
            if (State == EPTState.Idle && module.CurrentEPTState == EPTState.Busy)
                return Transition.Transition2;
            if (State == EPTState.Busy && module.CurrentEPTState == EPTState.Idle)
                return Transition.Transition3;
            if (State == EPTState.Busy && module.CurrentEPTState == EPTState.Busy)
                return Transition.Transition4;
            if (State == EPTState.Busy && module.CurrentEPTState == EPTState.Blocked)
                return Transition.Transition5;
            if (State == EPTState.Blocked && module.CurrentEPTState == EPTState.Busy)
                return Transition.Transition6;
            if (State == EPTState.Blocked && module.CurrentEPTState == EPTState.Idle)
                return Transition.Transition7;
            if (State == EPTState.Idle && module.CurrentEPTState == EPTState.Blocked)
                return Transition.Transition8;
            if (State == EPTState.Blocked && module.CurrentEPTState == EPTState.Blocked)
                return Transition.Transition9;
            // Transition1 is also the fallback, so a record alone cannot tell an unmatched pair
            // from a real NoState-from-Idle change.
            return Transition.Transition1;
        }
    }

    /// <summary>
    /// Encadpsulate the details of changes of Module Statuses.
    /// </summary>
    public class ModuleStatusChangedEventArgs : EventArgs {
        /// <summary>
        /// We are interested in the machine's Equipment Status. Supply that <see cref="ModuleStatus"/> object here.
        /// </summary>
        public readonly ModuleStatus EquipmentStatus;

        /// <summary>
        /// The name of the module from which this change was received.
        /// </summary>
        public readonly string Name;

        /// <summary>
        /// Creates a new instance of <see cref="ModuleStatusChangedEventArgs"/>.
        /// </summary>
        /// <param name="equipmentStatus">The current <see cref="ModuleStatus"/> of the machine.</param>
        /// <param name="name">The name of the module raising this event.</param>
        public ModuleStatusChangedEventArgs(ModuleStatus equipmentStatus, string name) {
            EquipmentStatus = equipmentStatus;
            Name = name;
        }
    }
}
