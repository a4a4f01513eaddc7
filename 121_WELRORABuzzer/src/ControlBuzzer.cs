/*
 * Drives a buzzer through one configured analog output, writing a volume between 0 and the
 * MaxVolume limit. The host must supply the output through SetAnalogOutputs before Initialize,
 * Buzz or Dispose, since each of these writes to it and Buzz throws while it is null. A stacklight
 * request switches the output fully on and starts a timer whose Elapsed handler switches it off
 * and clears Buzzing. Changes to Buzzing are announced through BuzzingValueChanged, which the
 * status bar view model listens to. MaxVolume is the only stored setting; WriteXml and ReadXml
 * serialize it as XML, which is passed on as bytes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Windows;
using System.Runtime.CompilerServices;
using System.Threading;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using static WELRORA.UtilsManaged.Utils;
using System.Diagnostics;
using System.Timers;

namespace WELRORA.Buzzer
{
	public class ControlBuzzer : ILaunchableAssembly, IBuzzer, IAnalogOutputConsumer, ISavesConfigurationExternally, IBackup, IRestore, ISupportsGetOverView, INotifyPropertyChanged, IXmlSerializable, IDisposable, IStacklightMef
	{
		public event EventHandler BuzzingValueChanged;
		public event EventHandler<SaveConfigurationRequestEventArgs> SaveConfigurationRequested;

		public UIElement UserControl => new UserControlBuzzer(this);
		public string Name => "Buzzer";
		public string TypeName => GetType().Name;

		#region MaxVolume

		IAnalogOutput ao01Buzzer;

		public double MaxVolume
		{
			get => _maxVolume;
			set
			{
				if (_maxVolume != value)
				{
					// Clipped to 0..1, so setting 1.5 stores 1; the equality check compares the
					// unclipped value, so setting 1.5 while 1 is stored still raises
					// PropertyChanged.
					_maxVolume = value.clip(0, 1);
					OnPropertyChanged();
				}
			}
		}
		private double _maxVolume = 1.0;
		#endregion MaxVolume

		#region Buzzing

		bool _buzzing;

		public bool Buzzing
		{
			get => _buzzing;
			set
			{
				if (_buzzing != value)
				{
					_buzzing = value;
					OnBuzzingValueChanged();
				}
			}
		}

		#endregion Buzzing

		public void Buzz(double volume)
		{
			// The requested value is logged before clipping, e.g. "Buzz(volume = 0.80)" even when
			// MaxVolume later cuts it.
			LogSend(string.Format(CultureInfo.InvariantCulture, "{0} = {1:F2}", nameof(volume), volume));

			// Limits to 0..MaxVolume: with MaxVolume 0.5, a request of 0.8 writes 0.5 and -0.2
			// writes 0.
			volume = volume.clip(0, MaxVolume);

			if (ao01Buzzer == null)
				throw new ConfigurationException("No output has yet been configured to control the buzzer", UtilsManagedApplicationErrors.BuzzerNotConfigured);

			ao01Buzzer.Write(volume);
		}

		#region IAnalogOutputConsumer members

		public IEnumerable<string> GetAssociatedFunctions()
		{
			List<string> rslt = new List<string>();
			rslt.Add($"{TypeName}.ao01Buzzer");
			return rslt;
		}

		public IList<string> GetNamesOfOutputs()
		{
			return new List<string>() { "ao01Buzzer"};
		}

		public void SetAnalogOutputs(IList<IAnalogOutput> outputs)
		{
			// Only the first entry is used, matching the single name returned by
			// GetNamesOfOutputs.
			ao01Buzzer = outputs[0];
		}

		#endregion IAnalogOutputConsumer members

		#region ILaunchableAssembly members

		/// <summary>
		/// Switches the output off; this throws ConfigurationException if SetAnalogOutputs has not
		/// run yet.
		/// </summary>
		public void Initialize(CancellationToken cancellationToken)
		{
			// buzzer is off
			Buzz(0);
		}

		public void SanityCheck()
		{
			// There is nothing that needs to be done here.
		}

		#endregion ILaunchableAssembly members

		#region IBackup members

		public void ReportConfiguration(XmlWriter writer)
		{
		}

		#endregion IBackup members

		#region IRestore members

		#endregion IRestore members

		#region ISupportsGetOverView

		public UIElement GetOverView(IUserRightsEvaluator userRightsEvaluator)
		{
			var thisComponent = this as IPeripheral;
			return new UserControlPeripheralOverview(ref thisComponent, ref userRightsEvaluator);
		}

		#endregion//ISupportsGetOverView

		#region IPropertyChanged members

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged([CallerMemberName] string name = "")
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}

		#endregion IPropertyChanged members

		#region IXmlSerializable members

		public byte[] GetConfiguration()
		{
			return XmlUtils.GetConfiguration(WriteXml);
		}

		public void SetConfiguration(byte[] bytes)
		{
			XmlUtils.SetConfiguration(bytes, ReadXml);
		}

		public XmlSchema GetSchema()
		{
			return (null);
		}

		public void ReadXml(XmlReader reader)
		{
			XmlUtils.ReadXml(reader, ReadXmlElement);
		}

		void ReadXmlElement(XmlReader reader, string elementName)
		{
			if (elementName == nameof(MaxVolume))
			{
				// Assigned through the setter, so a stored value outside 0..1 is clipped on load.
				MaxVolume = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
			}
			else
			{
				reader.HandleUnhandledElement(elementName, GetType(), false, true);
			}
		}

		public void WriteXml(XmlWriter writer)
		{
			// The "R" round-trip format keeps the exact double, so saving and reloading restores
			// the same MaxVolume.
			writer.WriteElementString(nameof(MaxVolume), MaxVolume.ToString("R", CultureInfo.InvariantCulture));
		}

		#endregion IXmlSerializable members

		/// <summary>
		/// Traces a timestamped line naming the calling member, with the parameters in parentheses
		/// when they are given.
		/// </summary>
		static void LogSend(string parameters = null, [CallerMemberName] string nameCallingFunction = "") //[CallerMemberName] is a trick from .NET 4.5
		{
			if (parameters == null)
			{
				Trace.WriteLine($"{Utils.Timestamp} > Buzzer.{nameCallingFunction}()");
			}
			else
			{
				Trace.WriteLine($"{Utils.Timestamp} > Buzzer.{nameCallingFunction}({parameters})");
			}
		}

		#region IDisposable

		/// <summary>
		/// Turns the output off only on the first call with disposing true; disposedValue makes any
		/// later call do nothing.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				if (disposing)
				{
					Buzz(0);
				}
				disposedValue = true;
			}
		}

		public void Dispose()
		{
			Dispose(disposing: true);
		}

		private bool disposedValue;
		#endregion

		#region IStacklightMef members
		
		public void SetState(IStacklightState StacklightState)
		{
			if(StacklightState.BuzzerOn == true)
			{
				// BuzzerTime is taken as seconds and converted to the timer's milliseconds, e.g. 3
				// becomes 3000.
				int time = StacklightState.BuzzerTime * 1000;
				BuzzAsStacklight(time);
			}
			if (StacklightState.BuzzerOn == false)
			{
				if(Buzzing == true)
				{
					StopBuzzing();
				}
			}
		}

		public void Clear()
		{
			// Writes 0 directly without stopping the timer or changing Buzzing, so a running
			// stacklight timer still fires later and clears Buzzing at that point.
			if (ao01Buzzer != null)
			{
				ao01Buzzer.Write(0);
			}
		}

		private void BuzzAsStacklight(int time) 
		{
			// A negative duration falls back to one second.
			if(time < 0) 
			{
				time = 1000;
			}
			// A request while already buzzing is ignored, so it neither restarts nor extends the
			// running timer.
			if(Buzzing == false) 
			{
				buzzerTimer = new System.Timers.Timer(time);
				// Hook up the Elapsed event for the timer. 
				buzzerTimer.Elapsed += StopBuzzingEvent;
				buzzerTimer.Start();
				if (ao01Buzzer != null)
				{
					ao01Buzzer.Write(1);
				}
				Buzzing = true;
			}
		}

		public void StopBuzzing()
		{
			// Shortening the interval makes the running timer elapse almost at once, and
			// StopBuzzingEvent then does the actual switching off.
			buzzerTimer.Interval = 1;
		}

		/// <summary>
		/// Static, so it is shared by all instances; it holds the timer of the current stacklight
		/// buzz.
		/// </summary>
		private static System.Timers.Timer buzzerTimer;
		/// <summary>
		/// Runs on a thread-pool thread of System.Timers.Timer. It stops and disposes the timer,
		/// switches the output off and clears Buzzing, which raises BuzzingValueChanged on that
		/// same thread.
		/// </summary>
		private void StopBuzzingEvent(Object source, ElapsedEventArgs e)
		{
			buzzerTimer.Stop();
			buzzerTimer.Dispose();
			if (ao01Buzzer != null)
			{
				ao01Buzzer.Write(0);
			}
			Buzzing = false;
		}

		public UIElement UIElementStatusBar()
		{
			var statusbarItemView = new StatusbarItemView
			{
				DataContext = new StatusbarItemViewModel(this)
			};

			return statusbarItemView;
		}

		#endregion IStacklightMef members

		public void OnBuzzingValueChanged()
		{
			BuzzingValueChanged?.Invoke(this, EventArgs.Empty);
		}

		internal void RequestSaveConfiguration()
		{
			// Passes the serialized MaxVolume, tagged with the type name, to whichever handler
			// does the saving.
			SaveConfigurationRequested?.Invoke(this, new SaveConfigurationRequestEventArgs(TypeName, GetConfiguration()));
		}
	}
}
