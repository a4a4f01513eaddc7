/*
 * Narrows the current region to the parts near a reference point. The point is either the centre
 * of the grabbed image or the fixed Row/Col pair. HandleImageProcessingCommand splits InputRegion
 * into connected components and then takes one of two paths. With CenterRegion it selects whole
 * components whose centroid lies inside a distance window, then either merges them or keeps only
 * the one nearest the point. Without CenterRegion it clips InputRegion to the rectangle spanned by
 * the four distances. In both paths the result replaces InputRegion for later steps.
 */
using HalconDotNet;
using System.Linq;
using System.Text;
using System.Xml;
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows;
using System.Globalization;
using WELRORA.UtilsManaged;
using WELRORA.Halcon.PatternRecognition.Services;

namespace WELRORA.Halcon.PatternRecognition
{
    public class ClosestRegionsToRowColumn : BaseImageProcessingCommand, IImageProcessingCommand
    {
        /// <summary>
        /// Defaults to true, so the reference point is the image centre and Row/Col are ignored
        /// until this is cleared.
        /// </summary>
        private bool _center = true;
        /// <summary>
        /// Defaults to true, which selects whole components. When false, the region is clipped to a
        /// rectangle instead.
        /// </summary>
        private bool _centerRegion = true;
        /// <summary>
        /// When set, only the single component closest to the reference point is kept, instead of
        /// the union of all selected components.
        /// </summary>
        private bool _nearest = false;
        /// <summary>
        /// The four distances are pixel offsets from the reference point. Neg reaches toward
        /// smaller rows or columns and Pos toward larger ones. Their setters accept any int.
        /// </summary>
        private int _rowNegDist;
        private int _rowPosDist;
        private int _colNegDist;
        private int _colPosDist;
        /// <summary>
        /// This reference point is used only when Center is false.
        /// </summary>
        private int _row = 0;
        private int _col = 0;
        private ENListeningModes _listenMode;

        public bool Center
        {
            get
            {
                return _center;
            }
            set
            {
                if (this._center != value)
                {
                    this._center = value;
                    OnPropertyChanged("Center");
                }
            }
        }

        public bool CenterRegion
        {
            get
            {
                return _centerRegion;
            }
            set
            {
                if (this._centerRegion != value)
                {
                    this._centerRegion = value;
                    OnPropertyChanged("CenterRegion");
                }
            }
        }

        public bool Nearest
        {
            get
            {
                return _nearest;
            }
            set
            {
                if (this._nearest != value)
                {
                    this._nearest = value;
                    OnPropertyChanged("Nearest");
                }
            }
        }

        public int RowNegDist
        {
            get
            {
                return _rowNegDist;
            }
            set
            {
                if (this._rowNegDist != value)
                {
                    this._rowNegDist = value;
                    OnPropertyChanged("RowNegDist");
                }
            }
        }

        public int RowPosDist
        {
            get
            {
                return _rowPosDist;
            }
            set
            {
                if (this._rowPosDist != value)
                {
                    this._rowPosDist = value;
                    OnPropertyChanged("RowPosDist");
                }
            }
        }

        public int ColNegDist
        {
            get
            {
                return _colNegDist;
            }
            set
            {
                if (this._colNegDist != value)
                {
                    this._colNegDist = value;
                    OnPropertyChanged("ColNegDist");
                }
            }
        }

        public int ColPosDist
        {
            get
            {
                return _colPosDist;
            }
            set
            {
                if (this._colPosDist != value)
                {
                    this._colPosDist = value;
                    OnPropertyChanged("ColPosDist");
                }
            }
        }

        public int Row
        {
            get
            {
                return _row;
            }
            set
            {
                if (this._row != value)
                {
                    this._row = value;
                    OnPropertyChanged("Row");
                }
            }
        }

