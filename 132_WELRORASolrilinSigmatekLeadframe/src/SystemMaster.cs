/*
 * Mirrors the controller's system-level objects (state, alarm number, input and output masks, takt
 * cycle times, external buttons) as observable properties. Settings come from XML in
 * ReadXMLElementAndUpdateServerChannel and go back out through WriteXml, using the same four
 * element names. Incoming controller values arrive through Parse. Parse updates the matching
 * object first, then reacts to the injector timeout alarm or to the externally-controlled flag.
 * ControlExternally and the Mimic methods write to the controller to take control or to pulse the
 * start and stop buttons.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Xml;
using WELRORA.SigmaTek.Base;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using static WELRORA.UtilsManaged.Utils;
using static WELRORA.UtilsManaged45.Utils45;

namespace WELRORA.Solrilin.Sigmatek.LeadframeLoader
{
	public class SystemMaster : SigmaTekServer
	{
		public SigmaTekObjectInt ResetAll { get; private set; }
		public SigmaTekObjectInt ResetAlarms { get; private set; }
		public SigmaTekObjectSystemState SystemState { get; private set; } = new SigmaTekObjectSystemState();
		public SigmaTekObjectSystemAlarms AlarmNr { get; private set; } = new SigmaTekObjectSystemAlarms();
		public SigmaTekObjectLoaderInputs InvertMaskInputs { get; private set; } = new SigmaTekObjectLoaderInputs();
		public SigmaTekObjectLoaderInputs InputStates { get; private set; } = new SigmaTekObjectLoaderInputs();
		public SigmaTekObjectLoaderOutputs OutputStates { get; private set; } = new SigmaTekObjectLoaderOutputs();
		public SigmaTekObjectLoaderOutputs IgnoreMaskOutputs { get; private set; } = new SigmaTekObjectLoaderOutputs();
		public SigmaTekObjectBoolean ExternallyControlledObject { get; private set; }
		public SigmaTekObjectUInt GoToMainScreen { get; private set; }
		public SigmaTekObjectUInt ExternalStartButton { get; private set; }
		public SigmaTekObjectUInt ExternalStopButton { get; private set; }
		public SigmaTekObjectUInt tSlowTaktCycle { get; private set; }
		public SigmaTekObjectUInt tFastTaktCycle { get; private set; }

		/// <summary>
		/// Connection given once at construction; every write, update and address lookup in this
		/// class goes through it, apart from the logging call in GetUseAdjustMotors.
		/// </summary>
		private readonly SigmaTekBase sigmaTek;

		public SystemMaster(in SigmaTekBase sigmaTek)
		{
			this.sigmaTek = sigmaTek;
		}

		private bool _externallyControlled;
		/// <summary>
		/// Set from Parse whenever SystemState arrives; the inequality check keeps repeated
		/// identical states from raising change notifications.
		/// </summary>
		public bool ExternallyControlled
		{
			get => _externallyControlled;
			set
			{
				if (_externallyControlled != value)
				{
					_externallyControlled = value;
					OnPropertyChanged(nameof(ExternallyControlled));
				}
			}
		}

		/// <summary>
		/// Returns true when the element was consumed. Unknown names go to
		/// XmlUtils.HandleUnhandledElement and return false. Enum.Parse accepts the enum names that
		/// WriteXml writes, and uint.Parse expects decimal text; either throws on text it cannot
		/// parse.
		/// </summary>
		protected override bool ReadXMLElementAndUpdateServerChannel(string elementName, XmlReader reader)
		{
			switch (elementName)
			{
				case nameof(InvertMaskInputs):
					{
						tLoaderInputs InvertMaskInputsValue = (tLoaderInputs)Enum.Parse(typeof(tLoaderInputs), reader.ReadString());
						// The value is compared with the cached one first, so an unchanged mask
						// causes no controller write.
						if (InvertMaskInputs.Value != InvertMaskInputsValue)
						{
							InvertMaskInputs.Value = InvertMaskInputsValue;
							sigmaTek.Write(InvertMaskInputs, (uint)InvertMaskInputsValue);
						}
					}
					break;
				case nameof(IgnoreMaskOutputs):
					{
						tLoaderOutputs value = (tLoaderOutputs)Enum.Parse(typeof(tLoaderOutputs), reader.ReadString());
						if (IgnoreMaskOutputs.Value != value)
						{
							IgnoreMaskOutputs.Value = value;
							sigmaTek.Write(IgnoreMaskOutputs, (uint)value);
						}
					}
					break;
				case nameof(tSlowTaktCycle):
					// Takt cycle times go through UpdateServerChannel rather than Write and are
					// not compared with a cached value first.
					sigmaTek.UpdateServerChannel(tSlowTaktCycle, uint.Parse(reader.ReadString()));
					break;
				case nameof(tFastTaktCycle):
					sigmaTek.UpdateServerChannel(tFastTaktCycle, uint.Parse(reader.ReadString()));
					break;
				default:
					// It wasn't any input I needed, let read method take care of it
					XmlUtils.HandleUnhandledElement(reader, elementName, GetType());
					return false;
			}
			return true;
		}


		/// <summary>
		/// Element names match the case labels in ReadXMLElementAndUpdateServerChannel, so a file
		/// written here reads back. Masks are stored as enum names and cycle times as decimal
		/// numbers.
		/// </summary>
		public override void WriteXml(XmlWriter writer)
		{
			writer.WriteElementString(nameof(InvertMaskInputs), InvertMaskInputs.Value.ToString());
			writer.WriteElementString(nameof(IgnoreMaskOutputs), IgnoreMaskOutputs.Value.ToString());
			writer.WriteElementString(nameof(tSlowTaktCycle), tSlowTaktCycle.Value.ToString());
			writer.WriteElementString(nameof(tFastTaktCycle), tFastTaktCycle.Value.ToString());
		}

		/// <summary>
		/// SystemState's address is resolved and its value refreshed before the flag is read. The
		/// format string gets the quoted full name as {0} and the value text as {1}. Returns true
		/// only if AdjustMotorsPresent is set.
		/// </summary>
		internal bool GetUseAdjustMotors(SigmaTekBase sigmaTekBase, string format)
		{
			Trace.WriteLine(GetNameOfCallingFunction(nameof(GetUseAdjustMotors)) + ": Read SystemState first");
			SystemState.ResolveObjectAddress(ServerName, sigmaTek);
			SystemState.Update(sigmaTek, readIfNeeded: false);
			sigmaTekBase.LogReceive(string.Format(format, "'" + SystemState.FullName + "'", ((SigmaTekObject)SystemState).ToString()));
			return SystemState.Value.HasFlag(tSystemState.AdjustMotorsPresent);
		}

		public override void Parse(string format, string variableName, string objectName, uint value)
		{
			// Runs before the switch, so the cases below see the value just received.
			UpdateObject(sigmaTek, format, variableName, objectName, value);

			switch (objectName)
			{
				case nameof(AlarmNr):
					// Only this one alarm raises an error, and it shows a message box; any other
					// alarm number is just stored.
					if (AlarmNr.Value == tSystemAlarms.Alarm_CilInjectorTimeOut_In)
						ReportError(new LeadframeLoaderAlarmException("Timeout injector cilinder, check pressured air", AlarmNr.Value, ApplicationErrors.ProblemWithPressuredAir) { ShowInMessageBox = true });
					break;
				case nameof(SystemState):
					ExternallyControlled = SystemState.Value.HasFlag(tSystemState.ExternallyControlled);
					break;
			}
		}


		/// <summary>
		/// Pulses the input by writing 1, waiting 100 ms and writing 0; the calling thread is
		/// blocked for that time.
		/// </summary>
		internal void MimicStartButtonPress()
		{
			sigmaTek.Write(ExternalStartButton, 1U);
			Thread.Sleep(TimeSpan.FromSeconds(.1));
			sigmaTek.Write(ExternalStartButton, 0U);
		}

		internal void MimicStopButtonPress()
		{
			sigmaTek.Write(ExternalStopButton, 1U);
			Thread.Sleep(TimeSpan.FromSeconds(.1));
			sigmaTek.Write(ExternalStopButton, 0U);
		}

		/// <summary>
		/// If the write is denied, a start button pulse is tried. Any failure of that pulse is
		/// handled, not rethrown. A manual-mode exception is then thrown with the denial as its
		/// inner exception. Other exceptions from the first write propagate unchanged.
		/// </summary>
		internal void ControlExternally()
		{
			try
			{
				sigmaTek.Write(ExternallyControlledObject, 1U);
			}
			catch (AccessDeniedSigmaTekException e)
			{
				try
				{
					MimicStartButtonPress();
				}
				catch (Exception ex)
				{
					Utils.HandleException(ex);
				}
				throw new LeadframeLoaderIsInManualModeException("The leadframe loader is still busy. Try press the red button", e);
			}
		}

		/// <summary>
		/// This wrapper and the three below it share one pattern. Each holds a typed value, sets
		/// Type to its enum, casts the raw uint in Update and notifies only when the value changes.
		/// </summary>
		public class SigmaTekObjectSystemAlarms : SigmaTekObject
		{
			private tSystemAlarms _value;
			public tSystemAlarms Value
			{
				get => _value;
				set
				{
					if (_value != value)
					{
						_value = value;
						// Unlike the other wrappers, each alarm change is also written to the
						// trace.
						Trace.WriteLine($"SystemAlarms = {Value}");
						OnPropertyChanged();
					}
				}
			}

			public SigmaTekObjectSystemAlarms()
			{
				Type = typeof(tSystemAlarms);
			}

			public override void Update(uint uiData)
			{
				Value = (tSystemAlarms)uiData;
			}

			public override string ToString()
			{
				// Raw value and names side by side, e.g. 255 gives "0x000000FF (= " followed by
				// the enum text and ")".
				return $"0x{(uint)Value:X08} (= {Value})";
			}
		}

		public class SigmaTekObjectSystemState : SigmaTekObject
		{
			private tSystemState _value;
			public tSystemState Value
			{
				get => _value;
				set
				{
					if (_value != value)
					{
						_value = value;
						OnPropertyChanged();
					}
				}
			}

			public SigmaTekObjectSystemState()
			{
				Type = typeof(tSystemState);
			}

			public override void Update(uint value)
			{
				Value = (tSystemState)value;
			}

			public override string ToString()
			{
				return $"0x{(uint)Value:X08} (= {Value})";
			}
		}

		public class SigmaTekObjectLoaderInputs : SigmaTekObject
		{
			private tLoaderInputs _value;
			public tLoaderInputs Value
			{
				get => _value;
				set
				{
					if (_value != value)
					{
						_value = value;
						OnPropertyChanged();
					}
				}
			}

			public SigmaTekObjectLoaderInputs()
			{
				Type = typeof(tLoaderInputs);
			}

			public override void Update(uint value)
			{
				Value = (tLoaderInputs)value;
			}

			public override string ToString()
			{
				return $"0x{(uint)Value:X08} (= {Value})";
			}
		}

		public class SigmaTekObjectLoaderOutputs : SigmaTekObject
		{
			private tLoaderOutputs _value;
			public tLoaderOutputs Value
			{
				get => _value;
				set
				{
					if (_value != value)
					{
						_value = value;
						OnPropertyChanged();
					}
				}
			}

			public SigmaTekObjectLoaderOutputs()
			{
				Type = typeof(tLoaderOutputs);
			}

			public override void Update(uint uiData)
			{
				Value = (tLoaderOutputs)uiData;
			}

			public override string ToString()
			{
				return $"0x{(uint)Value:X08} (= {Value})";
			}
		}
	}
}
