/*
 * Holds the options of a grading run as bindable properties and saves and loads them as XML child
 * elements. Every setter except AutomationMode raises PropertyChanged, and only when the value
 * actually changes. The control from GetGradingRunControl is bound to this instance, so edits made
 * in it land here. WriteXml writes five elements. ReadXml visits child elements until the end tag
 * of the starting element and matches them by name, so their order does not matter and unknown
 * elements are skipped. ToString gives a one-line summary.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Settings of a grading run (pictures of the tested positions for grading): the stage
    /// position used for the pictures, whether the run moves to the test position plus the
    /// picture offset, the safe Z height (m) for moves between positions, and whether the sample
    /// is closed when the run is ready. AutomationMode marks the settings of an automation.
    /// </summary>
    public class GradingRunSettings : SimpleINotifyPropertyChangedImplementation, IXmlSerializable
    {
        /// <summary>
        /// Stays Unspecified when the XML has no GradingRunStagePosition element or holds a name
        /// the enum does not know.
        /// </summary>
        private StagePosition _gradingRunStagePosition = StagePosition.Unspecified;
        private bool _moveToTestPositionWithOffset;
        private double _safeZHeight;
        private bool _closeSampleWhenReady;

        public GradingRunSettings()
        {
        }

        public GradingRunSettings(bool automationMode)
        {
            AutomationMode = automationMode;
        }

        /// <summary>
        /// A plain auto property, so changing it raises no PropertyChanged, unlike the four below.
        /// It is still saved and loaded.
        /// </summary>
        public bool AutomationMode { get; set; }

        public StagePosition GradingRunStagePosition
        {
            get { return _gradingRunStagePosition; }
            set { if (_gradingRunStagePosition != value) { _gradingRunStagePosition = value; OnPropertyChanged(); } }
        }

        public bool MoveToTestPositionWithOffset
        {
            get { return _moveToTestPositionWithOffset; }
            set { if (_moveToTestPositionWithOffset != value) { _moveToTestPositionWithOffset = value; OnPropertyChanged(); } }
        }

        public double SafeZHeight
        {
            get { return _safeZHeight; }
            // Compares doubles exactly. Because NaN never equals itself, setting NaN raises the
            // event every time.
            set { if (_safeZHeight != value) { _safeZHeight = value; OnPropertyChanged(); } }
        }

        public bool CloseSampleWhenReady
        {
            get { return _closeSampleWhenReady; }
            set { if (_closeSampleWhenReady != value) { _closeSampleWhenReady = value; OnPropertyChanged(); } }
        }

        public UIElement GetGradingRunControl()
        {
            // Each call creates a new control, all bound to this same object.
            return new UserControlGradingRunSettings { DataContext = this };
        }

        public override string ToString()
        {
            // Example: position Unspecified, offset on, SafeZHeight 0.05, close off gives "Grading
            // run at Unspecified (test position with offset), safe Z 0.05 m".
            return string.Format(CultureInfo.InvariantCulture, "Grading run at {0}{1}, safe Z {2} m{3}", GradingRunStagePosition,
                MoveToTestPositionWithOffset ? " (test position with offset)" : string.Empty, SafeZHeight, CloseSampleWhenReady ? ", close sample when ready" : string.Empty);
        }

        #region IXmlSerializable
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // If the reader sits on an attribute, this moves it back to the owning element, so
            // IsEmptyElement and Depth describe the wrapper element.
            reader.MoveToElement();
            // A self-closing wrapper has no children and no end tag. Entering the loop here would
            // read on into the following content.
            if (reader.IsEmptyElement)
                return;
            // The loop ends at the end element at this depth, which leaves the reader on the
            // wrapper's end tag.
            int depth = reader.Depth;
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth)
                    return;
                if (reader.NodeType != XmlNodeType.Element)
                    continue;
                switch (reader.Name)
                {
                    // bool.Parse accepts "True" or "False" in any letter case. Any other text
                    // throws FormatException.
                    case "AutomationMode": AutomationMode = bool.Parse(reader.ReadString()); break;
                    case "GradingRunStagePosition":
                        // Enum.TryParse is case-sensitive here. If the text does not parse, the
                        // earlier value stays.
                        if (Enum.TryParse(reader.ReadString(), out StagePosition stagePosition))
                            GradingRunStagePosition = stagePosition;
                        break;
                    case "MoveToTestPositionWithOffset": MoveToTestPositionWithOffset = bool.Parse(reader.ReadString()); break;
                    // Invariant culture matches the "R" format WriteXml uses, so "0.05" reads back
                    // the same on every locale.
                    case "SafeZHeight": SafeZHeight = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture); break;
                    case "CloseSampleWhenReady": CloseSampleWhenReady = bool.Parse(reader.ReadString()); break;
                }
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteElementString("AutomationMode", AutomationMode.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("GradingRunStagePosition", GradingRunStagePosition.ToString());
            writer.WriteElementString("MoveToTestPositionWithOffset", MoveToTestPositionWithOffset.ToString(CultureInfo.InvariantCulture));
            // The "R" format writes a string that parses back to the identical double.
            writer.WriteElementString("SafeZHeight", SafeZHeight.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("CloseSampleWhenReady", CloseSampleWhenReady.ToString(CultureInfo.InvariantCulture));
        }
        #endregion
    }
}
