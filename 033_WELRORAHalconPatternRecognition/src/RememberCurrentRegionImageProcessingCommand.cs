/*
 * Saves a snapshot of the current region into a list on the shared ImageProcessingData, so later
 * commands can change InputRegion while earlier states stay available. The command has no
 * settings. Clone returns a fresh instance, WriteXml writes an empty element named after the
 * class, and ReadXml only reads forward to an end tag with that name and consumes it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Windows;
using HalconDotNet;
namespace WELRORA.Halcon.PatternRecognition
{
    public class RememberCurrentRegionImageProcessingCommand : BaseImageProcessingCommand, IImageProcessingCommand
    {
        private ENListeningModes _listenMode;
        public ENListeningModes ListenMode {
            get {
                return _listenMode;
            }
            set {
                if (_listenMode != value) {
                    _listenMode = value;
                    OnPropertyChanged("ListenMode");
                }
            }
        }
        #region IImageProcessingCommand Members

        public UIElement GetUserControl()
        {
            return new ImageProcessingCommandUserInterfaces.UserControlRememberCurrentRegion()
            {
                DataContext = this
            };
        }

        public override void HandleImageProcessingCommand( ImageProcessingData processData, Services.HalconViewAreaDrawService service )
        {
            WELRORA.UtilsManaged.Utils.ReportProgress(ToString());
            // Null or empty regions are not recorded, so each entry added here holds content.
            if (processData.InputRegion != null && !processData.IsRegionEmpty(processData.InputRegion) ) {
                // The list is created on first use and then appended to, so repeated runs collect
                // entries in execution order.
                if (processData.RememberedRegions == null)
                {
                    processData.RememberedRegions = new List<HObject>();
                }
                // A clone is stored instead of InputRegion itself, so later commands that reassign
                // the live region do not replace the remembered one.
                processData.RememberedRegions.Add(processData.InputRegion.Clone());
            }
        }

        public override string ToString()
        {
            StringBuilder output = new StringBuilder();
            output.Append("Remember currently active region");
            return output.ToString();
        }

        public IImageProcessingCommand Clone()
        {
            RememberCurrentRegionImageProcessingCommand clone = new RememberCurrentRegionImageProcessingCommand();
            return clone;
        }
        #endregion

        public override void ReadXml( XmlReader reader )
        {
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.EndElement:
                        if (reader.Name == "RememberCurrentRegionImageProcessingCommand")
                        {
                            reader.ReadEndElement();
                            return;
                        }
                        break;
                }
            }
        }

        public override void WriteXml( XmlWriter writer )
        {
            writer.WriteStartElement(this.GetType().Name);
            writer.WriteEndElement();
        }
    }
}
