/*
 * Defines an automation entry that sets the tester's lower limit, either at the current position
 * or at a stored Z value. Executing it unspreads the tester using the active run settings, moves
 * the parent to the tool stage position, and then calls the matching SetLowerlimit overload. Both
 * properties raise change notifications only when the value actually changes.
 */
using System.Threading.Tasks;
using System.Xml.Serialization;
using AutomationModel.Services;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;

namespace AutomationModel.Entries
{
    [System.Serializable]
    public class LowerLimitEntry : AutomationEntry
    {
        /// <summary>
        /// When true, execution calls the parameterless SetLowerlimit, ZPosition is not used, and
        /// ToString omits the Z value.
        /// </summary>
        private bool _UseCurrentPosition = false;

        [XmlIgnore]
        public override string TypeName => Resources.Lower_limit;

        [XmlIgnore]
        public override bool SupportEditAction => true;

        public bool UseCurrentPosition {
            get { return _UseCurrentPosition; }
            set
            {
                if (_UseCurrentPosition != value)
                {
                    _UseCurrentPosition = value;
                    OnPropertyChanged(nameof(UseCurrentPosition));
                }
            }
        }

        private double _zPosition = 0.0;

        public double ZPosition
        {
            get { return _zPosition; }
            set
            {
                double z = value;
                // The exact comparison means assigning the current value raises no notification.
                if (z != _zPosition)
                {
                    _zPosition = z;
                    OnPropertyChanged(nameof(ZPosition));
                }
            }
        }

        public LowerLimitEntry() { this.CommandType = (byte)ENAutomationCommandTypes.LowerLimit; }
        public override Task ExecuteAsync(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true, bool error = false)
        {
            ITester tester = GetTester();
            TesterServices.UnSpread(tester, GetActiveRunSettings());
            // Both preparation steps run before either SetLowerlimit call, whichever position
            // source is chosen.
            Parent.ToToolStagePosition(false);

            if (UseCurrentPosition)
            {
                tester.SetLowerlimit();
            }
            else
            {
                tester.SetLowerlimit(ZPosition);
            }

            // All work is synchronous, so the returned task is already complete.
            return Task.CompletedTask;
        }

        public override string ToString()
        {
            var formatter = new FormatterLengthToUserPreference();
            // The Z value is converted to the user's preferred length unit and culture, with the
            // unit appended in brackets.
            string manualpos = $"Z position: {formatter.Convert(ZPosition, typeof(string), null, UnitLengthPreset.Culture)} {UnitLengthPreset.UnitInBrackets}";
            string positionString = UseCurrentPosition ? "current position" : manualpos;
            return "Lower limit entry, " + positionString;
        }
    }
}
