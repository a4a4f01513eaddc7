/*
 * Gives the column offset of the current leadframe index so that child steps are moved by one
 * pitch per index. The row count is fixed at 1. The column count comes from the leadframe loader,
 * and 10 is used when that count cannot be read. Both the start position and the offset come from
 * the active run settings, where the load entries store the leadframe start and the index entries
 * store the current index x. CalculatePosition adds the two and ignores its arguments.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using WELRORA.MoveApi;
using WELRORA.UtilsManaged;

namespace AutomationModel.Entries
{
    [Serializable]
    public class LeadframeIndexEntry : MatrixEntry
    {
        [XmlIgnore]
        public override string TypeName
        {
            get { return Resources.Leadframe_index; }
        }

        private Nullable<double> _positionOfRightEdgeOfLeadframe;
        [XmlIgnore]
        public Nullable<double> PositionOfRightEdgeOfLeadframe
        {
            get
            {
                return _positionOfRightEdgeOfLeadframe;
            }
            set
            {
                if (_positionOfRightEdgeOfLeadframe != value)
                {
                    _positionOfRightEdgeOfLeadframe = value;
                    OnPropertyChanged();
                }
            }
        }

        //This is a workaround by setting independent rows and columns. Is was not possible to disable the row input (UI part) with setting IsRowElementsEnabled to false.
        private int _rows = 1;
        public override int Rows 
        { 
            get { return _rows; }
            set { _rows = 1; } //this will not satisfy requirement for changing unit test. But no rows may be set. 
        }
        /// <summary>
        /// The setter is empty, so the column count can only come from the getter below.
        /// </summary>
        public override int Columns
        {
            get
            {
                var tester = GetTester();
                // Without a tester or leadframe workholder, for example while editing offline, the
                // getter returns a fixed count of 10.
                if (tester == null || tester.WorkholderForLeadframes == null)
                {
                    return 10;
                }

                try
                {
                    return tester.LeadframeLoader.GetNumberOfElementsInARow();
                }
                catch (Exception ex)
                {
                    // A failing loader query is passed to HandleException with false, and the same
                    // fallback of 10 is returned, so showing the entry never throws.
                    Utils.HandleException(ex, false);
                    return 10;
                }
            }
            set { }
        }


        public LeadframeIndexEntry() // Parameterless constructor needed, so the class can be serialized to (and deserialized from) xml
        {
        }
        public override Position GetStartPosition()
        {
            RunSettings runSettings = GetActiveRunSettings();
            // When a load entry has recorded a leadframe start, it is first copied into the base
            // start position, so the base result follows the loaded leadframe.
            if (runSettings.LeadFrameStartPosition != null)
            {
                SetStartPosition(runSettings.LeadFrameStartPosition);
            }
            return base.GetStartPosition();
        }

        public override Position GetOffset()
        {
            RunSettings runSettings = GetActiveRunSettings();
            // If no run settings or no recorded start exist, the method returns null and no pitch
            // is applied.
            if (runSettings != null && runSettings.LeadFrameStartPosition != null)
            {
                // The pitch is the distance from the start to the current index in x. For example,
                // a start x of 12.0 and a current index x of 15.5 give a pitch of 3.5 and an
                // offset of (3.5, 0, 0, 0).
                double pitch = runSettings.LeadFrameCurrentIndexX - runSettings.LeadFrameStartPosition.x;
                SetLogAutomationMessage($"Lead frame index: {Name}, description {Description}, active index {CurrentActiveColumn}, current pitch {pitch}");
                Position offsetPosition = new Position(pitch, 0.0, 0.0, 0.0);
                return offsetPosition;
            }
            return null;
        }
        public override PositionWithIsRelative CalculatePosition(PositionWithIsRelative poswithisrelative, FiducialPosition fiducialposition, Position calculatedstartpos)
        {
            // The start is marked absolute and the offset relative, so the result is the start
            // position moved by the pitch in x. The incoming position, fiducial and calculated
            // start are not used.
            PositionWithIsRelative pos = PositionWithIsRelative.Add(new PositionWithIsRelative(GetStartPosition(), false, false), 
                new PositionWithIsRelative(GetOffset(), true, false), true);

            return pos;
        }


        public override string ToString()
        {
            return $"Leadframe index entry, Maximum index: {Columns}";
        }
    }
}
