using System.Threading.Tasks;
using WELRORA.SharedClasses;
using WELRORA.CondorSigma;
using AutomationModel.Services;
using WELRORA.UtilsManaged;

namespace AutomationModel.Entries
{
    /// <summary>
    /// The CloseTweezerEntry will prepare and close the tweezer.
    /// </summary>
    [System.Serializable]
    public class CloseTweezerEntry : AutomationEntry
    {
        /// <summary>
        /// Chooses force or distance control, for execution and the description.
        /// </summary>
        private bool _forceControl = true;
        private double _closingForce = 30.0;
        private double _closingDistance = 0;

        [System.Xml.Serialization.XmlIgnore]
        public override string TypeName
        {
            get { return Resources.Close_tweezer; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public override bool SupportEditAction
        {
            get { return true; }
        }

        public bool ForceControl
        {
            get { return _forceControl; }
            set
            {
                if (value != _forceControl)
                {
                    _forceControl = value;
                    OnPropertyChanged("ForceControl");
                }
            }
        }

        public double ClosingForce
        {
            get { return _closingForce; }
            set
            {
                if (value != _closingForce)
                {
                    _closingForce = value;
                    OnPropertyChanged("ClosingForce");
                }
            }
        }

        public double ClosingDistance
        {
            get { return _closingDistance; }
            set
            {
                if (value != _closingDistance)
                {
                    _closingDistance = value;
                    OnPropertyChanged("ClosingDistance");
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the CloseTweezerEntry class
        /// </summary>
        public CloseTweezerEntry()
        {
            CommandType = (byte)ENAutomationCommandTypes.CloseTweezer;
        }

        /// <summary>
        /// Executes the Close Tweezers action
        /// </summary>
        public override Task ExecuteAsync(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true, bool error = false)
        {
            ITester tester = GetTester();

            // The tweezer is unspread and moved to the tool position before closing.
            TesterServices.UnSpread(tester, GetActiveRunSettings());

            Parent.ToToolStagePosition(false);
            // Distance control closes the active tool's tweezer to ClosingDistance, holding
            // ClosingForce if it is reached on the way; force control closes by ClosingForce.
            if (!ForceControl && tester.CurrentlyActiveSensorAssembly?.Tool is IHasTweezer hasTweezer)
                tester.GetTweezer(hasTweezer)?.CloseTweezer(false, ClosingForce, ClosingDistance);
            else
                tester.CloseTweezer(ClosingForce);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns user friendly description of this object.
        /// </summary>
        public override string ToString()
        {
            FormatterForceToUserPreference forceFormatter = new FormatterForceToUserPreference();
            var description = $"Force control, closing force is {forceFormatter.Convert(ClosingForce, typeof(string), null, UnitForcePreset.Culture)} " + $"{UnitForcePreset.UnitInBrackets}";

            FormatterLengthToUserPreference distanceFormatter = new FormatterLengthToUserPreference();
            var distance = $"Distance control, closing distance is {distanceFormatter.Convert(ClosingDistance, typeof(string), null, UnitLengthPreset.Culture)} " + $"{UnitLengthPreset.UnitInBrackets}";

            return "Close tweezer entry, " + (ForceControl ? description : distance);
        }
    }
}
