/*
 * Holds the settings of a step that transforms a region into a chosen shape, plus a full-selection
 * flag. When the step runs, it passes itself to the execution object from
 * HalconVersionIndependent. Both settings are change-notifying properties that the user control
 * from GetUserControl binds to directly. WriteXml stores them under an element named after the
 * runtime type, and ReadXml restores them until it meets the command's end tag.
 */
namespace WELRORA.Halcon.VersionIndependent
{
    using System;
    using System.Text;
    using System.Windows;
    using System.Xml;
    using System.Xml.Serialization;
    using System.Xml.Schema;
    using System.Globalization;
    using WELRORA.Halcon.VersionIndependent.ImageProcessingCommandUserInterfaces;
    using WELRORA.BridgeInterfaces;
    using WELRORA.UtilsManaged;
    using WELRORA.SigmaInterfaces;

    /// <summary>
    /// class for TransformRegionImageProcessingCommand
    /// </summary>
    public class TransformRegionImageProcessingCommand : BaseImageProcessingCommand, IImageProcessingCommand
    {
        /// <summary>
        /// ENShapeTypes Shape
        /// </summary>
        private ENShapeTypes _shape = ENShapeTypes.outer_circle;

        /// <summary>
        /// flag for FullSelection
        /// </summary>
        private bool _fullSelection = true;

        /// <summary>
        /// get or specify the shape
        /// </summary>
        public ENShapeTypes Shape
        {
            get { return _shape; }
            set
            {
                if (_shape != value)
                {
                    _shape = value;
                    OnPropertyChanged("Shape");
                }
            }
        }

        /// <summary>
        /// Get or specify the FullSelection flag
        /// </summary>
        public bool FullSelection
        {
            get { return _fullSelection; }
            set
            {
                if (_fullSelection != value)
                {
                    _fullSelection = value;
                    OnPropertyChanged("FullSelection");
                }
            }
        }

        /// <summary>
        /// Handle the image processing
        /// </summary>
        /// <param name="idprocessData">idprocessData</param>
        /// <param name="service">drawservice</param>
        public override void HandleImageProcessingCommand(IIndependentImageProcessingData idprocessData, IViewAreaDrawService service)
        {
            // The progress text names only the shape, because FullSelection is not part of
            // ToString. The default gives "Execute Transform Region: Transform to outer_circle".
            Utils.ReportProgress(string.Format("Execute Transform Region: {0}", this.ToString()));
            HalconVersionIndependent.GetHalconExecuteImageProcessing().TransformRegionExecute(this, idprocessData);
        }

        /// <summary>
        /// Override of ToString 
        /// </summary>
        /// <returns>string</returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(string.Format("Transform to {0}", this.Shape));

            return sb.ToString();
        }

        /// <summary>
        /// Clone the TransformRegionImageProcessingCommand
        /// </summary>
        /// <returns>IImageProcessingCommand</returns>
        public IImageProcessingCommand Clone()
        {
            // Both values are an enum and a bool copied through the setters, so the clone holds no
            // reference shared with this command.
            return new TransformRegionImageProcessingCommand()
            {
                Shape = this.Shape,
                FullSelection = this.FullSelection
            };
        }

        /// <summary>
        /// Get UserControlTransformShape
        /// </summary>
        /// <returns>usercontrol</returns>
        public UIElement GetUserControl()
        {
            // The control binds to this command itself, so changes made in the view apply to it at
            // once.
            return new UserControlTransformShape { DataContext = this };
        }

        /// <summary>
        /// Read
        /// </summary>
        /// <param name="reader">stream</param>
        public override void ReadXml(System.Xml.XmlReader reader)
        {
            // Expects the reader on the command's start tag; each Read moves to the next node and
            // unknown child elements are skipped. Enum.Parse and bool.Parse throw on text they
            // cannot convert.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            case "Shape":
                                this.Shape = (ENShapeTypes)Enum.Parse(typeof(ENShapeTypes), reader.ReadString());
                                break;
                            case "FullSelection":
                                this.FullSelection = bool.Parse(reader.ReadString());
                                break;
                        }

                        break;
                    case XmlNodeType.EndElement:
                        // Stops only at the end tag with the literal class name and consumes it,
                        // leaving the reader after the command.
                        if (reader.Name == "TransformRegionImageProcessingCommand")
                        {
                            reader.ReadEndElement();
                            return;
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// Write
        /// </summary>
        /// <param name="writer">stream</param>
        public override void WriteXml(System.Xml.XmlWriter writer)
        {
            // Always use the typename as root node!
            writer.WriteStartElement(this.GetType().Name);
            // The shape is stored by enum member name, so ReadXml can load it only while that name
            // still exists in ENShapeTypes.
            writer.WriteElementString("Shape", this.Shape.ToString());
            writer.WriteElementString("FullSelection", this.FullSelection.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }
    }
}
