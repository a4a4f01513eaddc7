/*
 * Holds one fiducial's settings: name, order, position offset, image, exposure data and focus
 * settings. Most of these raise property-change notifications when set. ExportFiducial and
 * ImportFiducial save and load a single fiducial as an XML file through WriteXml and ReadXml,
 * which must agree on element names and value formats. FiducialOrderComparerDescending sorts
 * fiducials by their Order value, and Equals treats two fiducials as equal when name and order
 * match.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using WELRORA.AutoFocus.Models;
using WELRORA.MoveApi;
using WELRORA.NuGet.CameraService.Common.Models;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace AutomationModel
{
    /// <summary>
    /// Base for fiducial calibration and fiducial reminder solutions
    /// </summary>
    public class BaseFiducial : SimpleINotifyPropertyChangedImplementation, IEquatable<BaseFiducial>
    {
        private string _fiducialName;
        public string FiducialName
        {
            get
            {
                return _fiducialName;
            }
            set
            {
                // Ordinal string comparison, so setting the same text again raises no
                // notification.
                if (_fiducialName != value)
                {
                    _fiducialName = value;
                    OnPropertyChanged("FiducialName");
                }
            }
        }

        /// <summary>
        /// Read-only alias of FiducialName; no notification is ever raised under the name Name.
        /// </summary>
        public string Name
        {
            get
            {
                return FiducialName;
            }
        }

        private int _order;
        public int Order
        {
            get
            {
                return _order;
            }
            set
            {
                if (_order != value)
                {
                    _order = value;
                    OnPropertyChanged("Order");
                }
            }
        }

        private Position _relativePositionOffset;
        public Position RelativePositionOffset
        {
            get
            {
                return _relativePositionOffset;
            }
            set
            {
                // Unlike Name and Order, this setter notifies even when the same value is assigned
                // again.
                _relativePositionOffset = value;
                OnPropertyChanged("RelativePositionOffset");
            }
        }

        private byte[] _fiducialImage;
        public byte[] FiducialImage
        {
            get
            {
                return _fiducialImage;
            }
            set
            {
                _fiducialImage = value;
                OnPropertyChanged("FiducialImage");
            }
        }


        private bool _overruleFocusSettings;
        public bool OverruleFocusSettings
        {
            get
            {
                return _overruleFocusSettings;
            }
            set
            {
                if (value != _overruleFocusSettings)
                {
                    _overruleFocusSettings = value;
                    OnPropertyChanged("OverruleFocusSettings");
                }
            }
        }

        private FocusFindingModel _focusFindingModel;
        public FocusFindingModel FocusFindingModel
        {
            get
            {
                return _focusFindingModel;
            }
            set
            {
                // Reference comparison: assigning a different model object notifies even if its
                // values are equal, while editing the current model's fields notifies nothing
                // here.
                if (_focusFindingModel != value)
                {
                    _focusFindingModel = value;
                    OnPropertyChanged("FocusFindingModel");
                }
            }
        }


        /// <summary>
        /// Opaque bytes with no change notification; stored as Base64 in XML.
        /// </summary>
        public byte[] ExposureParameters { get; set; }

        /// <summary>
        /// Leaves offset, image and focus model null until they are set or read from XML.
        /// </summary>
        public BaseFiducial()
        {
        }

        public BaseFiducial(string name, int cnt)
            : this()
        {
            // For example, name "Fiducial" and cnt 3 give FiducialName "Fiducial 3" and Order 3.
            var newName = String.Format("{0} {1}", name, cnt);

            Order = cnt;
            FiducialName = newName;
            // Fresh offset and focus model so a new fiducial writes its offset and a
            // FocusFindingModel block and never hands out a null model.
            RelativePositionOffset = new Position();
            FocusFindingModel = new FocusFindingModel();
        }

        public void ExportFiducial(string pathFileName)
        {
            // XmlWriter.Create with a path creates the file or overwrites an existing one; the
            // using block flushes and closes it.
            using (XmlWriter writer = XmlWriter.Create(pathFileName, Utils.MyXmlWriterSettings))
            {
                WriteXml(writer);
            }
        }

        public void ImportFiducial(string pathFileName)
        {
            // A missing file is not an error; the fiducial keeps its current values.
            if (!File.Exists(pathFileName))
                return;

            using (XmlReader reader = XmlReader.Create(pathFileName))
            {
                ReadXml(reader);
            }
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public virtual void ReadXml(XmlReader reader)
        {
            // Reads node by node until the closing BaseFiducial element or the end of input.
            // Unknown elements fall through, and the loop steps into their children.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            case "FiducialName":
                                // Each property setter runs, so loading raises change
                                // notifications.
                                FiducialName = reader.ReadElementString();
                                break;
                            case "ExposureParameters":
                                // Base64 text as written by WriteXml; malformed text makes
                                // Convert.FromBase64String throw FormatException.
                                ExposureParameters = Convert.FromBase64String(reader.ReadElementString());
                                break;
                            case "FiducialImage":
                                FiducialImage = Convert.FromBase64String(reader.ReadElementString());
                                break;
                            case "RelativePositionOffset":
                                RelativePositionOffset = Position.FromXml(reader);
                                break;
                            case "Order":
                                // Parsed with the current culture, matching Order.ToString in
                                // WriteXml.
                                Order = int.Parse(reader.ReadElementString());
                                break;
                            case "OverruleFocusSettings":
                                // bool.Parse accepts the "True" or "False" text that bool.ToString
                                // writes, ignoring case.
                                OverruleFocusSettings = bool.Parse(reader.ReadElementString());
                                break;
                            case "FocusFindingModel":
                                // Replaces any existing model, so values absent from the file take
                                // FocusFindingModel's defaults rather than the previous ones.
                                FocusFindingModel = new FocusFindingModel();
                                while (reader.Read())
                                {
                                    if (reader.NodeType == XmlNodeType.EndElement) break;

                                    switch (reader.Name)
                                    {
                                        case "MaximumSearchDistance":
                                            // Invariant culture on both sides, so a value such as
                                            // 0.25 keeps its dot in any locale.
                                            FocusFindingModel.MaximumSearchDistance = double.Parse(reader.ReadElementString(), CultureInfo.InvariantCulture);
                                            break;
                                        case "DistanceBetweenConsecutiveFrames":
                                            FocusFindingModel.DistanceBetweenConsecutiveFrames = double.Parse(reader.ReadElementString(), CultureInfo.InvariantCulture);
                                            break;
                                        case "ImageFormat":
                                            // Stored as the enum's int value; the cast accepts any
                                            // integer, even one with no named member.
                                            FocusFindingModel.ImageFormat = (ImageFormatType)int.Parse(reader.ReadElementString());
                                            break;
                                        case "FocusArea":
                                            // A fresh area is created only when the element is
                                            // present; otherwise the new model keeps its default.
                                            FocusFindingModel.FocusArea = new FocusArea();
                                            while (reader.Read())
                                            {
                                                if (reader.NodeType == XmlNodeType.EndElement) break;
                                                switch (reader.Name)
                                                {
                                                    case "X":
                                                        FocusFindingModel.FocusArea.X = int.Parse(reader.ReadElementString());
                                                        break;
                                                    case "Y":
                                                        FocusFindingModel.FocusArea.Y = int.Parse(reader.ReadElementString());
                                                        break;
                                                    case "Width":
                                                        FocusFindingModel.FocusArea.Width = int.Parse(reader.ReadElementString());
                                                        break;
                                                    case "Height":
                                                        FocusFindingModel.FocusArea.Height = int.Parse(reader.ReadElementString());
                                                        break;
                                                }
                                            }
                                            break;
                                    }
                                }
                                break;
                        }
                        break;

                    case XmlNodeType.EndElement:
                        // Matches the root name WriteXml uses for this class; reading stops here,
                        // leaving the reader on this end tag.
                        if (reader.Name == "BaseFiducial")
                            return;

                        break;
                }
            }
        }

        /// <summary>
        /// Element names must match the ones ReadXml switches on. Null image, exposure data and
        /// offset are left out, and reading then keeps whatever was already set.
        /// </summary>
        public virtual void WriteXml(XmlWriter writer)
        {
            // The root element is named after the runtime type, which is "BaseFiducial" for this
            // class.
            writer.WriteStartElement(GetType().Name);
            writer.WriteElementString("FiducialName", FiducialName);
            if (ExposureParameters != null)
                writer.WriteElementString("ExposureParameters", Convert.ToBase64String(ExposureParameters));

            if (FiducialImage != null)
                writer.WriteElementString("FiducialImage", Convert.ToBase64String(FiducialImage));

            if (RelativePositionOffset != null)
                XmlUtils.XmlWriteWithTypeInfo(writer, "RelativePositionOffset", RelativePositionOffset);
            // The int is written with current-culture ToString, which ReadXml's int.Parse reads
            // back.
            writer.WriteElementString("Order", Order.ToString());
            // Written as "True" or "False" for bool.Parse in ReadXml.
            writer.WriteElementString("OverruleFocusSettings", OverruleFocusSettings.ToString());

            if (FocusFindingModel != null)
            {
                writer.WriteStartElement("FocusFindingModel");
                writer.WriteElementString("MaximumSearchDistance", FocusFindingModel.MaximumSearchDistance.ToString(CultureInfo.InvariantCulture));
                writer.WriteElementString("DistanceBetweenConsecutiveFrames", FocusFindingModel.DistanceBetweenConsecutiveFrames.ToString(CultureInfo.InvariantCulture));
                // The enum is written as its number, not its name, to match the int cast in
                // ReadXml.
                writer.WriteElementString("ImageFormat", ((int)FocusFindingModel.ImageFormat).ToString());
                // A model without a focus area (as a new fiducial has) is written without the
                // FocusArea element and reads back without one.
                if (FocusFindingModel.FocusArea != null)
                {
                    writer.WriteStartElement("FocusArea");
                    writer.WriteElementString("X", FocusFindingModel.FocusArea.X.ToString());
                    writer.WriteElementString("Y", FocusFindingModel.FocusArea.Y.ToString());
                    writer.WriteElementString("Width", FocusFindingModel.FocusArea.Width.ToString());
                    writer.WriteElementString("Height", FocusFindingModel.FocusArea.Height.ToString());
                    writer.WriteEndElement(); // FocusArea
                }
                writer.WriteEndElement(); // FocusFindingModel
            }
            writer.WriteEndElement();
        }

        public bool Equals(BaseFiducial other)
        {
            // Only name (ordinal, case-sensitive) and Order are compared. Image, offset, exposure
            // and focus settings are ignored, so two fiducials with the same name and order are
            // equal whatever their images.
            if (this.FiducialName != other.FiducialName) return false;

            if (this.Order != other.Order) return false;
            return true;
        }
    }


    /// <summary>
    /// Compares on Order alone: a lower Order gives -1, an equal one 0 and a higher one 1.
    /// List.Sort with this comparer therefore puts the lowest Order first, so Orders 3, 1, 2 sort
    /// to 1, 2, 3.
    /// </summary>
    public class FiducialOrderComparerDescending : System.Collections.Generic.Comparer<BaseFiducial>
    {
        public override int Compare(BaseFiducial x, BaseFiducial y)
        {
            if (x.Order < y.Order) return -1;

            return x.Order == y.Order ? 0 : 1;
        }
    }

}
