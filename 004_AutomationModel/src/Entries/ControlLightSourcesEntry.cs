using System.Globalization;
using System.Threading.Tasks;
using WELRORA.SharedClasses;

namespace AutomationModel.Entries
{
    /// <summary>
    /// The ControlLightSourcesEntry will control the light sources of the tester connected to this Automation.
    /// </summary>
    [System.Serializable]
    public class ControlLightSourcesEntry : AutomationEntry
    {
        private double _LightIntensity;

        [System.Xml.Serialization.XmlIgnore]
        public override string TypeName
        {
            get { return Resources.Control_light_sources; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public override bool SupportEditAction
        {
            get { return true; }
        }

        /// <summary>
        /// Passed unchanged to the tester; no range is enforced here.
        /// </summary>
        public double LightIntensity
        {
            get { return _LightIntensity; }
            set
            {
                if (_LightIntensity != value)
                {
                    _LightIntensity = value;
                    OnPropertyChanged("LightIntensity");
                }
            }
        }


        /// <summary>
        /// Initializes a new instance of the ControlLightSourcesEntry class
        /// </summary>
        public ControlLightSourcesEntry()
        {
            CommandType = (byte)ENAutomationCommandTypes.ControlLightSources;
        }

        /// <summary>
        /// Executes the ControlLightSources action
        /// </summary>
        public override Task ExecuteAsync(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true, bool error = false)
        {
            ITester tester = GetTester();
            tester.SetLightsIntensity(LightIntensity);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns user friendly description of this object.
        /// </summary>
        public override string ToString()
        {
            // Invariant culture keeps the decimal separator independent of the machine's locale.
            return "Light source entry, light intensity: " + LightIntensity.ToString(CultureInfo.InvariantCulture);
        }
    }
}
