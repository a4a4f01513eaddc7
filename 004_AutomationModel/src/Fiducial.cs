/*
 * Holds one fiducial's settings on top of the name, order, images, position offset and focus
 * settings inherited from BaseFiducial: optional X/Y offsets, the result variant, two extended
 * field-of-view flags and an opaque parameter blob. It turns them into and out of XML by hand.
 * WriteXml emits a Fiducial element, and ReadXml reads its children back by element name, whatever
 * their order. Values absent from the XML keep what the object already holds. ReadXml assigns
 * through the property setters, so change notifications fire during loading as well as during
 * editing. Equals adds this class's own fields to the base comparison.
 */
using System;
using System.Xml;
using System.Globalization;
using System.Xml.Serialization;
using WELRORA.AutoFocus.Models;
using WELRORA.BridgeInterfaces;
using WELRORA.MoveApi;
using WELRORA.UtilsManaged;
using AutomationModel.Entries;

namespace AutomationModel
{
    [Serializable]
    public class Fiducial : BaseFiducial, IEquatable<Fiducial>
    {
        /// <summary>
        /// Starts as ResultX1Y1, and a fiducial read from XML without a FiducialResult element
        /// keeps that value.
        /// </summary>
        ENFiducialresults _fiducialresult = ENFiducialresults.ResultX1Y1;
        /// <summary>
        /// Null means no offset. WriteXml then omits the element, and ReadXml leaves the value
        /// null.
        /// </summary>
        private double? _offsetX;
        private double? _offsetY;
        private bool _extendFieldOfView;
        private bool _autoFocusAllExtendedFieldOfViews;
        private byte[] _fiducialParameters;

        public double? OffsetX
        {
            get { return _offsetX; }
            // Raises the notification on every assignment, even when the value is unchanged,
            // unlike the flag and result setters below.
            set
            {
                _offsetX = value;
                OnPropertyChanged("OffsetX");
            }
        }

        public double? OffsetY
        {
            get { return _offsetY; }
            set
            {
                _offsetY = value;
                OnPropertyChanged("OffsetY");
            }
        }

        public ENFiducialresults FiducialResult
        {
            get { return _fiducialresult; }
            set
            {
                if (_fiducialresult != value)
                {
                    _fiducialresult = value;
                    OnPropertyChanged("FiducialResult");
                }
            }
        }

        public bool ExtendFieldOfView
        {
            get { return _extendFieldOfView; }
            set
            {
                if (_extendFieldOfView != value)
                {
                    _extendFieldOfView = value;
                    OnPropertyChanged("ExtendFieldOfView");
                }
            }
        }

        public bool AutoFocusAllExtendedFieldOfViews
        {
            get { return _autoFocusAllExtendedFieldOfViews; }
            set
            {
                if (_autoFocusAllExtendedFieldOfViews != value)
                {
                    _autoFocusAllExtendedFieldOfViews = value;
                    OnPropertyChanged("AutoFocusAllExtendedFieldOfViews");
                }
            }
        }
 
        public byte[] TheFiducialParameters
        {
            get
            {
                return _fiducialParameters;
            }
            set
            {
                // Stores the array reference and, like the offsets, notifies on every assignment.
                // Its bytes are written as Base64 and are not compared by Equals.
                _fiducialParameters = value;
                OnPropertyChanged("TheFiducialParameters");
            }
        }

        /// <summary>
        /// These are localized resource texts, so their language follows Resources.Culture.
        /// Model.SetResourceCulture sets that from the user's culture, or to the invariant culture
        /// when the user has none.
        /// </summary>
        public static string BaseFiducialName { get { return Resources.Base_Fiducial_Name; } }
        public static string RotationalFiducialName { get { return Resources.Rotational_Fiducial_Name; } }
        
        public Fiducial(string name, int cnt)
        {
            // For example, name "Fiducial" and cnt 3 give FiducialName "Fiducial 3" and Order 3.
            // The offset starts as a new Position, so fiducials built this way never have a null
            // offset.
            var tmpName = string.Format("{0} {1}", name,cnt);
            Order = cnt;
            FiducialName = tmpName;
            RelativePositionOffset = new Position();
        }

        /// <summary>
        /// Sets nothing itself, for use by deserialization where ReadXml fills whatever the XML
        /// contains. RelativePositionOffset stays as the base class leaves it unless the XML
        /// supplies one.
        /// </summary>
        public Fiducial() { }


