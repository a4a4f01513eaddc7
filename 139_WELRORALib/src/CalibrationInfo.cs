/*
 * Calibration data for a sensor. The base type holds the polynomial factors, gain and force
 * limits. The derived type adds dates, the calibrating user index, wait time, force range and jig
 * settings. The copy constructor duplicates only the base values. The wait time is serialized to
 * XML as text alongside its TimeSpan property.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using WELRORA.UtilsManaged;

namespace WELRORA.Lib
{
    [Serializable]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class CalibrationInfoBase
    {
        // Fields
        public byte PolynomeOrder { get; set; }
        public double PolynomeFactor0 { get; set; }
        public double PolynomeFactor1 { get; set; }
        public double PolynomeFactor2 { get; set; }
        public double PolynomeFactor3 { get; set; }
        public byte CalibrationFGain { get; set; }
        public double nominalValue { get; set; }
        public double maximalValue { get; set; }
        public double Dddf { get; set; }

        public CalibrationInfoBase()
        {
            PolynomeOrder = 1;
            PolynomeFactor1 = 0.0033908650096639652;
            CalibrationFGain = 4;
        }

        /// <summary>
        /// Copies all nine base values one by one; the date, wait and jig data of a CalibrationInfo
        /// argument are not carried over.
        /// </summary>
        public CalibrationInfoBase(CalibrationInfoBase b)
        {
            PolynomeOrder = b.PolynomeOrder;
            PolynomeFactor0 = b.PolynomeFactor0;
            PolynomeFactor1 = b.PolynomeFactor1;
            PolynomeFactor2 = b.PolynomeFactor2;
            PolynomeFactor3 = b.PolynomeFactor3;
            CalibrationFGain = b.CalibrationFGain;
            nominalValue = b.nominalValue;
            maximalValue = b.maximalValue;
            Dddf = b.Dddf;
        }
    }

    [Serializable]
    public class CalibrationInfo : CalibrationInfoBase
    {
        /// <summary>
        /// calibratedByIndex was used for multiple calibration users (originally for WELRORA service and users)
        /// Jigs have only one calibrated user, not need for it anymore
        /// </summary>
        const int IndexOfServiceUser = 65535;

        public System.DateTime CalibrationDate { get; set; }

        public System.DateTime CalibrationExpiredDate { get; set; }

        public UInt16 CalibratedByIndex { get; set; }

        [XmlIgnore]
        public System.TimeSpan CalibrationWait { get; set; }
        /// <summary>
        /// A null element yields a zero wait; otherwise the text must parse as a TimeSpan, such as
        /// "00:00:05" for five seconds.
        /// </summary>
        [XmlElement("CalibrationWait")]
        public string XmlCalibrationWait
        {
            get {
                return CalibrationWait.ToString(); 
            }
            set {
                if (value == null) {
                    CalibrationWait = TimeSpan.Zero;
                } else {
                    CalibrationWait = TimeSpan.Parse(value);
                }
            } 
        }

        public byte ForceRangeIndex { get; set; }

        public JigInfo jigInfo { get; set; }

        // Methods
        public CalibrationInfo()
        {
            // A new record counts as expiring at the moment it is created until real calibration
            // data replaces it.
            CalibrationExpiredDate = System.DateTime.Now;
            // 65535 is the largest UInt16 and marks the service user.
            CalibratedByIndex = IndexOfServiceUser;
            ForceRangeIndex = 5;

            // Created here so the jig settings are present right after default construction.
            jigInfo = new JigInfo();
        }

        public void SetDefaultBeforeCalibration()
        {
            // two calibration jigs used to be supported (with calibratedByIndex==1 and ==2)
            // now WELRORA service is not authorized separately from lab users
        }

        public override string ToString()
        {
            return Utils.AnyClassToString(this);
        }
    }
}
