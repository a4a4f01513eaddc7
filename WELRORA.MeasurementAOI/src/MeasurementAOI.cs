using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using WELRORA.CondorSigma;
using WELRORA.MoveApi;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;

namespace WELRORA.Measurements
{
    /// <summary>
    /// The result of one object of an automatic optical inspection (method AOI): where it lies in
    /// the picture (Row, Col, in pixels), its size (Width, Height in pixels, Area in pixels²) and
    /// orientation (Angle in degrees), and the test results the method asked for (in m, m², °, %).
    /// The pixel size (m per pixel) comes from the picture the method measured. There is no force
    /// graph. A MEF IMeasurement export (InheritedExport), so stored AOI measurements can be read
    /// back by type name.
    /// </summary>
    public class MeasurementAOI : BaseMeasurement, IMeasurement, IMeasurementAOI, IMeasurementRequiringBondTester, IEquatable<MeasurementAOI>
    {
        /// <summary>
        /// Needed to create the measurement by type name before it reads itself from XML.
        /// </summary>
        public MeasurementAOI()
        {
            TestResults = new List<ITestResult>();
        }

        public MeasurementAOI(ITester tester, IMethod method, List<LinearAxis> axes, DateTimeOffset startdatetime) : this()
        {
            Tester = tester;
            Method = method;
            Axes = axes;
            StartTime = startdatetime;
            var picture = (method as IMethodAOI)?.PicturePathFileName;
            if (!string.IsNullOrEmpty(picture) && File.Exists(picture))
                PixelSizeX = PixelSizeY = UtilsBitmaps.GetBitmapPixelSize(picture);
        }

        public List<LinearAxis> Axes { get; set; }
        public List<ITestResult> TestResults { get; set; }
        public Exception Ex { get; set; }
        public Position StartPoint { get; set; }
        public Position EndPoint { get; set; }

        public double Row { get; set; }
        public double Col { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double Area { get; set; }
        public double Angle { get; set; }
        public double PixelSizeX { get; set; }
        public double PixelSizeY { get; set; }

        /// <summary>
        /// Replaces the Percentage result (or adds it), e.g. after the operator corrected the
        /// covered area in the AOI overview.
        /// </summary>
        public void UpdatePercentage(double percentage)
        {
            TestResults.RemoveAll(t => t.TestResultType == TestResultType.Percentage);
            TestResults.Add(new TestResultSingleDouble { TestResultType = TestResultType.Percentage, Value = percentage });
        }

        /// <summary>
        /// The results come from the image processing; there is nothing to compute afterwards.
        /// </summary>
        public void Calculate(bool recalculate = false)
        {
        }

        /// <summary>
        /// Adds the custom result of a method with custom measurement parameters.
        /// </summary>
        public void Evaluate(IEvaluator evaluator)
        {
            if (Method is IMethodWithCustomMeasurementParameters withCustom && withCustom.MeasureCustom)
                AddCustomValue(TestResults, withCustom.CustomDescription, withCustom.CustomUnit, withCustom.CustomDecimals, withCustom.CustomFormula, evaluator);
        }

        /// <summary>
        /// An optical measurement does not use the force sensor, so its temperature is not kept.
        /// </summary>
        public void AddTemperatureEntry(TemperatureEntry temperatureEntry)
        {
        }

        public void SetSensorTemperatureADCWithAverageTemperatureADCFromTo(uint start, uint end)
        {
        }

        /// <summary>
        /// The picture is taken where the test starts.
        /// </summary>
        public Position FindTestPosition()
        {
            return StartPosition;
        }

        public override void SaveAsCSV(TextWriter tw)
        {
            foreach (var line in GetMetadata())
                tw.WriteLine(line);
            tw.WriteLine(string.Format(CultureInfo.InvariantCulture, "Pixel size,{0},{1}", PixelSizeX, PixelSizeY));
            tw.WriteLine("Row,Col,Width,Height,Area,Angle");
            tw.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4},{5}", Row, Col, Width, Height, Area, Angle));
            foreach (var testResult in TestResults)
                tw.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0},{1}", testResult.TestResultType, testResult.Value));
        }

        #region Xml
        public override void ReadXml(XmlReader reader)
        {
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        case "Axes": Axes = new List<LinearAxis>(); break;
                        case "Axis": Axes.Add((LinearAxis)Enum.Parse(typeof(LinearAxis), reader.ReadString())); break;
                        case "Row": Row = ReadDouble(reader); break;
                        case "Col": Col = ReadDouble(reader); break;
                        case "Width": Width = ReadDouble(reader); break;
                        case "Height": Height = ReadDouble(reader); break;
                        case "Area": Area = ReadDouble(reader); break;
                        case "Angle": Angle = ReadDouble(reader); break;
                        case "PixelSizeX": PixelSizeX = ReadDouble(reader); break;
                        case "PixelSizeY": PixelSizeY = ReadDouble(reader); break;
                        case "TestResults": TestResults = new List<ITestResult>(); break;
                        case "TestResultSingleDouble":
                            var testResult = new TestResultSingleDouble();
                            testResult.ReadXml(reader);
                            TestResults.Add(testResult);
                            break;
                        default:
                            ReadXMLElement(reader.Name, reader);
                            break;
                    }
                }
                else if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "Measurement")
                {
                    return;
                }
            }
        }

        private static double ReadDouble(XmlReader reader)
        {
            return double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
        }

        public override void WriteXml(XmlWriter writer)
        {
            base.WriteXml(writer);
            if (Axes != null)
            {
                writer.WriteStartElement("Axes");
                foreach (var axis in Axes)
                    writer.WriteElementString("Axis", axis.ToString());
                writer.WriteEndElement();
            }
            writer.WriteElementString("Row", Row.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("Col", Col.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("Width", Width.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("Height", Height.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("Area", Area.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("Angle", Angle.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("PixelSizeX", PixelSizeX.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteElementString("PixelSizeY", PixelSizeY.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteStartElement("TestResults");
            foreach (var testResult in TestResults.OfType<TestResultSingleDouble>())
            {
                writer.WriteStartElement("TestResultSingleDouble");
                testResult.WriteXml(writer);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
        #endregion

        #region Equality
        public bool Equals(MeasurementAOI other)
        {
            return base.Equals(other) && Row == other.Row && Col == other.Col && Width == other.Width && Height == other.Height
                && Area == other.Area && Angle == other.Angle && PixelSizeX == other.PixelSizeX && PixelSizeY == other.PixelSizeY
                && TestResults.SequenceEqual(other.TestResults);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as MeasurementAOI);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode() ^ Row.GetHashCode() ^ Col.GetHashCode();
        }
        #endregion
    }
}
