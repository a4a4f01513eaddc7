/*
 * Represents an automation step that groups entries and places them relative to a fiducial, found
 * by Name through the parent. The parent supplies both the fiducial definition (SetFiducialEntry)
 * and its measured position. Drawing starts from the measured start position when one exists, and
 * from the programmed start position otherwise. The background turns green only when the measured
 * result is OK. The edit control links the two by listening for the fiducial's FiducialPerformed
 * change and re-raising ContainerBackGround so the view recolours.
 */
using System.Collections.Generic;
using WELRORA.CondorSigma;
using System.Windows.Documents;
using System.Windows.Media;
using System.Xml.Serialization;
using WELRORA.UtilsManaged;
using AutomationModel;
using System.Windows;

namespace AutomationModel
{
    public class UseFiducialEntry : AutomationEntryContainer, IAmContainerReference
    {
        /// <summary>
        /// Name is the key for every lookup of the fiducial on the parent, so changing it retargets
        /// the colour, the drawing position and the edit-control subscription.
        /// </summary>
        private string _Name;

        [XmlIgnore]
        public override string TypeName { get { return Resources.Use_fiducial; } }

        public string Name
        {
            get { return _Name; }
            set { _Name = value; OnPropertyChanged("Name"); }
        }

        #region Constructor
        public UseFiducialEntry()
        {
            // Fixes the command kind at construction, so a deserialized instance also reports
            // UseFiducial.
            CommandType = CommandTypeEnum.UseFiducial;
        }

        [XmlIgnore]
        public override Brush ContainerBackGround
        {
            get
            {
                // This is null when there is no parent or no match. Only an existing position with
                // FiducialOk true gives green; anything else gives transparent.
                FiducialPosition fiducialPosition = Parent?.GetFiducialPosition(Name);
                if (fiducialPosition != null && fiducialPosition.FiducialOk) { return Brushes.LightGreen; }
                return Brushes.Transparent;
            }
        }

        public override int GetNrOfRepeats()
        {
            return base.GetNrOfRepeats();
        }

        public void ResetRepeatNr()
        {
        }

        public string SetCurrentRepeatNr(int repeatNr)
        {
            return null;
        }

        public bool IsFiducial()
        {
            return true;
        }

        public AutomationEntryContainer GetContainer()
        {
            return this;
        }

        /// <summary>
        /// Implements the container reference by handing the given position to SetStartPosition, so
        /// this entry starts from the referenced point.
        /// </summary>
        public void PrepareContainer(Position pos)
        {
            SetStartPosition(pos);
        }

        internal override List<FrameworkElement> GetVisualisation(ref Position position, Position parentPosition)
        {
            // The measured position wins. If it is missing, the programmed start position is used.
            // If both are missing, the position passed in is left unchanged before the base
            // drawing runs.
            Position sp = Parent?.GetFiducialPosition(Name)?.StartPosition;
            if (sp != null)
            {
                position = new Position(sp);
            }
            else
            {
                Position fp = Parent?.GetFiducial(Name)?.ProgrammedFiducialStartPosition;
                if (fp != null) { position = new Position(fp); }
            }
            return base.GetVisualisation(ref position, parentPosition);
        }
        #endregion

        #region -- Execute ---

        public override void Execute(bool safeZheight = true)
        {
        }

        public override void ExecuteImageProcessing(bool safeZheight, bool onlyMatrices, bool includetestimageprocessing = true)
        {
            base.ExecuteImageProcessing(safeZheight, onlyMatrices, includetestimageprocessing);
        }
        #endregion

        public override UIElement GetEditControl()
        {
            SetFiducialEntry sfe = Parent?.GetFiducial(Name);
            if (sfe != null)
            {
                // ContainerBackGround is derived from the fiducial's result, so a
                // FiducialPerformed change re-raises it to make bound views recolour.
                sfe.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == "FiducialPerformed")
                    {
                        OnPropertyChanged("ContainerBackGround");
                    }
                };
            }
            return new UserControlUseFiducial(this);
        }

        public override string ToString()
        {
            return $"Use fiducial entry, Name: {Name}";
        }
    }
}
