using WELRORA.NuGet.CameraService.Common.Services;
using WELRORA.NuGet.MainLogger.Services;
using WELRORA.NuGet.SerializationService.ServiceUI;
using WELRORA.SigmaInterfaces;

namespace WELRORA.Mock.CameraService.Services
{
	interface IMockCameraService : ICameraService
	{
		/// <summary>
		/// The camera service receives its collaborators here instead of through its constructor.
		/// </summary>
		void Initialize(
			IMockParameterHandlingService mockParameterHandlingService,
			ISerializationServiceUi serializer,
			IMockGpioService gpioService,
			IMainLoggerInterceptor logger);

		/// <summary>
		/// The camera position follows these two linear axes.
		/// </summary>
		void SetAxisLinear(IAxisLinear xAxis, IAxisLinear yAxis);

		double GetCameraPositionX();
		double GetCameraPositionY();
		void SetCameraPositionX(double x);
		void SetCameraPositionY(double y);
		/// <summary>
		/// The loaded file becomes the static image; a black background takes precedence over it.
		/// </summary>
		void LoadBitmap(string filePath);
		string GetSelectedBitmapFile();

		/// <summary>
		/// save and load the Mock specifit settings.
		/// </summary>
		void LoadMockSpecificSettings(string filePath);
		/// <summary>
		/// Writes position, selected image and background choice to the given file.
		/// </summary>
		void SaveMockSpecificSettings(string filePath);

		/// <summary>
		/// Set the background black and ignore the static image.
		/// </summary>
		void SetBackgroundBlack(bool isBlack);

		/// <summary>
		/// check if the background is black.
		/// </summary>
		bool IsBackgroundBlack();
	}
}
