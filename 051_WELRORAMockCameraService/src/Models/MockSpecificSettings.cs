namespace WELRORA.Mock.CameraService.Models
{
	/// <summary>
	/// DTO class to represent the settings that are specific to the Mock of the Camera Service.
	/// </summary>
	public class MockSpecificSettings
	{
		/// <summary>
		/// Saved camera position; carried in the settings so a loaded file restores where the
		/// camera sits.
		/// </summary>
		public double CameraPositionX { get; set; }
		public double CameraPositionY { get; set; }
		public string SelectedBitmapFile { get; set; }

		/// <summary>
		/// When true, a black frame is served in place of the static image.
		/// </summary>
		public bool IsBackgroundBlack { get; set; }

	}
}
