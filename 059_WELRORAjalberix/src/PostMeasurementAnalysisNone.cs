/*
 * This analysis leaves data as it is. Apply returns the same list object, and GetPoints traces the
 * file name before returning the base (Distance, Force) points. It inherits the null parameter UI
 * and the base XML handling, which stores only Description.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Xml.Schema;
using System.Xml;
using WELRORA.UtilsManaged;

namespace WELRORA.jalberix
{
    public class PostMeasurementAnalysisNone : PostMeasurementAnalysis, IPostMeasurementAnalysis, System.Xml.Serialization.IXmlSerializable
    {
        public override List<MeasurementsFromOneFile> Apply(List<MeasurementsFromOneFile> sample)
        {
            return sample;
        }

        public List<System.Windows.Point> GetPoints(MeasurementsFromOneFile measurements)
        {
            Trace.WriteLine(GetType().Name + ".GetRange of '" + measurements.FileName + "'");
            return PostMeasurementAnalysis.GetPoints(measurements);
        }

    }
}
