/*
 * This analysis zeroes a peel test's force baseline. It takes the smallest force among
 * measurements whose Distance lies between the first distance plus LeftMargin and the last
 * distance minus RightMargin, and subtracts it from every force. Margins are stored in metres but
 * compared against distances in micrometres. Apply works on a deep copy and returns the original
 * object when no baseline can be found. GetPoints does the same subtraction while building points
 * and falls back to the base (Distance, Force) points. XML persistence writes Description and both
 * margins.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Xml.Schema;
using System.Xml;
using WELRORA.UtilsManaged;

namespace WELRORA.jalberix
{

    /*
     * Postmeasurement analysis for the "multiple peel test" on solar PV cells.
     * 
     */
    public class PostMeasurementAnalysisMultiplePeelTestsSolar : PostMeasurementAnalysis, IPostMeasurementAnalysis, System.Xml.Serialization.IXmlSerializable
    {
        public override MeasurementsFromOneFile Apply(MeasurementsFromOneFile measurementsFromOneFile)
        {
            Trace.WriteLine(GetType().Name + ".Apply('" + measurementsFromOneFile.FileName + "')");
            // The deep copy lets forces be lowered without touching the caller's data; on failure
            // the copy is discarded and the original object is returned.
            var copy = MeasurementsFromOneFile.CopyDeep(measurementsFromOneFile);
            var measurements = copy.Measurements;
            double minRangeInMicron, maxRangeInMicron;
            double minimumForce;
            // Short-circuiting means GetMinimumForce runs only for a non-empty list.
            if (GetRange(measurements, out minRangeInMicron, out maxRangeInMicron)
                && GetMinimumForce(measurements, minRangeInMicron, maxRangeInMicron, out minimumForce))
            {
                foreach (var m in measurements)
                {
                    // Every point is shifted, including those outside the margins. With margins of
                    // 1.5e-3 and distances 0 to 10000 µm, the range is 1500 to 8500 µm. A minimum
                    // of 0.2 in that range lowers all forces by 0.2, so points outside it can go
                    // negative.
                    m.Force -= minimumForce;
                }
                return copy;
            }
            return measurementsFromOneFile;
        }


        public List<System.Windows.Point> GetPoints(MeasurementsFromOneFile measurementsFromOneFile)
        {
            Trace.WriteLine(GetType().Name + ".GetRange of '" + measurementsFromOneFile.FileName + "'");
            var measurements = measurementsFromOneFile.Measurements;
            double minRangeInMicron, maxRangeInMicron;
            double minimumForce;
            if (GetRange(measurements, out minRangeInMicron, out maxRangeInMicron)
                && GetMinimumForce(measurements, minRangeInMicron, maxRangeInMicron, out minimumForce))
            {
                var points = new List<Point>();
                foreach (var m in measurements)
                {
                    points.Add(new Point(m.Distance, m.Force - minimumForce));
                }
                return points;
            }
            // If the list is empty or the range is invalid, the points are plotted unshifted.
            return PostMeasurementAnalysis.GetPoints(measurementsFromOneFile);
        }

        /// <summary>
        /// The first and last entries are taken by position, so the range assumes the measurements
        /// are ordered by distance.
        /// </summary>
        private bool GetRange(List<ForceGraphMeasurement> mts, out double minRangeInMicron, out double maxRangeInMicron)
        {
            const double MILLION = 1000000;
            if (mts.Count > 0)
            {
                var first = mts[0];
                var last = mts[mts.Count - 1];
                // Multiplying by a million converts metres to micrometres, so 1.5e-3 becomes 1500.
                minRangeInMicron = first.Distance + LeftMargin * MILLION;
                maxRangeInMicron = last.Distance - RightMargin * MILLION;
                return true;
            }
            minRangeInMicron = 0;
            maxRangeInMicron = 0;
            return false;
        }

        private bool GetMinimumForce(List<ForceGraphMeasurement> mts, double minRangeInMicron, double maxRangeInMicron, out double minimumForce)
        {
            minimumForce = double.MaxValue;
            // Equal bounds also fail, because the comparison is strict.
            if (minRangeInMicron < maxRangeInMicron)
            {
                foreach (var m in mts)
                {
                    if (minRangeInMicron <= m.Distance && m.Distance <= maxRangeInMicron)
                    {
                        if (minimumForce > m.Force)
                            minimumForce = m.Force;
                    }
                }
                Trace.WriteLine(String.Format("minimumForce within range [ {0} µm, {1} µm ] = {2}",
                    minRangeInMicron, maxRangeInMicron, minimumForce));
                // MaxValue survives only when no measurement falls inside the range.
                if (minimumForce < double.MaxValue)
                {
                    return true;
                }
                else
                {
                    Trace.WriteLine("Not scaling data (because minimumForce == double.MaxValue)");
                }
            }
            else
            {
                // The margins are printed in micrometres by the same factor of a million used in
                // GetRange.
                Trace.WriteLine(
                    String.Format("The margins (left = {0} µm, right = {1} µm) are so wide that no datapoints would be left (the range would be {2} µm .. {3} µm)",
                    LeftMargin*1e6,
                    RightMargin*1e6,
                    minRangeInMicron, maxRangeInMicron));
            }
            return false;
        }




        public override UIElement GetUIElement()
        {
            var r = new UserControlPostMeasurementAnalysisMultiplePeelTests(this);
            r.ParametersChanged += (s, e) => OnParametersChanged();
            return r;
        }

        /// <summary>
        /// The left margin of data from the first "Measurement" event, in meters (1.5e-3 = 1.5 mm = 1500 µm)
        /// </summary>
        public double LeftMargin { get; set; }

        /// <summary>
        /// The right margin of data from the last "Measurement" event, in meters (1.5e-3 = 1.5 mm = 1500 µm)
        /// </summary>
        public double RightMargin { get; set; }

        public override void ReadXml(XmlReader reader)
        {
            // The first Read moves off the wrapper's start tag. ReadElementString then consumes
            // each known element and leaves the reader on the next node. Any other node is stepped
            // over with Read. The loop ends at the first EndElement or at end of input.
            reader.Read();
            while (!reader.EOF)
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        string name = reader.Name;
                        switch (name)
                        {
                            case "Description": Description = reader.ReadElementString();
                                break;
                            case "LeftMargin": string leftMargin = reader.ReadElementString();
                                LeftMargin = Double.Parse(leftMargin, System.Globalization.CultureInfo.InvariantCulture);
                                break;
                            case "RightMargin": string rightMargin = reader.ReadElementString();
                                RightMargin = Double.Parse(rightMargin, System.Globalization.CultureInfo.InvariantCulture);
                                break;
                            default: reader.Read();
                                break;
                        }
                        break;
                    case XmlNodeType.EndElement:
                        return;
                    default: reader.Read();
                        break;
                }
            }
        }

        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteElementString("Description", Description);
            // Invariant culture keeps the decimal point fixed so ReadXml can parse the value back
            // on any locale.
            writer.WriteElementString("LeftMargin", LeftMargin.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("RightMargin", RightMargin.ToString(CultureInfo.InvariantCulture));
        }



    }
}
