/*
 * Holds a target width and height for resizing the current region and carries them through
 * editing, execution and XML storage. GetUserControl returns a WPF control bound to this instance.
 * HandleImageProcessingCommand reports the settings and passes this instance, with the processing
 * data, to ResizeRegionExecute. WriteXml and ReadXml save and restore both values.
 */
using System;
using System.Windows;
using System.Xml;
using System.Globalization;
using WELRORA.UtilsManaged;
using WELRORA.Halcon.VersionIndependent.ImageProcessingCommandUserInterfaces;

namespace WELRORA.Halcon.VersionIndependent
{
    /// <summary>
    /// disclass resizes the current region
    /// </summary>
    public class ResizeRegionImageProcessingCommand : BaseImageProcessingCommand, IImageProcessingCommand
    {
        /// <summary>
        /// Setters call OnPropertyChanged only on a real change; both values start at zero and are
        /// not checked for sign or range here.
        /// </summary>
        public double Width { get { return _width; } set { if (_width != value) { _width = value; OnPropertyChanged("Width"); } } }
        private double _width;
        public double Height { get { return _height; } set { if (_height != value) { _height = value; OnPropertyChanged("Height"); } } }
        private double _height;

        public IImageProcessingCommand Clone()
        {
            return new ResizeRegionImageProcessingCommand { Width = this.Width, Height = this.Height };
        }

        public UIElement GetUserControl()
        {
            UserControlResizeRegion tmpUserControl = new UserControlResizeRegion();
            tmpUserControl.DataContext = this;
            return tmpUserControl;
        }

        public override void HandleImageProcessingCommand(IIndependentImageProcessingData idprocessData, IViewAreaDrawService drawservice)
        {
            Utils.ReportProgress(String.Format("Execute resize region: {0}", this.ToString()));
            HalconVersionIndependent.GetHalconExecuteImageProcessing().ResizeRegionExecute(this, idprocessData);
        }

        public override string ToString()
        {
            // String.Format without a culture uses the current one, so a Width of 12.5 may show as
            // "12,5" in the log on some locales, while the XML always uses invariant formatting.
            return String.Format("Resize region to a width of {0} pixels and a height of {1} pixels.", Width, Height);
        }

        public override void ReadXml(XmlReader reader)
        {
            // Reads until the end tag ResizeRegionImageProcessingCommand, the name WriteXml
            // writes. Width and Height may come in either order, other elements are skipped, and a
            // missing one keeps its value.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        {
                            switch (reader.Name)
                            {
                                case "Width":
                                    Width = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                    break;
                                case "Height":
                                    Height = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                                    break;
                            }

                            break;
                        }
                    case XmlNodeType.EndElement:
                        {
                            if (reader.Name == "ResizeRegionImageProcessingCommand")
                            {
                                // Moves past the closing tag so the caller's reader continues
                                // after this command.
                                reader.ReadEndElement();
                                return;
                            }

                            break;
                        }
                }
            }
        }

        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(this.GetType().Name);
            // Round-trip "R" format with invariant culture lets double.Parse in ReadXml rebuild
            // the exact values.
            writer.WriteElementString("Width", Width.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("Height", Height.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }
    }
}
