/*
 * Post-measurement analyses transform measured force/distance data and turn it into points to
 * plot. A base class supplies the defaults: the list form of Apply maps the per-file Apply over
 * every file, the per-file Apply returns its input, points are (Distance, Force), and there is no
 * parameter UI. The force-threshold analysis drops leading measurements until the force first
 * reaches ForceThreshold, then shifts distances so that point sits at zero. Its parameter
 * control's ParametersChanged is re-raised through OnParametersChanged. XML persistence writes
 * Description and the threshold as child elements, with numbers in invariant culture.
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

    public interface IPostMeasurementAnalysis
    {
        event EventHandler<EventArgs> ParametersChanged;

        /// <summary>
        /// A one-line description
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Transforms the data in "Measurements"
        /// </summary>
        List<MeasurementsFromOneFile> Apply(List<MeasurementsFromOneFile> sample);

        /// <summary>
        /// Describes how the measurements are translated into points to draw on the UI
        /// </summary>
        List<Point> GetPoints(MeasurementsFromOneFile measurements);

        /// <summary>
        /// Yields some UI (that the user can use to adjust parameters)
        /// </summary>
        UIElement GetUIElement();


    }

    /// <summary>
    /// The base does not declare IPostMeasurementAnalysis itself. Subclasses list it, and the
    /// base's public members satisfy it except for GetPoints, which is static here, so each
    /// subclass declares its own instance GetPoints.
    /// </summary>
    public abstract class PostMeasurementAnalysis
    {
        public event EventHandler<EventArgs> ParametersChanged;


        /// <summary>
        /// A one-line description
        /// </summary>
        public string Description { get; set; }


        /// <summary>
        /// Transforms the data in "Measurements"
        /// </summary>
        public virtual List<MeasurementsFromOneFile> Apply(List<MeasurementsFromOneFile> sample)
        {

            // The result has the same length and order as the input, and each element is whatever
            // the per-file overload returns. With the default overload that is the very same
            // object.
            var r = new List<MeasurementsFromOneFile>();
            foreach (var s in sample)
            {
                r.Add(Apply(s));
            }
            return r;
        }


        /// <summary>
        /// Transforms the measurements of one file
        /// </summary>
        public virtual MeasurementsFromOneFile Apply(MeasurementsFromOneFile measurementsFromOneFile)
        {
            return measurementsFromOneFile;
        }


        /// <summary>
        /// Describes how the measurements are translated into points to draw on the UI
        /// </summary>
        public static List<Point> GetPoints(MeasurementsFromOneFile measurements)
        {
            var points = new List<Point>();
            foreach (var m in measurements.Measurements)
            {
                // Distance becomes X and Force becomes Y, with no filtering or scaling.
                points.Add(new Point(m.Distance, m.Force));
            }
            return points;
        }


        /// <summary>
        /// Yields some UI (that the user can use to adjust parameters)
        /// </summary>
        public virtual UIElement GetUIElement()
        {
            // Null means the analysis has no adjustable parameters to show.
            return null;
        }

        /// <summary>
        /// Call this in "derived" instances whenever any parameter changes 
        /// </summary>
        protected virtual void OnParametersChanged()
        {
            // The event args passed are null, not EventArgs.Empty, so handlers must not
            // dereference them.
            if (ParametersChanged != null)
                ParametersChanged.Invoke(this, null);
        }






        public XmlSchema GetSchema()
        {
            return (null);
        }

        public virtual void ReadXml(XmlReader reader)
        {
            bool advanced = false;
            // ReadElementString already leaves the reader on the node after the element's end tag.
            // The advanced flag skips the Read in the loop condition so that node is not jumped
            // over. The method returns at the first EndElement it meets.
            while (advanced || reader.Read())
            {
                advanced = false;
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        string name = reader.Name;
                        switch (name)
                        {
                            case "Description": Description = reader.ReadElementString();
                                advanced = true;
                                break;
                        }
                        break;
                    case XmlNodeType.EndElement:
                        return;
                }
            }
        }

        public virtual void WriteXml(XmlWriter writer)
        {
            // Only Description is written here; subclasses add their own parameters after it.
            writer.WriteElementString("Description", Description);
        }
    }








    [Serializable()]
    public class PostMeasurementAnalysisApplyForceThreshold : PostMeasurementAnalysis, IPostMeasurementAnalysis, System.Xml.Serialization.IXmlSerializable
    {
        public override MeasurementsFromOneFile Apply(MeasurementsFromOneFile measurementsFromOneFile)
        {
            // The shallow copy gets a new Measurements list, so the caller's list is left
            // unchanged, and each kept entry is a new ForceGraphMeasurement whose Distance is
            // shifted.
            MeasurementsFromOneFile r = MeasurementsFromOneFile.CopyShallow(measurementsFromOneFile);
            r.Measurements = new List<ForceGraphMeasurement>();
            bool surpassed = false;
            double xAtThreshold=0;
            foreach (ForceGraphMeasurement m in measurementsFromOneFile.Measurements)
            {
                if(!surpassed)
                {
                    // Only points before the first crossing are dropped. With threshold 2.0 and
                    // (distance, force) pairs (10, 0.5), (20, 1.9), (30, 2.1), (40, 1.0), the
                    // output is (0, 2.1) and (10, 1.0). If no point reaches the threshold, the
                    // list is empty. A NaN force also counts as below, since the comparison is
                    // false.
                    if(!(m.Force>=ForceThreshold))
                    {
                        continue; // drop element
                    }
                    else
                    {
                        surpassed=true;
                        xAtThreshold=m.Distance;
                    }
                }
                // now copy all the rest
                ForceGraphMeasurement n = new ForceGraphMeasurement(m);
                n.Distance -= xAtThreshold;
                r.Measurements.Add(n);
            }
            return r;
        }

        /// <summary>
        /// This repeats the trimming and shifting in Apply but yields points directly, without
        /// building new measurement objects.
        /// </summary>
        public List<System.Windows.Point> GetPoints(MeasurementsFromOneFile measurements)
        {
            Trace.WriteLine(GetType().Name + ".GetRange of '" + measurements.FileName + "'");
            var points = new List<Point>();
            bool surpassed = false;
            double xAtThreshold = 0;
            foreach (ForceGraphMeasurement m in measurements.Measurements)
            {
                if (!surpassed)
                {
                    if (!(m.Force >= ForceThreshold))
                    {
                        continue; // drop element
                    }
                    else
                    {
                        surpassed = true;
                        xAtThreshold = m.Distance;
                    }
                }
                // now copy all the rest
                points.Add(new Point(m.Distance - xAtThreshold, m.Force));
            }

            return points;
        }


        public override UIElement GetUIElement()
        {
            var r = new UserControlPostMeasurementAnalysisApplyThreshold(this);
            // A change in the control surfaces as this analysis's own ParametersChanged event.
            r.ParametersChanged += (s, e) => OnParametersChanged();
            return r;
        }

        public double ForceThreshold { get; set; }

        public override void ReadXml(XmlReader reader)
        {
            bool advanced = false;
            while (advanced || reader.Read())
            {
                advanced = false;
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        string name = reader.Name;
                        switch (name)
                        {
                            case "Description": Description = reader.ReadElementString();
                                advanced = true;
                                break;
                            // Invariant culture matches WriteXml, so "1.5" reads the same on any
                            // locale; a malformed value throws FormatException.
                            case "ForceThreshold": string forceThreshold = reader.ReadElementString();
                                advanced = true;
                                ForceThreshold = Double.Parse(forceThreshold, System.Globalization.CultureInfo.InvariantCulture);
                                break;
                        }
                        break;
                    case XmlNodeType.EndElement:
                        return;
                }
            }
        }

        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteElementString("Description", Description);
            writer.WriteElementString("ForceThreshold", ForceThreshold.ToString(CultureInfo.InvariantCulture));
        }



    }
}
