/*
 * Filters the current HALCON region by the size of its connected parts.
 * HandleImageProcessingCommand runs the enabled criteria in a fixed order: width, then height,
 * then area. For each one it splits processData.InputRegion into connected components, keeps the
 * components whose feature lies in the configured range, and merges them back into one region that
 * replaces InputRegion. Each later criterion therefore sees only what the earlier ones kept. The
 * Check flags and Min/Max bounds are bindable properties edited through the control from
 * GetUserControl, copied by Clone, written as child elements by WriteXml and restored by ReadXml.
 */
using System.Windows;
using System.Xml;
using HalconDotNet;
using System.Windows.Controls;
using System.Globalization;
using WELRORA.Halcon.PatternRecognition.ImageProcessingCommandUserInterfaces;
namespace WELRORA.Halcon.PatternRecognition
{
    public class RegionSelectionSizeOrArea : BaseImageProcessingCommand, IImageProcessingCommand
    {
        #region fields
        /// <summary>
        /// Each criterion is a flag plus an inclusive range, and the range is applied only while
        /// its flag is true; the bounds of a disabled criterion are kept but have no effect on the
        /// region.
        /// </summary>
        private bool _checkWidth;
        private double _minWidth;
        private double _maxWidth;
        private bool _checkHeight;
        private double _minHeight;
        private double _maxHeight;
        private bool _checkArea;
        private double _minArea;
        private double _maxArea;
        /// <summary>
        /// Exposed through ListenMode; HandleImageProcessingCommand does not read it.
        /// </summary>
        private ENListeningModes _listenMode;
        #endregion

        #region properties
		
        /// <summary>
        /// Setters raise PropertyChanged only when the value really changes, so the bound control
        /// does not react when a value is assigned again unchanged, for example by ReadXml or
        /// Clone.
        /// </summary>
        public bool CheckWidth
        {
            get
            {
                return _checkWidth;
            }
            set
            {
                if (_checkWidth != value)
                {
                    _checkWidth = value;
                    OnPropertyChanged("CheckWidth");
                }
            }
        }

        public double MinWidth
        {
            get
            {
                return _minWidth;
            }
            set
            {
                if (_minWidth != value)
                {
                    _minWidth = value;
                    OnPropertyChanged("MinWidth");
                }
            }
        }

        public double MaxWidth
        {
            get
            {
                return _maxWidth;
            }
            set
            {
                if (_maxWidth != value)
                {
                    _maxWidth = value;
                    OnPropertyChanged("MaxWidth");
                }
            }
        }

        public bool CheckHeight
        {
            get
            {
                return _checkHeight;
            }
            set
            {
                if (_checkHeight != value)
                {
                    _checkHeight = value;
                    OnPropertyChanged("CheckHeight");
                }
            }
        }

        public double MinHeight
        {
            get
            {
                return _minHeight;
            }
            set
            {
                if (_minHeight != value)
                {
                    _minHeight = value;
                    OnPropertyChanged("MinHeight");
                }
            }
        }

        public double MaxHeight
        {
            get
            {
                return _maxHeight;
            }
            set
            {
                if (_maxHeight != value)
                {
                    _maxHeight = value;
                    OnPropertyChanged("MaxHeight");
                }
            }
        }

        public bool CheckArea
        {
            get
            {
                return _checkArea;
            }
            set
            {
                if (_checkArea != value)
                {
                    _checkArea = value;
                    OnPropertyChanged("CheckArea");
                }
            }
        }

        /// <summary>
        /// Area is the pixel count of each connected component, so these bounds are in square
        /// pixels, unlike the width and height bounds, which are in pixels.
        /// </summary>
        public double MinArea
        {
            get
            {
                return _minArea;
            }
            set
            {
                if (_minArea != value)
                {
                    _minArea = value;
                    OnPropertyChanged("MinArea");
                }
            }
        }

        public double MaxArea
        {
            get
            {
                return _maxArea;
            }
            set
            {
                if (_maxArea != value)
                {
                    _maxArea = value;
                    OnPropertyChanged("MaxArea");
                }
            }
        }

