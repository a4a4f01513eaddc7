/*
 * A pipeline command that measures area, width, height and/or angle. It works either on the
 * current input regions or on a remembered region chosen by Source. Combine and Label are passed
 * along to the version-specific executor, which does the measuring. ToString builds a readable
 * summary, looking up the remembered region's label in the shared
 * ImageProcessingProgram.RememberRegionCommands. Settings are stored as an XML element named after
 * the type.
 */
using System;
using System.Windows;
using System.Xml;
using System.Linq;
using WELRORA.Halcon.VersionIndependent.ImageProcessingCommandUserInterfaces;
using WELRORA.Halcon.VersionIndependent.Views;
using System.Globalization;
using WELRORA.UtilsManaged;

namespace WELRORA.Halcon.VersionIndependent
{
        public class MeasureSizeAreaOrAngle : BaseImageProcessingCommand, IImageProcessingCommand
        {
            /// <summary>
            /// When false, the command works on the current input regions and Source is not
            /// consulted by ToString.
            /// </summary>
            private bool _useRememberedRegions;
            /// <summary>
            /// The GuID of a remembered region command; it is matched against
            /// ImageProcessingProgram.RememberRegionCommands.
            /// </summary>
            private Guid? _source;
            private bool _measureArea;
            private bool _measureWidth;
            private bool _measureHeight;
            private bool _measureAngle;
            /// <summary>
            /// Free text used in the summary and written to XML as it is.
            /// </summary>
            private string _label;
            private bool _combine;

            public bool UseRememberedRegions
            {
                get { return _useRememberedRegions; }
                set
                {
                    if (_useRememberedRegions != value)
                    {
                        _useRememberedRegions = value;
                        OnPropertyChanged("UseRememberedRegions");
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
            public bool MeasureArea
            {
                get { return _measureArea;}
                set
                {
                    if (_measureArea != value)
                    {
                        _measureArea = value;
                        OnPropertyChanged("MeasureArea");
                    }
                }
            }
            public bool MeasureWidth
            {
                get { return _measureWidth; }
                set
                {
                    if (_measureWidth != value)
                    {
                        _measureWidth = value;
                        OnPropertyChanged("MeasureWidth");
                    }
                }
            }
            public bool MeasureHeight
            {
                get { return _measureHeight; }
                set
                {
                    if (_measureHeight != value)
                    {
                        _measureHeight = value;
                        OnPropertyChanged("MeasureHeight");
                    }
                }
            }
            public bool MeasureAngle
            {
                get { return _measureAngle; }
                set
                {
                    if (_measureAngle != value)
                    {
                        _measureAngle = value;
                        OnPropertyChanged("MeasureAngle");
                    }
                }
            }

            public string Label
            {
                get { return _label; }
                set
                {
                    if (_label != value)
                    {
                        _label = value;
                        OnPropertyChanged("Label");
                    }
                }
            }

            public bool Combine
            {
                get
                {
                    return _combine;
                }
                set
                {
                    if (_combine != value)
                    {
                        _combine = value;
                        OnPropertyChanged("Combine");
                    }
                }
            }

            /// <summary>
            /// The executor receives this command and the processing data; drawservice is not
            /// passed on.
            /// </summary>
            public override void HandleImageProcessingCommand(IIndependentImageProcessingData idprocessData, IViewAreaDrawService drawservice)
            {
            Utils.ReportProgress(string.Format("Execute measure size, area or angle: {0}", ToString()));
                HalconVersionIndependent.GetHalconExecuteImageProcessing().MeasureSizeAreaOrAngleExecute(this, idprocessData);
            }


            /// <summary>
            /// Example: Label "gap", UseRememberedRegions false, Combine true, MeasureArea and
            /// MeasureWidth true gives "Measure 'gap', current input regions, combine, area,
            /// width".
            /// </summary>
            public override string ToString()
            {
                // When UseRememberedRegions is true and no remembered command has a GuID equal to
                // Source, the lookup gives null. That null concatenates as empty text, producing
                // "Measure 'gap', , combine...".
                var remRegion=UseRememberedRegions?(ImageProcessingProgram.RememberRegionCommands.FirstOrDefault(r => r.GuID == Source)?.Label):"current input regions";
                return "Measure '" + Label + "', "+remRegion+(Combine? ", combine":", do not combine")+
                    (MeasureArea ? ", area" : "")
                    + (MeasureWidth ? ", width" : "")
                    + (MeasureHeight ? ", height" : "")
                    + (MeasureAngle ? ", angle" : "")
                    ;
            }
            #region IClone
            /// <summary>
            /// Copies all eight settings into a new command.
            /// </summary>
            public IImageProcessingCommand Clone()
            {
                return new MeasureSizeAreaOrAngle
                {
                    UseRememberedRegions=this.UseRememberedRegions,
                    MeasureArea = this.MeasureArea,
                    MeasureWidth = this.MeasureWidth,
                    MeasureHeight = this.MeasureHeight,
                    MeasureAngle=this.MeasureAngle,
                    Label=this.Label,
                    Source=this.Source,
                    Combine=this.Combine
                };
            }
            #endregion
            /// <summary>
            /// A new view is created on each call, with this command as its DataContext.
            /// </summary>
            public UIElement GetUserControl()
            {
                return new ViewMeasureSizeOrArea { DataContext = this };
            }
            #region xml stuff
            /// <summary>
            /// Reads child elements in any order until this command's own end element, then
            /// returns. Unknown elements are ignored, and missing ones keep their current values.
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
                                case "MeasureArea":
                                    MeasureArea = bool.Parse(reader.ReadString());
                                    break;
                                case "MeasureWidth":
                                    MeasureWidth = bool.Parse(reader.ReadString());
                                    break;
                                case "MeasureHeight":
                                    MeasureHeight = bool.Parse(reader.ReadString());
                                    break;
                                case "MeasureAngle":
                                    MeasureAngle = bool.Parse(reader.ReadString());
                                    break;
                                case "Label":
                                    Label = reader.ReadString();
                                    break;
                                case "Source":
                                    // Guid.Parse throws FormatException on text that is not a
                                    // Guid.
                                    Source = Guid.Parse(reader.ReadString());
                                    break;
                                case "UseRememberedRegions":
                                UseRememberedRegions = bool.Parse(reader.ReadString());
                                    break;
                                case "Combine":
                                    Combine = bool.Parse(reader.ReadString());
                                break;
                            }
                            break;
                        case XmlNodeType.EndElement:
                            // Consuming the end element hands the reader back to
                            // ImageProcessingProgram at the next sibling.
                            if (reader.Name == "MeasureSizeAreaOrAngle")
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
            /// The booleans are written with the invariant culture so bool.Parse in ReadXml reads
            /// them back. The element order here does not matter to ReadXml.
            /// </summary>
            public override void WriteXml(XmlWriter writer)
            {
                writer.WriteStartElement(GetType().Name);
            writer.WriteElementString("MeasureArea", MeasureArea.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("MeasureWidth", MeasureWidth.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("MeasureHeight", MeasureHeight.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("MeasureAngle", MeasureAngle.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("UseRememberedRegions", UseRememberedRegions.ToString(CultureInfo.InvariantCulture));
                writer.WriteElementString("Combine", Combine.ToString(CultureInfo.InvariantCulture));
                writer.WriteElementString("Label", Label);
                // Source is written only when set, so a command without a remembered region reads
                // back with Source null.
                if (Source!=null)
                {
                    writer.WriteElementString("Source", Source.ToString());
                }
                writer.WriteEndElement();
            }

            #endregion
        }
}
