/*
 * Holds the settings of a hole-filling step and runs it through the registered Halcon executor.
 * FillWithShape chooses between filling every hole and filling only the holes whose Feature lies
 * between Min and Max. The other settings are kept, copied and saved even while unused, so
 * switching the flag back brings them back. ToString gives the progress text, and WriteXml and
 * ReadXml store all four settings with invariant culture.
 */
using System;
using System.Globalization;
using System.Xml;
using WELRORA.UtilsManaged;

namespace WELRORA.Halcon.VersionIndependent
{
    /// <summary>
    /// Fills the holes of the current region: all of them, or (FillWithShape) only those whose
    /// Feature lies between Min and Max.
    /// </summary>
    public class FillUpShapeImageProcessingCommand : BaseImageProcessingCommand, IImageProcessingCommand
    {
        private bool _fillWithShape;
        public bool FillWithShape
        {
            get { return _fillWithShape; }
            set { if (_fillWithShape != value) { _fillWithShape = value; OnPropertyChanged(nameof(FillWithShape)); } }
        }

        private ENFeatures _feature = ENFeatures.area;
        public ENFeatures Feature
        {
            get { return _feature; }
            set { if (_feature != value) { _feature = value; OnPropertyChanged(nameof(Feature)); } }
        }

        /// <summary>
        /// No setter compares Min with Max, so each is stored exactly as given.
        /// </summary>
        private double _min = 1;
        public double Min
        {
            get { return _min; }
            set { if (_min != value) { _min = value; OnPropertyChanged(nameof(Min)); } }
        }

        private double _max = 100;
        public double Max
        {
            get { return _max; }
            set { if (_max != value) { _max = value; OnPropertyChanged(nameof(Max)); } }
        }

        public System.Windows.UIElement GetUserControl()
        {
            return new ImageProcessingCommandUserInterfaces.UserControlFillUpRegion() { DataContext = this };
        }

        /// <summary>
        /// Needs a Halcon plug-in registered through SetHalconVersionDependent, because the
        /// executor is fetched again at each run.
        /// </summary>
        public override void HandleImageProcessingCommand(IIndependentImageProcessingData idprocessData, IViewAreaDrawService drawservice)
        {
            Utils.ReportProgress(string.Format("Execute fill up: {0}", this.ToString()));
            HalconVersionIndependent.GetHalconExecuteImageProcessing().FillUpShapeExecution(this, idprocessData);
        }

        public override string ToString()
        {
            // With the flag off, the text is always "Fill up all holes", whatever Feature, Min and
            // Max hold. With the flag on and the defaults, it reads "Fill up holes with area from
            // 1 to 100".
            return FillWithShape
                ? string.Format("Fill up holes with {0} from {1} to {2}", Feature, Min.ToString(CultureInfo.InvariantCulture), Max.ToString(CultureInfo.InvariantCulture))
                : "Fill up all holes";
        }

        public IImageProcessingCommand Clone()
        {
            return new FillUpShapeImageProcessingCommand() { FillWithShape = FillWithShape, Feature = Feature, Min = Min, Max = Max };
        }

        /// <summary>
        /// bool.Parse accepts True or False in any letter case, which is how WriteXml writes them;
        /// any other text throws. Reading ends after this class's closing tag has been consumed.
        /// </summary>
        public override void ReadXml(XmlReader reader)
        {
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            case "FillWithShape": FillWithShape = bool.Parse(reader.ReadString()); break;
                            case "Feature": Feature = (ENFeatures)Enum.Parse(typeof(ENFeatures), reader.ReadString()); break;
                            case "Min": Min = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture); break;
                            case "Max": Max = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture); break;
                        }
                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Name == "FillUpShapeImageProcessingCommand")
                        {
                            reader.ReadEndElement();
                            return;
                        }
                        break;
                }
            }
        }

        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(this.GetType().Name);
            writer.WriteElementString("FillWithShape", FillWithShape.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("Feature", Feature.ToString());
            writer.WriteElementString("Min", Min.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("Max", Max.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }
    }
}
