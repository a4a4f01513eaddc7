/*
 * Holds an order, four polynomial factors, a gain and nominal and maximal values for a
 * calibration. The default constructor sets order 1, gain 4 and one nonzero factor, and the copy
 * constructor duplicates another instance.
 */
#region Using Directives

using System;
using System.Runtime.InteropServices;

#endregion

namespace WELRORA.Lib
{
	[Serializable]
	[ComVisible(false)]
	public class CalibrationInfoBase
	{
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
			// From cal-info-file.h:
			// #define G_defaultCalInfoPolynomeOrder		(0x1)
			// #define G_defaultCalInfoFGain				(0x4)

			PolynomeOrder = 1;
			// Only the first-order factor is preset; factors 0, 2 and 3 and all the other doubles
			// stay 0.0.
			PolynomeFactor1 = 0.0033908650096639652;
			CalibrationFGain = 4;
		}

		/// <summary>
		/// Copies all nine properties, each a value type, so the copy shares nothing with the
		/// source; a null source throws NullReferenceException.
		/// </summary>
		public CalibrationInfoBase(CalibrationInfoBase sourceCalibrationInfoBase)
		{
			PolynomeOrder = sourceCalibrationInfoBase.PolynomeOrder;
			PolynomeFactor0 = sourceCalibrationInfoBase.PolynomeFactor0;
			PolynomeFactor1 = sourceCalibrationInfoBase.PolynomeFactor1;
			PolynomeFactor2 = sourceCalibrationInfoBase.PolynomeFactor2;
			PolynomeFactor3 = sourceCalibrationInfoBase.PolynomeFactor3;
			CalibrationFGain = sourceCalibrationInfoBase.CalibrationFGain;
			nominalValue = sourceCalibrationInfoBase.nominalValue;
			maximalValue = sourceCalibrationInfoBase.maximalValue;
			Dddf = sourceCalibrationInfoBase.Dddf;
		}
	}
}
