/*
 * A WPF control that exposes five commands, one per SemiE10 time category, that push a
 * SystemStateManager's current substates to the Stacklight. Each command reads the substate
 * already stored in the manager's property and passes it back to the matching Set method, which
 * logs the call and recomputes the merged Stacklight state from all five substates. Any exception
 * from that chain is handed to HandleException so a failing command leaves the control usable.
 */
namespace WELRORA.SemiE10SystemStateManager
{
   using System;
   using System.Windows.Controls;
   using System.Windows.Input;
   using MvvmFoundation.Wpf;
   using WELRORA.UtilsManaged;
   using WELRORA.UtilsManaged45;

/// <summary>
/// Contains the ICommand's and a SystemStateManager object.
/// </summary>
public partial class SystemStateManagerUserControl : UserControl
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="SystemStateManagerUserControl"/> class with no params.
    /// </summary>
    public SystemStateManagerUserControl()
    {
        this.InitializeComponent();
        // Bindings in this control resolve against the control itself, so they reach the commands
        // and the SystemStateManager property; the other constructor chains here, so this also
        // runs before the manager is assigned.
        this.DataContext = this;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SystemStateManagerUserControl"/> class.
    /// </summary>
    public SystemStateManagerUserControl(SystemStateManager systemStateManager)
        : this()
    {
        // The command lambdas below capture the systemStateManager parameter, not this property,
        // so assigning a different manager later does not change which manager the commands act
        // on.
        this.SystemStateManager = systemStateManager;

        // Passing the current value back leaves the property unchanged, so no PropertyChanged is
        // raised, but PropagateState still runs and rewrites the Stacklight from the full substate
        // combination.
        this.ChangeUnscheduledDownTimeCommand = new RelayCommand(
            () =>
            {
                Utils45.LogFunctionCall(this, "ChangeUnscheduledDownTimeCommand");
                try
                {
                    systemStateManager.SetSystemStateUnscheduledDownTime(systemStateManager.SubStateUnscheduledDownTime);
                }
                catch (Exception e)
                {
                    e.HandleException();
                }
            },
            () =>
            {
                // Can-execute always returns true, so the bound controls are never disabled.
                return true;
            });


        // Same re-apply pattern for the scheduled down time substate.
        this.ChangeScheduledDownTimeCommand = new RelayCommand(
            () =>
            {
                Utils45.LogFunctionCall(this, "ChangeScheduledDownTimeCommand");
                try
                {
                    systemStateManager.SetSystemStateScheduledDownTime(systemStateManager.SubStateScheduledDownTime);
                }
                catch (Exception e)
                {
                    e.HandleException();
                }
            },
            () =>
            {
                return true;
            });
        // Same pattern; SetSystemStateEngineeringTime logs without the substate value.
        this.ChangeEngineeringTimeCommand = new RelayCommand(
            () =>
            {
                Utils45.LogFunctionCall(this, "ChangeEngineeringTimeCommand");
                try
                {
                    systemStateManager.SetSystemStateEngineeringTime(systemStateManager.SubStateEngineeringTime);
                }
                catch (Exception e)
                {
                    e.HandleException();
                }
            },
            () =>
            {
                return true;
            });
        // Besides propagating, StandByNotExecuting and WaitingOnOperator raise
        // EquipmentStatusChanged, so this command can notify subscribers even when the value did
        // not change.
        this.ChangeStandbyTimeCommand = new RelayCommand(
            () =>
            {
                Utils45.LogFunctionCall(this, "ChangeStandbyTimeCommand");
                try
                {
                    systemStateManager.SetSystemStateStandByTime(systemStateManager.SubStateStandbyTime);
                }
                catch (Exception e)
                {
                    e.HandleException();
                }
            },
            () =>
            {
                return true;
            });
        this.ChangeProductiveTimeCommand = new RelayCommand(
            () =>
            {
                Utils45.LogFunctionCall(this, "ChangeProductiveTimeCommand");
                try
                {
                    // If the stored value is Executing, this also forces standby, scheduled and
                    // unscheduled down time to their Out-of values and raises
                    // EquipmentStatusChanged, so the Stacklight is propagated several times in one
                    // call.
                    systemStateManager.SetSystemStateProductiveTime(systemStateManager.SubStateProductiveTime);
                }
                catch (Exception e)
                {
                    e.HandleException();
                }
            },
            () =>
            {
                return true;
            });
    }

    #endregion Constructors

    #region Public Properties

    /// <summary>
    /// Gets or sets the SystemStateManager.
    /// </summary>
    /// <value>
    /// A SystemStateManager.
    /// </value>
    public SystemStateManager SystemStateManager { get; set; }

    /// <summary>
    /// Gets the ChangeSystemStateUnscheduledDownTimeCommand.
    /// </summary>
    /// <value>
    /// An ICommand.
    /// </value>
    public ICommand ChangeUnscheduledDownTimeCommand { get; private set; }

    /// <summary>
    /// Gets the ChangeSystemStateScheduledDownTimeCmmand.
    /// </summary>
    /// <value>
    /// An ICommand.
    /// </value>
    public ICommand ChangeScheduledDownTimeCommand { get; private set; }

    /// <summary>
    /// Gets the ChangeSystemStateEngineeringTimeCommand.
    /// </summary>
    /// <value>
    /// An ICommand.
    /// </value>
    public ICommand ChangeEngineeringTimeCommand { get; private set; }

    /// <summary>
    /// Gets the ChangeSystemStateStandbyTimeCommand.
    /// </summary>
    /// <value>
    /// An ICommand.
    /// </value>
    public ICommand ChangeStandbyTimeCommand { get; private set; }

    /// <summary>
    /// Gets the ChangeSystemStateProductiveTimeCommand.
    /// </summary>
    /// <value>
    /// An ICommand.
    /// </value>
    public ICommand ChangeProductiveTimeCommand { get; private set; }

    #endregion Public Properties
}
}