        public override void ReadXml(XmlReader reader)
        {
            // Reads node by node until the end tag named Fiducial, and the switch below is the
            // whole loop body. Element names that are not listed are passed over, so unknown
            // elements do not stop loading.
            while (reader.Read())

                switch (reader.NodeType)
                {
                    case XmlNodeType.None:
                        break;
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            case "OffsetX":
                                // Doubles are parsed with the invariant culture to match how
                                // WriteXml formats them, so a decimal point is expected whatever
                                // the machine's locale.
                                OffsetX = double.Parse(reader.ReadElementString(), CultureInfo.InvariantCulture);
                                break;
                            case "OffsetY":
                                OffsetY = double.Parse(reader.ReadElementString(), CultureInfo.InvariantCulture);
                                break;
                            case "TheFiducialParameters":
                                // Turns the Base64 text back into the raw bytes WriteXml encoded.
                                // Malformed text makes Convert.FromBase64String throw a
                                // FormatException.
                                TheFiducialParameters = Convert.FromBase64String(reader.ReadElementString());
                                break;
                            case "FiducialResult":
                                // Parses the enum member name that FiducialResult.ToString()
                                // wrote. An unknown name makes Enum.Parse throw.
                                FiducialResult = (ENFiducialresults)(Enum.Parse(typeof(ENFiducialresults), reader.ReadElementString()));
                                break;

                            case "FiducialName":
                                FiducialName = reader.ReadElementString();
                                break;
                            case "ExposureParameters":
                                ExposureParameters = Convert.FromBase64String(reader.ReadElementString());
                                break;
                            case "FiducialImage":
                                FiducialImage = Convert.FromBase64String(reader.ReadElementString());
                                break;
                            case "RelativePositionOffset":
                                // Position.FromXml is handed the reader positioned on the
                                // RelativePositionOffset element.
                                RelativePositionOffset = Position.FromXml(reader);
                                break;
                            case "Order":
                                // Parsed with the current culture, matching Order.ToString() in
                                // WriteXml.
                                Order = int.Parse(reader.ReadElementString());
                                break;
                            case "OverruleFocusSettings":
                                OverruleFocusSettings = Boolean.Parse(reader.ReadElementString());
                                break;
                            case "FocusFindingModel":
                                // A fresh model replaces any existing one. Its children are then
                                // read in a nested loop that stops at the first end tag it meets.
                                FocusFindingModel = new FocusFindingModel();

                                while (reader.Read() && !(reader.NodeType == XmlNodeType.EndElement))
                                {

                                    switch (reader.Name)
                                    {
                                        case "MaximumSearchDistance":
                                            FocusFindingModel.MaximumSearchDistance = double.Parse(reader.ReadElementString(), CultureInfo.InvariantCulture);
                                            break;
                                        case "DistanceBetweenConsecutiveFrames":
                                            FocusFindingModel.DistanceBetweenConsecutiveFrames = double.Parse(reader.ReadElementString(), CultureInfo.InvariantCulture);
                                            break;
                                        case "ImageFormat":
                                            // The format is stored as the enum's integer value, as
                                            // WriteXml writes it.
                                            FocusFindingModel.ImageFormat = (WELRORA.NuGet.CameraService.Common.Models.ImageFormatType)int.Parse(reader.ReadElementString());
                                            break;

                                        case "FocusArea":
                                            // The focus area is read the same way, one nested loop
                                            // deeper. Without a FocusArea element in the XML, the
                                            // new model keeps the FocusArea it was created with.
                                            FocusFindingModel.FocusArea = new FocusArea();
                                            while (reader.Read() && !(reader.NodeType == XmlNodeType.EndElement))
                                            {

                                                switch (reader.Name)
                                                {
                                                    case "X":
                                                        FocusFindingModel.FocusArea.X = Int32.Parse(reader.ReadElementString());
                                                        break;

                                                    case "Y":
                                                        FocusFindingModel.FocusArea.Y = Int32.Parse(reader.ReadElementString());
                                                        break;

                                                    case "Width":
                                                        FocusFindingModel.FocusArea.Width = Int32.Parse(reader.ReadElementString());
                                                        break;

                                                    case "Height":
                                                        FocusFindingModel.FocusArea.Height = Int32.Parse(reader.ReadElementString());
                                                        break;
                                                }
                                            }
																						break;

																				}
																		}

                                break;

                            case "ExtendFieldOfView":
                                // Boolean.Parse accepts the "True"/"False" text that bool.ToString
                                // writes, ignoring case.
                                ExtendFieldOfView = Boolean.Parse(reader.ReadElementString());
                                break;

                            case "AutoFocusAllExtendedFieldOfViews":
                                AutoFocusAllExtendedFieldOfViews = Boolean.Parse(reader.ReadElementString());
                                break;
                        }
                        break;
                    case XmlNodeType.EndElement:
                        // Only the closing tag named Fiducial ends the read. End tags of other
                        // elements just continue the loop.
                        if (reader.Name == "Fiducial")
                            return;
                        break;
                }
        }

