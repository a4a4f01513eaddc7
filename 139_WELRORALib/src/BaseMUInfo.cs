/*
 * Base description of a measurement unit, carrying identity, version and calibration interval
 * data, with placeholder defaults. The calibration interval is a TimeSpan in code but travels
 * through XML as a string. Its virtual reading, head-table and editor methods return defaults that
 * derived types can override.
 */
using System;
using System.Windows.Controls;
using System.Xml.Serialization;
using WELRORA.UtilsManaged;

namespace WELRORA.Lib
{
    [Serializable]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class BaseMUInfo : IBaseMUInfo
    {
        private const int LatestVersionNmuber = 127;
        public string SerialNumber { get; set; }

        public string Name { get; set; }

        public string Configuration { get; set; }

        public int Version100 { get; set; }

        public DateTime Date { get; set; }

        public string ClassTypeName { get; set; }

        public RevisionAdConverterPrint RevisionAdConverterPrint { get; set; }

        [XmlIgnore]
        public TimeSpan MaxTimeBetweenCalibrations { get; set; }
        /// <summary>
        /// XML carries the interval as TimeSpan text, for example 30 days as "30.00:00:00"; a
        /// missing element maps to zero, and malformed text makes TimeSpan.Parse throw.
        /// </summary>
        [XmlElement("MaxTimeBetweenCalibrations")]
        public string XmlMaxTimeBetweenCalibrations
        {
            get { return MaxTimeBetweenCalibrations.ToString(); }
            set {
                if (value == null)
                {
                    MaxTimeBetweenCalibrations = TimeSpan.Zero;
                }
                else
                {
                    MaxTimeBetweenCalibrations = TimeSpan.Parse(value);
                } 
            }
        }
        
        // Methods
        public BaseMUInfo()
        {
            SerialNumber = "--------";
            Name = "--------";
            Configuration = "--";
            Version100 = LatestVersionNmuber;
            this.RevisionAdConverterPrint = Lib.RevisionAdConverterPrint.Type2WithOffsetControl;
            try
            {
                string typeName = this.GetType().Name;
                // Drops the first six characters of the runtime type name, so BaseMUInfo yields
                // "Info"; a name shorter than six characters throws, and that exception is handed
                // to Utils.HandleException.
                ClassTypeName = typeName.Substring(6);
            }
            catch (Exception ex) 
            {

                Utils.HandleException(ex);
            }

        }

        /// <summary>
        /// The base returns null; derived types provide the actual file reading.
        /// </summary>
        public virtual BaseMUInfo XmlReadMuInfo(string file)
        {
            return null;
        }

        public virtual object V3xHeadTableFromMUInfo() {
            return null;
        }

        public virtual UserControl GetUserControlEditMUInfo(IToolHolder toolHolder, MachineParameters machineParameters)
        {
            return new UserControlEditMUInfo(this, null, machineParameters);
        }

        public override string ToString()
        {
            return Utils.AnyClassToString(this);
        }
    }
}
