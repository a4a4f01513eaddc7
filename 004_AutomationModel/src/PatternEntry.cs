/*
 * Acts as a named pattern container whose start position and fiducial and test-image-processing
 * dictionaries come from the PatternReference that last prepared it.
 * PatternReference.PrepareContainer calls PreparePatternEntry, which sets the start and stores
 * that reference. After that, the two dictionary properties read and write the reference's
 * dictionaries. Before any reference is set they return null and drop writes. Execute instead
 * takes the start from the tester's current position.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using AutomationModel.ViewModels;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;
using static WELRORA.CondorSigma.Tools;

namespace AutomationModel
{
    [Serializable]
    public class PatternEntry : AutomationContainerWithNameAndDescription, IAmContainer
    {
        /// <summary>
        /// The last reference that prepared this pattern. Every reference to the same pattern
        /// replaces it in turn, so the dictionaries follow whichever one ran last.
        /// </summary>
        private PatternReference _currentReference;

        [XmlIgnore]
        public override string TypeName
        {
            get { return Resources.Pattern; }

        }

        [XmlIgnore]
        public override Dictionary<string, TestImageProcessingPosition> TestImageProcessingPositions
        {
            get { return _currentReference?.TestImageProcessingPositions; }
            set { if (_currentReference != null) _currentReference.TestImageProcessingPositions = value; }
        }

        [XmlIgnore]
        public override Dictionary<string, FiducialPosition> FiducialPositions
        {
            get { return _currentReference?.FiducialPositions; }
            set { if (_currentReference != null) _currentReference.FiducialPositions = value; }
        }

        public PatternEntry()
        {
            CommandType = (int)AutomationParameterSetCameraProgram.PatternFunc;
        }

        /// <summary>
        /// Gets the user controll that is used to select and change the values of this entry.
        /// </summary>
        /// <returns></returns>
        public override UIElement GetEditControl()
        {
            return new UserControlEditPattern(this);
        }


        public override void Execute(bool safeZHeight = true)
        {
            ITester tester = GetTester();
            // Records the tester's reported position as this pattern's start.
            SetStartPosition(tester.GetPosition(true));
        }

        public override string ToString()
        {
            return string.Format("Pattern entry, Name: {0}, Description: {1}", Name, Description);
        }

        public void PreparePatternEntry(Position position, PatternReference reference)
        {
            SetStartPosition(position);
            _currentReference = reference;
        }
    }
}