        public int Col
        {
            get
            {
                return _col;
            }
            set
            {
                if (this._col != value)
                {
                    this._col = value;
                    OnPropertyChanged("Col");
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
                if (this._listenMode != value)
                {
                    this._listenMode = value;
                    OnPropertyChanged("ListenMode");
                }
            }
        }

        public UIElement GetUserControl()
        {
            return new ImageProcessingCommandUserInterfaces.UserControlClosestToRowCol() { DataContext = this };
        }

        #region IImageProcessingCommand
        public override void HandleImageProcessingCommand(ImageProcessingData processData, HalconViewAreaDrawService service)
        {
            Utils.ReportProgress("Execute closest region to row column: " + ToString());

            if (processData.IsRegionEmpty(processData.InputRegion))
            {
                return;
            }

            HObject regions;
            HOperatorSet.Connection(processData.InputRegion, out regions);
            // Both branches below read the reference point computed here, so it is resolved once
            // before the path is chosen.
            if (regions != null)
            {
                HTuple centerRow;
                HTuple centerCol;
                if (Center)
                {
                    HTuple width;
                    HTuple height;
                    // The centre is half of each image dimension, with the row taken from the
                    // height and the column from the width. A 640 by 480 image gives row 240 and
                    // column 320.
                    HOperatorSet.GetImageSize(processData.GrabbedImage, out width, out height);
                    centerRow = height / 2;
                    centerCol = width / 2;
                }
                else
                {
                    centerRow = this.Row;
                    centerCol = this.Col;
                }

                if (CenterRegion)
                {

                    // When both row distances are zero, no row limit is applied at all, rather
                    // than demanding a centroid exactly on centerRow. The trace message is written
                    // only when Nearest is off.
                    if (RowNegDist == 0 && RowPosDist == 0)
                    {
                        if (!Nearest) { Trace.WriteLine("Both row distances are zero. Row distances are ignored."); }
                    }
                    else
                    {
                        // Keeps components whose centroid row lies in [centerRow - RowNegDist,
                        // centerRow + RowPosDist]. A centre of 240 with distances 20 and 30 keeps
                        // rows 220 to 270.
                        HOperatorSet.SelectShape(regions, out regions, "row", "and", centerRow - RowNegDist, centerRow + RowPosDist);
                    }
                    if (ColNegDist == 0 && ColPosDist == 0)
                    {
                        if (!Nearest) { Trace.WriteLine("Both column distances are zero. Column distances are ignored."); }
                    }
                    else
                    {
                        // Applies the same window to the centroid column. It runs on what the row
                        // filter left, so both limits must hold for a component to survive.
                        HOperatorSet.SelectShape(regions, out regions, "column", "and", centerCol - ColNegDist, centerCol + ColPosDist);
                    }

                    if (regions != null)
                    {
                        HObject closedRegion = null;
                        HObject regionOutput = null;

                        if (Nearest)
                        {
                            // Nearest mode scans every remaining component and keeps the one with
                            // the smallest distance from the reference point.
                            HTuple objCount = 0;
                            HOperatorSet.CountObj(regions, out objCount);
                            if (objCount > 0)
                            {
                                double minDist = double.MaxValue;
                                // HALCON object indices start at 1, so the loop runs from 1 to
                                // objCount inclusive.
                                for (HTuple index = 1; index <= objCount; index++)
                                {
                                    Trace.WriteLine((string)("Show index" + index + " of " + objCount));
                                    HObject temp;
                                    HOperatorSet.SelectObj(regions, out temp, index);
                                    if (temp != null && !processData.IsRegionEmpty(temp))
                                    {
                                        HTuple distance;
                                        HTuple invalid;
                                        // The first output is the minimum distance from the
                                        // reference point to the region, and it is 0 when the
                                        // point lies inside the region.
                                        HOperatorSet.DistancePr(temp, centerRow, centerCol, out distance, out invalid);
                                        // The strict comparison keeps the earliest component on a
                                        // tie. Distances of 5, 3 and 3 select the second
                                        // component.
                                        if (distance < minDist)
                                        {
                                            minDist = distance;
                                            closedRegion = temp;
                                        }
                                    }
                                }
                                // If no component passed the filters, regionOutput stays null, and
                                // null is then written to InputRegion.
                                if (closedRegion != null && !processData.IsRegionEmpty(closedRegion))
                                {
                                    regionOutput = closedRegion;
                                }
                            }
                        }
                        else
                        {
                            // Without Nearest, all selected components are merged back into one
                            // region.
                            HOperatorSet.Union1(regions, out regionOutput);
                        }
                        
                        processData.InputRegion = regionOutput;
                        
                    }
                    else
                    {
                        processData.InputRegion = null;
                    }
                }
                else
                {
                    HObject dilatedObj;
                    // Builds a rectangle from (centerRow - RowNegDist, centerCol - ColNegDist) to
                    // (centerRow + RowPosDist, centerCol + ColPosDist). A centre of (240, 320)
                    // with all distances 50 spans rows 190 to 290 and columns 270 to 370. Zero
                    // distances are not skipped on this path, so four zeros give a one-pixel
                    // rectangle.
                    HOperatorSet.GenRectangle1(out dilatedObj, centerRow - RowNegDist, centerCol - ColNegDist, centerRow + RowPosDist, centerCol + ColPosDist);

                    HObject output;
                    // The intersection clips InputRegion to the rectangle instead of picking whole
                    // components, so any part of a component outside the rectangle is cut off. The
                    // connected components found earlier and the Nearest setting play no part on
                    // this path.
                    HOperatorSet.Intersection(dilatedObj, processData.InputRegion, out output);

                    processData.InputRegion = output;
                }
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            // In this text X stands for the column and Y for the row.
            if (!Center)
            {
            sb.Append(string.Format("Closest to X {0}, Y {1}, X- dist.={2}, Y- dist.={3}, X+ dist. {4}, Y+ dist. {5}",
                Col, Row, ColNegDist, RowNegDist, ColPosDist, RowPosDist));
            }
            else
            {
                sb.Append(string.Format("Closest to center, X- dist.={0}, Y- dist.={1}, X+ dist. {2}, Y+ dist. {3}",
                    ColNegDist, RowNegDist, ColPosDist, RowPosDist));
            }


            return sb.ToString();
        }

        public IImageProcessingCommand Clone()
        {
            return new ClosestRegionsToRowColumn()
            {
                Center = this.Center,
                CenterRegion = this.CenterRegion,
                Row = this.Row,
                Col = this.Col,
                RowNegDist = this.RowNegDist,
                RowPosDist = this.RowPosDist,
                ColNegDist = this.ColNegDist,
                ColPosDist = this.ColPosDist,
                Nearest = this.Nearest
            };
        }
        #endregion
        #region  Read and write Xml

        /// <summary>
        /// Reads child elements in any order until the ClosestRegionsToRowColumn end tag, and
        /// consumes that tag. Elements that are absent keep their current values, so a file with no
        /// Nearest element loads with Nearest off.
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
                            case "Center":
                                this.Center = bool.Parse(reader.ReadString());
                                break;
                            case "CenterRegion":
                                this.CenterRegion = bool.Parse(reader.ReadString());
                                break;
                            case "Row":
                                // int.Parse uses the current culture, the same culture WriteXml
                                // uses when it formats these integers.
                                this.Row = int.Parse(reader.ReadString());
                                break;
                            case "Col":
                                this.Col = int.Parse(reader.ReadString());
                                break;
                            case "RowNegDist":
                                this.RowNegDist = int.Parse(reader.ReadString());
                                break;
                            case "ColNegDist":
                                this.ColNegDist = int.Parse(reader.ReadString());
                                break;
                            case "RowPosDist":
                                this.RowPosDist = int.Parse(reader.ReadString());
                                break;
                            case "ColPosDist":
                                this.ColPosDist = int.Parse(reader.ReadString());
                                break;
                            case "Nearest":
                                this.Nearest = bool.Parse(reader.ReadString());
                                break;
                        }
                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Name == "ClosestRegionsToRowColumn")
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
            // The element is named after the runtime type, which is the end-tag name ReadXml stops
            // at.
            writer.WriteStartElement(this.GetType().Name);
            writer.WriteElementString("Center", this.Center.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("CenterRegion", this.CenterRegion.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("Row", this.Row.ToString());
            writer.WriteElementString("Col", this.Col.ToString());
            writer.WriteElementString("RowNegDist", this.RowNegDist.ToString());
            writer.WriteElementString("ColNegDist", this.ColNegDist.ToString());
            writer.WriteElementString("RowPosDist", this.RowPosDist.ToString());
            writer.WriteElementString("ColPosDist", this.ColPosDist.ToString());
            writer.WriteElementString("Nearest", this.Nearest.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }

        #endregion
    }
}
