using System.Collections.Generic;
using WELRORA.SPCModel.ViewModels;
using WELRORA.SPCModel.Views;
using WELRORA.Wpf.MVVM;

namespace WELRORA.SPCModel.Services
{
    /// <summary>
    ///  For Talking with Sensors
    /// </summary>
    public static class SensorSelectionService
    {
        /// <summary>
        /// Shows all available sensors and returns the one selected by the user
        /// </summary>
        /// <param name="availableSensorAssemblies"></param>
        /// <returns>switched actual Sensor</returns>
        public static SensorAssemblyWrapper ShowAvailableSensorsAndSelect(IEnumerable<SensorAssemblyWrapper> availableSensorAssemblies)
        {
            var vm = new ViewModelSensorSelection(availableSensorAssemblies);
            var view = new ViewWindowSensorSelection
            {
                DataContext = vm
            };

            // Returns null on cancel, and callers must keep the current sensor in that case.
            if (view.WrapAroundShowDialogWindow().GetValueOrDefault())
            {
                return vm.SelectedAssembly;
            }

            return null;
        }
    }
}
