namespace WELRORA.SemiE10SystemStateManager
{
   using System;
   using System.Collections.Generic;
   using System.Diagnostics;
   using System.Text;
   using System.Windows;
   using WELRORA.Mock.Stacklight.ServiceUI;
   using WELRORA.Mock.Stacklight.UI;
   using WELRORA.SigmaInterfaces;
   using WELRORA.UtilsManaged;
   using WELRORA.UtilsManaged45;

/// <summary>
/// Semi Equipment Communication Standard 10 Task Time Model State/
/// Substate mapper that represents the SystemState via the Stacklight
/// specified in the constructor
/// </summary>
public sealed class SystemStateManager : MvvmFoundation.Wpf.ObservableObject, ISystemStateManager, IHasUserControl, IBackup, IRestore, IDisposable, IHasUIElementForStatusbar, IPublishesModuleStatusChangedEvents
{
    #region Private members
    private readonly IDialogService dialogService;
    /// <summary>
    /// May be null; PropagateState then skips the light update and the status bar getter returns
    /// null.
    /// </summary>
    private readonly IStacklight stackLight;        //The Semi E10 Sub States are converted to Stacklight states
    /// <summary>
    /// Counts ArgumentExceptions from the stacklight so the restore-defaults message is shown only
    /// for the first one.
    /// </summary>
    private int nrOfErrorMessages = 0;
    #endregion Private members

    /// <summary>
    /// The five substate properties raise PropertyChanged only on a real change, so re-setting the
    /// same value does not notify bindings.
    /// </summary>
    private SystemStateSubStateUnscheduledDownTime _subStateUnscheduledDownTime;
    public SystemStateSubStateUnscheduledDownTime SubStateUnscheduledDownTime
    {
        get
        {
            return _subStateUnscheduledDownTime;
        }
        set
        {
            if (_subStateUnscheduledDownTime != value)
            {
                _subStateUnscheduledDownTime = value;
                RaisePropertyChanged("SubStateUnscheduledDownTime");
            }
        }
    }

    private SystemStateSubStateScheduledDownTime _subStateScheduledDownTime;
    public SystemStateSubStateScheduledDownTime SubStateScheduledDownTime
    {
        get
        {
            return _subStateScheduledDownTime;
        }
        set
        {
            if (_subStateScheduledDownTime != value)
            {
                _subStateScheduledDownTime = value;
                RaisePropertyChanged("SubStateScheduledDownTime");
            }
        }
    }

    private SystemStateSubStateEngineeringTime _subStateEngineeringTime;
    public SystemStateSubStateEngineeringTime SubStateEngineeringTime
    {
        get
        {
            return _subStateEngineeringTime;
        }
        set
        {
            if (_subStateEngineeringTime != value)
            {
                _subStateEngineeringTime = value;
                RaisePropertyChanged("SubStateEngineeringTime");
            }
        }
    }

    private SystemStateSubStateStandbyTime _subStateStandbyTime;
    public SystemStateSubStateStandbyTime SubStateStandbyTime
    {
        get
        {
            return _subStateStandbyTime;
        }
        set
        {
            if (_subStateStandbyTime != value)
            {
                _subStateStandbyTime = value;
                RaisePropertyChanged("SubStateStandbyTime");
            }
        }
    }
    private SystemStateSubStateProductiveTime _subStateProductiveTime;
    public SystemStateSubStateProductiveTime SubStateProductiveTime
    {
        get
        {
            return _subStateProductiveTime;
        }
        set
        {
            if (_subStateProductiveTime != value)
            {
                _subStateProductiveTime = value;
                RaisePropertyChanged("SubStateProductiveTime");
            }
        }
    }

    public ISemiE10ToStacklightStateMapper SemiE10ToStacklightStateMapper { get; set; }
    public event EventHandler<ModuleStatusChangedEventArgs> EquipmentStatusChanged;

    /// <summary>
    /// Builds a new control on every read, so each caller gets its own view bound to this manager.
    /// </summary>
    public UIElement UserControl { get { return new SystemStateManagerUserControl(this); } }

    public UIElement UIElementStatusBar
        {
        get
           {
            // IStacklightMef is checked first, so a stacklight implementing both interfaces gets
            // its own status bar element.
            if (this.stackLight is IStacklightMef)
               return ((IStacklightMef)this.stackLight).UIElementStatusBar();
            else if (this.stackLight is IMockStacklightServiceUI)
               return new UserControlStatusbarItemView() { DataContext = new UserControlStatusbarItemViewModel((IMockStacklightServiceUI)this.stackLight) }; ;
            return null;
         }
        }

    #region Constructors

