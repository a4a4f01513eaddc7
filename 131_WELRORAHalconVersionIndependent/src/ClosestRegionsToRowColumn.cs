/*
 * Holds the settings of a step that looks for the regions closest to either the center or a given
 * Row/Col point, within negative and positive row and column distances. No setter limits its
 * range, so negative or zero distances are stored as given, and each setter raises PropertyChanged
 * only on a real change. The editor control gets the instance as its DataContext.
 * HandleImageProcessingCommand logs the settings and passes the instance to the Halcon executor,
 * and ReadXml/WriteXml keep all nine values in child elements of an element named after the class.
 */
using System.Linq;
using System.Text;

using WELRORA.UtilsManaged;

using System.Xml;
using System.Globalization;
    

namespace WELRORA.Halcon.VersionIndependent
{
    public class ClosestRegionsToRowColumn : BaseImageProcessingCommand, IImageProcessingCommand
    {
        /// <summary>
        /// Defaults to true. While it is true, ToString leaves out Row and Col and reports the
        /// center instead.
        /// </summary>
        private bool _center=true;
        public bool Center
        {
            get { return _center; }
            set { if (_center != value) { _center = value; OnPropertyChanged(nameof(Center)); } }
        }

        /// <summary>
        /// Also defaults to true; like Nearest, it is cloned and serialized but does not appear in
        /// ToString.
        /// </summary>
        private bool _centerRegion=true;
        public bool CenterRegion
        {
            get { return _centerRegion; }
            set { if (_centerRegion != value) { _centerRegion = value; OnPropertyChanged(nameof(CenterRegion)); } }
        }

        private bool _nearest;
        public bool Nearest
        {
            get { return _nearest; }
            set { if (_nearest != value) { _nearest = value; OnPropertyChanged(nameof(Nearest)); } }
        }

        /// <summary>
        /// The four distances are plain ints, and nothing stops negative values or checks that they
        /// match each other.
        /// </summary>
        private int _rowNegDist;
        public int RowNegDist
        {
            get { return _rowNegDist; }
            set { if (_rowNegDist != value) { _rowNegDist = value; OnPropertyChanged(nameof(RowNegDist)); } }
        }

        private int _rowPosDist;
        public int RowPosDist
        {
            get { return _rowPosDist; }
            set { if (_rowPosDist != value) { _rowPosDist = value; OnPropertyChanged(nameof(RowPosDist)); } }
        }

        private int _colNegDist;
        public int ColNegDist
        {
            get { return _colNegDist; }
            set { if (_colNegDist != value) { _colNegDist = value; OnPropertyChanged(nameof(ColNegDist)); } }
        }

        private int _colPosDist;
        public int ColPosDist
        {
            get { return _colPosDist; }
            set { if (_colPosDist != value) { _colPosDist = value; OnPropertyChanged(nameof(ColPosDist)); } }
        }

        private int _row;
        public int Row
        {
            get { return _row; }
            set { if (_row != value) { _row = value; OnPropertyChanged(nameof(Row)); } }
        }

        private int _col;
        public int Col
        {
            get { return _col; }
            set { if (_col != value) { _col = value; OnPropertyChanged(nameof(Col)); } }
        }

        public System.Windows.UIElement GetUserControl()
        {
            ImageProcessingCommandUserInterfaces.UserControlClosestToRowCol iccrc = new ImageProcessingCommandUserInterfaces.UserControlClosestToRowCol() { DataContext = this };

            return iccrc;
        }

        public override void HandleImageProcessingCommand(IIndependentImageProcessingData idprocessData, IViewAreaDrawService drawservice)
        {
            // The settings text is logged before the executor runs, so the log shows what was
            // requested even if execution then fails.
            Utils.ReportProgress(string.Format("Execute closest region to row column: {0}", this.ToString()));

            HalconVersionIndependent.GetHalconExecuteImageProcessing().ClosestRegionsToRowColumnExecute(this, idprocessData);
        }

