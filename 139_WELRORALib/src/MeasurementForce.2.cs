/*
 * Holds the result of one force measurement and stores it as XML: the peak and end force, their
 * integer values, the sampling frequency, the per-sample force results and the logged events.
 * Write picks a file name in a directory from the "Force" prefix set by the constructor, then
 * calls Save, which serializes to PathName. sXmlRead loads a file and records its path, so a later
 * Save writes to the same file. Both directions share one XmlSerializer, built lazily and kept in
 * a static field.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using WELRORA.UtilsManaged;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;

namespace WELRORA.Lib
{
    /// <summary>
    /// More extended version of the measurement result class. Results
    /// with all the information for fatigue test and force measurement.
    /// </summary>
    [Serializable]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class MeasurementForce : BaseMeasurement
    {
        const string comment = "Measurement Results of WELRORA Force Measurement";

        //** Variables **//

        private Double _peakForce;
        private Double _endForce;
        private int _peakValue;
        private int _endValue;

        /// <summary>
        /// Built on first use by GetXmlSerializer and then shared by every instance for both
        /// reading and writing.
        /// </summary>
        private static XmlSerializer _xmlSerializer;

        //** Property Set and Get **//

        public Double SamplingFrequency { get; set; }

        public Double PeakForce
        {
            get
            {
                return _peakForce;
            }
            set
            {
                // Raises PropertyChanged only on a real change, so assigning the same value again
                // notifies no listeners; the three setters below follow the same rule.
                if (_peakForce != value)
                {
                    _peakForce = value;
                    OnPropertyChanged("PeakForce");
                }
            }
        }

        public Double EndForce
        {
            get
            {
                return _endForce;
            }
            set
            {
                if (_endForce != value)
                {
                    _endForce = value;
                    OnPropertyChanged("EndForce");
                }
            }
        }

        public int PeakValue
        {
            get
            {
                return _peakValue;
            }
            set
            {
                if (_peakValue != value)
                {
                    _peakValue = value;
                    OnPropertyChanged("PeakValue");
                }
            }
        }

        public int EndValue
        {
            get
            {
                return _endValue;
            }
            set
            {
                if (_endValue != value)
                {
                    _endValue = value;
                    OnPropertyChanged("EndValue");
                }
            }
        }


        /// <summary>
        /// Read-only alias of PeakForce; it is excluded from XML so the peak force is stored once,
        /// under PeakForce.
        /// </summary>
        [XmlIgnore]
        public Double Value { get { return _peakForce; } }

        public List<ForceResults> ForceResults { get; set; }

        public List<MeasurementEvent> MeasurementEvents { get; set; }

        //** Constructor **//

        public MeasurementForce()
        {
            base.Prefix = "Force";
        }

        public override System.Windows.Controls.UserControl GetUserControlMeasurement(System.Windows.Window ownerWindow)
        {
            return new UserControlMeasurementForce(this, ownerWindow);
        }

        public override Window GetResultWindow(Window owner, MachineParameters machineParameters)
        {
            // A null or empty list yields null without building a window. A window constructor
            // that throws is logged through Trace and also yields null, so callers must check for
            // null.
            if (ForceResults != null && ForceResults.Count > 0)
            {
                try
                {
                    return new WindowForceGraph(owner, this);
                }
                catch (System.Exception ex)
                {
                    Trace.WriteLine(Utils.DescribeException(ex));
                }
            }
            return null;
        }

        //** Methods **//

        public override void Write(string directory)
        {
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // PathName must be set before Save, because Save writes to whatever PathName holds.
            PathName = this.SuggestFilename(directory, this.Prefix);

            this.Save();
        }

        public override void Save()
        {
            XmlSerializer serializer = GetXmlSerializer();

            Utils.XmlWrite(serializer, PathName, this, comment);
        }

        private static XmlSerializer GetXmlSerializer()
        {
            if (_xmlSerializer == null)
            {
                XmlAttributeOverrides overrides = new XmlAttributeOverrides();
                // Supplies the attributes that Utils.GetXmlAttributes builds from
                // Factories.GetAllMethodTypes for the Method member of BaseMeasurement, so that
                // member is written and read with that set of types.
                overrides.Add(typeof(BaseMeasurement), "Method", Utils.GetXmlAttributes(Factories.GetAllMethodTypes()));

                _xmlSerializer = new XmlSerializer(typeof(MeasurementForce), overrides);
            }
            return _xmlSerializer;
        }

        public static MeasurementForce sXmlRead(string file)
        {
            XmlSerializer serializer = GetXmlSerializer();
            using (XmlTextReader txmlReader = new XmlTextReader(file))
            {
                // Any DTD in the file makes reading fail instead of being processed.
                txmlReader.DtdProcessing = DtdProcessing.Prohibit;
                MeasurementForce mr;
                // An XmlTextReader() can be used to read a file from a disk. 
                // You can inspect the reader to see what it contains.
                mr = (MeasurementForce)serializer.Deserialize(txmlReader);
                // Recording the source path means Save on the loaded object writes back over the
                // file it came from.
                mr.PathName = file;
                return mr;
            }
        }

        public override object XmlRead(string file)
        {
            // Returns a new object read from the file; this instance is left unchanged.
            return MeasurementForce.sXmlRead(file);
        }
    }
}
