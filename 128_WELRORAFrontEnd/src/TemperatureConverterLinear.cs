using System;
using System.Diagnostics;
using System.Reflection;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;

namespace WELRORA.FrontEnd {


	/// <summary>
	/// Objects of this class has the responsiblity to check the validity
	/// of a temperature conversion from ADCounts to Celsius, and vice versa.
	/// </summary>
	public class TemperatureConverterLinear : ITemperatureConverter {

		#region ITemperatureConverter

		double a;
        double b;
        private readonly ISanityCheckTemperature sanityCheckTemperature;
		
		public TemperatureConverterLinear (double a, double b, ISanityCheckTemperature sanityCheckTemperature) {
			this.a = a;
			this.b = b;
            this.sanityCheckTemperature = sanityCheckTemperature;
		}

		/// <summary>
		/// Derives the linear temperature conversion by fitting a line
		/// through two fixed measured points (Celsius, ADCounts).
		/// </summary>
		/// <returns></returns>
		public static TemperatureConverterLinear FromMeasuredPoints () {
			// Fits a line through two fixed calibration points, with x in Celsius and y in AD
			// counts.
			var measuredPoints = new MeasuredPoint<double, ushort>[2];

			measuredPoints[0] = new MeasuredPoint<double, ushort>(15.0, 12431);
			measuredPoints[1] = new MeasuredPoint<double, ushort>(25.0, 11662);

			// y = k * x + m;
			double k1 = (measuredPoints[1].y - measuredPoints[0].y) / (measuredPoints[1].x - measuredPoints[0].x);
			// Averages both points so the line passes through each of them. Here (24093 + 76.9 *
			// 40) / 2 = 13584.5.
			double m1 = (measuredPoints[1].y + measuredPoints[0].y - k1 * (measuredPoints[1].x + measuredPoints[0].x)) / 2;

			// Passing null skips the sanity checks in ADCountsToDegreesCelsius.
			var tc1 = new TemperatureConverterLinear(1.0 / k1, -m1 / k1, null);
			Trace.WriteLine(string.Format("{0}: {1}", MethodBase.GetCurrentMethod().Name, tc1.ToString()));
			return tc1;
		}

		public override string ToString () {
			return Utils.PolynomeToString(new[] { a, b }, "T", "ADCounts");
		}


		public double ADCountsToDegreesCelsius (ushort regValue) {
			if (sanityCheckTemperature != null) {
				// Validates the raw count before conversion and the result after conversion, when
				// a checker is supplied.
				sanityCheckTemperature.SanityCheckTemperature((int)regValue);
			}
            // The register is read as a signed 16-bit value, so counts of 0x8000 and above become
            // negative before scaling.
            double retVal = (double)((short)regValue) * a + b;
			if (sanityCheckTemperature != null) {
				sanityCheckTemperature.SanityCheckTemperature(retVal);
			}
			return retVal;
		}

		public ushort DegreesCelsiusToADCounts (double value) {
			double dblResult = (value - b) / a;
			// Rounds to the nearest count; a converter with a equal to zero divides by zero.
			return (ushort)Math.Round(dblResult);
		}

        #endregion

    };
}