        #region IImageProcessingCommand Members

        /// <summary>
        /// Columns print as X and rows as Y. With Center false, Row 10, Col 20, RowNegDist 1,
        /// RowPosDist 2, ColNegDist 3 and ColPosDist 4, this gives "Closest to X 20, Y 10, X-
        /// dist.=3, Y- dist.=1, X+ dist. 4, Y+ dist. 2".
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            if (!this.Center)
                sb.Append(string.Format(
                    "Closest to X {0}, Y {1}, X- dist.={2}, Y- dist.={3}, X+ dist. {4}, Y+ dist. {5}",
                    Col, Row, ColNegDist, RowNegDist, ColPosDist, RowPosDist));
            else
                sb.Append(string.Format(
                    "Closest to center, X- dist.={0}, Y- dist.={1}, X+ dist. {2}, Y+ dist. {3}",
                    ColNegDist, RowNegDist, ColPosDist, RowPosDist));

            return sb.ToString();
        }


        /// <summary>
        /// Copies all nine settings into a new instance through the setters.
        /// </summary>
        public IImageProcessingCommand Clone()
        {
            ClosestRegionsToRowColumn icmd = new ClosestRegionsToRowColumn()
            {
                Center = this.Center,
                CenterRegion=this.CenterRegion,
                Row = this.Row,
                Col = this.Col,
                RowNegDist = this.RowNegDist,
                RowPosDist = this.RowPosDist,
                ColNegDist = this.ColNegDist,
                ColPosDist = this.ColPosDist,
                Nearest=this.Nearest
            };

            return icmd;
        }

        #endregion

        #region XML serialization

            public override void ReadXml(XmlReader reader)
            {
                // ReadString leaves the reader on the child's end tag. That end tag then falls
                // through the EndElement case because its name differs. Elements missing from the
                // XML keep their current values, so a file without Nearest leaves it false.
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            switch (reader.Name)
                            {
                                case "Center": Center = bool.Parse(reader.ReadString()); break;
                                case "CenterRegion": CenterRegion = bool.Parse(reader.ReadString()); break;
                                // int.Parse uses the current culture, as does the culture-less
                                // ToString in WriteXml. Non-numeric text throws FormatException
                                // and ends the read.
                                case "Row": Row = int.Parse(reader.ReadString()); break;
                                case "Col": Col = int.Parse(reader.ReadString()); break;
                                case "RowNegDist": RowNegDist = int.Parse(reader.ReadString()); break;
                                case "ColNegDist": ColNegDist = int.Parse(reader.ReadString()); break;
                                case "RowPosDist": RowPosDist = int.Parse(reader.ReadString()); break;
                                case "ColPosDist": ColPosDist = int.Parse(reader.ReadString()); break;
                                case "Nearest": Nearest = bool.Parse(reader.ReadString()); break;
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
                // The wrapper element takes the runtime type name. For this class that name equals
                // the literal that ReadXml waits for at the end.
                writer.WriteStartElement(this.GetType().Name);
                // Invariant culture writes the flags as True or False, which bool.Parse reads
                // back.
                writer.WriteElementString("Center", Center.ToString(CultureInfo.InvariantCulture));
                writer.WriteElementString("CenterRegion", CenterRegion.ToString(CultureInfo.InvariantCulture));
                writer.WriteElementString("Row", Row.ToString());
                writer.WriteElementString("Col", Col.ToString());
                writer.WriteElementString("RowNegDist", RowNegDist.ToString());
                writer.WriteElementString("ColNegDist", ColNegDist.ToString());
                writer.WriteElementString("RowPosDist", RowPosDist.ToString());
                writer.WriteElementString("ColPosDist", ColPosDist.ToString());
                writer.WriteElementString("Nearest", Nearest.ToString(CultureInfo.InvariantCulture));
                writer.WriteEndElement();
            }

        #endregion
    }
}
