using WELRORA.SigmaInterfaces;

namespace WELRORA.CondorSigma
{
  /// <summary>
  /// This interface defines the contact between PerformMeasurement and MachineParametersSensors (aka MachineParametersSensors).
  /// It also may contain other things, e.g. configuration for Wpf.
  /// </summary>
  public interface IMachineParametersSensorsWithFilters : IMachineParametersSensors
  {
    /// <summary>directory for filters as configured in Sigma</summary>
    string FiltersDir { get; }
  }

  
}
