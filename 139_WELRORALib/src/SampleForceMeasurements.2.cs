/*
 * Models a force-measurement sample: a list of MeasurementForce objects plus running statistics
 * (StatsForce) over the measurements flagged UseInStatistics. Add updates the statistics
 * incrementally, while Remove recomputes them from the remaining list. sXmlRead loads the sample
 * XML with overrides so the Method property can hold any registered method type, stores the file
 * path, then reloads the individual "Force" measurement files from the same directory. Because
 * Measurements is excluded from XML, those per-measurement files are the only source of the list
 * after reading.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using System.Windows.Controls;
using System.Diagnostics;
using WELRORA.UtilsManaged;
using WELRORA.Statistics;

namespace WELRORA.Lib {
    [Serializable]
    public class SampleForceMeasurements : BaseSample {
        public GeneralStatistics StatsForce { get; set; }

        [XmlIgnore]
        public ObservableCollection<MeasurementForce> Measurements { get; set; }

        public SampleForceMeasurements()
            : this(null)
        {
        }

        /// <summary>
        /// Both collections are created here, so they are non-null after either constructor.
        /// </summary>
        public SampleForceMeasurements(BaseMethod method)
            : base(method)
        {
            StatsForce = new GeneralStatistics();
            Measurements = new ObservableCollection<MeasurementForce>();
        }

        /// <summary>
        /// Initialize resets the statistics, then only measurements flagged UseInStatistics are
        /// added back.
        /// </summary>
        public override void RebuildStatistics()
        {
            StatsForce.Initialize();
            foreach (MeasurementForce m in Measurements)
                if (m.UseInStatistics)
			                StatsForce.Add(m.Value);
        }

		/// <summary>
		/// The measurement is cast with as, so one of another type becomes null; the private
		/// AddToStatistics ignores null.
		/// </summary>
		public override void Add(BaseMeasurement m)
        {
			base.Add(m);
            MeasurementForce mf = m as MeasurementForce;
            AddToStatistics(mf);
			Measurements.Add(mf);
		}

        public override void AddToStatistics(BaseMeasurement m)
        {
            AddToStatistics(m as MeasurementForce);
        }

        /// <summary>
        /// Statistics are recomputed from the remaining list only when the removed measurement
        /// contributed to them; otherwise they are left unchanged.
        /// </summary>
        public override void Remove(BaseMeasurement m)
        {
            MeasurementForce mf = m as MeasurementForce;
            Measurements.Remove(mf);
            if (m.UseInStatistics)
                RebuildStatistics();
        }

        /// <summary>
        /// StatsForce is recreated if it is null, for example when deserialization left it unset.
        /// </summary>
        void AddToStatistics(MeasurementForce m)
        {
            if (m != null && m.UseInStatistics)
            {
                if (StatsForce == null)
                    StatsForce = new GeneralStatistics();
                StatsForce.Add(m.Value);
            }
        }
        
        public override UserControl GetUserControlSample(System.Windows.Window parent, MachineParameters machineParameters)
        {
            return new UserControlSampleForce(parent, this, machineParameters);
        }
        /// <param name="file">full path and name.</param>
        public static SampleForceMeasurements sXmlRead(string file)
        {
            // The overrides let the Method property of BaseSample deserialize as any type returned
            // by Factories.GetAllMethodTypes. A null result from XmlRead is reported as a
            // different kind of measurement.
            XmlAttributeOverrides xao = new XmlAttributeOverrides();
            xao.Add(typeof(BaseSample), "Method", Utils.GetXmlAttributes(Factories.GetAllMethodTypes()));
            SampleForceMeasurements sf = XmlUtils.XmlRead<SampleForceMeasurements>(file, xao);
            if (sf != null)
            {
                sf.PathName = file;
                sf.ReadIndividualMeasurementFiles();

                return sf;
            }
            throw new WrongFormatException(string.Format("This sample file ('{0}') represents a different kind of measurement", file));
        }

        /// <summary>
        /// Returns silently when no path or directory is known. Existing statistics and
        /// measurements are cleared before loading, so they end up matching the files found. Each
        /// file is read on its own: a failure is traced and skipped, so one bad file does not stop
        /// the rest. Add also passes each measurement to base.Add.
        /// </summary>
        void ReadIndividualMeasurementFiles()
        {
            if (PathName == null) return;
            string dirName = Path.GetDirectoryName(PathName);
            if (dirName == null) return;
            string[] files = BaseMeasurement.GetFilenames(dirName, "Force", SampleNr);
            if (files != null)
            {
                if (StatsForce == null)
                    StatsForce = new GeneralStatistics();
                else
                    StatsForce.Initialize();
                if (Measurements == null)
                    Measurements = new ObservableCollection<MeasurementForce>();
                else
                    Measurements.Clear();

                foreach (var file in files)
                {
                    try
                    {
                        MeasurementForce m = MeasurementForce.sXmlRead(file);
                        if (m != null)
                            Add(m);
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine(Utils.DescribeException(e));
                    }
                }
            }
        }

        /// <summary>
        /// Instance wrapper for polymorphic reading; it returns a new object and does not fill this
        /// one.
        /// </summary>
        public override object XmlRead(string file)
        {
            return sXmlRead(file);
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(base.ToString());
            sb.AppendLine("StatsForce = " + StatsForce);
            return sb.ToString();
        }
    }
}
