/*
 * Provides the location of sensor description files, a Sensors folder under the application base
 * directory, and asks for that folder to be created as soon as an instance is built.
 */
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;

namespace WELRORA.Tweezer
{
    // ReSharper disable once InconsistentNaming
    internal class MachineParametersSensors : IMachineParametersSensors
    {
        public MachineParametersSensors()
        {
            // Runs the folder creation once per instance, before any caller can read SensorDir.
            this.CreateDirectories();
        }

        //////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Directory for sensor descriptions
        /// </summary>
        public string SensorDir => System.IO.Path.Combine(Utils.BaseDir, "Sensors");

        //////////////////////////////////////////////////////////////////////

        private void CreateDirectories()
        {
            Utils.CreateDirectories(this.SensorDir);
        }
    }
}