        public ENListeningModes ListenMode
        {
            get
            {
                return _listenMode;
            }
            set
            {
                if (_listenMode != value)
                {
                    _listenMode = value;
                    OnPropertyChanged("ListenMode");
                }
            }

        }
	
        #endregion

        /// <summary>
        /// The new control gets this instance as its DataContext, so its bindings resolve against
        /// these properties.
        /// </summary>
        public UIElement GetUserControl()
        {
            return new UserControlRegionSelectionSizeArea()
            {
               DataContext = this
            };
        }
        public override void HandleImageProcessingCommand(ImageProcessingData processData, Services.HalconViewAreaDrawService service)
        {
             WELRORA.UtilsManaged.Utils.ReportProgress(string.Format("Execute region selection based on width, height and/or area: {0}", this.ToString()));
             // With nothing to filter, InputRegion is left as it is and none of the criteria run.
             if (processData.IsRegionEmpty(processData.InputRegion)) {
                 return;
             }

            if (CheckWidth == true)
            {
                HObject connectedRegions;
                // Connection splits the region into its connected components, so each blob is
                // judged on its own instead of by the extent of the whole region.
                HOperatorSet.Connection(processData.InputRegion, out connectedRegions);
                // If splitting yields nothing, InputRegion is left unchanged and the next
                // criterion still receives it.
                if (connectedRegions != null && !processData.IsRegionEmpty(connectedRegions))
                {
                    HObject selectRegion;
                    // With a single feature the "and" operator has no effect, and a component is
                    // kept when MinWidth <= width <= MaxWidth. Example: components 8, 25 and 60
                    // pixels wide with bounds 10 and 50 leave only the 25-pixel one.
                    HOperatorSet.SelectShape(connectedRegions,out selectRegion, "width", "and", MinWidth, MaxWidth);
                    if (!processData.IsRegionEmpty(selectRegion))
                    {
                        HObject unionRegion;
                        // Union1 merges the kept components back into one region, so the next
                        // criterion and later commands receive a single region instead of a set of
                        // parts.
                        HOperatorSet.Union1(selectRegion,out unionRegion);
                        processData.InputRegion = unionRegion;   
                    }
                    else
                    {
                        // No component fit the range, so InputRegion is cleared to null instead of
                        // keeping the unfiltered region.
                        processData.InputRegion = null;
                    }
                }
            }
            // Re-checks the region the width step may have replaced or cleared before the height
            // step starts.
            if (processData.IsRegionEmpty(processData.InputRegion)) {
                return;
            }
            if (CheckHeight == true)
            {
                HObject connectedRegions;
                // Components are recomputed from the width result, so a part removed by the width
                // filter cannot come back here.
                HOperatorSet.Connection(processData.InputRegion, out connectedRegions);
                if (connectedRegions != null && !processData.IsRegionEmpty(connectedRegions))
                {
                    HObject selectRegion;
                    // Same inclusive test on HALCON's height feature, bounded by MinHeight and
                    // MaxHeight.
                    HOperatorSet.SelectShape(connectedRegions,out selectRegion, "height", "and", MinHeight, MaxHeight);
                    if (!processData.IsRegionEmpty(selectRegion))
                    {
                        HObject unionRegion;
                        HOperatorSet.Union1(selectRegion,out unionRegion);
                        processData.InputRegion = unionRegion;   
                    }
                    else
                    {
                        processData.InputRegion = null;
                    }
                }
            }
            if (processData.IsRegionEmpty(processData.InputRegion)) {
                return;
            }
            if (CheckArea == true)
            {
                HObject connectedRegions;
                HOperatorSet.Connection(processData.InputRegion, out connectedRegions);
                if (connectedRegions != null && !processData.IsRegionEmpty(connectedRegions))
                {
                    HObject selectRegion;
                    // Area is tested last, on what width and height kept. Example: areas of 40,
                    // 150 and 900 with MinArea 100 and MaxArea 500 keep only the 150-pixel
                    // component.
                    HOperatorSet.SelectShape(connectedRegions,out selectRegion, "area", "and", MinArea, MaxArea);
                    if (!processData.IsRegionEmpty(selectRegion))
                    {
                        HObject unionRegion;
                        HOperatorSet.Union1(selectRegion, out unionRegion);
                        processData.InputRegion = unionRegion;
                        return;
                    }
                    else
                    {
                        // Clearing here means the command can end with InputRegion null even
                        // though the input region had content.
                        processData.InputRegion = null;
                    }
                }
            }
        }


