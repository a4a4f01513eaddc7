/*
 * Requirement descriptors for choosing a measurement unit, a sensor and a tool, where a null
 * member leaves that criterion open. SensorInfo.MeetsRequirements checks the sensor type and
 * serial number, and that the nominal force does not exceed the calibrated maximum. Each ToString
 * builds a key='value' summary of the criteria that are set, nesting the preferred sensor and
 * tool.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace WELRORA.Lib
{
    [Serializable]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class SensorRequirements
    {
        public SensorType? SensorType;
        public double? NominalForce;
        public string SerialNumber;
        public ToolRequirements PreferredTool { get; set; }

        public override string ToString()
        {
            StringBuilder s = new StringBuilder();
            // A null SensorType also differs from UnknownSensor, so an unset type still prints as
            // SensorType='';.
            if (this.SensorType != Lib.SensorType.UnknownSensor)
                s.AppendFormat("SensorType='{0}';", this.SensorType);

            // Invariant culture keeps the decimal point, so 2.5 prints as NominalForce=2.5N; under
            // any locale.
            if (NominalForce != null)
                s.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "NominalForce={0}N;", NominalForce);

            if (!String.IsNullOrEmpty(SerialNumber))
                s.AppendFormat("SerialNumber='{0}';", this.SerialNumber);
            
            if (PreferredTool != null)
                s.AppendFormat("PreferredTool='{0}';", PreferredTool.ToString());
            
            return s.ToString();
        }
    }

    [Serializable]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ToolRequirements
    {
        public ToolType? ToolType;
        public ToolShape? ToolShape;
        public double? Width;
        public string SerialNumber;

        public override string ToString()
        {
            StringBuilder s = new StringBuilder();
            // As with the sensor type, a null tool type or shape still gets printed; only the
            // UnknownTool and NoneSpecified values are left out.
            if (this.ToolType != Lib.ToolType.UnknownTool)
                s.AppendFormat("ToolType='{0}';", this.ToolType);

            if (this.ToolShape != Lib.ToolShape.NoneSpecified)
                s.AppendFormat("ToolShape='{0}';", this.ToolShape);

            if (Width != null)
                s.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "Width={0};", Width);

            if (!String.IsNullOrEmpty(SerialNumber))
                s.AppendFormat("SerialNumber='{0}';", this.SerialNumber);
            
            return s.ToString();
        }
    }

    [Serializable]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class MeasurementUnitRequirements
    {
        public MeasurementUnitType? MuType;
        public SensorRequirements PreferredSensor { get; set; }
        public string SerialNumber;
        public override string ToString()
        {
            StringBuilder s = new StringBuilder();
            // The right side is a null MeasurementUnitType?, so this part appears only when a type
            // is set.
            if (this.MuType != new MeasurementUnitType?()) s.Append(String.Format("MuType = '{0}';", this.MuType));
            if (!String.IsNullOrEmpty(SerialNumber)) s.Append(String.Format("SerialNumber = '{0}';", this.SerialNumber));
            if (PreferredSensor != null) s.Append(String.Format("PreferredSensor = '{0}'", this.PreferredSensor));

            return s.ToString();
        }
    }
}
