/*
 * A force measurement that stores the sampling frequency, peak and end forces with their integer
 * values, and the recorded force results and events. It raises change notifications for the four
 * peak and end fields. It is saved as XML through one serializer shared by all instances, built
 * once with overrides that let the inherited Method property hold any type from
 * Factories.GetAllMethodTypes. Write chooses a file name in a directory and Save writes to
 * PathName, while sXmlRead reverses this and records the file it read from.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using WELRORA.UtilsManaged;
using System.IO;
using System.Runtime.InteropServices;

namespace WELRORA.Lib
{
    [Serializable]
    [ComVisible(false)]
    public class MeasurementForce : BaseMeasurement
    {
        /// <summary>
        /// This text is passed to Utils.XmlWrite on every save.
        /// </summary>
        private const string comment = "Measurement Results of WELRORA Force Measurement";

        public double SamplingFrequency { get; set; }
        
        private double _peakForce;
        public double PeakForce
        {
            get { return _peakForce; }
            set
            {
                if (_peakForce != value)
                {
                    _peakForce = value;
                    OnPropertyChanged("PeakForce");
                }
            }
        }
        private double _endForce;
        public double EndForce
        {
            get { return _endForce; }
            set
            {
                if (_endForce != value)
                {
                    _endForce = value;
                    OnPropertyChanged("EndForce");
                }
            }
        }

        private int _peakValue;
        public int PeakValue
        {
            get { return _peakValue; }
            set
            {
                if (_peakValue != value)
                {
                    _peakValue = value;
                    OnPropertyChanged("PeakValue");
                }
            }
        }
        private int _endValue;
        public int EndValue
        {
            get { return _endValue; }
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
        /// A read-only alias of PeakForce that is left out of the XML.
        /// </summary>
        [XmlIgnore]
        public double Value { get { return _peakForce; } }

        public List<ForceResults> ForceResults { get; set; }
        public List<MeasurementEvent> MeasurementEvents { get; set; }

        /// <summary>
        /// Write uses this prefix to build the file name.
        /// </summary>
        public MeasurementForce()
        {
            Prefix = "Force";
        }
        public override UserControl GetUserControlMeasurement(Window ownerWindow)
        {
            return new UserControlMeasurementForce(this, ownerWindow);
        }
        /// <summary>
        /// Returns null when there are no force results or when building the graph window throws,
        /// so callers must handle null.
        /// </summary>
        public override Window GetResultWindow(Window owner, MachineParameters machineParameters)
        {
            if (ForceResults != null && ForceResults.Count > 0)
            {
                try
                {
                    return new WindowForceGraph(owner, this);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
            }
            // for all unsuccessful measurements return no Window
            return null;
        }

        /// <summary>
        /// The directory is created if it is missing. Write sets PathName before Save, so calling
        /// Save on its own requires PathName to be set already, for example by sXmlRead.
        /// </summary>
        public override void Write(string directory)
        {
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            PathName = SuggestFilename(directory, Prefix);
            Save();
        }
        public override void Save()
        {
            XmlSerializer mySerializer = GetXmlSerializer();
            Utils.XmlWrite(mySerializer, PathName, this, comment);
        }
        /// <summary>
        /// Built lazily on first use and then reused. Because the method type list is read only at
        /// that point, types added to the factories later are not included.
        /// </summary>
        private static XmlSerializer _xmlSerializer;
        private static XmlSerializer GetXmlSerializer()
        {
            if (_xmlSerializer == null)
            {
                XmlAttributeOverrides attrOverrides = new XmlAttributeOverrides();
                attrOverrides.Add(typeof(BaseMeasurement), "Method", Utils.GetXmlAttributes(Factories.GetAllMethodTypes()));
                _xmlSerializer = new XmlSerializer(typeof(MeasurementForce), attrOverrides);
            }
            return _xmlSerializer;
        }
        public static MeasurementForce sXmlRead(string file)
        {
            XmlSerializer mySerializer = GetXmlSerializer();
            using (System.Xml.XmlTextReader reader = new System.Xml.XmlTextReader(file))
            {
                // With no resolver, external resources named in the document are not fetched.
                reader.XmlResolver = null;
                MeasurementForce m = (MeasurementForce)mySerializer.Deserialize(reader);
                // Recording the source file means a later Save overwrites that same file.
                m.PathName = file;
                return m;
            }
        }
        /// <summary>
        /// Ignores the current instance and returns a newly read object.
        /// </summary>
        public override Object XmlRead(string file)
        {
            return sXmlRead(file);
        }
    }
}
