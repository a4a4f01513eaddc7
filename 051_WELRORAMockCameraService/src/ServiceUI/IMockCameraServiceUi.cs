using WELRORA.ApplicationService.Models;
using WELRORA.NuGet.InfrastructureModels;
using WELRORA.NuGet.CameraService.Common.ServiceUI;
using WELRORA.SigmaInterfaces;

namespace WELRORA.Mock.CameraService.ServiceUI
{
	/// <summary>
	/// Interface describing the Visionsystem service
	/// <para>It is an extended common CameraServiceUi interface, which is a common
	/// interface for all camera implementations</para>
	/// </summary>
	public interface IMockCameraServiceUi : ICameraServiceUi
	{
		/// <summary>
		/// Get the ServiceId
		/// </summary>
		ServiceIds ServiceId { get; }


		/// <summary>
		/// Connects the two linear axes whose position the camera follows.
		/// </summary>
		void SetAxisLinear(IAxisLinear xAxis, IAxisLinear yAxis);
		double GetCameraPositionX();
		double GetCameraPositionY();
		/// <summary>
		/// Sets the camera position directly on the X axis.
		/// </summary>
		void SetCameraPositionX(double x);
		void SetCameraPositionY(double y);
		/// <summary>
		/// Selects the static image file that is served as the camera image.
		/// </summary>
		void LoadBitmap(string filePath);
		string GetSelectedBitmapFile();
		/// <summary>
		/// Settings are read from the given file path and applied to this camera.
		/// </summary>
		void LoadMockSpecificSettings(string filePath);
		void SaveMockSpecificSettings(string filePath);
		void SetBackgroundBlack(bool isBlack);
		bool IsBackgroundBlack();
	}
}
