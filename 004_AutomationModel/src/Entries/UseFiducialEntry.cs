/*
 * Container entry that reuses a fiducial defined elsewhere. It stores only a Name and, each time,
 * resolves the matching SetFiducialEntry and FiducialPosition through its Parent. Positions are
 * calculated relative to that entry's programmed start, and execution only selects the sensor that
 * the referenced fiducial needs. The background turns light green while the named fiducial reports
 * FiducialOk. Repeat handling from the container reference interface is fixed: there is no repeat
 * text, no reset work, and exceptions are never swallowed.
 */
using System.Threading.Tasks;
using System.Windows.Media;
using System.Xml.Serialization;
using AutomationModel.Helpers;
using WELRORA.MoveApi;
using WELRORA.UtilsManaged;

namespace AutomationModel.Entries
{
    public class UseFiducialEntry : AutomationEntryContainer, IAmContainerReference
    {
        private string _name;

        [XmlIgnore]
        public override string TypeName => Resources.Use_fiducial;

        /// <summary>
        /// The setter raises PropertyChanged on every assignment, even when the value is unchanged.
        /// </summary>
        public string Name
        {
            get { return this._name; }
            set
            {
                this._name = value;
                this.OnPropertyChanged("Name");
            }
        }

        [XmlIgnore]
        public override Brush ContainerBackGround
        {
            get
            {
              // Recomputed on every read; a missing Parent or an unknown name shows Transparent.
              var currentfiducial = this.Parent?.GetFiducialPosition(this.Name);
              if (currentfiducial != null && currentfiducial.FiducialOk)
                return Brushes.LightGreen;
              else
                return Brushes.Transparent;
            }
        }

        public UseFiducialEntry()
        {
            this.CommandType = (byte)ENAutomationCommandTypes.UseFiducialReference;
        }

        public override int GetNrOfRepeats()
        {
            return base.GetNrOfRepeats();
        }

        public void ResetRepeatNr()
        {
        }

        /// <summary>
        /// Always return null: no additional text about repeat nr
        /// </summary>
        public string SetCurrentRepeatNr(int repeatNr)
        {
            return null;
        }

        public bool IsFiducial()
        {
            return true;
        }

        public bool SupportsAdd()
        {
            return true;
        }

        public AutomationEntryContainer GetContainer()
        {
            return this;
        }

        public bool ExceptionMayBeSwallowedToContinueWithNextLeadframe(WELRORAApplicationException e)
        {
            // can never be swallowed, will always use the SetFiducialEntry to retrieve the fiducialposition
            return false;
        }

        public override PositionWithIsRelative CalculatePosition(PositionWithIsRelative poswithisrelative, FiducialPosition fiducialposition, Position calculatedstartpos)
        {
            var setFiducialEntry = this.FindFiducialEntry();
            // Without a set fiducial entry or its programmed start position, the helper returns
            // the input position unchanged.
            if (setFiducialEntry == null || setFiducialEntry.ProgrammedFiducialStartPosition == null)
            {
                return CalculateMoveHelpersForAutomationEntries.ReturnSamePositionForCalculation(poswithisrelative);
            }
            // The reference is the set entry's programmed start with that entry's own
            // relative-move flag, so moves are computed against the same start the referenced
            // fiducial was programmed with.
            return CalculateMoveHelpersForAutomationEntries.CalculateMovementPosition(poswithisrelative,
              new PositionWithIsRelative(setFiducialEntry.ProgrammedFiducialStartPosition, setFiducialEntry.IsRelativeMove, false), fiducialposition,
              calculatedstartpos);
        }

        public override async Task ExecuteAsync(IndexedAutomationEntry indexedEntry, bool useSafeZHeight = true, bool error = false)
        {
            // A missing Parent or an unknown name makes execution a no-op.
            var setFiducialEntry = this.Parent?.GetFiducial(this.Name);
            if (setFiducialEntry == null)
                return;

            // nothing to do, firdual was already pasted, we need to select the correct sensor,
            // knowing the type of the fiducial
            await setFiducialEntry.SelectSensorAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the fiducial position with the name of this entry from the parent
        /// </summary>
        /// <returns>expected FiducialPosition</returns>
        public override FiducialPosition FindFiducial()
        {
            // Parent must be set here, because unlike ContainerBackGround this access is not
            // null-conditional; the same holds for FindFiducialEntry.
            var position = this.Parent.GetFiducialPosition(this.Name);
            return position;
        }

        public override SetFiducialEntry FindFiducialEntry()
        {
            return this.Parent.GetFiducial(this.Name);
        }

        public override string ToString()
        {
            return "Use fiducial entry, Name: " + this.Name;
        }
    }
}
