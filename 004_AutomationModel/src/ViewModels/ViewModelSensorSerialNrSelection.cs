/*
 * Builds one SensorData per sensor assembly of the tester's measurement unit, numbered by array
 * position, and preselects the serial of the last one. With no tester or no measurement unit the
 * list stays empty and nothing is selected.
 */
using AutomationModel.Entries;
using System.Collections.Generic;
using System.Linq;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged45;

namespace AutomationModel.ViewModels
{
    public class ViewModelSensorSerialNrSelection : SimpleINotifyPropertyChangedImplementation
    {
        private string _selectedSensorSerialNr;
        public string SelectedSensorSerialNr
        {
            get { return _selectedSensorSerialNr; }
            set
            {
                if (_selectedSensorSerialNr != value)
                {
                    _selectedSensorSerialNr = value;
                    OnPropertyChanged(nameof(SelectedSensorSerialNr));
                }
            }
        }

        public List<SensorData> Sensors { get; set; } = new List<SensorData>();

        public ViewModelSensorSerialNrSelection(ITester tester)
        {
            if (tester == null)
                return;

            if (tester.MeasurementUnit is not { } measurementUnit)
                return;

            WELRORA.CondorSigma.ISensorAssembly[] SensorAssemblies = measurementUnit.SensorAssemblies;

            Sensors.Clear();
            // An absent or empty array leaves Sensors empty and SelectedSensorSerialNr null;
            // otherwise at least one item is added, so LastOrDefault below returns a sensor.
            if (SensorAssemblies != null && SensorAssemblies.Length > 0)
            {
                for (int index = 0; index < SensorAssemblies.Length; index++)
                {
                    SensorData sensor = new SensorData(index, SensorAssemblies[index]);
                    Sensors.Add(sensor);
                }

                // set latest sensor
                SelectedSensorSerialNr = Sensors.LastOrDefault().SerialNr;
            }
        }


    }
}
