/*
 * Connects the loader and measurement workflow to a SECS/GEM host. It copies connection,
 * control-state and load-port access state from the shared implementation object into properties
 * that raise events on change, and turns measurement dictionaries, recipe changes, material and
 * processing steps into host variables and collection events.
 * InitializeSecsGemUsingFablinkWaferLoaderRemoteHostService must run first, because it stores the
 * collaborators and subscribes to the implementation's change events.
 * InjectMapVariableNameToFieldNameService and Init must also run before exports that use field
 * mapping or format settings. Reports that carry data set their variables before raising the
 * event, and export state such as the processed count, the formatter and the error list lives on
 * the shared implementation object.
 */
using PRIDALIN.FabLink.API.GEM300.CarrierManagement;
using PRIDALIN.FabLink.VFLCommunication;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

using WELRORA.ApplicationService.Models;
using WELRORA.SecsGemDataStructures;
using WELRORA.SecsGemUsingFabLink.Helper;
using WELRORA.SecsGemUsingFabLink.Models;
using WELRORA.SigmaInterfaces;
using WELRORA.SubstrateMapService.ServiceUI;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.MapToFieldNamesService.ServiceUI;
using WELRORA.SPCTokenExportFormatter;

namespace WELRORA.SecsGemUsingFabLink.Services
{
	/// <summary>
	/// Serves three roles from one set of collaborators: the remote host seen by the loader, the
	/// source of strip maps and bincodes, and an SPC export target named Secs/Gem.
	/// </summary>
	public class SecsGemUsingFablinkWaferLoaderRemoteHostService : ISecsGemUsingFablinkWaferLoaderRemoteHostService, IRemoteHostWithStripMapAndSecsGemControlInformation, ISPCDataExport
	{

		#region fields

		/// <summary>
		/// Sends variables, collection events, control and process states, alarms and barcodes to
		/// the host, and most reports in this class go through it.
		/// </summary>
		private ISecsGemUsingFablinkCommunicationClientService _secsGemUsingFablinkCommunicationClientService;
		/// <summary>
		/// Used only to fetch strip-map attributes; when it is null, GetSubstrateMapData treats the
		/// map as missing.
		/// </summary>
		private ISecsGemUsingFablinkObjectService _secsGemUsingFablinkObjectService;
		private ISecsGemUsingFablinkCarrierManagementService _secsGemUsingFablinkCarrierManagementService;
		/// <summary>
		/// Receives fetched map strings and builds the processed map string that is reported when a
		/// substrate is complete.
		/// </summary>
		private ISubstrateMapServiceUI _substrateMapServiceUI;
		/// <summary>
		/// Shared state holder for connection and control state, access mode, export mode, bin
		/// definitions, processed count, formatter, and the error list with its lock.
		/// </summary>
		private SecsGemImplUsingFabLink _secsGemImplUsingFabLink;
		/// <summary>
		/// Maps logical variable names to header field names and is set only by
		/// InjectMapVariableNameToFieldNameService. While it is null, peak-force reporting throws
		/// NullReferenceException, which the export methods catch and log.
		/// </summary>
		private IMapVariableNameToFieldNameServiceUI _mapservice;

		/// <summary>
		/// Backing fields for the properties below; each setter raises its event only when the
		/// value actually changes, so writing the same value again notifies no one.
		/// </summary>
		private bool _loaderAccessMode;
		private bool _online;
		private bool _isRemoteLocked;
		private bool _isSecsGemConnectionEnabled;

		#endregion

		#region events

		public event EventHandler<EventArgs> LoaderAccessModeChanged;
		public event EventHandler<EventArgs> OnlineStateChanged;
		public event EventHandler<EventArgs> OnlineRemoteIsLocked;
		public event EventHandler<EventArgs> SecsGemConnectionEnabledChanged;

		#endregion

		#region properties

		/// <summary>
		/// Fixed policy values read by the caller: starting a recipe needs no host approval, and
		/// finished strips are not unloaded automatically but are moved to unload automatically.
		/// </summary>
		public bool RecipeStartRequiresApprovalFromHost => false;

		public bool WhenProcessFinishedUnloadAutomatically => false;

		public bool MoveToUnloadAutomatically => true;

		public string LastMessageFromHost { get; private set; }

		/// <summary>
		/// Name of this export target; GetUserControlExportSettings shows the same text.
		/// </summary>
		public string ExportTypeName => "Secs/Gem";

		public string ExportDescription => "Secs/Gem";

		public bool EnableExport => true;

		public bool ToClipBoard => false;

		public bool AlwaysEnabled => true;

		/// <summary>
		/// Copied from the implementation at initialization; SummaryMode switches RunExport to the
		/// batch paths.
		/// </summary>
		public ENExportModes ExportMode { get; set; }

     /// <summary>
     /// INTERFACE WITH 'Bondershell' ONLY
     /// </summary>
     public bool LoaderAccessMode
		{
			get { return _loaderAccessMode; }
			set
			{
				if (_loaderAccessMode != value)
				{
					_loaderAccessMode = value;
					LoaderAccessModeChanged?.Invoke(this, EventArgs.Empty);
				}
			}
		}

				/// <summary>
		/// INTERFACE WITH 'Bondershell' ONLY
		/// </summary>
		public bool Online
		{
			get { return _online; }
			set
			{
				if (_online != value)
				{
					_online = value;
					if (OnlineStateChanged != null)
          {
						OnlineStateChanged(this, EventArgs.Empty);
					}
				}
			}
		}

        /// <summary>
		/// INTERFACE WITH 'Bondershell' ONLY
		/// </summary>
		public bool IsRemoteLocked
		{
			get { return _isRemoteLocked; }
			set
			{
				if (_isRemoteLocked != value)
				{
					_isRemoteLocked = value;
					if (OnlineRemoteIsLocked != null)
					{
						OnlineRemoteIsLocked(this, EventArgs.Empty);
					}
				}
			}
		}