    /// <summary>
    /// Sets the private members.
    /// </summary>
    /// <param name="dialogService">
    /// Instance that implements <see cref="IDialogService"/> and is used to show message dialogs.
    /// </param>
    private SystemStateManager(IDialogService dialogService)
    {
        this.dialogService = dialogService;
        // Name is sent with every ModuleStatusChangedEventArgs this class raises.
        this.Name = "Tester";
    }

    /// <summary>
    /// Sets the private member.
    /// </summary>
    /// <param name="stackLight">
    ///     Instance of a class that implements <see cref="IStacklight"/> and determines
    ///     the Stacklight appearance.
    /// </param>
    /// <param name="semiE10ToStacklightStateMapper">
    /// The instance that provides the mapping between system states and the Stacklight.
    /// </param>
    /// <param name="dialogService">
    /// Instance that implements <see cref="IDialogService"/> and is used to show message dialogs.
    /// </param>
    public SystemStateManager(in IStacklight stackLight, in ISemiE10ToStacklightStateMapper semiE10ToStacklightStateMapper, in IDialogService dialogService)
        : this(dialogService)
    {
        this.stackLight = stackLight;
        // May be null; SetConfiguration then creates a mapper, but PropagateState before that
        // fails and its exception is handled.
        this.SemiE10ToStacklightStateMapper = semiE10ToStacklightStateMapper;
    }

    #endregion Constructors

    public void SetSystemStateUnscheduledDownTime(SystemStateSubStateUnscheduledDownTime substate)
    {
        Utils45.LogFunctionCall("substate: " + substate, this.GetType(), "SetSystemStateUnscheduledDownTime");
        this.SubStateUnscheduledDownTime = substate;
        this.PropagateState();
    }

    /// <summary>
    /// Sets the given SystemStateSubStateScheduledDownTime Sub State of the SystemState.
    /// </summary>
    /// <param name="substate">
    /// A SystemStateSubStateScheduledDownTime (Sub State).
    /// </param>
    /// <remarks>
    /// To be used as an EventHandler.
    /// </remarks>
    public void SetSystemStateScheduledDownTime(SystemStateSubStateScheduledDownTime substate)
    {
        Utils45.LogFunctionCall("substate: " + substate, this.GetType(), "SetSystemStateScheduledDownTime");
        this.SubStateScheduledDownTime = substate;
        this.PropagateState();
    }

    /// <summary>
    /// Sets the given SystemStateSubStateEngineeringTime Sub State of the SystemState.
    /// </summary>
    /// <param name="substate">
    /// A SystemStateSubStateEngineeringTime (Sub State).
    /// </param>
    /// <remarks>
    /// To be used as an EventHandler.
    /// </remarks>
    public void SetSystemStateEngineeringTime(SystemStateSubStateEngineeringTime substate)
    {
        // Unlike the other setters, this log entry omits the substate value.
        Utils45.LogFunctionCall(this, "SetSystemStateEngineeringTime");
        this.SubStateEngineeringTime = substate;
        this.PropagateState();
    }

    /// <summary>
    /// Sets the given SystemStateSubStateStandbyTime Sub State of the SystemState.
    /// </summary>
    /// <param name="substate">
    /// A SystemStateSubStateStandbyTime (Sub State).
    /// </param>
    /// <remarks>
    /// To be used as an EventHandler.
    /// </remarks>
    public void SetSystemStateStandByTime(SystemStateSubStateStandbyTime substate)
    {
        Utils45.LogFunctionCall("substate: " + substate, this.GetType(), "SetSystemStateStandByTime");
        this.SubStateStandbyTime = substate;
        
        // Only StandByNotExecuting and WaitingOnOperator notify the host; other standby substates
        // just update the light.
        if (substate == SystemStateSubStateStandbyTime.StandByNotExecuting)
           this.EquipmentStatusChanged?.Invoke(this, new ModuleStatusChangedEventArgs(new ModuleStatus(EPTState.SBY_Standby, TaskType.SBY, null, this, default(BlockedReason), ""), this.Name));
        
        // Waiting on operator is reported as scheduled productive time with a working-on-tool
        // task, not as standby.
        if (substate == SystemStateSubStateStandbyTime.WaitingOnOperator)
           this.EquipmentStatusChanged?.Invoke(this, new ModuleStatusChangedEventArgs(new ModuleStatus(EPTState.ScheduledProductive_SP, TaskType.PET_WorkingOnTool, "Waiting on operator", this, default(BlockedReason), ""), this.Name));

        // Runs after the event, so handlers see the new substate before the stacklight changes.
        this.PropagateState();
    }

