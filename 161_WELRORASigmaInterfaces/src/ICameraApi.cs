using System;
using System.Drawing;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using WELRORA.AutoFocus.Models;


namespace WELRORA.SigmaInterfaces
{
	/// <summary>
	/// Contract each camera plug-in fulfils; one interface ties together peripheral handling,
	/// sanity checks, reporting, overview and launching.
	/// </summary>
	public interface ICameraApi : IPeripheral, ISupportsSanityCheck, ISupportsReportConfiguration, ISupportsGetOverView, ILaunchableAssemblyBase
	{
		string Description { get; }
		string SerialNumber { get; }
		/// <summary>
		/// The camera's settings view: exposure, lights and resolution.
		/// </summary>
		UIElement GetUIElement_Exposure_Lights_Resolution();
		bool IsRecording { get; }
		bool FixedFieldOfView { get; }
		/// <summary>
		/// Holds width and height in pixels as a System.Drawing point, unlike FoV, which uses
		/// System.Windows.Point.
		/// </summary>
		System.Drawing.Point Resolution { get; }
		System.Windows.Point FoV { get; }
		System.Windows.Point FoVFactor { get; }
		double FrameRate { get; }
		double FocalDepth { get; }
		double TravelDistanceFindFocus { get; set; }
		bool FindFocusBeforeTakePicture { get; }
		int NrOfPicturesPerTravelDistance { get; set; }
		bool FitImage { get; set; }
		bool AllowShowToolOverlay { get; set; }
		bool ShowToolOverlay { get; set; }
		bool FlipX { get; }
		bool FlipY { get; }
		/// <summary>
		/// Null means no focus area is set; changes are announced through FocusAreaChanged.
		/// </summary>
		Rectangle? FocusArea { get; set; }

		/// <summary>
		/// Handlers receive every frame the camera delivers, so keep them short.
		/// </summary>
		event EventHandler<NewBitmapEventArgs> NewBitmapArrived;
		event EventHandler ResolutionChanged;
		event EventHandler FocusAreaChanged;

		/// <summary> Gives access to the MRE that signals that the exposure has been set. </summary> Needed for feedback when changing exposure. 
		AutoResetEvent ExposureTimeSetFinished { get; }

		// Ask the camera if all conditions for finding the FoV are met
		bool CheckConditionsForFindingFoV();

		void StoreMaxFoV(double x, double y);

		bool FieldOfViewHasBeenSet();

		void GetPixelSizes(out double pixelSizeX, out double pixelSizeY);

		void GetResolution(out int width, out int height);

		UIElement GetUIElementCameraPreview(IFiducialRecognitionHostWindow fiducialRecognitionHostWindow = null, IAngleProvider angleProvider = null);
		UIElement GetUIElementCameraParameters(IUserRightsEvaluator userRightsEvaluator);

		/// <summary>
		/// Overloaded: this one returns the image, the string overload writes it to a path.
		/// </summary>
		Bitmap TakePicture();

		Bitmap TakePictureFocusArea();

		void TakePicture(string path);

		bool EnableAutoBrightness(bool enable);

		void StartRecordingVideo(string path);

		void StopRecordingVideo();

		/// <summary>
		/// The byte layout is whatever GetExposureParameters returns for the same camera, so pass
		/// those arrays back unchanged.
		/// </summary>
		void ApplyExposureParameters(byte[] exposureParameters);

		byte[] GetExposureParameters();

		void LightsOn(bool on);

		void ToggleLight();

		void SaveCameraParametersToBuiltInStorage();

		/// <summary>Backup the camera parameters detected while loading the peripheral.</summary>
		void Backup(string directory);

		/// <summary> Check if second camera is active for suitable fiducial search. </summary>
		void CheckFindFocusParameters();

		/// <summary>
		/// The pixel coordinates are adjusted in place to match the FlipX and FlipY settings.
		/// </summary>
		void CorrectPixelLocationsFiducialsForFlipping(ref double fiducialLocationXInPixels, ref double fiducialLocationYInPixels);

		// Use this method to correct the positions of an element based on the configured engine scaling direction (flip X and/or Y).
		void CorrectPositionUnderCameraForFlipping(out bool negateX, out bool negateY);
	}
}
