/*
 * Turns a sensor assembly into display strings, filling in the serial number, name, formatted
 * force range and type only when the assembly reports itself valid.
 */
using AutomationModel.Entries;
using WELRORA.CondorSigma;
using WELRORA.UtilsManaged;

namespace AutomationModel.ViewModels
{
    public class SensorData 
    {
        public int Position { get; set; }
        public string SerialNr { get; set; }
        public string SensorName { get; set; }
        public string ForceRange { get; set; }

        public string SensorType { get; set; }

        public SensorData(int pos, ISensorAssembly assembly)
        {
            Position = pos;
            // Stays "None" for an invalid assembly, while SerialNr, ForceRange and SensorType then
            // remain null.
            SensorName = "None";

            if (assembly.IsValid())
            {
                SerialNr = assembly.Sensor.SerialNumber;
                SensorName = assembly.Sensor.Name;
                double forceRange = assembly.GetForceRange();
                FormatterForceToUserPreference formatter = new FormatterForceToUserPreference();
                // Converts the force range to the user's force unit and culture, then appends the
                // unit symbol after a space.
                ForceRange = string.Format("{0} {1}",
                   formatter.Convert(forceRange, typeof(string), (object)null, UnitForcePreset.Culture),
                   UnitForcePreset.Unit);

                SensorType = SensorEntry.SensorTypeToHumanReadableString(assembly.GetSensorType());
            }
        }
    }
}
