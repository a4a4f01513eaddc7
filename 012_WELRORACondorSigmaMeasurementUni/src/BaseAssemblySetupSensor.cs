/*
 * Holds the measurement unit, sensor controller, machine parameters and load provider that the
 * sensor setup tasks built on it share. It stores them once at construction so each subclass can
 * hand them to the dialog it opens.
 */
using WELRORA.SigmaInterfaces;
using System.Windows;
using WELRORA.BaseClasses;

namespace WELRORA.CondorSigmaMeasurementUnits
{
  #region Abstract Base Classes

  //=========================================================================
  /// <summary>
  /// Base class for the abastract assembly setup send
  /// </summary>
  public abstract class BaseAssemblySetupSensor : BaseAssemblySetup
  {
    protected MU mu;
    protected SharedClasses.IMachineParameters machineParameters;
    protected ISensorController sensorController;
    protected IApplyLoadProvider applyLoadProvider;

    #region Construction

    /// <summary>
    /// Stores each reference as given, with no null checks. Subclasses read these fields later from
    /// their Execute methods.
    /// </summary>
    public BaseAssemblySetupSensor(MU mu, ISensorController sensorController, SharedClasses.IMachineParameters MachineParameters, IApplyLoadProvider ApplyLoadProvider)
    {
        this.mu = mu;
        this.sensorController = sensorController;
        this.machineParameters = MachineParameters;
        this.applyLoadProvider = ApplyLoadProvider;
    }

    #endregion Construction
  }

  #endregion
}
