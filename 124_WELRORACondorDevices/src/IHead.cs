/*
 * Contract for a head that tracks the loaded measurement unit and active sensor, selects sensors,
 * sets light, supplies tool-protection forces and raises events on unit or sensor change.
 */
namespace WELRORA.CondorDevices
{
	using System;
	using WELRORA.Lib;

	public interface IHead : IMuInfoSaver, IImageStorageProvider
	{
		IMeasurementUnit CurrentlyLoadedMeasurementUnit { get; }
		SensorInfo CurrentlyActiveSensor { get; }

		void Initialize();
		void SelectSensorBySensorInfo(int positionId);
		void SetLight(double percentage);
		double GetOptimalToolProtectionForce();
	    double GetOptimalToolProtectionForceDestructiveTest();
		void UpdateControllerBoardHeadState();
	    
		event EventHandler<MuChangedEventArgs> MeasurementUnitChanged;
		event EventHandler<SensorChangedEventArgs> CurrentlyActiveSensorChanged;
	}
}
