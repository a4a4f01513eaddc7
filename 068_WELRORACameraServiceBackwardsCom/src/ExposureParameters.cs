using System;
using System.Xml.Serialization;

namespace WELRORA.CameraService.BackwardsCompatibility
{
	/// <summary>
	/// Flags are stored as the strings "True"/"False" and not as Boolean, and readers parse them
	/// with Boolean.TryParse, so a missing or unparsable value counts as false.
	/// </summary>
	[Serializable]
	[XmlRoot("ExposureParameters")]
	public class ExposureParameters
	{
		#region Properties

		public String SerialNumber { get; set; } = "";

		public Int32 ImageChoiceIndex { get; set; }

		public String AutoFramerate { get; set; }

		public String AutoExposure { get; set; }

		public String AutoGain { get; set; }

		public Int32 PixelClockInMHz { get; set; }

		public Double FrameRate { get; set; }

		/// <summary>
		/// Despite the name, this may hold microseconds, and values of 1000 or more are applied
		/// unchanged.
		/// </summary>
		public Double ExposureTimeInMs { get; set; }

		public UInt32 AutoBrightnessTarget { get; set; }

		/// <summary>
		/// Holds the raw gain for uEye cameras, and ten times the gain, truncated, for other
		/// cameras.
		/// </summary>
		public Int32 MasterGain { get; set; }

		public String FitImage { get; set; }

		public String ShowToolOverlay { get; set; }

		public String EnableLut { get; set; }

		public String EnableInfrared { get; set; }

		public String DomeLightOnAtActivation { get; set; }

		public Double BrightnessDomeLight { get; set; }

		public String CoaxialLightOnAtActivation { get; set; }

		public Double BrightnessCoaxialLight { get; set; }

		/// <summary>
		/// Since absolute positions of Z are unknown, we need to travel along the Z-axis any time we want to find depth position. 
		/// The way we do that it by doing an up and down movement around a certain Z-position. The distance count x in [um] for half the movement.
		/// </summary>
		public Double TravelDistanceFindFocus { get; set; }

		/// <summary>
		/// Order to find the sharpest position in a series of images, we need to take x number of pictures and find the sharpest image by calculating several measurements.
		/// The amount of images is NrOfPicturesPerTravelDistance + 1 since the center position is one of them. 
		/// Every image will be taken at Z ± TravelDistanceFindFocus and Z ± TravelDistanceFindFocus/2. It will also be taken at Z.
		/// </summary>
		public Int32 NrOfPicturesPerTravelDistance { get; set; }
		#endregion
	}
}
