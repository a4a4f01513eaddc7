/*
 * Drives a wafer table cleaner through one digital output and two position sensors. The IO layer
 * hands pins over through SetDigitalInputs and SetDigitalOutputs, and input change events keep
 * CleanerUp and CleanerDown current. MoveCleanerDown writes the output, then polls those two flags
 * until the requested sensor is set or a 10 s limit passes. Per-direction bypass flags, saved in
 * user settings, turn that timeout into a reported error instead of an exception. The static
 * constructor upgrades and logs the settings once, before the type is first used.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Xml;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.WaferCleanerAndPusher.Properties;

namespace WELRORA.WaferCleanerAndPusher
{
	public class WaferCleaner : SimpleINotifyPropertyChangedImplementation, IWaferTableCleaner, IDigitalInputConsumer, IDigitalIOPortConsumer, IIOPortConsumer, IInputConsumer, IDigitalOutputConsumer, IOutputConsumer, IMustBeHomed, IPeripheral, ISupportsSanityCheck, ISupportsReportConfiguration, ISupportsGetOverView, ILaunchableAssemblyBase
	{
		private IDigitalInput _waferCleanerUp;
		private IDigitalInput _waferCleanerDown;

		/// <summary>
		/// A single output drives both directions: true commands the cleaner down and false
		/// commands it up, as MoveCleanerDown and the manual buttons use it.
		/// </summary>
		private IDigitalOutput _moveWaferCleanerDown;

		public String TypeName
		{
			get { return GetType().Name; }
		}

		public System.Windows.UIElement UIElementManualControl
		{
			get
			{
				return new UserControlWaferCleaner(this);
			}
		}

		public IDigitalInput WaferCleanerUp
		{
			get { return _waferCleanerUp; }
			set
			{
				if (_waferCleanerUp != value) 
				{
					_waferCleanerUp = value; 
					OnPropertyChanged();
				}
			}
		}

		public IDigitalInput WaferCleanerDown
		{
			get { return _waferCleanerDown; }
			set
			{
				if (_waferCleanerDown != value) 
				{
					_waferCleanerDown = value; 
					OnPropertyChanged();
				}
			}
		}

		public IDigitalOutput MoveWaferCleanerDown
		{
			get { return _moveWaferCleanerDown; }
			set
			{
				if (_moveWaferCleanerDown != value) 
				{
					_moveWaferCleanerDown = value; 
					OnPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Runs once, before the type is first used, so the settings upgrade (when flagged) happens
		/// before any bypass flag is read.
		/// </summary>
		static WaferCleaner()
		{
			UpgradeUserSettings();
		}

		/// <summary>
		/// The setter writes to user settings and saves at once, so the bypass persists across
		/// restarts. WaitArrival reads it only after the 10 s limit has passed.
		/// </summary>
		public bool ByPassCleanerDown
		{
			get
			{
				return Settings.Default.ByPassCleanerDown;
			}
			set
			{
				if (Settings.Default.ByPassCleanerDown != value)
				{
					Settings.Default.ByPassCleanerDown = value;
					Settings.Default.Save();
					OnPropertyChanged();
				}
			}
		}

		public bool ByPassCleanerUp
		{
			get
			{
				return Settings.Default.ByPassCleanerUp;
			}
			set
			{
				if (Settings.Default.ByPassCleanerUp != value)
				{
					Settings.Default.ByPassCleanerUp = value;
					Settings.Default.Save();
					OnPropertyChanged();
				}
			}
		}

		#region IMustBeHomed

		/// <summary>
		/// Starts true, and only Home can clear it, when the up sensor reports up.
		/// </summary>
		private bool _mustBeHomed = true;

		#endregion
		public WaferCleaner()
		{

		}
		#region ILaunchablePeripheral members
		public string Name
		{
			get { return "Wafer cleaner"; }
		}

		public bool MustBeHomed
		{
			get { return _mustBeHomed; }
			set
			{
				if (_mustBeHomed != value) 
				{
					_mustBeHomed = value; 
					OnPropertyChanged();
				}
			}
		}


		/// <summary>
		/// Homing means moving up. If the move ended by bypass rather than by the sensor, CleanerUp
		/// is still false and MustBeHomed stays true.
		/// </summary>
		public void Home(CancellationToken e)
		{
			MoveCleanerDown(false);
			MustBeHomed = !CleanerUp;
		}

		#endregion

		private bool _cleanerDown;
		public bool CleanerDown
		{
			get 
			{
				return _cleanerDown;
			}

			// Only SetDigitalInput and the input-change handler write this, so it mirrors the
			// sensor. It is logged only on an actual change.
			private set
			{
				if (_cleanerDown != value)
				{
					_cleanerDown = value;
					LogReceive(String.Format("{0,-12} = {1}", "CleanerDown", value));
					OnPropertyChanged();
				}
			}
		}

		private bool _cleanerUp;
		public bool CleanerUp
		{
			get
			{
				return _cleanerUp;
			}

			private set
			{
				if (_cleanerUp != value)
				{
					_cleanerUp = value;
					LogReceive(String.Format("{0,-12} = {1}", "CleanerUp", value));
					OnPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Blocks the caller in WaitArrival for up to about 10 s. Both checks run before anything
		/// is written, so a contradictory sensor pair or a missing output leaves the actuator
		/// untouched.
		/// </summary>
		public void MoveCleanerDown(bool down)
		{
			LogSend(String.Format("{0}(down: {1})", Utils45.GetNameOfCallingFunction("MoveCleanerDown"), down));

			if (CleanerUp && CleanerDown)
			{
				throw new WaferTableCleanerException("Up and down sensors for wafer table cleaner are both set!", ApplicationErrorsWaferCleaner.UpAndDownSensorsWaferTableCleanerAreBothSet);
			}
			if (MoveWaferCleanerDown == null)
			{
				throw new WaferTableCleanerException("Wafer (table) cleaner has been configured but its IO has not been assigned properly (do you need to configure an IO extension?)", ApplicationErrorsWaferCleaner.ConfigurationErrorDigitalIO);
			}

			MoveWaferCleanerDown.Write(down);

			// Relies on the sensor change events updating CleanerUp and CleanerDown while this
			// thread sleeps; nothing here reads the pins directly.
			WaitArrival(down);
		}

		#region IIOConsumer Members

		public IEnumerable<string> GetAssociatedFunctions()
		{
			return new List<string>() { TypeName + ".WaferCleanerUp", TypeName + ".WaferCleanerDown", TypeName + ".MoveWaferCleanerDown" };
		}

		public IList<string> GetNamesOfInputs()
		{
			return new List<string>() { "WaferCleanerUp", "WaferCleanerDown" };
		}

		/// <summary>
		/// Only detaches the handlers. The pin properties keep their old pins until SetDigitalInput
		/// replaces them.
		/// </summary>
		public void ClearDigitalInputs()
		{
			if (WaferCleanerDown != null) this.WaferCleanerDown.DigitalInputChanged -= new EventHandler<DigitalInputChangedEventArgs1>(WaferCleanerDown_DigitalInputChanged);
			if (WaferCleanerUp != null) this.WaferCleanerUp.DigitalInputChanged -= new EventHandler<DigitalInputChangedEventArgs1>(WaferCleanerUp_DigitalInputChanged);
		}

		/// <summary>
		/// Seeds the flag from the pin's current value, so the state is right before the first
		/// change event. Unknown functions are reported rather than thrown, so the remaining pins
		/// in the list are still assigned.
		/// </summary>
		void SetDigitalInput(IDigitalInput pin)
		{
			switch (pin.Function)
			{
				case "WaferCleanerUp": WaferCleanerUp = pin;
					WaferCleanerUp.DigitalInputChanged += new EventHandler<DigitalInputChangedEventArgs1>(WaferCleanerUp_DigitalInputChanged);
					CleanerUp = WaferCleanerUp.Value;
					break;
				case "WaferCleanerDown": WaferCleanerDown = pin;
					WaferCleanerDown.DigitalInputChanged += new EventHandler<DigitalInputChangedEventArgs1>(WaferCleanerDown_DigitalInputChanged);
					CleanerDown = WaferCleanerDown.Value;
					break;
				default:
					Utils.ReportError(new WaferTableCleanerException("Function '" + pin.Function + "' unknown in '" + this.GetType().Name + "'", ApplicationErrorsWaferCleaner.ConfigurationErrorDigitalIO));
					break;
			}
		}

		/// <summary>
		/// Clearing first keeps a repeated call from subscribing the handlers twice to the same
		/// pins.
		/// </summary>
		public void SetDigitalInputs(IList<IDigitalInput> pins)
		{
			ClearDigitalInputs();
			foreach (IDigitalInput pin in pins)
			{
				SetDigitalInput(pin);
			}
		}

		void SetDigitalOutput(IDigitalOutput pin)
		{
			switch (pin.Function)
			{
				case "MoveWaferCleanerDown":
					MoveWaferCleanerDown = pin;
					break;
				default:
					Utils.ReportError(new WaferTableCleanerException("Function '" + pin.Function + "' unknown in '" + this.GetType().Name + "'", ApplicationErrorsWaferCleaner.ConfigurationErrorDigitalIO));
					break;
			}
		}

		/// <summary>
		/// There is no clearing step, so an output not named in pins keeps its earlier assignment.
		/// </summary>
		public void SetDigitalOutputs(IList<IDigitalOutput> pins)
		{
			foreach (IDigitalOutput pin in pins)
			{
				SetDigitalOutput(pin);
			}
		}

		public IList<string> GetNamesOfOutputs()
		{
			return new List<string>() { "MoveWaferCleanerDown" };
		}

		/// <summary>
		/// Writes the output directly, without the sensor checks or the arrival wait that
		/// MoveCleanerDown adds.
		/// </summary>
		public void ExecuteOutputFunction(string function, bool value)
		{
			switch (function)
			{
				case "MoveWaferCleanerDown":
					MoveWaferCleanerDown.Write(value);
					break;
				default:
					throw new WaferTableCleanerException("Function '" + function + "' unknown in '" + this.GetType().Name + "'", ApplicationErrorsWaferCleaner.ConfigurationErrorDigitalIO);
			}
		}

		#endregion

		void WaferCleanerUp_DigitalInputChanged(object sender, DigitalInputChangedEventArgs1 e)
		{
			CleanerUp = e.Value;
		}

		void WaferCleanerDown_DigitalInputChanged(object sender, DigitalInputChangedEventArgs1 e)
		{
			CleanerDown = e.Value;
		}

		public UIElement UserControl
		{
			get { return new UserControlWaferCleaner(this); }
		}

		public void Initialize(CancellationToken cancellationToken)
		{
		}

		public void SanityCheck()
		{
		}

		public void ReportConfiguration(XmlWriter writer)
		{
		}

		public UIElement GetOverView(IUserRightsEvaluator userRightsEvaluator)
		{
			var executionEngine = this as IPeripheral;
			return new UserControlPeripheralOverview(executionEngine, userRightsEvaluator);
		}

		static void LogSend(string msg)
		{
			System.Diagnostics.Trace.WriteLine(Utils.Timestamp + " > WaferTableCleaner." + msg);
		}
		static void LogReceive(string msg)
		{
			Trace.WriteLine(Utils.Timestamp + " < WaferTableCleaner." + msg);
		}

		/// <summary>
		/// Polls every 0.5 s against a fixed deadline. Example: 3.2 s in, waitLength is 6.8 s and
		/// the progress text reads "Waiting max  6.8 [s]". Past the deadline, that direction's
		/// bypass flag decides between a reported Bypasses error with a normal return and a timeout
		/// exception. If the flag is already set on entry, the loop body never runs.
		/// </summary>
		void WaitArrival(bool down)
		{
			var timeout = TimeSpan.FromSeconds(10);
			DateTime timeLimit = DateTime.Now + timeout;
			
			if (down)
			{
				while (!CleanerDown)
				{
					TimeSpan waitLength = timeLimit - DateTime.Now;
					if (waitLength < TimeSpan.FromSeconds(0))
					{
						if (ByPassCleanerDown)
						{
							Utils.ReportError(new WaferTableCleanerException("Bypassed cleaner down", ApplicationErrorsWaferCleaner.Bypasses));
							return;
						}
						else
						{
							throw new WaferTableCleanerException(String.Format(CultureInfo.InvariantCulture, "Timeout while waiting {0} [s] for cleaner down detection", timeout.TotalSeconds), ApplicationErrorsWaferCleaner.TimeoutWaitingForWaferCleanerDown);
						}
					}
					Utils.ReportProgress(String.Format(CultureInfo.InvariantCulture, "Waiting max {0,4:F1} [s] for cleaner down", waitLength.TotalSeconds));
					Thread.Sleep(TimeSpan.FromSeconds(0.5));
				}
				Utils.ReportProgress("Cleaner down");
			}
			else
			{
				while (!CleanerUp)
				{
					TimeSpan waitLength = timeLimit - DateTime.Now;
					if (waitLength < TimeSpan.FromSeconds(0))
					{
						if (ByPassCleanerUp)
						{
							Utils.ReportError(new WaferTableCleanerException("Bypassed cleaner up", ApplicationErrorsWaferCleaner.Bypasses));
							return;
						}
						else
						{
							throw new WaferTableCleanerException(String.Format(CultureInfo.InvariantCulture, "Timeout while waiting {0} [s] for cleaner up detection", timeout.TotalSeconds), ApplicationErrorsWaferCleaner.TimeoutWaitingForWaferCleanerUp);
						}
					}
					Utils.ReportProgress(String.Format(CultureInfo.InvariantCulture, "Waiting max {0,4:F1} [s] for cleaner up", waitLength.TotalSeconds));
					Thread.Sleep(TimeSpan.FromSeconds(0.5));
				}
				Utils.ReportProgress("Cleaner up");
			}
		}

		/// <summary>
		/// UpgradeSettings defaults to True, so on the first run with a fresh user config, Upgrade
		/// pulls in earlier values once. The flag is then cleared and saved, so later starts skip
		/// this step.
		/// </summary>
		internal static void UpgradeUserSettings()
		{
			Settings settings = Settings.Default;

			if (settings.UpgradeSettings)
			{
				settings.Upgrade();
				settings.UpgradeSettings = false;
				settings.Save();
			}

			// most recently set values:
			Trace.WriteLine("App.config (" + settings.GetType().FullName + "):");
			Trace.WriteLine(GetAppConfig());
		}

		/// <summary>
		/// Lists only the bypass flags that are on, one padded line each. With no bypass active,
		/// the result is empty.
		/// </summary>
		static string GetAppConfig()
		{
			Settings s = Settings.Default;
			var sb = new System.Text.StringBuilder();
			string c = "{0,-47}: {1}";

			if (s.ByPassCleanerUp) { sb.AppendLine(string.Format(c, "ByPassCleanerUp", s.ByPassCleanerUp)); }
			if (s.ByPassCleanerDown) { sb.AppendLine(string.Format(c, "ByPassCleanerDown", s.ByPassCleanerDown)); }

			return sb.ToString();
		}
	}
}
