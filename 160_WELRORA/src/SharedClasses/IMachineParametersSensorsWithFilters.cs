/*
 * Adds the filters directory to the sensor machine-parameters contract.
 */
using WELRORA.SigmaInterfaces;

namespace WELRORA.SharedClasses
{
    public interface IMachineParametersSensorsWithFilters : IMachineParametersSensors
    {                
        string FiltersDir { get; }
    }
}
