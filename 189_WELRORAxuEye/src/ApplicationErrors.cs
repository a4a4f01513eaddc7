/*
 * Error codes of the uEye camera plug-in, one for each failure or unsupported feature the camera
 * code can report.
 */
namespace WELRORA.xuEye
{
	/// <summary>
	/// Error codes of the uEye camera plug-in (filed under ErrorCategory.IdsCamera).
	/// </summary>
	public enum ApplicationErrors
	{
		/// <summary>
		/// Only this member has an explicit value, and each later one counts up by one, so
		/// inserting a member renumbers every member after it.
		/// </summary>
		Unspecified = 0,
		AutoExposureNotSupported,
		AutoGainNotSupported,
		BinningModeNotSupported,
		CaneraMustBeStreamingBeforeRecording,
		ChecksumProblem,
		EepromDataInvalid,
		FindFocusParametersNotGood,
		ImageFormatNotSupported,
		InitializationFailure,
		NotEnoughFieldsInParameterData,
		NrOfPicturesPerTravelDistanceIsZero,
		RequestedAOINotMatched,
		SkippedFrame,
		StoringTooManyBytesInEeprom,
		SubsamplingModeNotSupported,
		TravelDistanceFindFocusIsZero,
		UpdateDriver,
		UseOfPixelsizeDespiteCameraHasNoFixedFieldOfView,
		UseOfPixelsizeDespiteWrongMaximumFieldOfView,
		VerificationFailure,
	}
}