		/// <summary>
		/// INTERFACE WITH 'Bondershell' ONLY
		/// </summary>
		public bool IsSecsGemConnectionEnabled
		{
			get { return _isSecsGemConnectionEnabled; }
			set
			{
				if (_isSecsGemConnectionEnabled != value)
				{
					_isSecsGemConnectionEnabled = value;
					if (SecsGemConnectionEnabledChanged != null)
					{
						SecsGemConnectionEnabledChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		#endregion

		#region methods

		/// <summary>
		/// Stores the collaborators, subscribes to the implementation's four change events, and
		/// seeds Online and ExportMode from the current state. Calling it a second time subscribes
		/// the handlers again, so each change would then be handled twice.
		/// </summary>
		public void InitializeSecsGemUsingFablinkWaferLoaderRemoteHostService(
			ISecsGemUsingFablinkCommunicationClientService secsGemUsingFablinkCommunicationClientService,
			ISecsGemUsingFablinkObjectService secsGemUsingFablinkObjectService,
			ISecsGemUsingFablinkCarrierManagementService secsGemUsingFablinkCarrierManagementService,
			ISubstrateMapServiceUI substrateMapServiceUI,
			SecsGemImplUsingFabLink secsGemImplUsingFabLink)
		{
			_secsGemUsingFablinkCommunicationClientService = secsGemUsingFablinkCommunicationClientService;
			_secsGemUsingFablinkObjectService = secsGemUsingFablinkObjectService;
			_secsGemUsingFablinkCarrierManagementService = secsGemUsingFablinkCarrierManagementService;
			_secsGemImplUsingFabLink = secsGemImplUsingFabLink;
			_secsGemImplUsingFabLink.IsConnectedStateChanged += OnConnectionStateChanged;
			_secsGemImplUsingFabLink.IsConnectionEnabledChanged += OnConnectionEnabledChanged;
			_secsGemImplUsingFabLink.LoadportAccessModeChangedByHost += OnLoadportAccessModeChangedByHost;
			_secsGemImplUsingFabLink.IsStatusInformationChanged += OnStatusInformationChanged;

			_substrateMapServiceUI = substrateMapServiceUI;

			// Online needs a connection and one of the two online control states. For example, a
			// connected link whose ControlState equals the OnlineLocal name gives true, while any
			// other state string, or no connection, gives false.
			Online = _secsGemImplUsingFabLink.IsConnected &&
				 (_secsGemImplUsingFabLink.ControlState == ActualControlState.OnlineRemote.ToString() ||
					_secsGemImplUsingFabLink.ControlState == ActualControlState.OnlineLocal.ToString());
			ExportMode = _secsGemImplUsingFabLink.ExportMode;
		}

		private void OnConnectionStateChanged(object sender, EventArgs e)
		{
			// Recomputes Online with the same rule as initialization whenever the connection comes
			// up or drops.
			Online = _secsGemImplUsingFabLink.IsConnected &&
				 (_secsGemImplUsingFabLink.ControlState == ActualControlState.OnlineRemote.ToString() ||
					_secsGemImplUsingFabLink.ControlState == ActualControlState.OnlineLocal.ToString());
		}

		private void OnConnectionEnabledChanged(object sender, EventArgs e)
		{
			IsSecsGemConnectionEnabled = _secsGemImplUsingFabLink.IsConnectionEnabled;

			// Report the last control state known to the equipment when the change did not come from the host
			if (!_secsGemImplUsingFabLink.IsConnectionEnabledChangedByHost)
			{
				// Any state other than the OnlineRemote name, including an offline one, is sent as
				// OnlineLocal.
				_secsGemUsingFablinkCommunicationClientService.SendControlState(_secsGemImplUsingFabLink.ControlState ==
					ActualControlState.OnlineRemote.ToString() ?
					ControlState.OnlineRemote : ControlState.OnlineLocal);
			}
		}

		private void OnLoadportAccessModeChangedByHost(object sender, EventArgs e)
		{
			// Any non-zero access-mode value counts as true and only the zero value maps to false;
			// the setter raises LoaderAccessModeChanged only when the result differs.
			LoaderAccessMode = (uint)_secsGemImplUsingFabLink.LoadportAccessMode != 0;
		}

		// Handle when control state changes

		private void OnStatusInformationChanged(object sender, EventArgs e)
		{
			// Connection and control state are evaluated together, so a control-state change while
			// disconnected leaves Online false.
			Online = _secsGemImplUsingFabLink.IsConnected &&
					(_secsGemImplUsingFabLink.ControlState == ActualControlState.OnlineRemote.ToString() ||
					_secsGemImplUsingFabLink.ControlState == ActualControlState.OnlineLocal.ToString());
		}

		public void Init()
		{
			// Creates the formatter on the shared implementation; GetUserControlFormatSettings
			// returns null until this has run.
			this._secsGemImplUsingFabLink._formatter = new SPCTokenFormatter();
		}

		public void InjectEvaluator(IEvaluator evaluator)
		{
			// Evaluator is static, so the first evaluator injected serves every formatter and
			// later calls are ignored.
			if (SPCTokenFormatter.Evaluator == null)
			{
				SPCTokenFormatter.Evaluator = evaluator;
			}
		}

		public ISPCDataExport GetSampleExport(IDictionary<string, object> datadictionary)
		{
			if (datadictionary != null)
			{
				// Prepares tokens in the static formatter state. A null dictionary skips this
				// step, but the method still returns this object as the export.
				SPCTokenFormatter.PrepareTokens(datadictionary);
			}

			return this;
		}

		public System.Windows.UIElement GetUserControlExportSettings()
		{
			// Builds a new text element on each call, because this target has no export settings
			// to edit.
			return new System.Windows.Controls.TextBlock { Text = "placeholder for '" + ExportTypeName + "'" };
		}

		public System.Windows.UIElement GetUserControlFormatSettings(IDictionary<string, object> dataSource)
		{
			if (_secsGemImplUsingFabLink._formatter != null)
			{
				// Hands the data source to the formatter before building its settings control, so
				// the control reflects that data.
				_secsGemImplUsingFabLink._formatter.Data = dataSource;
				return _secsGemImplUsingFabLink._formatter.GetUserControlSpcFormatterProperties(false);
			}

			return null;
		}

		/// <summary>
		/// Only the first dictionary chooses the path and supplies the per-sample variables. In
		/// summary mode, a non-null Result_Custom gives the ball-shear ratio; otherwise
		/// Result_Distance chooses a peak-force export with or without distance. Outside summary
		/// mode, identifiers are set once, then either one distance event is raised or the whole
		/// list goes through ExportPeakForces. False means the first dictionary had no
		/// Result_ForcePeakValue, or a NullReferenceException was caught.
		/// </summary>
		public bool RunExport(IList<Dictionary<string, object>> dictionariesWithMeasurementData, string samplepicturefilename = null, IEnumerable<string> measpictfilenamelist = null)
		{
			// A null list and an empty list both throw the same application error, since index 0
			// is read below.
			if (dictionariesWithMeasurementData == null)
			{
				throw new WELRORA.SecsGemUsingFabLink.Models.SecsGemUsingFablinkException("No measurement data",
						ApplicationErrors.NoMeasurementData);
			}
			if (dictionariesWithMeasurementData.Count == 0)
			{
				throw new WELRORA.SecsGemUsingFabLink.Models.SecsGemUsingFablinkException("No measurement data",
						ApplicationErrors.NoMeasurementData);
			}

			Dictionary<string, object> dictionaryWithMeasurementData = dictionariesWithMeasurementData[0];

			if (ExportMode == ENExportModes.SummaryMode)
			{
				if (dictionaryWithMeasurementData.TryGetValue("Sample_Nr", out object sampleIdFromDictionary))
				{
					int currentSampleId = (int)sampleIdFromDictionary;
				}

				// Custom results take precedence over Distance, and this summary branch runs
				// outside the NullReferenceException handler below.
				if (SampleContainsImcData(dictionariesWithMeasurementData, "Custom"))
				{
					return ExportTotalBallShearResult(dictionariesWithMeasurementData);
				}
				else if (SampleContainsImcData(dictionariesWithMeasurementData, "Distance"))
				{
					return ExportPeakForces(dictionariesWithMeasurementData, true);
				}
				else
				{
					return ExportPeakForces(dictionariesWithMeasurementData, false);
				}
			}

			if (dictionaryWithMeasurementData.TryGetValue("Sample_Nr", out object sampleNr))
			{
				_secsGemUsingFablinkCommunicationClientService.SetVariable(CustomVariable.SampleId, sampleNr.ToString());
			}
			if (dictionaryWithMeasurementData.TryGetValue("Meas_SeqNr", out object measurementId))
			{
				_secsGemUsingFablinkCommunicationClientService.SetVariable(CustomVariable.MeasurementId, measurementId.ToString());
			}
			// The stored start time must be a boxed DateTimeOffset; any other type throws
			// InvalidCastException, which no handler here catches.
			if (dictionaryWithMeasurementData.TryGetValue("Meas_StartDateTime", out object testStartTime))
			{
				_secsGemUsingFablinkCommunicationClientService.SetVariable(CustomVariable.TestStartTime,
						((DateTimeOffset)testStartTime).ToString("yyyy-MM-dd HH:mm:ss"));
			}

			try
			{
				// With distance data, only the first dictionary is reported, as a single
				// TestFinishedEventPeakForce. Without it, the whole list is exported and the
				// processed count restarts at 1.
				if (SampleContainsImcData(dictionariesWithMeasurementData, "Distance"))
				{
					if (SetVariablesBelongingToTestFinishedEventPeakForce_Report(dictionaryWithMeasurementData, true))
					{
						_secsGemUsingFablinkCommunicationClientService.RaiseEvent(CustomEvents.TestFinishedEventPeakForce);
						return true;
					}
				}
				else
				{
					if (SetVariablesBelongingToTestFinishedEventPeakForce_Report(dictionaryWithMeasurementData, false))
					{
						return ExportPeakForces(dictionariesWithMeasurementData, false);
					}
				}
			}
			catch (NullReferenceException nre)
			{
				// A missing map service or another null inside the report ends up here; the event
				// is skipped and false is returned.
				Trace.WriteLine("Cannot raise 'TestFinishedEventPeakForce' (" + nre.Message + ")");
			}

			return false;
		}

		/// <summary>
		/// Sets each dictionary's variables in turn and raises one event per measurement. The
		/// processed count is reset to 1 and sent, then increased and sent again after each
		/// reported measurement: three dictionaries that all carry a peak force send 1, 2, 3 and 4.
		/// Dictionaries without Result_ForcePeakValue raise nothing and do not advance the count.
		/// Always returns true; a NullReferenceException skips only that dictionary.
		/// </summary>
		private bool ExportPeakForces(
				IList<Dictionary<string, object>> dictionariesWithMeasurementData, bool exportDistance)
		{
			_secsGemImplUsingFabLink._processedCount = 1;
			_secsGemUsingFablinkCommunicationClientService.SetVariable(CustomVariable.ProcessedCount,
					_secsGemImplUsingFabLink._processedCount.ToString());

			foreach (var dictionaryWithMeasurementData in dictionariesWithMeasurementData)
			{
				try
				{
					// Records whether the welding-equipment event was raised, so the plain
					// peak-force event is not raised as well.
					bool testForPelrebex = false;
					if (SetVariablesBelongingToTestFinishedEventPeakForce_Report(
					 dictionaryWithMeasurementData, exportDistance))
					{
						// The picture path event takes precedence over both the distance event and
						// the Pelrebex event.
						if (_secsGemImplUsingFabLink._exportImagePath)
						{
							_secsGemUsingFablinkCommunicationClientService.RaiseEvent(
								CustomEvents.TestFinishedEventPeakForcePicturePath);
						}
						else if (exportDistance)
						{
							// The Distance variable is added to the measurement data if the Setup distance is checked,
							// but the Method shear height is not.
							_secsGemUsingFablinkCommunicationClientService.RaiseEvent(
									CustomEvents.TestFinishedEventPeakForceAndDistance);
						}
						else
						{
							// When a welding equipment field is present in the measurement data, a different event is raised.
							IDictionary<string, string[]> PelrebexFields = _mapservice.GetFieldNamesForVariables(new[]
																		{
																			"WELDINGEQUIPMENT",
																		});

							// Only WELDINGEQUIPMENT is looked up. The first of its mapped field
							// names present as a Field_ key in this measurement triggers the
							// event, and break ends the search over that variable's names.
							foreach (string pelrebexField in PelrebexFields.Keys)
							{
								foreach (string headerfield in PelrebexFields[pelrebexField])
								{
									if (dictionaryWithMeasurementData.TryGetValue("Field_" + headerfield, out object pelrebex))
									{
										_secsGemUsingFablinkCommunicationClientService.RaiseEvent(
														CustomEvents.TestFinishedEventPeakForceAndPelrebex);

										testForPelrebex = true;
										break;
									}
								}
							}

							if (!testForPelrebex)
							{
								_secsGemUsingFablinkCommunicationClientService.RaiseEvent(CustomEvents.TestFinishedEventPeakForce);
							}
						}
						// Advanced only after a measurement's variables were set, so the
						// ProcessedCount sent after measurement n is n + 1.
						_secsGemImplUsingFabLink._processedCount++;
						_secsGemUsingFablinkCommunicationClientService.SetVariable(CustomVariable.ProcessedCount,
								_secsGemImplUsingFabLink._processedCount.ToString());
					}
				}
				catch (NullReferenceException nre)
				{
					Trace.WriteLine("Cannot raise 'TestFinishedEventPeakForce' (" + nre.Message + ")");
				}
			}

			return true;
		}

		/// <summary>
		/// Reports one ball-shear yield result for the whole list, taken from its last dictionary,
		/// and sends ProcessedCount unchanged. TestFinishedEventImc is raised only when both the
		/// pass count and the fail count are present; the method returns true either way.
		/// </summary>
		private bool ExportTotalBallShearResult(IList<Dictionary<string, object>> dictionariesWithMeasurementData)
		{
			_secsGemUsingFablinkCommunicationClientService.SetVariable(CustomVariable.ProcessedCount,
					_secsGemImplUsingFabLink._processedCount.ToString());

			// RunExport never passes an empty list, so this does not fall back to null on that
			// path.
			Dictionary<string, object> dictionaryWithMeasurementData = dictionariesWithMeasurementData.LastOrDefault();
			if (SetVariablesBelongingToTotalBallShearResults_Report(dictionaryWithMeasurementData))
			{
				_secsGemUsingFablinkCommunicationClientService.RaiseEvent(CustomEvents.TestFinishedEventImc);
			}
			return true;
		}

		/// <summary>
		/// Sends the sample id and start time if present, then requires Sample_Failed and
		/// Sample_Passed as boxed ints. If either is missing, it returns false after the
		/// identifiers have already been sent.
		/// </summary>
		private bool SetVariablesBelongingToTotalBallShearResults_Report(IDictionary<string, object> dictionaryWithMeasurementData)
		{
			if (dictionaryWithMeasurementData.TryGetValue("Sample_Nr", out object sampleNr))
			{
				_secsGemUsingFablinkCommunicationClientService.SetVariable(CustomVariable.SampleId, sampleNr.ToString());
			}

			if (dictionaryWithMeasurementData.TryGetValue("Sample_StartDateTime", out object testStartTime))
			{
				_secsGemUsingFablinkCommunicationClientService.SetVariable(CustomVariable.TestStartTime,
						((DateTimeOffset)testStartTime).ToString("yyyy-MM-dd HH:mm:ss"));
			}

			if (!dictionaryWithMeasurementData.TryGetValue("Sample_Failed", out object nrOfSamplesFailed))
			{
				return false;
			}

			if (!dictionaryWithMeasurementData.TryGetValue("Sample_Passed", out object nrOfSamplesPassed))
			{
				return false;
			}

			int sumOfSamplesFailed = (int)nrOfSamplesFailed;
			int sumOfSamplesPassed = (int)nrOfSamplesPassed;

			// calculate imc shear yield ratio
			double imcShearResult;
			// Zero failures give 0 directly, which also avoids 0/0 when both counts are zero. For
			// example, 3 failed and 9 passed give 100 * 3 / 12 = 25, and 2 failed with 0 passed
			// give 100.
			if (sumOfSamplesFailed == 0)
			{
				imcShearResult = 0;
			}
			else
			{
				imcShearResult = ((100 * (double)sumOfSamplesFailed) / ((double)sumOfSamplesFailed + (double)sumOfSamplesPassed));
			}
			// Traces the formula with the actual counts, for example ending in "= 100 * 3 / (3 +
			// 9) = 25.0 %", with the result formatted in the invariant culture to one decimal.
			var s = new StringBuilder();
			s.Append(Utils45.GetNameOfCallingFunction(nameof(SetVariablesBelongingToTotalBallShearResults_Report)) + ":");
			s.Append(" 100 * nrOfSamplesFailed / (nrOfSamplesFailed + nrOfSamplesPassed)");
			s.Append(String.Format(" = 100 * {0} / ({1} + {2})",
				sumOfSamplesFailed, sumOfSamplesFailed, sumOfSamplesPassed));
			s.Append(String.Format(CultureInfo.InvariantCulture,
				 " = {0:F1} %", imcShearResult));
			System.Diagnostics.Trace.WriteLine(s.ToString());
			// ToString here uses the current culture, unlike the trace text, so the decimal
			// separator sent to the host can differ from the one in the trace.
			_secsGemUsingFablinkCommunicationClientService.SetVariable(CustomVariable.SampleResultImc, imcShearResult.ToString());
			return true;
		}

		/// <summary>
		/// Checks only the first dictionary: true when "Result_" plus resultType exists with a
		/// non-null value, so Distance checks Result_Distance.
		/// </summary>
		private bool SampleContainsImcData(IList<Dictionary<string, object>> dictionariesWithMeasurementData, string resultType)
		{
			string variable = "Result_" + resultType;
			if (!dictionariesWithMeasurementData[0].TryGetValue(variable, out object forcePeakValue))
			{
				return false;
			}
			if (forcePeakValue == null)
			{
				return false;
			}
			return true;
		}

		// This function takes in a single Dictionary with Test data and sets the variables belonging to the TestFinishedEventPeakForce report
		private bool SetVariablesBelongingToTestFinishedEventPeakForce_Report(
			IDictionary<string, object> dictionaryWithMeasurementData, bool exportDistance)
		{
			// True whenever Result_ForcePeakValue is present, even when its value is null, in
			// which case no variable is set. Otherwise the peak force and each optional key found
			// are sent, and absent keys send nothing.
			if (dictionaryWithMeasurementData.TryGetValue("Result_ForcePeakValue", out object forcePeakValue))
			{
				if (forcePeakValue != null)
				{
					// With user units, the value must be a boxed double and is formatted by the
					// force converter in the invariant culture; otherwise the raw value's ToString
					// is sent.
					if (_secsGemImplUsingFabLink.UseUserUnitsForForce)
					{
						double val = (double)forcePeakValue;
						string peakForceText = new FormatterForceToUserPreference().Convert(val, typeof(string), null, CultureInfo.InvariantCulture).ToString();
						_secsGemUsingFablinkCommunicationClientService.SetVariable(CustomVariable.TestResultPeakForce, peakForceText);
					}
					else
					{
						_secsGemUsingFablinkCommunicationClientService.SetVariable(CustomVariable.TestResultPeakForce, forcePeakValue.ToString());
					}

					if (dictionaryWithMeasurementData.TryGetValue("Sample_Nr", out object sampleNumber))
					{
						_secsGemUsingFablinkCommunicationClientService.SetVariable(CustomVariable.SampleId, sampleNumber.ToString());
					}

					if (dictionaryWithMeasurementData.TryGetValue("Meas_SeqNr", out object measurementId))
					{
						_secsGemUsingFablinkCommunicationClientService.SetVariable(CustomVariable.MeasurementId, measurementId.ToString());
					}

					if (dictionaryWithMeasurementData.TryGetValue("Meas_StartDateTime", out object testStartTime))
					{
						_secsGemUsingFablinkCommunicationClientService.SetVariable(CustomVariable.TestStartTime,
							((DateTimeOffset)testStartTime).ToString("yyyy-MM-dd HH:mm:ss"));
					}

					if (dictionaryWithMeasurementData.TryGetValue("Result_PassFailForcePeakValue", out object testResultPeakForceFail))
					{
						if (testResultPeakForceFail != null)
						{
							// A true pass/fail value is sent as "0" and a false one as "1".
							string testResultPeakForceFailAsString = (bool)testResultPeakForceFail ? "0" : "1";
							_secsGemUsingFablinkCommunicationClientService.SetVariable(CustomVariable.TestResultPeakForceFail,
								testResultPeakForceFailAsString);
						}
					}

					if (dictionaryWithMeasurementData.TryGetValue("Meas_GlobalFail", out object globalFail))
					{
						if (globalFail != null)
						{
							// The global fail flag is sent as "1" when true and "0" when false.
							string measurementFailed = (bool)globalFail ? "1" : "0";
							_secsGemUsingFablinkCommunicationClientService.SetVariable(CustomVariable.MeasurementFailed, measurementFailed);
						}
					}

					if (dictionaryWithMeasurementData.TryGetValue("Meas_ResultcodeNr", out object resultcodeNr))
					{
						if (resultcodeNr != null)
						{
							// Unboxing requires the stored result code to be a byte; any other
							// numeric type throws InvalidCastException.
							byte res = (byte)resultcodeNr;
							_secsGemUsingFablinkCommunicationClientService.SetVariable(CustomVariable.ResultcodeNr, res.ToString());
						}
					}

					if (dictionaryWithMeasurementData.TryGetValue("Meas_SensorName", out object testSensorName))
					{
						if (testSensorName != null)
						{
							_secsGemUsingFablinkCommunicationClientService.SetVariable(CustomVariable.TestSensorName, testSensorName.ToString());
						}
					}

					// which folder is the picture located
					if (dictionaryWithMeasurementData.TryGetValue("Meas_ImagePath", out object pathToImage))
					{
						_secsGemUsingFablinkCommunicationClientService.SetVariable(CustomVariable.HostImageLocationPath, pathToImage.ToString());
					}

					// Result_Distance is sent only when the caller asked for distance.
					if (exportDistance)
					{
						if (dictionaryWithMeasurementData.TryGetValue("Result_Distance", out object testResultDistance))
						{
							_secsGemUsingFablinkCommunicationClientService.SetVariable(CustomVariable.TestResultDistance, testResultDistance.ToString());
						}
					}

					if (dictionaryWithMeasurementData.TryGetValue("Meas_FirstImage", out object firstMeasurementPicture))
					{
						_secsGemUsingFablinkCommunicationClientService.SetVariable(CustomVariable.FirstMeasurementPicture, firstMeasurementPicture?.ToString());
					}

					if (dictionaryWithMeasurementData.TryGetValue("Meas_SecondImage", out object secondMeasurementPicture))
					{
						_secsGemUsingFablinkCommunicationClientService.SetVariable(CustomVariable.SecondMeasurementPicture, secondMeasurementPicture?.ToString());
					}

					// Header fields are mapped again for each measurement, and this call needs the
					// injected map service.
					IDictionary<string, string[]> PelrebexFields = _mapservice.GetFieldNamesForVariables(new[]
																										{
																											"MATERIALNUMBER",
																											"WELDINGEQUIPMENT",
																											"WELDINGTIMESTAMP",
																											"WTPOSITION",
																											"BARCODE",
																											"LOTID",
																											"CHARGE"
																										});

					// Each variable takes the first of its mapped fields present in this
					// measurement; the BARCODE mapping supplies StripID.
					SetVariableFromFieldNames(PelrebexFields, "MATERIALNUMBER", CustomVariable.MaterialNumber, dictionaryWithMeasurementData);
					SetVariableFromFieldNames(PelrebexFields, "WELDINGEQUIPMENT", CustomVariable.WeldingEquipment, dictionaryWithMeasurementData);
					SetVariableFromFieldNames(PelrebexFields, "WELDINGTIMESTAMP", CustomVariable.WeldingTimeStamp, dictionaryWithMeasurementData);
					SetVariableFromFieldNames(PelrebexFields, "WTPOSITION", CustomVariable.WTPosition, dictionaryWithMeasurementData);
					SetVariableFromFieldNames(PelrebexFields, "CHARGE", CustomVariable.Charge, dictionaryWithMeasurementData);
					SetVariableFromFieldNames(PelrebexFields, "BARCODE", CustomVariable.StripID, dictionaryWithMeasurementData);
					SetVariableFromFieldNames(PelrebexFields, "LOTID", CustomVariable.LotId, dictionaryWithMeasurementData);


					if (dictionaryWithMeasurementData.TryGetValue("Meas_AutomationName", out object ppid))
					{
						_secsGemUsingFablinkCommunicationClientService.SetVariable(CustomVariable.PPID, ppid?.ToString());
					}

					if (dictionaryWithMeasurementData.TryGetValue("Meas_CurrentNrTests", out object toolCounter))
					{
						_secsGemUsingFablinkCommunicationClientService.SetVariable(CustomVariable.ToolCounter, toolCounter?.ToString());
					}

					if (dictionaryWithMeasurementData.TryGetValue("Meas_MethodTouchdownDistance", out object touchdownHeight))
					{
						if (touchdownHeight != null)
						{
							_secsGemUsingFablinkCommunicationClientService.SetVariable(CustomVariable.TouchdownHeight, touchdownHeight?.ToString());
						}
					}

					if (dictionaryWithMeasurementData.TryGetValue("Meas_Designation", out object testDesignation))
					{
						_secsGemUsingFablinkCommunicationClientService.SetVariable(CustomVariable.TestDesignation, testDesignation?.ToString());
					}

					if (dictionaryWithMeasurementData.TryGetValue("Meas_Module", out object testModule))
					{
						_secsGemUsingFablinkCommunicationClientService.SetVariable(CustomVariable.TestModule, testModule?.ToString());
					}

					if (dictionaryWithMeasurementData.TryGetValue("Meas_Last", out object lastMeasurement))
					{
						// Meas_Last must be a boxed bool and is sent as "1" or "0".
						string lastMeasurementAsString = (bool)lastMeasurement ? "1" : "0";
						_secsGemUsingFablinkCommunicationClientService.SetVariable(CustomVariable.LastMeasurement, lastMeasurementAsString);
					}
				}
				return true;
			}

			return false;
		}

		/// <summary>
		/// Looks up the field names for parameterName, sends the value of the first Field_ key
		/// found even if that value is null, and stops. For example, BARCODE mapped to Strip and
		/// Code, with only Field_Code present, sends Field_Code's value. An unmapped parameter, or
		/// no matching key, sends nothing.
		/// </summary>
		private void SetVariableFromFieldNames(IDictionary<string, string[]> pelrebexFields,
			string parameterName, CustomVariable customVariable, IDictionary<string, object> dictionaryWithMeasurementData)
		{
			if (pelrebexFields.TryGetValue(parameterName, out string[] fieldNames))
			{
				foreach (var fieldName in fieldNames)
				{
					if (dictionaryWithMeasurementData.TryGetValue("Field_" + fieldName, out object headerValue))
					{
						_secsGemUsingFablinkCommunicationClientService.SetVariable(customVariable, headerValue?.ToString());
						return;
					}
				}
			}
		}

		/// <summary>
		/// Null input is only logged. Test speed is always sent, and shear height comes from shear
		/// methods and is 0 for any other method; both are formatted in the current culture.
		/// </summary>
		public void ReportMethodParameters(IMethodExport methodExport)
		{
			if (methodExport == null)
			{
				Utils45.LogFunctionCall(nameof(methodExport) + ": " + methodExport, this.GetType());
				return;
			}

			double testSpeed = methodExport.TestSpeed;
			_secsGemUsingFablinkCommunicationClientService.SetVariable(CustomVariable.TestSpeed, testSpeed.ToString());

			double shearHeight = 0;
			if (methodExport is IMethodExportShear methodExportShear)
			{
				shearHeight = methodExportShear.ShearHeightDistance;
			}
			_secsGemUsingFablinkCommunicationClientService.SetVariable(CustomVariable.ShearHeight, shearHeight.ToString());
		}

		/// <summary>
		/// Fetches the map attributes for id and blocks until they arrive, using a cancellation
		/// token that never cancels. An empty id, a null object service or an empty answer first
		/// raises StripMapFail to the host and then throws CannotGetStripMapDataException; only a
		/// non-empty map is stored under id.
		/// </summary>
		public void GetSubstrateMapData(string id)
		{
			if (string.IsNullOrEmpty(id))
			{
				ReportStripMapFail();
				throw new CannotGetStripMapDataException("There is no id to ask the stripmap data for", RemoteHostErrors.UnknownHostError);
			}

			string mapMessage = _secsGemUsingFablinkObjectService?.GetAttributesFromHostAsync(id, new System.Threading.CancellationToken()).GetAwaiter().GetResult();

			if (string.IsNullOrEmpty(mapMessage))
			{
				ReportStripMapFail();
				throw new CannotGetStripMapDataException("Did not receive strip map for strip with id '" + id + "' from the Secs/Gem host",
					RemoteHostErrors.UnknownHostError,
					new SecsGemUsingFablinkException("Timeout while waiting max 30[s] for map data (like strip map) for id '" + id + "' from the Secs/Gem host",
					ApplicationErrors.TimeoutWhileWaitingForMapData));
			}

			_substrateMapServiceUI.SetCurrentSubstrateMapString(id, mapMessage);
		}

		public List<char> GetBincodePriorities()
		{
			var bincodes = new List<char>();
			// Keeps, in their listed order, only entries of exactly one character. For "A,B,,CD,
			// E" the result is A and B, because the empty, two-letter and space-prefixed entries
			// are dropped.
			foreach (string stringBincode in _secsGemImplUsingFabLink.BincodesIncomingMapData.Split(','))
			{
				if (stringBincode.Length == 1)
				{
					bincodes.Add(stringBincode[0]);
				}
			}
			return bincodes;
		}

		public char? GetTestedBincode()
		{
			// Returns the first bin definition with exactly this name, or null when none matches;
			// GetSkippedBincode does the same for the non-inspect bin.
			return _secsGemImplUsingFabLink.BinDefinitionsOutgoingMapData.Find(b => b.Name == "Inspect bin")?.Bincode;
		}

		public char? GetSkippedBincode()
		{
			return _secsGemImplUsingFabLink.BinDefinitionsOutgoingMapData.Find(b => b.Name == "Non-inspect bin")?.Bincode;
		}

		public void ReportSubstrateProcessingComplete()
		{
			// Nothing is sent when no map string is produced; otherwise the map variable is set
			// before the event that reports it.
			string substrateMapStringFromSubstrateMapData = _substrateMapServiceUI.CreateSubstrateMapStringFromSubstrateMapDataToReport();

			if (!string.IsNullOrEmpty(substrateMapStringFromSubstrateMapData))
			{
				_secsGemUsingFablinkCommunicationClientService.SetVariable(CustomVariable.ProcessedMapData, substrateMapStringFromSubstrateMapData);
				_secsGemUsingFablinkCommunicationClientService.RaiseEvent(CustomEvents.StripProcessingComplete);
			}
		}

        public async Task<bool> ChangeLoaderAccessMode(bool isManualMode)
		{
			LoadPortAccessMode accessMode = isManualMode ? LoadPortAccessMode.Manual : LoadPortAccessMode.Auto;
			// Local state changes only after the carrier service confirms the change, and a
			// refusal returns false with nothing updated. Because of ConfigureAwait(false), the
			// property setter and LoaderAccessModeChanged may run on a thread-pool thread.
			if (await _secsGemUsingFablinkCarrierManagementService.ChangeAccessModeAsync(accessMode).ConfigureAwait(false))
			{
				_secsGemImplUsingFabLink.LoadportAccessMode = accessMode;
				LoaderAccessMode = isManualMode;
				return true;
			}

			return false;
		}

		public async Task<bool> ChangeSecsGemConnectionEnableMode(bool isConnectionEnabled)
		{
			// Runs on a thread-pool thread and always yields true.
			return await Task.Run(() =>
			{
				// Cleared before the enable flag changes, so OnConnectionEnabledChanged, when
				// triggered by this change, treats it as not coming from the host and sends the
				// control state.
				_secsGemImplUsingFabLink.IsConnectionEnabledChangedByHost = false;
				_secsGemImplUsingFabLink.IsConnectionEnabled = isConnectionEnabled;
				return true;
			}).ConfigureAwait(false);
		}

		public void ReportMaterialReceived()
		{
			_secsGemUsingFablinkCommunicationClientService.RaiseEvent(GemCollectionEvent.MaterialReceived);
		}

		public void ReportMaterialRemoved()
		{
			_secsGemUsingFablinkCommunicationClientService.RaiseEvent(GemCollectionEvent.MaterialRemoved);
		}

		public void ReportOnlineState(bool onlineRemote)
		{
			// Send control state to the host, but not through a remote command
			_secsGemUsingFablinkCommunicationClientService.SendControlState(onlineRemote ? ControlState.OnlineRemote : ControlState.OnlineLocal);
		}

		public void ReportProcessingCompleted()
		{
			// The process state is changed before the collection event is raised, so the state
			// change comes first.
			_secsGemUsingFablinkCommunicationClientService.ChangeProcessState(ProcessState.Idle);
			_secsGemUsingFablinkCommunicationClientService.RaiseEvent(GemCollectionEvent.ProcessingCompleted);
		}

		public void ReportProcessingStopped()
		{
			// The lot is not finished yet, therefore we should not report a lotFinished event
			_secsGemUsingFablinkCommunicationClientService.ChangeProcessState(ProcessState.Idle);
			_secsGemUsingFablinkCommunicationClientService.RaiseEvent(GemCollectionEvent.ProcessingStopped);
		}

		public void ReportProcessStarted()
		{
			_secsGemUsingFablinkCommunicationClientService.ChangeProcessState(ProcessState.Processing);
			_secsGemUsingFablinkCommunicationClientService.RaiseEvent(GemCollectionEvent.ProcessingStarted);
		}

		// Report to FabLink that the recipe has been deleted
		public void ReportRecipeDeleted(string recipeName)
		{
			// PPChangeState uses 3 for deleted, 1 for inserted and 2 for updated. The name and
			// state are set before PPChangeEvent so the event carries them.
			_secsGemUsingFablinkCommunicationClientService.SetVariable(CustomVariable.PPChangeName, recipeName);
			_secsGemUsingFablinkCommunicationClientService.SetVariable(CustomVariable.PPChangeState, "3");
			_secsGemUsingFablinkCommunicationClientService.RaiseEvent(GemCollectionEvent.PPChangeEvent);
		}

		// Report to FabLink that the recipe has been inserted
		public void ReportRecipeInserted(string recipeName)
		{
			_secsGemUsingFablinkCommunicationClientService.SetVariable(CustomVariable.PPChangeName, recipeName);
			_secsGemUsingFablinkCommunicationClientService.SetVariable(CustomVariable.PPChangeState, "1");
			_secsGemUsingFablinkCommunicationClientService.RaiseEvent(GemCollectionEvent.PPChangeEvent);
		}

		public void ReportRecipeUpdated(string recipeName)
		{
			_secsGemUsingFablinkCommunicationClientService.SetVariable(CustomVariable.PPChangeName, recipeName);
			_secsGemUsingFablinkCommunicationClientService.SetVariable(CustomVariable.PPChangeState, "2");
			_secsGemUsingFablinkCommunicationClientService.RaiseEvent(GemCollectionEvent.PPChangeEvent);
		}


		// Set recipe to be used
		public void ReportSelectedRecipe(string recipeName)
		{
			// The name is always sent. An empty or null name also resets TestSpeed and ShearHeight
			// to 0, which is how UnselectRecipe clears the selection.
			_secsGemUsingFablinkCommunicationClientService.SetVariable(CustomVariable.PPExecName, recipeName);

			if (string.IsNullOrEmpty(recipeName))
			{
				_secsGemUsingFablinkCommunicationClientService.SetVariable(CustomVariable.TestSpeed, Convert.ToString(0));
				_secsGemUsingFablinkCommunicationClientService.SetVariable(CustomVariable.ShearHeight, Convert.ToString(0));
			}
		}

		public void ReportStripIdFail()
		{
			_secsGemUsingFablinkCommunicationClientService.RaiseEvent(CustomEvents.StripIDFail);
		}

		public void ReportStripMapFail()
		{
			_secsGemUsingFablinkCommunicationClientService.RaiseEvent(CustomEvents.StripMapFail);
		}

		public void ReportStripUnloaded()
		{
			_secsGemUsingFablinkCommunicationClientService.RaiseEvent(CustomEvents.StripUnloaded);
		}

		public void RequestApprovalToStartRecipeFromHost(string recipeName)
		{
			// The recipe name is set before StartRequested so the request carries it.
			_secsGemUsingFablinkCommunicationClientService.SetVariable(CustomVariable.PPExecName, recipeName);
			_secsGemUsingFablinkCommunicationClientService.RaiseEvent(CustomEvents.StartRequested);
		}

		public void SetMaterialDesignType(string materialDesignType)
		{
			_secsGemUsingFablinkCommunicationClientService.SetVariable(CustomVariable.MaterialDesignType, materialDesignType);
		}

		public void UnselectRecipe()
		{
			ReportSelectedRecipe(string.Empty);
		}

		public void ClearError()
		{
			// Holds the shared error lock so code using the same lock cannot change the list while
			// alarms are cleared. Each stored error clears the alarm of its classification, then
			// the list is emptied; only the Clear call is guarded, and its exception goes to
			// Utils.HandleException.
			lock (_secsGemImplUsingFabLink._syncObjectErrors)
			{
				if (_secsGemImplUsingFabLink.Errors != null)
				{
					foreach (var error in _secsGemImplUsingFabLink.Errors)
					{
						_secsGemUsingFablinkCommunicationClientService.AlarmClear(error.SecsGemErrorClassification);
					}

					try
					{
						_secsGemImplUsingFabLink.Errors.Clear();
					}
					catch (Exception ex)
					{
						Utils.HandleException(ex, false);
					}
				}
			}
		}

		public void ReportBarcode(string barcode)
		{
			_secsGemUsingFablinkCommunicationClientService.ReportBarcode(barcode);
		}

		public void ReportException(Exception ex)
		{
			_secsGemUsingFablinkCommunicationClientService.ReportException(ex);
		}

		public void InjectMapVariableNameToFieldNameService(IMapVariableNameToFieldNameServiceUI mapservice)
		{
			// Must be called before peak-force exports; a later call replaces the mapping service.
			_mapservice = mapservice;
		}
		#endregion
	}
}