    /// <summary>
    /// Sets the given SystemStateSubStateProductiveTime Sub State of the SystemState.
    /// </summary>
    /// <param name="substate">
    /// A SystemStateSubStateProductiveTime (Sub State).
    /// </param>
    /// <remarks>
    /// To be used as an EventHandler.
    /// </remarks>
    public void SetSystemStateProductiveTime(SystemStateSubStateProductiveTime substate)
    {
        Utils45.LogFunctionCall("substate: " + substate, this.GetType(), "SetSystemStateProductiveTime");
        this.SubStateProductiveTime = substate;

        // Executing clears the standby and both down-time substates first; each of those calls
        // propagates to the light, so the stacklight is updated four times in this path.
        if (substate == SystemStateSubStateProductiveTime.Executing)
        {
            // OutOfStandByTime matches neither status branch in SetSystemStateStandByTime, so no
            // standby event is raised before the Testing event.
            SetSystemStateStandByTime(SystemStateSubStateStandbyTime.OutOfStandByTime);
            SetSystemStateScheduledDownTime(SystemStateSubStateScheduledDownTime.OutOfScheduledDownTime);
            SetSystemStateUnscheduledDownTime(SystemStateSubStateUnscheduledDownTime.OutOfUnscheduledDownTime);

            var taskName = "Testing";
            this.EquipmentStatusChanged?.Invoke(this, new ModuleStatusChangedEventArgs(new ModuleStatus(EPTState.ScheduledProductive_SP, TaskType.SP_SystemProduction, taskName, this, default(BlockedReason), ""), this.Name));

        }

        this.PropagateState();
    }

    /// <summary>
    /// Constructs a string representation for the System State.
    /// </summary>
    /// <returns>
    /// A string.
    /// </returns>
    private string SubstatesToString()
    {
        var builder = new StringBuilder();
        // Output is only written to the trace by PropagateState.
        builder.Append(String.Format("UnscheduledDownTime: {0}", this.SubStateUnscheduledDownTime.ToString()));
        builder.Append(String.Format(", ScheduledDownTime: {0}", this.SubStateScheduledDownTime.ToString()));
        builder.Append(String.Format(", EngineeringTime: {0}", this.SubStateEngineeringTime.ToString()));
        builder.Append(String.Format(", StandbyTime: {0}", this.SubStateStandbyTime.ToString()));
        builder.Append(String.Format(", ProductiveTime: {0}", this.SubStateProductiveTime.ToString()));
        return builder.ToString();
    }

    /// <summary>
    /// Propagates the current combination of the substates to
    /// the Stacklight
    /// </summary>
    private void PropagateState()
    {
        System.Diagnostics.Trace.WriteLine("Substates: (" + this.SubstatesToString() + ")");
        try
        {
           // Order matters: MergeStacklightStates lets later entries override earlier ones, so
           // productive time wins over standby, engineering and both down times.
           var SemiE10States = new List<IStacklightState>();
           SemiE10States.Add(SemiE10ToStacklightStateMapper.StacklightStateFromSubState(this.SubStateUnscheduledDownTime));
           SemiE10States.Add(SemiE10ToStacklightStateMapper.StacklightStateFromSubState(this.SubStateScheduledDownTime));
           SemiE10States.Add(SemiE10ToStacklightStateMapper.StacklightStateFromSubState(this.SubStateEngineeringTime));
           SemiE10States.Add(SemiE10ToStacklightStateMapper.StacklightStateFromSubState(this.SubStateStandbyTime));
           SemiE10States.Add(SemiE10ToStacklightStateMapper.StacklightStateFromSubState(this.SubStateProductiveTime));

            // Substates with no mapped state give null and are dropped before merging; if all are
            // null, the merged state has no segments.
            IStacklightState stackLightState = MergeStacklightStates(SemiE10States.RemoveNulls());
            this.PropagateState(stackLightState);
        }
        catch (Exception e)
        {
            // Mapper or merge failures are handled here and the stacklight keeps its previous
            // state.
            e.HandleException();
        }
    }

    /// <summary>
    /// Merges new segments into the list of merged segments; a new segment
    /// replaces a merged segment with the same id.
    /// </summary>
    /// <param name="mergedSegments">
    /// Initial list of segments.
    /// </param>
    /// <param name="newSegments">
    /// New segments.
    /// </param>
    private static void MergeSegments(IList<IStacklightSegment> mergedSegments, IEnumerable<IStacklightSegment> newSegments)
    {
        // Segments are matched by SegmentId; an existing id is replaced in place and keeps its
        // position, while a new id is appended.
        foreach (var segment in newSegments)
        {
            bool found = false;
            // Linear scan per segment; the cost is quadratic in the number of segments, which
            // stays small.
            for (int ii = 0; ii < mergedSegments.Count; ii++)
            {
                if (mergedSegments[ii].SegmentId == segment.SegmentId)
                {
                    mergedSegments[ii] = segment;
                    found = true;
                    break;
                }
            }

            if (!found)
            {
                mergedSegments.Add(segment);
            }
        }
    }