        public override string ToString()
        {
            return null;
        }

        /// <summary>
        /// Copies the three flags and six bounds into a new instance; the region being filtered is
        /// held by ImageProcessingData, so the copy carries no image state.
        /// </summary>
        public IImageProcessingCommand Clone()
        {
            RegionSelectionSizeOrArea clone = new RegionSelectionSizeOrArea();
            clone.MinHeight = MinHeight;
            clone.MaxHeight = MaxHeight;
            clone.MinWidth = MinWidth;
            clone.MaxWidth = MaxWidth;
            clone.MinArea = MinArea;
            clone.MaxArea = MaxArea;
            clone.CheckHeight = CheckHeight;
            clone.CheckArea = CheckArea;
            clone.CheckWidth = CheckWidth;

            return clone;
        }


        /// <summary>
        /// Reads child elements until the closing RegionSelectionSizeOrArea tag, the name WriteXml
        /// writes for this class. Unknown elements are skipped, and a missing element leaves its
        /// property at its current value.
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
                            case "CheckWidth":
                                // bool.Parse accepts "True" and "False" in any letter case, which
                                // covers what WriteXml produces; any other text throws
                                // FormatException.
                                this.CheckWidth = bool.Parse(reader.ReadString());
                                break;
                            case "MinWidth":
                                // InvariantCulture pairs with WriteXml, so a value written as 12.5
                                // reads back the same on machines whose culture uses a comma as
                                // decimal separator.
                                this.MinWidth =double.Parse(reader.ReadString(),CultureInfo.InvariantCulture);
                                break;
                            case "MaxWidth":
                                this.MaxWidth = double.Parse(reader.ReadString(),CultureInfo.InvariantCulture);
                                break;
                            case "CheckHeight":
                                this.CheckHeight = bool.Parse(reader.ReadString());
                                break;
                            case "MinHeight":
                                this.MinHeight = double.Parse(reader.ReadString(),CultureInfo.InvariantCulture);
                                break;
                            case "MaxHeight":
                                this.MaxHeight = double.Parse(reader.ReadString(),CultureInfo.InvariantCulture);
                                break;
                            case "CheckArea":
                                this.CheckArea = bool.Parse(reader.ReadString());
                                break;
                            case "MinArea":
                                this.MinArea = double.Parse(reader.ReadString(),CultureInfo.InvariantCulture);
                                break;
                            case "MaxArea":
                                this.MaxArea = double.Parse(reader.ReadString(),CultureInfo.InvariantCulture);
                                break;
                        }
                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Name == "RegionSelectionSizeOrArea")
                        {
                            // ReadEndElement consumes the closing tag, so the caller's reader
                            // continues after this command's element.
                            reader.ReadEndElement();
                            return;
                        }
                        break;
                }
            }
        }

        public override void WriteXml(XmlWriter writer)
        {
            // The element name comes from the runtime type, which is the name ReadXml waits for.
            writer.WriteStartElement(this.GetType().Name);

            writer.WriteElementString("CheckWidth", CheckWidth.ToString(CultureInfo.InvariantCulture));
            // The "R" format writes each double in round-trip form, so double.Parse in ReadXml
            // restores exactly the same bound.
            writer.WriteElementString("MinWidth", MinWidth.ToString("R",CultureInfo.InvariantCulture));
            writer.WriteElementString("MaxWidth", MaxWidth.ToString("R",CultureInfo.InvariantCulture));
            writer.WriteElementString("CheckHeight", CheckHeight.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("MinHeight", MinHeight.ToString("R",CultureInfo.InvariantCulture));
            writer.WriteElementString("MaxHeight", MaxHeight.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("CheckArea", CheckArea.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("MinArea", MinArea.ToString("R",CultureInfo.InvariantCulture));
            writer.WriteElementString("MaxArea", MaxArea.ToString("R",CultureInfo.InvariantCulture));

            writer.WriteEndElement();
        }
    }
}
