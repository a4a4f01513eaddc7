/*
 * A WPF control that samples a front end's output voltage on a timer, keeps the lowest and highest
 * values seen since the last reset, and derives the output swing, the sensitivity and the sensor
 * offset from them. Exactly one reading path is active: the external force reader when one is
 * supplied, otherwise the front end's own ADC. A System.Threading.Timer is created on Loaded,
 * paused on Unloaded and disposed in Dispose. Timer ticks and the load/unload cycle share
 * measureLock so their measurements never interleave. Button handlers turn the swing into proposed
 * gain and offset register values and can commit them to the front end.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Threading;
using System.Threading.Tasks;
using System.ComponentModel;

using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.SigmaInterfaces;

namespace WELRORA.FrontEnd
{
	/// <summary>
	/// Interaction logic for UserControlFrontEndSchematicDiagram.xaml
	/// </summary>
	internal partial class UserControlFrontEndSchematicDiagram : UserControl, IDisposable, INotifyPropertyChanged
	{
		private ADCFrontEnd frontEnd;
		private ADCFrontEndEeprom eeprom;
		private IFrontEndCommunicator frontEndCommunicator;
		/// <summary>
		/// When null, the constructor selects the front end's own ADC path (displayFEoutput);
		/// otherwise it selects the external ADC path (displayADCoutput).
		/// </summary>
		private IForceReader externalForceReader;
		/// <summary>
		/// When null, the constructor disables the load/unload panel, which is what
		/// btnLoadUnloadCycle_Click relies on to avoid calling it.
		/// </summary>
		private IApplyLoadProvider applyLoadProvider;

		/// <summary>
		/// Set only in the constructor, and exactly one of the first two becomes true there.
		/// </summary>
		private bool displayADCoutput;
		private bool displayFEoutput;
		private bool displayRegisterValues;

		/// <summary>
		/// Created once on the first Loaded event, paused on Unloaded rather than disposed so a
		/// later Loaded can restart it, and disposed in Dispose.
		/// </summary>
		System.Threading.Timer timer;

		/// <summary>
		/// Held while a timer tick or a load/unload cycle measures, so the two do not interleave.
		/// </summary>
		private readonly object measureLock = new object();

		/// <summary>
		/// Recomputed by every DoMeasure call; PropertyChanged is raised only when the value
		/// actually differs.
		/// </summary>
		private double _sensitivity;
		public double Sensitivity
		{
			get { return _sensitivity; }
			set
			{
				if (_sensitivity != value)
				{
					_sensitivity = value;
					OnPropertyChanged("Sensitivity");
				}
			}
		}

		/// <summary>
		/// Highest minus lowest output voltage of the active path since the last ResetMinMaxDiff,
		/// in volts.
		/// </summary>
		private double _outputInVoltDiff;
		public double OutputInVoltDiff
		{
			get { return _outputInVoltDiff; }
			set
			{
				if (_outputInVoltDiff != value)
				{
					_outputInVoltDiff = value;
					OnPropertyChanged("OutputInVoltDiff");
				}
			}
		}

	   /// <summary>
	   /// These start at inverted extremes so the first sample sets both min and max. For example,
	   /// a first sample of 2.5 V gives min = max = 2.5 and a swing of 0.
	   /// </summary>
	   private double FEoutputInVoltMin = double.MaxValue;
	   private double FEoutputInVoltMax = double.MinValue;
	   private double ADCoutputInVoltMin = double.MaxValue;
	   private double ADCoutputInVoltMax = double.MinValue;

		/// <summary>
		/// proposedValues feeds the proposed-value text boxes; the two MeasuredValues feed the
		/// external and internal ADC groups respectively.
		/// </summary>
		public ProposedValues proposedValues = new ProposedValues();
		public MeasuredValues measuredValues24bit = new MeasuredValues();
		public MeasuredValues measuredValues16bit = new MeasuredValues();

		/// <summary>
		/// Used only to avoid repeating the trace output when the optimal gain has not changed.
		/// </summary>
		private double _previousOptimalGain = 0;

		/// <summary>
		/// Tolerance band in volts around the target voltages, used by the color mapping methods.
		/// </summary>
		private const double voltageMargin = 0.01;

		/// <summary>
		/// Set true by the main constructor; while false, timer ticks skip DoMeasure and DoMeasure
		/// reports "Measured" progress instead.
		/// </summary>
		private bool _updateOutput;
		public bool UpdateOutput
		{
			get { return _updateOutput; }
			set
			{
				if (_updateOutput != value)
				{
					_updateOutput = value;
					OnPropertyChanged("UpdateOutput");
					Trace.WriteLine(String.Format("UpdateOutput = {0}", UpdateOutput));
				}
			}
		}

		/// <summary>
		/// When true, each timer tick also reads the sensor temperature.
		/// </summary>
		private bool _monitorTemperature;
		public bool MonitorTemperature
		{
			get { return _monitorTemperature; }
			set
			{
				if (_monitorTemperature != value)
				{
					_monitorTemperature = value;
					OnPropertyChanged("MonitorTemperature");
					Trace.WriteLine(String.Format("MonitorTemperature = {0}", MonitorTemperature));
				}
			}
		}

		private FrontEndEditorParameters _frontEndEditorParameters;
		public FrontEndEditorParameters FrontEndEditorParameters
		{
			get
			{
				return _frontEndEditorParameters;
			}
			private set
			{
				if (!object.ReferenceEquals(_frontEndEditorParameters, value))
				{
					_frontEndEditorParameters = value;
					OnPropertyChanged("FrontEndEditorParameters");
				}
			}
		}

		/// <summary>
		/// Only loads the XAML; no Loaded/Unloaded handlers are attached and every collaborator
		/// stays null.
		/// </summary>
		public UserControlFrontEndSchematicDiagram()
		{
			InitializeComponent();
		}

		public UserControlFrontEndSchematicDiagram(
			ADCFrontEnd frontEnd,
			ADCFrontEndEeprom eeprom,
			IFrontEndCommunicator frontEndCommunicator,
			IForceReader externalForceReader,
			IApplyLoadProvider applyLoadProvider,
			FrontEndEditorParameters frontEndEditorParameters)
			: this()
		{
			this.frontEnd = frontEnd;
			this.eeprom = eeprom;

			this.applyLoadProvider = applyLoadProvider;
			// The provider is renewed before its description and parameter UI are read further
			// down.
			applyLoadProvider?.RenewDefinition();

			this.frontEndCommunicator = frontEndCommunicator;
			this.externalForceReader = externalForceReader;

			if (externalForceReader == null)
			{
				displayFEoutput = true;
			}
			else
			{
				displayADCoutput = true;
				// The group header shows the external reader's accuracy in bits.
				uiExternalADCount.Header = String.Format("Force ADC ({0}-bit)", externalForceReader.AccuracyInBits);
			}

			this.FrontEndEditorParameters = frontEndEditorParameters;

			{
				foreach (var c in new[]
				{
					tbProposedZeroDAC,
					tbProposedGainDAC,
					tbProposedAmplifierGain,
					tbProposedFEGain,
					tbProposedTotalGain
				})
				{
					c.DataContext = proposedValues;
				}
			}

			{
				uiExternalADCount.DataContext = measuredValues24bit;
				uiInternalADCount.DataContext = measuredValues16bit;
			}

			uiElementTargetOutputVoltages.DataContext = frontEndEditorParameters;

			// A provider that cannot supply a parameter UI raises NotImplementedException; it is
			// reported as expected, and the button stays usable with the placeholder left
			// unchanged.
			if (applyLoadProvider == null)
			{
				spApplyLoadProvider.IsEnabled = false;
			}
			else
			{
				btnLoadUnloadCycle.ToolTip = applyLoadProvider.Description;

				try
				{
					placeHolderApplyLoadProvider.Content = applyLoadProvider.GetUIElementApplyLoadParameters();
				}
				catch (NotImplementedException x)
				{
					Utils.HandleExpectedException(x, true);
				}
			}
			comboVrefInternal.ItemsSource = ADCFrontEndShared.InternalVRefValues;
			comboFEGain.ItemsSource = ADCFrontEndShared.FEPgaGainSelectValues;
			comboOutputAmpGain.ItemsSource = ADCFrontEndShared.OutputAmplifierGainSelectValues;
			comboKRef.ItemsSource = ADCFrontEndShared.InternalKRefValues;

			gbTargetOutputValues.DataContext = this;
			uiTestPin.DataContext = frontEndCommunicator;
			uiElementsThatShouldBeBoundToUserControlItself.DataContext = this;

			// Continuous measuring is on by default, so the timer starts measuring as soon as the
			// control is loaded.
			UpdateOutput = true;
			cbShowProposedValues.IsChecked = true;

			// Loaded can fire more than once, so the timer is created only when none exists and is
			// simply restarted otherwise: first tick after 1 s, then every 1.25 s.
			Loaded +=
				delegate
				{
					try
					{
						// Hides the group of the path that is not active, so only the selected
						// reading is shown.
						if (!displayADCoutput || externalForceReader == null)
						{
							uiExternalADCount.Visibility = Visibility.Collapsed;
						}
						if (!displayFEoutput)
						{
							uiInternalADCount.Visibility = Visibility.Collapsed;
						}

						cb_owd.IsEnabled = false;

						ResetMinMaxDiff();

						if (timer == null)
						{
							timer = new Timer(
								delegate (object o)
								{
									// Thread-pool ticks can overlap with a slow tick or with a
									// load/unload cycle; a tick that cannot take the lock is
									// skipped, not queued, and the finally only runs once the lock
									// is held.
									if (!Monitor.TryEnter(measureLock))
									{
										return;
									}
									try
									{
										if (UpdateOutput)
										{
											DoMeasure();
										}
										if (MonitorTemperature)
										{
											frontEnd.RetrieveSensorTemperatureInCelsius(frontEndCommunicator);
										}
									}
									catch (DisposingException x)
									{
										Utils.HandleExpectedException(x, true);
									}
									catch (BogusTemperatureMeasurementException x)
									{
										Utils.HandleExpectedException(x);
									}
									catch (Exception x)
									{
										Utils.HandleException(x);
									}
									finally
									{
										Monitor.Exit(measureLock);
									}
								});
						}
						timer.Change(
							dueTime: TimeSpan.FromSeconds(1),
							period: TimeSpan.FromSeconds(1.25));
					}
					catch (Exception x)
					{
						Utils.HandleException(x);
					}
				};
			Unloaded +=
				delegate
				{
					try
					{
						if (timer != null)
						{
							// A period of -1 ms is Timeout.Infinite, so the timer is stopped but
							// kept alive for the next Loaded.
							timer.Change(
								dueTime: TimeSpan.FromMilliseconds(-1),
								period: TimeSpan.FromMilliseconds(-1));
						}
						Utils.DoDataExchangeUpdateDataContext(this);
					}
					catch (Exception x)
					{
						Utils.HandleException(x);
					}
				};
		}

		private bool _disposed;

		/// <summary>
		/// _disposed is set only on the disposing path, so a call with false leaves the timer to a
		/// later Dispose(true).
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				if (disposing)
				{
					if (timer != null)
					{
						timer.Dispose();
						timer = null;
					}

					_disposed = true;
				}
			}
		}
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		[Conditional("DEBUG")]
		private void DisplayValuesChangeableByWindowConfigTempADC()
		{
		}

		[Conditional("DEBUG")]
		private void DisplayValuesChangeableByThisContol()
		{
		}

		/// <summary>
		/// Bands, given targets of 0.5 V and 4.5 V and vRef 5 V: at or below 0 is red; 0.48 is
		/// orange-red; 0.495 through 4.51 is green; 4.52 is orange-red; 5.0 and above is red.
		/// </summary>
		private Color ADCOutputVoltageToColor(double vRef, double voltage)
		{
			if (voltage <= 0)
			{
				return Colors.Red;
			}
			if (voltage < FrontEndEditorParameters.VzeroLoadSollwert - voltageMargin)
			{
				return Colors.OrangeRed;
			}
			if (voltage <= FrontEndEditorParameters.VfullLoadSollwertPos + voltageMargin)
			{
				return Colors.Green;
			}
			if (voltage < vRef)
			{
				return Colors.OrangeRed;
			}
			return Colors.Red;
		}

		/// <summary>
		/// Green only within the margin of the target span. For targets 0.5 V and 4.5 V the span is
		/// 4.0 V, so 3.995 is green and 3.98 or 4.02 is red.
		/// </summary>
		private Color DiffVoltageToColor(double voltage)
		{
			double vs = FrontEndEditorParameters.VfullLoadSollwertPos - FrontEndEditorParameters.VzeroLoadSollwert;

			if (voltage < vs - voltageMargin)
			{
				return Colors.Red;
			}
			if (voltage <= vs + voltageMargin)
			{
				return Colors.Green;
			}
			return Colors.Red;
		}

		/// <summary>
		/// A count exactly equal to the reader's maximum means the ADC clipped. This needs
		/// externalForceReader to be non-null, which holds because it is only called from the
		/// external ADC path.
		/// </summary>
		private Color ADCOutputToColor(int adcOutput)
		{
			if (adcOutput == externalForceReader.MaxADCount)
			{
				return Colors.Red;
			}
			return Colors.Black;
		}

		/// <summary>
		/// Returns null for unclipped values, which clears any earlier tooltip.
		/// </summary>
		private String ADCOutputToTooltip(int adcOutput)
		{
			if (adcOutput == externalForceReader.MaxADCount)
			{
				return String.Format("The output has clipped to its max value ({0} = 0x{0:X5})", externalForceReader.MaxADCount);
			}
			return null;
		}

		/// <summary>
		/// Re-reads the bound item lists of the VRef-dependent combos; a combo whose ItemsSource is
		/// not bound is skipped.
		/// </summary>
		private void UpdateCombosWhenVRefChanges()
		{
			foreach (var c in new[]
			{
				comboCoarseOffsetAdjustVRef,
				comboUnderScaleThresholdVRef,
				comboOverScaleThresholdVRef})
			{
				var bindingExpression = System.Windows.Data.BindingOperations.GetBindingExpression(c, ItemsControl.ItemsSourceProperty);
				if (bindingExpression != null)
				{
					bindingExpression.UpdateTarget();
				}
			}
		}

		/// <summary>
		/// Leaves OutputInVoltDiff untouched; the old swing stays visible until the next DoMeasure
		/// recomputes it.
		/// </summary>
		private void ResetMinMaxDiff()
		{
			FEoutputInVoltMin = double.MaxValue;
			FEoutputInVoltMax = double.MinValue;
			ADCoutputInVoltMin = double.MaxValue;
			ADCoutputInVoltMax = double.MinValue;
		}

		/// <summary>
		/// Also clears the proposed total gain, because it was derived from the swing being
		/// discarded.
		/// </summary>
		private void ResetMinMaxDiffRelatedControls()
		{
			foreach (var c in new[] {
						tbOutputInMilliVoltMin,
						tbOutputInMilliVoltMax,
						tbOutputInMilliVoltDiff,
						tbProposedTotalGain })
			{
				c.Text = "";
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(String name)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(name));
			}
		}

		private void EnableContinuousUpdate(bool enable)
		{
			Trace.WriteLine(String.Format("{0}({1})", System.Reflection.MethodBase.GetCurrentMethod().Name, enable));
			UpdateOutput = enable;
		}

		/// <summary>
		/// The gain and VRef values are read once at the start, so the queued UI updates and the
		/// sensitivity all use the same snapshot.
		/// </summary>
		private void DoMeasure()
		{
			double vRef = frontEnd.VRef;
			double totalGain = frontEnd.TotalGain * FrontEndEditorParameters.XtraGain;
			double vExcGain = frontEnd.VexcGain;
			// Local per call. Whichever path runs first sets OutputInVoltDiff; because the
			// constructor enables only one path, only one swing is ever computed.
			bool first = false;

			if (displayADCoutput && externalForceReader != null)
			{
				measuredValues24bit.UpdateADCountDependencies(externalForceReader.CurrentForceCount, vRef, externalForceReader.MaxADCount);
				ADCoutputInVoltMax = Math.Max(ADCoutputInVoltMax, measuredValues24bit.ADCOutputInVolt);
				ADCoutputInVoltMin = Math.Min(ADCoutputInVoltMin, measuredValues24bit.ADCOutputInVolt);
				if (!first)
				{
					OutputInVoltDiff = ADCoutputInVoltMax - ADCoutputInVoltMin;
					first = true;
				}
				// The queued lambda reads the min/max fields and the measured values when it runs,
				// not when it is queued.
				WpfControlExtensions.QueueInvoke(this, () =>
				{
					tbOutputInMilliVoltMin.Text = (1000 * ADCoutputInVoltMin).ToString("F0");
					tbOutputInMilliVoltMax.Text = (1000 * ADCoutputInVoltMax).ToString("F0");

					tbADCoutputInMilliVolt.Foreground = new SolidColorBrush(ADCOutputVoltageToColor(vRef, measuredValues24bit.ADCOutputInVolt));

					int adcOutput = (int)Math.Round(measuredValues24bit.ADCOutputInADCounts);
					tbADCOutputInADCounts.ToolTip = ADCOutputToTooltip(adcOutput);
					tbADCOutputInADCounts.Foreground = new SolidColorBrush(ADCOutputToColor(adcOutput));
				});
			}
			if (displayFEoutput)
			{
				// The internal path treats 32767 counts as full scale when converting counts to
				// volts.
				measuredValues16bit.UpdateADCountDependencies(frontEnd.RetrieveVOutInADCounts(frontEndCommunicator), vRef, 32767);
				FEoutputInVoltMax = Math.Max(FEoutputInVoltMax, measuredValues16bit.ADCOutputInVolt);
				FEoutputInVoltMin = Math.Min(FEoutputInVoltMin, measuredValues16bit.ADCOutputInVolt);
				if (!first)
				{
					OutputInVoltDiff = FEoutputInVoltMax - FEoutputInVoltMin;
					first = true;
				}
				WpfControlExtensions.QueueInvoke(this, () =>
				{
					tbOutputInMilliVoltMin.Text = (1000 * FEoutputInVoltMin).ToString("F0");
					tbOutputInMilliVoltMax.Text = (1000 * FEoutputInVoltMax).ToString("F0");
					tbFECoutputInMilliVolt.Foreground = new SolidColorBrush(ADCOutputVoltageToColor(vRef, measuredValues16bit.ADCOutputInVolt));
				});
			}
			double sensorOffset = 0; // [V]
			try
			{
				// totalGain already includes XtraGain, so the threshold is divided by it as well.
				// Example: a swing of 0 gives a sensitivity of 0, which is flagged; a swing of 2 V
				// with totalGain 1000, vExcGain 2 and XtraGain 1 gives 0.001, which is in range.
				Sensitivity = OutputInVoltDiff / (totalGain * vExcGain);
				if (Sensitivity < 0.001 / FrontEndEditorParameters.XtraGain)
				{
					frontEnd.SensitivityOutOfRange = true;
					Trace.WriteLine(String.Format(
						"Sensitivity = OutputInVoltDiff / (totalGain * vExcGain * FrontEndEditorParameters.XtraGain) = {0} / ({1} * {2} * {3}) = {4}",
						OutputInVoltDiff,
						totalGain,
						vExcGain,
						FrontEndEditorParameters.XtraGain,
						Sensitivity));
				}
				else
				{
					frontEnd.SensitivityOutOfRange = false;
				}
				try
				{
					// Works the 24-bit output voltage back to the sensor input: it undoes the
					// output amplifier, XtraGain and GainDAC scaling, removes the zero DAC, undoes
					// the PGA gain and removes the coarse offset. Dividing by VExc gives an offset
					// in V/V, shown below as mV/V.
					double A = (
						measuredValues24bit.ADCOutputInVolt /
						(
							frontEnd.OutputAmplifierGain * FrontEndEditorParameters.XtraGain * frontEnd.GainDAC
						) - frontEnd.ZeroDACVref
					) / frontEnd.FrontEndPGAGain - frontEnd.CoarseOffsetAdjustVRef;
					sensorOffset = A / frontEnd.VExc;
				}
				catch (Exception x)
				{
					Utils.HandleException(x);
				}

				if (sensorOffset > Sensitivity)
				{
					frontEnd.OffsetOutOfRange = true;
				}
				else
				{
					frontEnd.OffsetOutOfRange = false;
				}
			}
			catch (NullReferenceException)
			{
				var v = FrontEndEditorParameters.XtraGain;
			}
			WpfControlExtensions.QueueInvoke(this, () =>
			{
				tbOutputInMilliVoltDiff.Text = (1000 * OutputInVoltDiff).ToString("F0");
				tbOutputInMilliVoltDiff.Foreground = new SolidColorBrush(DiffVoltageToColor(OutputInVoltDiff));
				tbSensorOffsetIn_mvPerV.Text = (1000 * sensorOffset).ToString("F2");
			});
			if (!UpdateOutput)
			{
				Utils.ReportProgress("Measured");
			}
		}

		/// <summary>
		/// Scales the current total gain by target span over measured swing. Example: targets 0.5 V
		/// and 4.5 V give a span of 4 V; a swing of 2 V with total gain 500 gives a correction of 2
		/// and an optimal gain of 1000. Nothing is proposed while the swing is 0.
		/// </summary>
		private void CalculateProposedValues(bool proposeNewGainRegisterValues)
		{
			double totalGain = frontEnd.TotalGain * FrontEndEditorParameters.XtraGain;
			double optimalVDiff = FrontEndEditorParameters.VfullLoadSollwertPos - FrontEndEditorParameters.VzeroLoadSollwert;

			if (OutputInVoltDiff != 0)
			{
				double optimalGainCorrection = optimalVDiff / OutputInVoltDiff;
				double optimalGain = optimalGainCorrection * totalGain;
				if (_previousOptimalGain != optimalGain)
				{
					_previousOptimalGain = optimalGain;
					Trace.WriteLine(String.Format(CultureInfo.InvariantCulture,
						" optimalGainCorrection = optimalVDiff / OutputInVoltDiff   = {0:F2} / {1,6:F2} = {2,6:F2}",
						optimalVDiff, OutputInVoltDiff, optimalGainCorrection));
					Trace.WriteLine(String.Format(CultureInfo.InvariantCulture,
						" optimalGain           = optimalGainCorrection * totalGain = {0:F2} * {1,6:F2} = {2,6:F2}",
						optimalGainCorrection, totalGain, optimalGain));
					if (FrontEndEditorParameters.XtraGain != 1)
					{
						Trace.WriteLine(String.Format(CultureInfo.InvariantCulture,
							" totalGain includes XtraGain of {0:F2}",
							FrontEndEditorParameters.XtraGain));
					}
				}

				proposedValues.proposeGain(frontEnd, optimalGain, FrontEndEditorParameters.XtraGain, proposeNewGainRegisterValues);
			}
		}

		/// <summary>
		/// The hardware read runs on the thread pool so the UI stays responsive; exceptions from
		/// the task surface at the await.
		/// </summary>
		private async void btnReadTemperature_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, "btnReadTemperature_Click");
			try
			{
				await Task.Run(() =>
				{
					Utils45.LogStartBackgroundTask(this, "Retrieve temperature", "btnReadTemperature_Click");
					frontEnd.RetrieveSensorTemperatureInCelsius(frontEndCommunicator);
				}).ConfigureAwait(false);
			}
			catch (BogusTemperatureMeasurementException x)
			{
				Utils.HandleExpectedException(x);
			}
			catch (Exception x)
			{
				Utils.HandleException(x);
			}
		}

		/// <summary>
		/// Measures once, then proposes values without asking for new gain register values.
		/// </summary>
		private async void btnMeasureOnce_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, "btnMeasureOnce_Click");
			try
			{
				await Task.Run(() =>
				{
					Utils45.LogStartBackgroundTask(this, "Measure once", "btnMeasureOnce_Click");
					DoMeasure();

					CalculateProposedValues(false);
				}).ConfigureAwait(false);
			}
			catch (Exception x)
			{
				Utils.HandleException(x);
			}
		}

		private void btnResetMinMaxDiff_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, "btnResetMinMaxDiff_Click");
			try
			{
				ResetMinMaxDiff();
				ResetMinMaxDiffRelatedControls();
			}
			catch (Exception x)
			{
				Utils.HandleException(x);
			}
		}

		/// <summary>
		/// Reads the temperature and its AD counts, inserts an entry with the current GainDAC and
		/// the ZeroDACVref/VRef ratio into a working copy of the EEPROM table, and assigns the
		/// converted table back to the EEPROM object.
		/// </summary>
		private async void btnAddToTemperatureTable_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, "btnAddToTemperatureTable_Click");
			try
			{
				await Task.Run(() =>
				{
					Utils45.LogStartBackgroundTask(this, "Retrieve temperature", "btnAddToTemperatureTable_Click");
					double temp = frontEnd.RetrieveSensorTemperatureInCelsius(frontEndCommunicator);
					ushort tempADCounts = frontEnd.TemperatureInADCounts;
					List<TempCoefficientWithDesiredValues> l = TempCoefficientWithDesiredValues.Convert(eeprom.TempCoefficientLookupTable);
					TempCoefficientWithDesiredValues.InsertEntry(l, tempADCounts, frontEnd.GainDAC, frontEnd.ZeroDACVref / frontEnd.VRef,
						temp);
					eeprom.TempCoefficientLookupTable = TempCoefficientWithDesiredValues.Convert(l);
				}).ConfigureAwait(false);
			}
			catch (BogusTemperatureMeasurementException x)
			{
				Utils.HandleExpectedException(x);
			}
			catch (Exception x)
			{
				Utils.HandleException(x);
			}
		}

		/// <summary>
		/// Holds measureLock for the whole cycle so timer ticks skip instead of adding samples.
		/// Min/max are reset first so the swing spans only the loaded and unloaded readings. The
		/// reading taken after Unload is what proposeOffsetFromVoltage uses as the zero-load
		/// output.
		/// </summary>
		private async void btnLoadUnloadCycle_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, "btnLoadUnloadCycle_Click");
			try
			{
				// The text boxes are cleared on the UI thread before the work moves to the thread
				// pool.
				ResetMinMaxDiffRelatedControls();
				await Task.Run(() =>
				{
					Utils45.LogStartBackgroundTask(this, "Load/Unload cycle", "btnLoadUnloadCycle_Click");
					lock (measureLock)
					{
						ResetMinMaxDiff();

						applyLoadProvider.Load();
						DoMeasure();
						applyLoadProvider.Unload();
						DoMeasure();

						proposedValues.proposeOffsetFromVoltage(frontEnd, measuredValues24bit.ADCOutputInVolt, FrontEndEditorParameters.VzeroLoadSollwert, FrontEndEditorParameters.XtraGain);

						CalculateProposedValues(true);
					}
					Utils.ReportProgress("Frontend load/unload cycle finished");
				}).ConfigureAwait(false);
			}
			catch (Exception x)
			{
				Utils.HandleException(x);
			}
		}

		/// <summary>
		/// Writes the proposed zero DAC value to the front end synchronously on the UI thread; the
		/// three handlers below do the same for their own value.
		/// </summary>
		private void btnUseProposedZeroDAC_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, "btnUseProposedZeroDAC_Click");
			try
			{
				frontEnd.UpdateAndCommit_ZeroDACVref(frontEndCommunicator, proposedValues.ZeroDACVref);
			}
			catch (Exception x)
			{
				Utils.HandleException(x);
			}
		}

		private void btnUseProposedAmplifierGain_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, "btnUseProposedAmplifierGain_Click");
			try
			{
				frontEnd.UpdateAndCommit_OutputAmplifierGain(frontEndCommunicator, proposedValues.OutputAmplifierGain);
			}
			catch (Exception x)
			{
				Utils.HandleException(x);
			}
		}

		private void btnUseProposedGainDAC_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, "btnUseProposedGainDAC_Click");
			try
			{
				frontEnd.UpdateAndCommit_GainDAC(frontEndCommunicator, proposedValues.GainDAC);
			}
			catch (Exception x)
			{
				Utils.HandleException(x);
			}
		}

		private void btnUseProposedFEGain_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, "btnUseProposedFEGain_Click");
			try
			{
				frontEnd.UpdateAndCommit_FrontEndPGAGain(frontEndCommunicator, proposedValues.FEGain);
			}
			catch (Exception x)
			{
				Utils.HandleException(x);
			}
		}

		/// <summary>
		/// Does not measure again: the most recent 24-bit reading is taken as the zero-load output
		/// and the latest swing drives the gain proposal.
		/// </summary>
		private void btnProposeNewValues_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, "btnProposeNewValues_Click");
			try
			{
				proposedValues.proposeOffsetFromVoltage(frontEnd, measuredValues24bit.ADCOutputInVolt, FrontEndEditorParameters.VzeroLoadSollwert, FrontEndEditorParameters.XtraGain);
				CalculateProposedValues(true);
			}
			catch (Exception x)
			{
				Utils.HandleException(x);
			}
		}

		/// <summary>
		/// Inverts the test pin's current state, with the hardware call made on the thread pool.
		/// </summary>
		private async void btnTestPin_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, "btnTestPin_Click");
			try
			{
				await Task.Run(() =>
				{
					Utils45.LogStartBackgroundTask(this, "testpin value", "btnTestPin_Click");
					frontEndCommunicator.SetTestPin(!frontEndCommunicator.TestPin, "User request");
				}).ConfigureAwait(false);
			}
			catch (Exception x)
			{
				Utils.HandleException(x);
			}
		}
	}
}
