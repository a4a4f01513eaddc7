/*
 * A pipeline command that measures a distance or, when Angle is set, an angle between a source
 * region and a target region identified by nullable Guids. TypeNr selects the kind of distance.
 * When executed, the command reports progress and hands itself to the version-specific executor's
 * MeasureDistanceBetweenRegions. It is edited through a view wrapped in a view model and stored as
 * an XML element named after the type.
 */
using System;
using System.Linq;
using System.Windows;
using WELRORA.Halcon.VersionIndependent.ViewModels;
using WELRORA.Halcon.VersionIndependent.Views;
using System.Xml;
using WELRORA.UtilsManaged;
using System.Globalization;

namespace WELRORA.Halcon.VersionIndependent
{
    public class MeasureDistancesOrAnglesBetweenRegions : BaseImageProcessingCommand, IImageProcessingCommand
    {
        /// <summary>
        /// Starts at the TypeNr of the first entry in AvailableDistanceTypes.DistanceTypes.
        /// </summary>
        private int _typeNr = AvailableDistanceTypes.DistanceTypes.FirstOrDefault().TypeNr;

        private bool _angle;
        /// <summary>
        /// Null means no region is chosen yet. Source and Target are written to XML only when they
        /// have a value.
        /// </summary>
        private Guid? _source;
        private Guid? _target;

        public bool Angle
        {
            get
            {
                return _angle;
            }
            set
            {
                if (_angle != value)
                {
                    _angle = value;
                    OnPropertyChanged("Angle");
                }
            }
        }
        
        public Guid? Source
        {
            get
            {
                return _source;
            }
            set
            {
                if (_source != value)
                {
                    _source = value;
                    OnPropertyChanged("Source");
                }
            }
        }
        public Guid? Target
        {
            get
            {
                return _target;
            }
            set
            {
                if (_target != value)
                {
                    _target = value;
                    OnPropertyChanged("Target");
                }
            }
        }
        public int TypeNr
        {
            get
            {
                return _typeNr;
            }
            set
            {
                if (_typeNr != value)
                {
                    _typeNr = value;
                    OnPropertyChanged("TypeNr");
                }
            }
        }
        #region IClone
        /// <summary>
        /// Creates a new command with the same Source, Target, TypeNr and Angle.
        /// </summary>
        public IImageProcessingCommand Clone()
        {
            return new MeasureDistancesOrAnglesBetweenRegions
            {
                Source = Source,
                Target=Target,
                TypeNr=TypeNr,
                Angle=Angle
            };
        }
        #endregion
        #region ICommand

        /// <summary>
        /// Unlike the simpler commands, the view is bound to a new
        /// ViewModelMeasureDistancesOrAnglesBetweenRegions that wraps this instance, not to the
        /// command itself.
        /// </summary>
        public UIElement GetUserControl()
        {
            var viewModel = new ViewModelMeasureDistancesOrAnglesBetweenRegions(this);
            return new ViewMeasureDistancesOrAnglesBetweenRegions { DataContext = viewModel };
        }

        /// <summary>
        /// drawservice is not forwarded; the executor receives only this command and the processing
        /// data.
        /// </summary>
        public override void HandleImageProcessingCommand(IIndependentImageProcessingData idprocessData, IViewAreaDrawService drawservice)
        {
            Utils.ReportProgress(string.Format("Execute measure distance between 2 remembered regions: {0}", this.ToString()));
            HalconVersionIndependent.GetHalconExecuteImageProcessing().MeasureDistanceBetweenRegions(this, idprocessData);
        }
        #endregion
        #region xml stuff
        /// <summary>
        /// Reads child elements in any order until this command's own end element, then returns.
        /// Missing Source or Target stay null, and unknown elements are ignored.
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
                            case "Source":
                                // Guid.Parse throws FormatException on malformed text; the round
                                // trip works because WriteXml writes the Guid's own ToString form.
                                Source = Guid.Parse(reader.ReadString());
                                break;
                            case "Target":
                                Target = Guid.Parse(reader.ReadString());
                                break;
                            case "TypeNr":
                                TypeNr = int.Parse(reader.ReadString());
                                break;
                            case "Angle":
                                Angle = bool.Parse(reader.ReadString());
                                break;
                        }
                        break;
                    case XmlNodeType.EndElement:
                        // Consuming this end element leaves the reader where
                        // ImageProcessingProgram expects it for the next command.
                        if (reader.Name == "MeasureDistancesOrAnglesBetweenRegions")
                        {
                            reader.ReadEndElement();
                            return;
                        }
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// Optional Guids are left out when null, so reading the element back leaves them null.
        /// </summary>
        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(GetType().Name);
            if (Source != null)
            {
                writer.WriteElementString("Source", Source.ToString());
            }
            if (Target != null)
            {
                writer.WriteElementString("Target", Target.ToString());
            }
            // TypeNr is written as a plain integer, and int.Parse reads it back in ReadXml.
            writer.WriteElementString("TypeNr", TypeNr.ToString());
            writer.WriteElementString("Angle", Angle.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }
        #endregion
    }
}