        public override void WriteXml(XmlWriter writer)
        {
            // For an instance of this class the element is named Fiducial, which is the end tag
            // ReadXml stops at.
            writer.WriteStartElement(GetType().Name);

            // Null offsets are left out entirely. The "R" format keeps enough digits for the
            // double to parse back to the same value.
            if (OffsetX.HasValue)
                writer.WriteElementString("OffsetX", OffsetX.Value.ToString("R",CultureInfo.InvariantCulture));

            if (OffsetY.HasValue)
                writer.WriteElementString("OffsetY", OffsetY.Value.ToString("R",CultureInfo.InvariantCulture));

            // FiducialName is always written. The byte arrays below are written as Base64 only
            // when they are set.
            writer.WriteElementString("FiducialName", FiducialName);
            if (ExposureParameters != null)
                writer.WriteElementString("ExposureParameters", Convert.ToBase64String(ExposureParameters));

            if (TheFiducialParameters != null)
                writer.WriteElementString("TheFiducialParameters", Convert.ToBase64String(TheFiducialParameters));

            if (FiducialImage != null)
                writer.WriteElementString("FiducialImage", Convert.ToBase64String(FiducialImage));

            if (RelativePositionOffset != null)
                XmlUtils.XmlWriteWithTypeInfo(writer, "RelativePositionOffset", RelativePositionOffset);
            // Order and the focus-area integers use current-culture ToString, matching the
            // int.Parse calls in ReadXml.
            writer.WriteElementString("Order", Order.ToString());
            writer.WriteElementString("OverruleFocusSettings", OverruleFocusSettings.ToString());
            if (FocusFindingModel != null)
            {
                writer.WriteStartElement("FocusFindingModel");
                // These two doubles use the invariant culture but not the "R" format, so they get
                // default double formatting.
                writer.WriteElementString("MaximumSearchDistance", FocusFindingModel.MaximumSearchDistance.ToString(CultureInfo.InvariantCulture));
                writer.WriteElementString("DistanceBetweenConsecutiveFrames", FocusFindingModel.DistanceBetweenConsecutiveFrames.ToString(CultureInfo.InvariantCulture));
                writer.WriteElementString("ImageFormat", ((int)FocusFindingModel.ImageFormat).ToString());

                // A model without a focus area (as the focus settings of SetFiducialEntry give) is
                // written without the FocusArea element.
                if (FocusFindingModel.FocusArea != null)
                {
                    writer.WriteStartElement("FocusArea");
                    writer.WriteElementString("X", FocusFindingModel.FocusArea.X.ToString());
                    writer.WriteElementString("Y", FocusFindingModel.FocusArea.Y.ToString());
                    writer.WriteElementString("Width", FocusFindingModel.FocusArea.Width.ToString());
                    writer.WriteElementString("Height", FocusFindingModel.FocusArea.Height.ToString());
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }

            writer.WriteElementString("ExtendFieldOfView", ExtendFieldOfView.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("AutoFocusAllExtendedFieldOfViews", AutoFocusAllExtendedFieldOfViews.ToString(CultureInfo.InvariantCulture));

            // Written as the enum member name, which ReadXml turns back into the value with
            // Enum.Parse.
            writer.WriteElementString("FiducialResult", FiducialResult.ToString());
            writer.WriteEndElement();
        }
        
        #region IEquatable

        public bool Equals(Fiducial other)
        {
            // Shared base state is checked first. Only when it matches are the offsets, the result
            // and the two field-of-view flags compared.
            if (!base.Equals(other))
            {
                return false;
            }
            // This is a nullable comparison: two null offsets count as equal, while null against
            // any number counts as different.
            if (OffsetX != other.OffsetX)
                return false;

            if (OffsetY != other.OffsetY)
                return false;

            if (FiducialResult != other.FiducialResult)
                return false;

            if (ExtendFieldOfView != other.ExtendFieldOfView)
                return false;

            if (AutoFocusAllExtendedFieldOfViews != other.AutoFocusAllExtendedFieldOfViews)
                return false;

            return true;
        }

        #endregion //IEquatable
    }
}
