/*
 * Three requirement records, each a set of optional criteria, with text forms that list only the
 * criteria that are set. SensorRequirements nests a ToolRequirements as its preferred tool, and
 * MeasurementUnitRequirements nests a SensorRequirements, so each ToString calls the nested one
 * and wraps its output in quotes.
 */
using System;
using System.Text;
using System.Globalization;
using WELRORA.UtilsManaged;
using System.Runtime.InteropServices;

namespace WELRORA.Lib
{
    [Serializable]
    [ComVisible(false)]
    public class SensorRequirements
    {
        public SensorType? SensorType;

        public double? NominalForce;

        public String SerialNumber;

        public ToolRequirements PreferredTool { get; set; }

        public override string ToString()
        {
            var result = new StringBuilder();
            // A null SensorType also differs from None, so it prints as SensorType='';.
            if (SensorType != WELRORA.Lib.SensorType.None)
            {
                result.AppendFormat("SensorType='{0}';", SensorType);
            }
            if (NominalForce != null)
            {
                // Invariant culture keeps the decimal point, so 2.5 gives NominalForce=2.5N; on
                // any system locale.
                result.AppendFormat(CultureInfo.InvariantCulture, "NominalForce={0}N;", NominalForce);
            }
            if (!String.IsNullOrEmpty(SerialNumber))
            {
                result.AppendFormat("SerialNumber='{0}';", SerialNumber);
            }
            if (PreferredTool != null)
            {
                // The nested tool text keeps its own semicolons inside the quotes, e.g.
                // PreferredTool='Width=1.5;';.
                result.AppendFormat("PreferredTool='{0}';", PreferredTool.ToString());
            }
            return result.ToString();
        }
    }

    [Serializable]
    [ComVisible(false)]
    public class ToolRequirements
    {
        public ToolType? ToolType;

        public ToolShape? ToolShape;

        public double? Width;

        public String SerialNumber;

        public override string ToString()
        {
            var result = new StringBuilder();
            // A null ToolType or ToolShape differs from None (Undefined for ToolShape), so it prints as an empty value.
            if (ToolType != WELRORA.Lib.ToolType.None)
            {
                result.AppendFormat("ToolType='{0}';", ToolType);
            }
            if (ToolShape != WELRORA.Lib.ToolShape.Undefined)
            {
                result.AppendFormat("ToolShape='{0}';", ToolShape);
            }
            if (Width != null)
            {
                // Width gets no unit suffix, unlike NominalForce, but also uses invariant culture.
                result.AppendFormat(CultureInfo.InvariantCulture, "Width={0};", Width);
            }
            if (!String.IsNullOrEmpty(SerialNumber))
            {
                result.AppendFormat("SerialNumber='{0}';", SerialNumber);
            }
            // An object with no criteria set returns an empty string.
            return result.ToString();
        }
    }

    [Serializable]
    [ComVisible(false)]
    public class MeasurementUnitRequirements
    {
        public MeasurementUnitType? MuType;

        public string SerialNumber;

        public SensorRequirements PreferredSensor { get; set; }

        public override string ToString()
        {
            var result = new StringBuilder();
            // Unlike the other two classes, a null MuType is skipped by HasValue instead of
            // printing an empty value.
            if (MuType.HasValue)
            {
                // Entries here use a spaced format, key = 'value';, and PreferredSensor is
                // appended last without a trailing semicolon.
                result.Append(String.Format("MuType = '{0}';", MuType));
            }
            if (!String.IsNullOrEmpty(SerialNumber))
            {
                result.Append(String.Format("SerialNumber = '{0}';", SerialNumber));
            }
            if (PreferredSensor != null)
            {
                result.Append(String.Format("PreferredSensor = '{0}'", PreferredSensor));
            }
            return result.ToString();
        }
    }
}
