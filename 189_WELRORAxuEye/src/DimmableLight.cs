/*
 * Represents one channel of an LED dimmer, exposing WPF-bindable settings and turning a requested
 * brightness factor into a dimmer call. Outside calibration mode, Dim scales the factor by
 * CalibrationFactor before passing it with the channel to DimmerWithPCA9633LedDriver. In
 * calibration mode the factor goes through unscaled. SetCalibrationParameters loads the stored
 * values, and the CalibrationFactor setter clamps to 0..1.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using WELRORA.UtilsManaged45;

namespace WELRORA.xuEye
{
	public class DimmableLight : SimpleINotifyPropertyChangedImplementation
	{
		
		public UserControl UserControl
		{
			// Created on first access and reused afterwards, so every caller gets the same control
			// for this light.
			get
			{
				if (this._userControl == null)
				{
					this._userControl = new UserControlDimmableLight(this);
				}
				return this._userControl;
			}
		}

		
		public bool CalibrationMode
		{
			get
			{
				return this._calibrationMode;
			}
			set
			{
				if (this._calibrationMode != value)
				{
					this._calibrationMode = value;
					base.OnPropertyChanged("CalibrationMode");
				}
			}
		}

		
		[ConfigurationStorage(ConfigurationStorageLocation.LimitedDeviceStorage)]
		public double CalibrationFactor
		{
			get
			{
				return this._calibrationFactor;
			}
			set
			{
				// Stored clamped to 0..1, e.g. 1.3 becomes 1.0 and -0.2 becomes 0.0.
				if (this._calibrationFactor != value)
				{
					this._calibrationFactor = DimmableLight.RangeCheckCalibrationFactorLight(value);
					base.OnPropertyChanged("CalibrationFactor");
				}
			}
		}

		
		[ConfigurationStorage(ConfigurationStorageLocation.LimitedDeviceStorage)]
		public double MaxLightIntensitySollwert
		{
			get
			{
				return this._maxLightIntensitySollwert;
			}
			set
			{
				if (this._maxLightIntensitySollwert != value)
				{
					this._maxLightIntensitySollwert = value;
					base.OnPropertyChanged("MaxLightIntensitySollwert");
				}
			}
		}

		
		public string Name
		{
			get
			{
				return this._name;
			}
			set
			{
				if (this._name != value)
				{
					this._name = value;
					base.OnPropertyChanged("Name");
				}
			}
		}

		
		public DimmableLight(DimmerWithPCA9633LedDriver dimmer, int channel)
		{
			this.dimmer = dimmer;
			this.channel = channel;
		}

		
		internal void EnableCalibrationMode(bool enable)
		{
			if (enable)
			{
				this.CalibrationMode = true;
				return;
			}
			this.CalibrationMode = false;
		}

		
		/// <summary>
		/// Example: with the default factor 0.9, Dim(0.5) sends 0.45 to the driver, while in
		/// calibration mode it sends 0.5. With no dimmer, nothing happens.
		/// </summary>
		internal void Dim(double factor)
		{
			if (this.CalibrationMode)
			{
				DimmerWithPCA9633LedDriver dimmerWithPCA9633LedDriver = this.dimmer;
				if (dimmerWithPCA9633LedDriver == null)
				{
					return;
				}
				dimmerWithPCA9633LedDriver.Dim(this.channel, factor);
				return;
			}
			else
			{
				DimmerWithPCA9633LedDriver dimmerWithPCA9633LedDriver = this.dimmer;
				if (dimmerWithPCA9633LedDriver == null)
				{
					return;
				}
				dimmerWithPCA9633LedDriver.Dim(this.channel, this.CalibrationFactor * factor);
				return;
			}
		}

		internal void SetCalibrationParameters(string serialNumber, string ledName, double maxLightIntensitySollwert, double calibrationFactor)
		{
			// A factor of 1.0 or more is logged because the setter below caps it at the maximum of
			// 1.0.
			if (calibrationFactor >= 1.0)
			{
				Trace.WriteLine(string.Concat(new string[]
				{
					"The calibration factor of the ",
					ledName,
					" of IDS camera with S/N '",
					serialNumber,
					"' is set at its maximum"
				}));
			}
			// Each assignment raises PropertyChanged only when the value differs from the current
			// one.
			this.MaxLightIntensitySollwert = maxLightIntensitySollwert;
			this.CalibrationFactor = calibrationFactor;
		}

		
		private static double RangeCheckCalibrationFactorLight(double calibrationFactor)
		{
			calibrationFactor = Math.Min(calibrationFactor, 1.0);
			calibrationFactor = Math.Max(0.0, calibrationFactor);
			return calibrationFactor;
		}

		
		private readonly DimmerWithPCA9633LedDriver dimmer;
		
		private readonly int channel;
		
		private UserControl _userControl;
		
		private bool _calibrationMode;
		
		private double _maxLightIntensitySollwert;
		
		private string _name;
		
		/// <summary>
		/// New lights start at 0.9 of full intensity until calibration parameters are set.
		/// </summary>
		private double _calibrationFactor = lightIntensityLimitNewLights;
		
		internal const double MaxLightIntensity = 1.0;
		
		internal const double lightIntensityLimitNewLights = 0.9;
	}
}
