/*
 * Parameters that select one matrix element: a pattern number, a row, a column, and whether the
 * offset matrix is used. Setters raise change notification only on a real change. ReadXml and
 * WriteXml round-trip these values, with the command type, as child elements of an element named
 * after the runtime class. Reading does not depend on element order and stops at the root end tag.
 * ToString and Equals use the same four values.
 */
using System;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using WELRORA.MoveApi;
using WELRORA.UtilsManaged;
using System.Xml.Schema;
using System.Windows;
using WELRORA.AutomationImpl;
using WELRORA.SigmaInterfaces;
using System.Globalization;

namespace WELRORA.AutomationImpl
{
    public class MatrixElementCommandParameters : BaseAutomationCommandParameters, IAutomationCommandParameters, IMatrixElementCommandParameters, IEquatable<MatrixElementCommandParameters>
    {
        #region Members

        private int _patterNr;
        /// <summary>
        /// Row and column start at 1, while the pattern number starts at 0.
        /// </summary>
        private int _column = 1;
        private int _row = 1;
        private bool _selectOffsetMatrix;

        #endregion 

        #region Constructor

        public MatrixElementCommandParameters()
        {
            CommandType = ENAutomationCommandTypes.MatrixElement;
        }

        #endregion

        #region Properties IMatrixElementCommandParameters

        public int PatternNr
        {
            get
            {
                return _patterNr;
            }

            set
            {
                // Raises PatternNr only when the number differs, so setting the same value twice
                // notifies once.
                if (_patterNr != value)
                {
                    _patterNr = value;
                    OnPropertyChanged("PatternNr");
                }
            }
        }

        public int Column
        {
            get
            {
                return _column;
            }

            set
            {
                if (_column != value)
                {
                    _column = value;
                    OnPropertyChanged("Column");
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
                if (_row != value)
                {
                    _row = value;
                    OnPropertyChanged("Row");
                }
            }
        }

        public bool SelectOffsetMatrix
        {
            get
            {
                return _selectOffsetMatrix;
            }

            set
            {
                if (_selectOffsetMatrix != value)
                {
                    _selectOffsetMatrix = value;
                    OnPropertyChanged("SelectOffsetMatrix");
                }
            }
        }

        #endregion

        #region Methods BaseAutomationCommandParameters

        /// <summary>
        /// Read xml for verify window
        /// </summary>
        /// <param name="reader"></param>
        public override void ReadXml(XmlReader reader)
        {
            while (reader.Read())
            {
                // Only start and end tags are acted on; other node kinds are skipped by the
                // switch.
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            case "CommandType":
                                CommandType = ParseCommandTypes(reader.ReadString());
                                break;
                            case "PatternNr":
                                // int.Parse uses the current culture; WriteXml writes these
                                // numbers with plain ToString, so both sides use the same culture.
                                PatternNr = int.Parse(reader.ReadString());
                                break;
                            case "Row":
                                Row = int.Parse(reader.ReadString());
                                break;
                            case "Column":
                                Column = int.Parse(reader.ReadString());
                                break;
                            case "SelectOffsetMatrix":
                                // bool.Parse accepts True or False in any letter case, matching
                                // the text written by WriteXml.
                                SelectOffsetMatrix = bool.Parse(reader.ReadString());
                                break;
                        }
                        break;
                    case XmlNodeType.EndElement:
                        // Ends reading at the closing root element; closing tags of the child
                        // elements do not stop the loop.
                        if (reader.Name == GenericRootElementName)
                            return;
                        break;
                }
            }
        }

        /// <summary>
        /// Write xml for verify window
        /// </summary>
        /// <param name="writer"></param>
        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(GetType().Name);

            writer.WriteElementString("CommandType", CommandType.ToString());
            // The write order differs from the read order, which is harmless because ReadXml
            // matches elements by name.
            writer.WriteElementString("Row", Row.ToString());
            writer.WriteElementString("Column", Column.ToString());
            writer.WriteElementString("PatternNr", PatternNr.ToString());
            // Written with invariant culture; for a bool this gives True or False.
            writer.WriteElementString("SelectOffsetMatrix", SelectOffsetMatrix.ToString(CultureInfo.InvariantCulture));

            writer.WriteEndElement();
        }

        public override string ToString()
        {
            // Row and column are formatted through MatrixElementNrToString with invariant culture,
            // while the pattern number and the flag are formatted directly; the object array fills
            // the four placeholders in order.
            MatrixElementNrToString convert = new MatrixElementNrToString();

            return string.Format("Select offset matrix: {0}, Pattern Nr: {1}, Row: {2}, Column: {3}", new object[] { SelectOffsetMatrix, PatternNr, convert.Convert(Row, typeof(string), null, CultureInfo.InvariantCulture ), convert.Convert(Column, typeof(string), null, CultureInfo.InvariantCulture) });
        }

        #endregion

        #region Methods IEquatable

        /// <summary>
        /// Compares row, column, pattern number and flag; CommandType is not compared.
        /// </summary>
        public bool Equals(MatrixElementCommandParameters other)
        {
            if (this.Row != other.Row)
                return false;
            if (this.Column != other.Column)
                return false;
            if (this.PatternNr != other.PatternNr)
                return false;
            if (this.SelectOffsetMatrix != other.SelectOffsetMatrix)
                return false;

            return true;
        }

        #endregion
    }
}
