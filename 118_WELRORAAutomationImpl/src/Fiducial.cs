/*
 * Holds one fiducial's recognition data (offsets, opaque parameter and exposure blobs, image,
 * relative offset, focus settings, order and result) and moves it to and from XML. Most scalar
 * properties raise change notifications when set. WriteXml emits a Fiducial element with byte
 * arrays as Base64 text and doubles in invariant round-trip format, and ReadXml walks the child
 * elements back until the closing Fiducial tag. ReadFiducialsListFromXML and
 * WriteFiducialstListToXML repeat this per item inside a container element the caller opens, and
 * ExportFiducial and ImportFiducial do the same for a single file. Equality looks at only a subset
 * of the fields, and the comparer looks only at Order.
 */
using System.Xml.Serialization;
using WELRORA.AutomationImpl;
using WELRORA.AutoFocus.Models;
using System.Xml.Schema;
using System.Xml;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Windows.Controls;
using WELRORA.BridgeInterfaces;
using WELRORA.MoveApi;
using WELRORA.NuGet.CameraService.Common.Models;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.AutomationImpl
{
    /// <summary>
    /// A helper class which holds all information about a fiducial.
    /// </summary>
    public class Fiducial : SimpleINotifyPropertyChangedImplementation, IXmlSerializable, IEquatable<Fiducial>
    {
        /// <summary>
        /// A newly constructed fiducial reports NotUsed until a result is assigned or read from
        /// XML.
        /// </summary>
        private ENFiducialresults _fiducialresult = ENFiducialresults.NotUsed;
        private double? _offsetX;
        private double? _offsetY;
        private string _fiducialName;
        private int _order;
        private byte[] _fiducialParameters;
        private bool _overruleFocusSettings;
        private FocusFindingModel _focusFindingModel;

        /// <summary>
        /// Initializes a new instance of <see cref="Fiducial"/>.
        /// </summary>
        /// <param name="name">Default name of the fiducial.</param>
        /// <param name="cnt">Number of the fiducial.</param>
        public Fiducial(string name, int cnt)
        {
            // The name joins the given name and the counter with a space, so name "Base" and cnt 2
            // give "Base 2".
            var newName = $"{name} {cnt}";
            // Because _order starts at 0, a cnt of 0 leaves Order unchanged and raises no
            // notification.
            Order = cnt;
            FiducialName = newName;
        }

        /// <summary>
        /// Null means no X offset is set, and WriteXml then omits the element. The setter raises a
        /// notification on every assignment, even when the value is unchanged.
        /// </summary>
        public double? OffsetX
        {
            get => _offsetX;
            set
            {
                _offsetX = value;
                OnPropertyChanged("OffsetX");
            }
        }

        /// <summary>
        /// Follows the same rules as OffsetX: null omits the element on write, and every assignment
        /// notifies.
        /// </summary>
        public double? OffsetY
        {
            get => _offsetY;
            set
            {
                _offsetY = value;
                OnPropertyChanged("OffsetY");
            }
        }

        /// <summary>
        /// Raises a notification only when the string actually changes, using ordinal string
        /// equality.
        /// </summary>
        public string FiducialName
        {
            get => _fiducialName;
            set
            {
                if (_fiducialName == value)
                    return;
                _fiducialName = value;
                OnPropertyChanged("FiducialName");
            }
        }

        /// <summary>
        /// ReadFiducialsListFromXML treats 0 as unset and replaces it with the item's 1-based
        /// position in the list.
        /// </summary>
        public int Order
        {
            get => _order;
            set
            {
                if (_order == value)
                    return;
                _order = value;
                OnPropertyChanged("Order");
            }
        }

        /// <summary>
        /// Opaque bytes stored as Base64 text in XML. They are not part of equality.
        /// </summary>
        public byte[] ExposureParameters { get; set; }


        /// <summary>
        /// Assigning null is ignored with a trace message, and the previous blob stays in place.
        /// Non-null values are stored without a change notification.
        /// </summary>
        public byte[] TheFiducialParameters
        {
            get => _fiducialParameters;
            set
            {
                if (value == null)
                {
                    Trace.WriteLine("||> Fiducial parameter that is saved is empty. Saving is skipped.");
                    return;
                }

                _fiducialParameters = value;
            }
        }

        /// <summary>
        /// Image bytes, written as Base64 only when non-null and ignored by Equals.
        /// </summary>
        public byte[] FiducialImage { get; set; }

        /// <summary>
        /// Written as the enum member name and parsed back by name with Enum.Parse.
        /// </summary>
        public ENFiducialresults FiducialResult
        {
            get => _fiducialresult;
            set
            {
                if (_fiducialresult == value)
                    return;
                _fiducialresult = value;
                OnPropertyChanged("FiducialResult");
            }
        }

        /// <summary>
        /// Written through XmlUtils.XmlWriteWithTypeInfo and read back with Position.FromXml. It is
        /// omitted from XML when null.
        /// </summary>
        public Position RelativePositionOffset { get; set; }

        public bool OverruleFocusSettings
        {
            get => _overruleFocusSettings;
            set
            {
                if (value == _overruleFocusSettings)
                    return;
                _overruleFocusSettings = value;
                OnPropertyChanged("OverruleFocusSettings");
            }
        }

        /// <summary>
        /// Compares references, so assigning the same instance raises no notification, while a
        /// different instance with equal contents does.
        /// </summary>
        public FocusFindingModel FocusFindingModel
        {
            get => _focusFindingModel;
            set
            {
                if (_focusFindingModel == value)
                    return;
                _focusFindingModel = value;
                OnPropertyChanged("FocusFindingModel");
            }
        }

        /// <summary>
        /// Resource string used as the name prefix for base fiducials, both by the list reader and
        /// by FiducialParameters.
        /// </summary>
        public static string BaseFiducialName => Resources.Base_Fiducial_Name;

        public static string RotationalFiducialName => Resources.Rotational_Fiducial_Name;

        /// <summary>
        /// Reads the fiducials from XML.
        /// </summary>
        /// <returns>A list of fiducials if they can be read, else null.</returns>
        public static List<Fiducial> ReadFiducialsListFromXML(XmlReader reader, string endelement, string name)
        {
            // A null reader yields null rather than an empty list, so callers must handle both
            // outcomes.
            if (reader == null)
                return null;

            List<Fiducial> list = new List<Fiducial>();
            // Expects the reader on the container's start element. Each Read steps through its
            // content until the end element named by endelement appears.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.Name == nameof(Fiducial))
                        {
                            // The default name uses the zero-based count, so the third item is
                            // named "name 2" unless its XML supplies a FiducialName.
                            var fid = new Fiducial(name, list.Count);
                            // Order is cleared so that the check below can tell whether the XML
                            // carried an Order element.
                            fid.Order = 0;
                            fid.ReadXml(reader);
                            // A missing or zero Order falls back to the 1-based position: the
                            // third item, read when list.Count is 2, gets Order 3. A stored 0 is
                            // treated the same as a missing value.
                            if (fid.Order == 0)
                            {
                                fid.Order = list.Count + 1;
                            }
                            list.Add(fid);
                        }
                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Name == endelement)
                            return list;
                        break;
                }
            }
            // Reached only when the input ends before the container's end element, in which case
            // the partial list is discarded.
            return null;
        }

        public static void WriteFiducialstListToXML(List<Fiducial> fiducials, XmlWriter writer)
        {
            // A null list writes nothing. Items are written in list order with no wrapper, so the
            // caller must open and close the container element.
            if (fiducials == null)
                return;
            foreach (var fiducial in fiducials)
            {
                fiducial.WriteXml(writer);
            }
        }

        /// <summary>
        /// Exports the fiducial.
        /// </summary>
        /// <param name="pathFileName">Name of the file.</param>
        public void ExportFiducial(string pathFileName)
        {
            // The writer settings come from Utils.MyXmlWriterSettings, and disposing the writer
            // flushes the file.
            using (XmlWriter writer = XmlWriter.Create(pathFileName, Utils.MyXmlWriterSettings))
            {
                WriteXml(writer);
            }
        }

        /// <summary>
        /// Imports the fiducial.
        /// </summary>
        /// <param name="pathFileName">Name of the file.</param>
        public void ImportFiducial(string pathFileName)
        {
            // A missing file is silently ignored, and the current values stay untouched.
            if (!File.Exists(pathFileName))
                return;

            using (XmlReader reader = XmlReader.Create(pathFileName))
            {
                // The new reader starts before the root, so ReadXml's first Read lands on the
                // Fiducial element. Properties whose elements are absent from the file keep their
                // current values.
                ReadXml(reader);
            }
        }

        public XmlSchema GetSchema()
        {
            // Returns null, as IXmlSerializable allows, so no schema is published.
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // Returns at the closing Fiducial tag. Any property whose element never appears keeps
            // the value it had before the call.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // Read all fiducial variables.
                        switch (reader.Name)
                        {
                            case "OffsetX":
                                // Doubles are parsed with the invariant culture, matching the "R"
                                // invariant format that WriteXml uses.
                                OffsetX = double.Parse(reader.ReadElementString(), CultureInfo.InvariantCulture);
                                break;
                            case "OffsetY":
                                OffsetY = double.Parse(reader.ReadElementString(), CultureInfo.InvariantCulture);
                                break;
                            case "FiducialName":
                                FiducialName = reader.ReadElementString();
                                break;
                            case "ExposureParameters":
                                ExposureParameters = Convert.FromBase64String(reader.ReadElementString());
                                break;
                            case "TheFiducialParameters":
                                TheFiducialParameters = Convert.FromBase64String(reader.ReadElementString());
                                break;
                            case "FiducialImage":
                                FiducialImage = Convert.FromBase64String(reader.ReadElementString());
                                break;
                            case "RelativePositionOffset":
                                RelativePositionOffset = Position.FromXml(reader);
                                break;
                            case "Order":
                                // Order and the FocusArea integers are parsed with the current
                                // culture, matching the culture-less ToString calls in WriteXml.
                                Order = int.Parse(reader.ReadElementString());
                                break;
                            case "OverruleFocusSettings":
                                // bool.Parse accepts the "True"/"False" text that bool.ToString
                                // writes.
                                OverruleFocusSettings = bool.Parse(reader.ReadElementString());
                                break;
                            case "FiducialResult":
                                FiducialResult = (ENFiducialresults)Enum.Parse(typeof(ENFiducialresults), reader.ReadElementString());
                                break;
                            case "FocusFindingModel":
                                {
                                    // Replaces any existing model with a new instance, then reads
                                    // its children until the model's closing tag.
                                    FocusFindingModel = new FocusFindingModel();
                                    while (reader.Read())
                                    {
                                        if (reader.NodeType == XmlNodeType.Element)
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
                                                    // ImageFormat is stored as its integer value rather
                                                    // than its name, and cast back here.
                                                    FocusFindingModel.ImageFormat = (ImageFormatType)int.Parse(reader.ReadElementString());
                                                    break;
                                                case "FocusArea":
                                                    // The FocusArea children are read in a nested loop
                                                    // that stops at the first end element. That element
                                                    // is FocusArea's own closing tag, because
                                                    // ReadElementString consumes each leaf's end tag.
                                                    FocusFindingModel.FocusArea = new FocusArea();
                                                    while (reader.Read())
                                                    {
                                                        if (reader.NodeType == XmlNodeType.Element)
                                                        {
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
                                                        else if (reader.NodeType == XmlNodeType.EndElement)
                                                        {
                                                            break;
                                                        }
                                                    }
                                                    break;
                                            }
                                        }
                                        else if (reader.NodeType == XmlNodeType.EndElement)
                                        {
                                            // This end element is FocusFindingModel's closing tag,
                                            // because the nested loop already consumed
                                            // FocusArea's.
                                            break;
                                        }
                                    }
                                    break;
                                }
                        }
                        break;
                    case XmlNodeType.EndElement:
                        // Only the Fiducial end tag ends reading, and other end tags are stepped
                        // over.
                        if (reader.Name == nameof(Fiducial))
                            return;
                        break;
                }
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            // The element is named after the runtime type, which for Fiducial matches the name
            // that ReadXml and the list reader look for.
            writer.WriteStartElement(GetType().Name);

            if (OffsetX.HasValue)
            {
                // The "R" round-trip format keeps every digit, so a value read back compares equal
                // in Equals.
                writer.WriteElementString(nameof(OffsetX), OffsetX.Value.ToString("R", CultureInfo.InvariantCulture));
            }
            if (OffsetY.HasValue)
            {
                writer.WriteElementString(nameof(OffsetY), OffsetY.Value.ToString("R", CultureInfo.InvariantCulture));
            }
            writer.WriteElementString(nameof(FiducialName), FiducialName);
            if (ExposureParameters != null)
            {
                writer.WriteElementString(nameof(ExposureParameters), Convert.ToBase64String(ExposureParameters));
            }

            if (TheFiducialParameters != null)
            {
                writer.WriteElementString(nameof(TheFiducialParameters), Convert.ToBase64String(TheFiducialParameters));
            }
            if (FiducialImage != null)
            {
                writer.WriteElementString(nameof(FiducialImage), Convert.ToBase64String(FiducialImage));
            }

            if (RelativePositionOffset != null)
            {
                XmlUtils.XmlWriteWithTypeInfo(writer, nameof(RelativePositionOffset), RelativePositionOffset);
            }

            // Order, OverruleFocusSettings and FiducialResult are always written, unlike the
            // optional fields above.
            writer.WriteElementString(nameof(Order), Order.ToString());

            writer.WriteElementString(nameof(OverruleFocusSettings), OverruleFocusSettings.ToString());

            // Written as a nested block that mirrors the nested loops in ReadXml. The focus
            // doubles use the default format with the invariant culture.
            if (FocusFindingModel != null)
            {
                writer.WriteStartElement(nameof(FocusFindingModel));
                writer.WriteElementString(nameof(FocusFindingModel.MaximumSearchDistance), FocusFindingModel.MaximumSearchDistance.ToString(CultureInfo.InvariantCulture));
                writer.WriteElementString(nameof(FocusFindingModel.DistanceBetweenConsecutiveFrames), FocusFindingModel.DistanceBetweenConsecutiveFrames.ToString(CultureInfo.InvariantCulture));
                writer.WriteElementString(nameof(FocusFindingModel.ImageFormat), ((int)FocusFindingModel.ImageFormat).ToString());
                writer.WriteStartElement(nameof(FocusFindingModel.FocusArea));
                writer.WriteElementString("X", FocusFindingModel.FocusArea.X.ToString());
                writer.WriteElementString("Y", FocusFindingModel.FocusArea.Y.ToString());
                writer.WriteElementString("Width", FocusFindingModel.FocusArea.Width.ToString());
                writer.WriteElementString("Height", FocusFindingModel.FocusArea.Height.ToString());
                writer.WriteEndElement(); // FocusArea
                writer.WriteEndElement(); // FocusFindingModel
            }

            writer.WriteElementString(nameof(FiducialResult), FiducialResult.ToString());

            writer.WriteEndElement();
        }

        /// <summary>
        /// Compares only name, offsets, order and result, and ignores the blobs, image, relative
        /// offset and focus settings. Nullable offsets are equal when both are null or both hold
        /// the same value.
        /// </summary>
        public bool Equals(Fiducial other)
        {
            if (FiducialName != other.FiducialName)
                return false;
            
            if (OffsetX != other.OffsetX)
                return false;
            
            if (OffsetY != other.OffsetY)
                return false;
            
            if (Order != other.Order)
                return false;
            
            if (FiducialResult != other.FiducialResult)
                return false;
            
            return true;
        }
    }

    public class FiducialOrderComparerDescending : Comparer<Fiducial>
    {
        /// <summary>
        /// Sorts by ascending Order, so Orders 3, 1, 2 sort to 1, 2, 3. Equal Orders compare as 0.
        /// </summary>
        public override int Compare(Fiducial x, Fiducial y)
        {
            if (x.Order < y.Order)
                return -1;
            
            if (x.Order == y.Order)
                return 0;
            
            return 1;
        }
    }
}
