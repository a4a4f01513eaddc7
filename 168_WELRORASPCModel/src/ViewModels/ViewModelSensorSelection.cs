/*
 * Holds the sensor assemblies offered in a selection window and the one chosen. The constructor
 * copies the caller's sequence and selects its first entry.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using WELRORA.UtilsManaged45;

namespace WELRORA.SPCModel.ViewModels
{
    /// <summary>
    /// Choice of one of the sensor assemblies (ViewWindowSensorSelection); the first is chosen
    /// to begin with.
    /// </summary>
    public class ViewModelSensorSelection : SimpleINotifyPropertyChangedImplementation
    {
        private SensorAssemblyWrapper _selectedAssembly;

        public ObservableCollection<SensorAssemblyWrapper> AvailableAssemblies { get; }

        public SensorAssemblyWrapper SelectedAssembly
        {
            get { return _selectedAssembly; }
            set
            {
                if (_selectedAssembly != value)
                {
                    _selectedAssembly = value;
                    OnPropertyChanged(nameof(SelectedAssembly));
                }
            }
        }

        public ViewModelSensorSelection(IEnumerable<SensorAssemblyWrapper> availableSensorAssemblies)
        {
            // A null sequence gives an empty list instead of an exception. The items are copied,
            // so later changes to the caller's sequence do not show here.
            AvailableAssemblies = new ObservableCollection<SensorAssemblyWrapper>(availableSensorAssemblies ?? Enumerable.Empty<SensorAssemblyWrapper>());
            // With an empty list the selection stays null and no change is raised.
            SelectedAssembly = AvailableAssemblies.FirstOrDefault();
        }
    }
}