    /// <summary>
    /// Merges Stacklight states into one; later states override the segments of earlier ones.
    /// </summary>
    /// <param name="StacklightStates">
    /// New Stacklight state to merge with the merged one.
    /// </param>
    /// <returns>
    /// A StacklightState.
    /// </returns>
    private static IStacklightState MergeStacklightStates(IEnumerable<IStacklightState> StacklightStates)
    {
        var mergedStacklightState = new StacklightState.StacklightState();
        foreach (var stacklightState in StacklightStates)
        {
            MergeSegments(mergedStacklightState.Segments, stacklightState.Segments);

            // The buzzer is only ever switched on; the last state with BuzzerOn supplies all
            // buzzer settings, and one buzzing state keeps it on after the merge.
            if (stacklightState.BuzzerOn)
            {
                mergedStacklightState.BuzzerOn = true;
                mergedStacklightState.BuzzerTime = stacklightState.BuzzerTime;
                mergedStacklightState.BuzzerVolume = stacklightState.BuzzerVolume;
                mergedStacklightState.BuzzerType = stacklightState.BuzzerType;
            }

            // Taken from every state whether buzzing or not, so the last state in the list always
            // sets the frequency.
            mergedStacklightState.BlinkFrequency = stacklightState.BlinkFrequency;
        }

        return mergedStacklightState;
    }

    /// <summary>
    /// Sets the Stacklight state to the specified state.
	/// On Exception (invalid state) the exception is handled, and nothing else happens.
    /// </summary>
    /// <param name="StacklightState">
    /// The new state.
    /// </param>
    private void PropagateState(IStacklightState StacklightState)
    {            
        try
        {
            // A null stacklight is skipped without error.
            this.stackLight?.SetState(StacklightState);
        }
        catch (ArgumentException ex)
        {
            // Post-increment: the first failure sees 0 and shows the message; later failures only
            // increase the count, and it is never reset.
            if (nrOfErrorMessages++ == 0)
            {
                var sqlme = new SemiE10ToStacklightStateMapperException("Configuration problem Semi E10 system states (caused when upgrading from a beta version). To fix, please press 'Service screen' tab, 'Edit E10 states ...' button, 'Restore defaults' button", SemiE10ToStacklightStateMapperErrors.DefaultsShouldBeRestored, ex);
                sqlme.HandleException();
            }
        }
        catch (Exception ex)
        {
           ex.HandleException();
        }
    }

    /// <summary>
    /// Populates a new instance of the <see cref="SemiE10ToStacklightStateMapper"/> class
    /// from the configuration.
    /// </summary>
    /// <param name="configuration">The configuration.</param>
    public void SetConfiguration(byte[] configuration)
    {
        // Restoring a configuration before any mapper is injected creates a default mapper bound
        // to the same dialog service.
        if (this.SemiE10ToStacklightStateMapper == null)
            this.SemiE10ToStacklightStateMapper = new SemiE10ToStacklightStateMapper(this.dialogService);

        (this.SemiE10ToStacklightStateMapper as IRestore).SetConfiguration(configuration);
    }

    /// <summary>
    /// Returns the configuration. Check <see cref="IStacklight.GetConfiguration"/>
    /// for details on the return value.
    /// </summary>
    public byte[] GetConfiguration()
    {
        // Throws NullReferenceException if no mapper is set or it does not implement IBackup.
        return (this.SemiE10ToStacklightStateMapper as IBackup).GetConfiguration();
    }

    public void Dispose()
    {
        //do nothing class doesn't implement dispose functionality
    }

   public EPTState CurrentEPTState { get; set; }
   public DateTime? TimeOfStartCurrentEPTState { get; set; }
   public string Name { get; set; }
   public string CurrentTaskName { get; set; }
   public TaskType CurrentTaskType { get; set; }


   public void SetStateIdle()
   {
      // CurrentEPTState is set to Idle, but the host is told SBY_Standby.
      this.CurrentEPTState = EPTState.Idle;
      this.EquipmentStatusChanged?.Invoke(this, new ModuleStatusChangedEventArgs(new ModuleStatus(EPTState.SBY_Standby, TaskType.SBY, null, this, default(BlockedReason), ""), this.Name));
   }
}
}
