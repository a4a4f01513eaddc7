/*
 * Extends the polynomial calibration data of CalibrationInfoBase with dates, a calibrator index, a
 * wait time, a force range index and jig details, shaped for XmlSerializer.
 */
#region Using Directives

using System;
using System.Xml.Serialization;

#endregion

using WELRORA.UtilsManaged;

namespace WELRORA.Lib
{
	[Serializable]
	public class CalibrationInfo : CalibrationInfoBase
	{
		public DateTime CalibrationDate { get; set; }
		public DateTime CalibrationExpiredDate { get; set; }
		public ushort CalibratedByIndex { get; set; }
		[XmlIgnore]
		public TimeSpan CalibrationWait { get; set; }
		/// <summary>
		/// The TimeSpan travels through this string: 90 seconds is written as "00:01:30" and parsed
		/// back, and null gives zero.
		/// </summary>
		[XmlElement("CalibrationWait")]
		public string XmlCalibrationWait
		{
			get
			{
				return CalibrationWait.ToString();
			}
			set
			{
				if (value == null)
				{
					CalibrationWait = TimeSpan.Zero;
				}
				else
				{
					CalibrationWait = TimeSpan.Parse(value);
				}
			}
		}
		public byte ForceRangeIndex { get; set; }
		public JigInfo jigInfo { get; set; }

		const int IndexOfManufacturerService = 0xffff;

		public CalibrationInfo()
		{
			CalibrationExpiredDate = DateTime.Now;
			// 65535, the largest ushort, marks the manufacturer service as the default calibrator.
			CalibratedByIndex = IndexOfManufacturerService;
			ForceRangeIndex = 5;
			jigInfo = new JigInfo();
		}

		public void SetDefaultBeforeCalibration()
		{
		}

		public override string ToString()
		{
			return this.AnyClassToString();
		}
	}
}
