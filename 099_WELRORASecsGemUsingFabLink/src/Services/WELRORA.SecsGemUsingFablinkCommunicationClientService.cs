/*
 * Connects the equipment to a SECS/GEM host through a VFL communication client. It translates
 * between host messages and the shared SecsGemImplUsingFabLink object and its bond tester.
 * InitializeSecsGemUsingFablinkCommunicationClientService runs first: it builds the client,
 * optionally wipes and recreates persistent storage, subscribes the handlers and opens the
 * connection; the other methods expect HostInterfaceCommunication to be set by then. Outbound
 * methods such as SetVariable, RaiseEvent, AlarmSet and SendControlState push variables, events,
 * alarms and control information to the host. Inbound, OnRemoteCommandReceived dispatches host
 * commands: PP-SELECT selects a recipe and sets the _ppselectRecieved flag that START requires,
 * and START, STOP, PAUSE and RESUME run bond tester work on background tasks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PRIDALIN.Core.IO;
using PRIDALIN.FabLink.API.GEM300.Common;
using PRIDALIN.FabLink.VFLCommunication;
using PRIDALIN.FabLink.VFLCommunication.Messaging;
using WELRORA.MapToFieldNamesService.ServiceUI;
using WELRORA.SecsGemUsingFabLink.Helper;
using WELRORA.SecsGemUsingFabLink.Models;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.SecsGemUsingFabLink.Services
{
	/// <summary>
	/// Holds no state of its own beyond the client, the message provider, the mapping service and
	/// one flag; process, connection and alarm state live on the injected SecsGemImplUsingFabLink.
	/// </summary>
	public class SecsGemUsingFablinkCommunicationClientService : ISecsGemUsingFablinkCommunicationClientService
	{
		#region Fields

		/// <summary>
		/// Passed to Open as the largest message size the client accepts; 2147483647 is the largest
		/// signed 32-bit integer, stored here in a uint.
		/// </summary>
		private readonly uint _maxRecievedMessageSize = 2147483647;
		private IMessageProvider _messageProvider;

		private SecsGemImplUsingFabLink _secsGemImplUsingFabLink;
		private IMapVariableNameToFieldNameServiceUI _mapservice;
		/// <summary>
		/// A successful PP-SELECT sets this flag. GoToOnlineRemote clears it, and so does START's
		/// background task, both when execution begins and when it fails. START is rejected while
		/// the flag is false, so each START needs its own preceding PP-SELECT.
		/// </summary>
		private bool _ppselectRecieved;

		#endregion Fields

		#region Properties

		public IHostInterfaceCommunication HostInterfaceCommunication { get; set; }

		#endregion Properties

		#region Methods

		public void InitializeSecsGemUsingFablinkCommunicationClientService(SecsGemImplUsingFabLink secsGemImplUsingFabLink)
		{
			_secsGemImplUsingFabLink = secsGemImplUsingFabLink;

			var coordinator = new LoggingCoordinator();
			coordinator.SetSeverity(string.Empty, LoggingSeverity.Trace);

			var host = new VFLCommunicationClient(coordinator) { CommunicationTimeout = 240 };

			// With _dropPersistence set, the storage folder and everything in it are deleted
			// before a new FolderPersistentStorage is created on the same path. Data saved by
			// earlier runs, such as the slot-to-substrate list loaded below, is therefore gone.
			if (_secsGemImplUsingFabLink._dropPersistence)
			{
				if (System.IO.Directory.Exists(_secsGemImplUsingFabLink._persistentStorageFolderPath))
				{
					System.IO.Directory.Delete(_secsGemImplUsingFabLink._persistentStorageFolderPath, recursive: true);
				}
			}

			_secsGemImplUsingFabLink.PersistentStorage = new FolderPersistentStorage(_secsGemImplUsingFabLink._persistentStorageFolderPath);

			// Storage is registered and object ids are set to compare case-insensitively by
			// ordinal rules before Open is called, so an id like "Slot01" matches "SLOT01".
			host.RegisterPersistenceImplementation(_secsGemImplUsingFabLink.PersistentStorage);
			host.SetObjectIdComparer(StringComparer.OrdinalIgnoreCase);

			this.HostInterfaceCommunication = host;

			// Handlers are attached before Open; if Open fails, the else branch detaches each of
			// them again, so a failed start leaves no subscriptions from this service.
			this.HostInterfaceCommunication.CommandReceived += OnRemoteCommandReceived;
			this.HostInterfaceCommunication.ConnectionStatusChanged += OnConnectionStatusChanged;
			this.HostInterfaceCommunication.ConstantsReceived += OnConstantsReceived;
			this.HostInterfaceCommunication.CustomMessageReceived += OnCustomMessageReceived;
			this.HostInterfaceCommunication.InitRequestReceived += OnInitRequestReceived;
			this.HostInterfaceCommunication.StatusInformationReceived += OnStatusInformationReceived;

			// Open's result is stored in initialized, which AlarmSet checks before it sends
			// anything.
			_secsGemImplUsingFabLink.initialized = this.HostInterfaceCommunication.Open(
				_secsGemImplUsingFabLink._ipAddress,
				_secsGemImplUsingFabLink._hostPortNumber,
				_maxRecievedMessageSize);

			// On success the recipe and slot lists start empty and the per-slot substrate ids are
			// read from the "HostSubstrateIdentifiersPerSlot" key in storage. The equipment then
			// reports ON-LINE LOCAL, process state Idle and a ProcessingStateChange event, in that
			// order.
			if (_secsGemImplUsingFabLink.initialized)
			{
				_secsGemImplUsingFabLink.Online = true;
				_secsGemImplUsingFabLink.RecipeList = new List<string>();
				_secsGemImplUsingFabLink.SlotList = new List<string>();
				_secsGemImplUsingFabLink.SlotNumberList = new List<int>();
				_secsGemImplUsingFabLink.HostSubstrateIdentifiersPerSlot =
					_secsGemImplUsingFabLink.PersistentStorage.Load<List<(int SlotNumber, string SubstrateId)>>(
						"HostSubstrateIdentifiersPerSlot");

				_messageProvider = this.HostInterfaceCommunication.MessageProvider;
				GoToOnlineLocal();
				this.ChangeProcessState(ProcessState.Idle);
				this.RaiseEvent(GemCollectionEvent.ProcessingStateChange);
			}
			else
			{
				_secsGemImplUsingFabLink.Online = false;
				this.HostInterfaceCommunication.CommandReceived -= OnRemoteCommandReceived;
				this.HostInterfaceCommunication.ConnectionStatusChanged -= OnConnectionStatusChanged;
				this.HostInterfaceCommunication.ConstantsReceived -= OnConstantsReceived;
				this.HostInterfaceCommunication.CustomMessageReceived -= OnCustomMessageReceived;
				this.HostInterfaceCommunication.InitRequestReceived -= OnInitRequestReceived;
				this.HostInterfaceCommunication.StatusInformationReceived -= OnStatusInformationReceived;
			}
		}

		/// <summary>
		/// Does nothing when no bond tester is attached; otherwise the bond tester is cast to
		/// IAbortable, so one that does not implement it throws InvalidCastException. STOP reaches
		/// the bond tester through this method.
		/// </summary>
		public void Abort()
		{
			if (_secsGemImplUsingFabLink._bondTester != null)
			{
				((IAbortable)_secsGemImplUsingFabLink._bondTester).Abort(false);
			}
		}

		/// <summary>
		/// The alarm id is the numeric enum value and both name and text are the enum name,
		/// matching what AlarmSet sends, so the host can pair a clear with its set.
		/// </summary>
		public void AlarmClear(SecsGemErrorClassification customAlarm)
		{
			this.HostInterfaceCommunication.SendAlarms(new List<Alarm> { new Alarm { Set = false, Id = (uint)customAlarm, Name = customAlarm.ToString(), Text = customAlarm.ToString() } }, false);
		}

		/// <summary>
		/// Returns without sending when the connection never opened. Major and minor are cast to
		/// ushort before becoming text, so -1 is sent as "65535" and 70000 as "4464". The three
		/// detail variables are sent before the alarm itself.
		/// </summary>
		public void AlarmSet(SecsGemErrorClassification customAlarm, int major, int minor, string message)
		{
			if (!_secsGemImplUsingFabLink.initialized)
			{
				return;
			}

			this.SetVariable(CustomVariable.AlarmMajorErrorNumber, ((ushort)major).ToString());
			this.SetVariable(CustomVariable.AlarmMinorErrorNumber, ((ushort)minor).ToString());
			this.SetVariable(CustomVariable.AlarmDetailedMessage, message);
			this.HostInterfaceCommunication.SendAlarms(new List<Alarm> { new Alarm { Set = true, Id = (uint)customAlarm, Name = customAlarm.ToString(), Text = customAlarm.ToString() } }, false);
		}

		/// <summary>
		/// RemoteCommandsAllowed reads the shared value written here, and the host sees it as the
		/// ProcessState variable.
		/// </summary>
		public void ChangeProcessState(ProcessState processState)
		{
			_secsGemImplUsingFabLink.ProcessState = processState;
			this.SetVariable(CustomVariable.ProcessState, _secsGemImplUsingFabLink.ProcessState.ToString());
		}

		/// <summary>
		/// Reduces each tuple to the text of its first value (null when that value or its Value is
		/// null) and validates those names; an empty list skips the check.
		/// </summary>
		private void CheckRemoteCommandParameters(string remoteCommand, List<SemiValueTuple> parameters, IEnumerable<string> allowedParameters)
		{
			if (parameters.Count > 0)
			{
				var actualParameters = new List<string>();

				foreach (var semiValues in parameters)
				{
					actualParameters.Add(semiValues.FirstValue?.Value?.ToString());
				}

				this.CheckRemoteCommandParameters(remoteCommand, actualParameters, allowedParameters);
			}
		}

		/// <summary>
		/// Collects every name not in the allowed list and throws one exception that names all of
		/// them together with the allowed set. Matching is exact and case-sensitive: "lotid" fails
		/// against "LOTID". Repeated allowed names pass.
		/// </summary>
		private void CheckRemoteCommandParameters(string remoteCommand, IEnumerable<string> parameters, IEnumerable<string> allowedParameters)
		{
			var notAllowedParameters = new List<string>();
			foreach (var actualParameter in parameters)
			{
				if (!allowedParameters.Contains(actualParameter))
				{
					notAllowedParameters.Add(actualParameter);
				}
			}

			if (notAllowedParameters.Count > 0)
			{
				throw new SecsGemUsingFablinkException(string.Format("The parameter(s) '{0}' is/are not allowed for remote command '{1}'. Chose from [{2}]",
					string.Join(", ", notAllowedParameters),
					remoteCommand,
					string.Join(", ", allowedParameters)),
					ApplicationErrors.ParameterNotAllowedInRemoteCommand);
			}
		}

		public void GoToOffline()
		{
			this.SendControlState(ControlState.OffLine);
		}

		public void GoToOnlineLocal()
		{
			this.SendControlState(ControlState.OnLine_Local);
		}

		public void GoToOnlineRemote()
		{
			// Clearing the flag here means a PP-SELECT received before the switch to remote cannot
			// enable a later START.
			_ppselectRecieved = false;
			this.SendControlState(ControlState.OnLine_Remote);
		}

		/// <summary>
		/// CallerMemberName fills in the caller, so a call from SetVariable writes
		/// "&lt;timestamp&gt; &gt; Talranix.SetVariable(customVariable: ...)" to the trace.
		/// </summary>
		private void LogSendSmart(string parameters, [System.Runtime.CompilerServices.CallerMemberName] string function = "")
		{
			System.Diagnostics.Trace.WriteLine(Utils.Timestamp + " > Talranix." + function + "(" + parameters + ")");
		}

		/// <summary>
		/// The host receives the event by its enum name with no attached variables; the log adds
		/// the numeric value.
		/// </summary>
		public void RaiseEvent(CustomEvents @event)
		{
			LogSendSmart($"event: {@event} ({(int)@event})");

			this.HostInterfaceCommunication.SendEvent(@event.ToString(), new List<Variable> {}, false);
		}

		public void RaiseEvent(GemCollectionEvent @event)
		{
			LogSendSmart($"event: {@event} ({(uint)@event})");

			this.HostInterfaceCommunication.SendEvent(@event.ToString(), new List<Variable> { }, false);
		}

		/// <summary>
		/// Stores the handler on the shared implementation object, replacing any earlier one.
		/// </summary>
		public void RegisterCurrentCarrierManagementState(Func<CurrentCarrierManagementStateRequest, CurrentCarrierManagementStateResponse> handler)
		{
			_secsGemImplUsingFabLink._currentCarrierManagementStateHandler = handler;
		}

		public void RegisterCurrentCarrierSlotMapState(Func<CurrentCarrierSlotMapStateRequest, CurrentCarrierSlotMapStateResponse> handler)
		{
			_secsGemImplUsingFabLink._currentCarrierSlotMapStateHandler = handler;
		}

		/// <summary>
		/// Only Idle and Aborted accept PP-SELECT, START and INITIALIZE; STOP, PAUSE and RESUME do
		/// not consult this check.
		/// </summary>
		private bool RemoteCommandsAllowed()
		{
			if (_secsGemImplUsingFabLink.ProcessState == ProcessState.Idle) return true;
			if (_secsGemImplUsingFabLink.ProcessState == ProcessState.Aborted) return true;

			return false;
		}

		/// <summary>
		/// The barcode is sent as the ASCII variable StripID before the StripIDRead event.
		/// </summary>
		public void ReportBarcode(string barcode)
		{
			this.HostInterfaceCommunication.SendVariables(new List<Variable> { new Variable()
			{
				Name="StripID",
				SemiValue = new SemiValue(SemiType.ASCII,barcode)
			} }, false);

			this.HostInterfaceCommunication.SendEvent(GemCollectionEvent.StripIDRead.ToString(), new List<Variable> { }, false);
		}

		/// <summary>
		/// Exceptions of other types become ApplicationError alarms with major and minor set to 0.
		/// For an application exception the message takes the form "category.number: text", for
		/// example category 3 and number 12 give "3.12: text". Errors raised while reporting go to
		/// Utils.HandleException instead of the caller.
		/// </summary>
		public void ReportException(Exception ex)
		{
			try
			{
				var report = new SecsGemReportableError()
				{
					TimeStamp = DateTime.Now,
					Ex = ex
				};

				var xte = ex as WELRORAApplicationException;
				if (xte == null)
				{
					_secsGemImplUsingFabLink.AlarmMessage = ex.Message;
					this.AlarmSet(SecsGemErrorClassification.ApplicationError, 0, 0, ex.Message);
					report.SecsGemErrorClassification = SecsGemErrorClassification.ApplicationError;
				}
				else
				{
					_secsGemImplUsingFabLink.AlarmMessage = string.Format("{0}.{1}: {2}", (int)xte.ErrorCategory, xte.ErrorNumber, xte.Message);

					// These values are then sent again inside AlarmSet with the same numbers.
					this.SetVariable(CustomVariable.AlarmMajorErrorNumber, ((ushort)xte.ErrorCategory).ToString());
					this.SetVariable(CustomVariable.AlarmMinorErrorNumber, ((ushort)xte.ErrorNumber).ToString());
					this.SetVariable(CustomVariable.AlarmDetailedMessage, xte.Message);
					// Only this module's exceptions carry a classification; other errors are application errors.
					var classification = (xte as SecsGemUsingFablinkException)?.SecsGemErrorClassification ?? SecsGemErrorClassification.ApplicationError;
					this.AlarmSet(classification, (int)xte.ErrorCategory, xte.ErrorNumber, xte.Message);
					report.SecsGemErrorClassification = classification;
					report.CombinedErrorNumber = string.Format("{0}.{1}", (int)xte.ErrorCategory, xte.ErrorNumber);
				}

				report.ErrorString = _secsGemImplUsingFabLink.AlarmMessage;

				// A failure while adding to Errors is handled separately, after the alarm has
				// already been sent; the list is shared and guarded by _syncObjectErrors.
				try
				{
					lock (_secsGemImplUsingFabLink._syncObjectErrors)
					{
						_secsGemImplUsingFabLink.Errors.Add(report);
					}
				}
				catch (Exception addErrorException)
				{
					Utils.HandleException(addErrorException);
				}
			}
			catch (Exception reportingException)
			{
				Utils.HandleException(reportingException);
			}

		}

		public void SendAcknowledgeRemoteCommand(RemoteCommandAcknowledgeCode ackCode)
		{
			HostInterfaceCommunication.SendCommandAcknowledge(new RemoteCommandACK(ackCode), false);
		}

		/// <summary>
		/// OffLine clears both flags, OnLine_Local sets only "fully communication capable", and
		/// OnLine_Remote sets both. Connection flags come from the shared object, and the port
		/// number is cast to ushort.
		/// </summary>
		public void SendControlState(ControlState requestedControlState)
		{
			var bFullyCommunicationCapable = requestedControlState == ControlState.OnLine_Local || requestedControlState == ControlState.OnLine_Remote;
			var bControlOnline = requestedControlState == ControlState.OnLine_Remote;

			HostInterfaceCommunication.SendControlInformation(ControlInformation.Unspecified(string.Empty, (ushort)_secsGemImplUsingFabLink._portNumber, _secsGemImplUsingFabLink.IsConnected, _secsGemImplUsingFabLink.IsConnectionEnabled, bFullyCommunicationCapable, bControlOnline), false);
		}

		public void SendCustomMessage(string message)
		{
			HostInterfaceCommunication.SendCustomMessage(message, false);
		}

		/// <summary>
		/// The value is sent as ASCII text under the enum name of the variable.
		/// </summary>
		public void SetVariable(CustomVariable customVariable, string value)
		{
			if (_secsGemImplUsingFabLink._tsTalranix.TraceVerbose)
				LogSendSmart($"customVariable: {customVariable} ({(int)customVariable}), value: {value}");
			else
				LogSendSmart($"customVariable: {customVariable} ({(int)customVariable}), value: {value}");

			this.HostInterfaceCommunication.SendVariables(new List<Variable> { new Variable { Name = customVariable.ToString(), SemiValue = new SemiValue{ Type= SemiType.ASCII, Value = value } } }, false);
		}

		/// <summary>
		/// The flag is reported twice under the enum name: as a variable and as an equipment
		/// constant of type Boolean.
		/// </summary>
		public void SetConstant(CustomVariable customVariable, bool value)
		{
			if (_secsGemImplUsingFabLink._tsTalranix.TraceVerbose)
				LogSendSmart($"customVariable: {customVariable} ({(int)customVariable}), value: {value}");
			else
				LogSendSmart($"customVariable: {customVariable} ({(int)customVariable}), value: {value}");

			this.HostInterfaceCommunication.SendVariables(new List<Variable> { new Variable { Name = customVariable.ToString(), SemiValue = new SemiValue { Type = SemiType.ASCII, Value = value } } }, false);
			this.HostInterfaceCommunication.SendConstants(new List<EquipmentConstant> { new EquipmentConstant { Name = customVariable.ToString(), SemiValue = new SemiValue { Type = SemiType.Boolean, Value = value } } }, false);
		}

		/// <summary>
		/// Searches in order and returns the second value of the first tuple whose first value
		/// matches exactly; comparison is case-sensitive. Any exception, such as a tuple with a
		/// null value, is handled and ends as false. On false the out value is placeholder text,
		/// not null; PP-SELECT ignores the return for PPID, so a missing PPID leaves that text as
		/// SelectedRecipe.
		/// </summary>
		private bool TryGetStringParameter(List<SemiValueTuple> semiValueTuples, string parameterName, out string parameterValue)
		{
			var ret = string.Empty;

			try
			{
				foreach (var semiValueTuple in semiValueTuples)
				{
					if (semiValueTuple.FirstValue.Value.ToString() == parameterName)
					{
						ret = semiValueTuple.SecondValue.Value.ToString();
						parameterValue = ret;
						return true;
					}
				}
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex, false);
			}

			parameterValue = "< no '" + parameterName + "' parameter with rcmd = '" + ret + "'>";
			return false;
		}

		#endregion Methods

		#region Common handlers

		/// <summary>
		/// SendControlState reads IsConnected when it builds control information.
		/// </summary>
		protected virtual void OnConnectionStatusChanged(object sender, ConnectionStatusEventArgs e)
		{
			_secsGemImplUsingFabLink.IsConnected = e.BConnectionStatus;
		}

		protected virtual void OnCustomMessageReceived(object sender, CustomMessageEventArgs e)
		{
		}

		/// <summary>
		/// Stores the host's control state as text and treats only CONNECTED as enabled. Control
		/// information is re-sent only when the state is ON_LINE_LOCAL and enabled, and in that
		/// branch the conditional always resolves to OnLine_Local.
		/// </summary>
		protected virtual void OnStatusInformationReceived(object sender, StatusInformationEventArgs e)
		{
			_secsGemImplUsingFabLink.IsConnectionEnabledChangedByHost = true;
			_secsGemImplUsingFabLink.ControlState = e.Info.ControlState.ToString();
			_secsGemImplUsingFabLink.IsConnectionEnabled = e.Info.CommunicationState == CommunicationState.CONNECTED;

			if (_secsGemImplUsingFabLink.ControlState == ActualControlState.ON_LINE_LOCAL.ToString()
				&& _secsGemImplUsingFabLink.IsConnectionEnabled)
			{
				SendControlState(_secsGemImplUsingFabLink.ControlState == ActualControlState.ON_LINE_REMOTE.ToString() ? ControlState.OnLine_Remote : ControlState.OnLine_Local);
			}
		}

		protected virtual void OnInitRequestReceived(object sender, EventArgs e)
		{
			this.HostInterfaceCommunication.SendInitResponse();
		}

		protected virtual void OnConstantsReceived(object sender, ConstantsEventArgs e)
		{
		}

		/// <summary>
		/// Commands are refused unless the stored control state is ON_LINE_REMOTE; they are
		/// reported as errors and no acknowledge is sent. PP-SELECT, START's checks and INITIALIZE
		/// run on the calling thread. STOP, PAUSE and RESUME do all their work, including the
		/// acknowledge, on long-running tasks. Exceptions escaping the synchronous part end in the
		/// outer catch without an acknowledge.
		/// </summary>
		protected virtual void OnRemoteCommandReceived(object sender, CommandEventArgs e)
		{
			try
			{
				string strCommand = ((SemiValue)e.RCMD).Value.ToString();
				var parameters = e.RCMD.Parameters;

				if (_secsGemImplUsingFabLink.ControlState != ActualControlState.ON_LINE_REMOTE.ToString())
				{
					Utils.ReportError(new SecsGemUsingFablinkException($"received remote command '{strCommand}' while control state = '{_secsGemImplUsingFabLink.ControlState}'", ApplicationErrors.ReceivedRemoteCommandWhileOnlineLocal));
					return;
				}

				switch (strCommand)
				{
					// A busy process state answers AlreadyInDesiredCondition. A bad parameter name
					// throws into the generic catch and answers CannotPerform, while a recipe the
					// bond tester cannot find answers DoesNotExist.
					case "PP-SELECT":
						try
						{
							if (!RemoteCommandsAllowed())
							{
								Utils.ReportProgress(string.Format("Remote command '{0}' rejected because {1} = {2})", strCommand, nameof(_secsGemImplUsingFabLink.ProcessState), _secsGemImplUsingFabLink.ProcessState));
								SendAcknowledgeRemoteCommand(RemoteCommandAcknowledgeCode.AlreadyInDesiredCondition);

							}
							else
							{
								this.CheckRemoteCommandParameters(strCommand, parameters, new[] { "PPID", "LOTID", "WAFERID", "MATERIALNUMBER", "CHARGE", "WELDINGTIMESTAMP", "WELDINGEQUIPMENT", "WTPOSITION", "BARCODE" });
								TryGetStringParameter(parameters, "PPID", out var recipeId);
								_secsGemImplUsingFabLink.SelectedRecipe = recipeId;

								var variables = new Dictionary<string, string>();
								// Mapping values left by an earlier PP-SELECT are cleared before
								// the new values are set.
								_mapservice.ResetMapping();

								// Renames host parameters to application names, for example
								// WAFERID to WaferId; only parameters that are present are added.
								Dictionary<string, string> FillHostVariableNamesWithValues()
								{
									if (parameters == null) return null;

									var ret = new Dictionary<string, string>();

									if (TryGetStringParameter(parameters, "WAFERID", out var wid))
										ret.Add("WaferId", wid);

									if (TryGetStringParameter(parameters, "LOTID", out var lid))
										ret.Add("LotId", lid);

									if (TryGetStringParameter(parameters, "MATERIALNUMBER", out var matn))
										ret.Add("MaterialNumber", matn);

									if (TryGetStringParameter(parameters, "CHARGE", out var charge))
										ret.Add("Charge", charge);

									if (TryGetStringParameter(parameters, "WELDINGTIMESTAMP", out var wts))
										ret.Add("WeldingTimeStamp", wts);

									if (TryGetStringParameter(parameters, "WELDINGEQUIPMENT", out var weid))
										ret.Add("WeldingEquipment", weid);

									if (TryGetStringParameter(parameters, "WTPOSITION", out var wtpos))
										ret.Add("WTPosition", wtpos);

									if (TryGetStringParameter(parameters, "BARCODE", out var barc))
										ret.Add("Barcode", barc);

									return ret;
								}


								var hostVaraiblesWithValues = FillHostVariableNamesWithValues();

								// For each name the mapping service knows, a host value is looked
								// up case-insensitively, and empty values are skipped with a trace
								// line. Example: names ["waferid","Barcode"] with only WAFERID=W1
								// give {"waferid":"W1"}, and Barcode is traced as missing.
								var mappingVariableNameList = _mapservice?.GetVariableNames();
								if (mappingVariableNameList != null && hostVaraiblesWithValues != null)
								{
									var filteredDict = new Dictionary<string, string>();

									foreach (var variableName in mappingVariableNameList) //names in the application
									{
										var found = hostVaraiblesWithValues.FirstOrDefault(k => k.Key.Equals(variableName, StringComparison.InvariantCultureIgnoreCase));
										if (!string.IsNullOrEmpty(found.Key) && !string.IsNullOrEmpty(found.Value))
										{
											filteredDict.Add(variableName, found.Value);
										}
										else
											Trace.WriteLine($"The specified variable name '{variableName}' is not found in the available host variables. This variable will not be set.");
									}
									_mapservice.SetValuesForVariables(filteredDict);
									var result = _mapservice.GetValuesForFieldNames();

									if (result != null)
									{
										foreach (var item in result)
										{
											// A key repeated in the mapping result throws
											// ArgumentException here, which ends in the generic
											// catch and acknowledges CannotPerform.
											variables.Add(item.Key, item.Value);
										}												
									}
								}



								Utils45.LogFunctionCall($"SelectedRecipe: '{_secsGemImplUsingFabLink.SelectedRecipe}'");
								// The recipe is published as PPExecName, then selected on the bond
								// tester. OK is acknowledged only after both bond tester calls
								// return.
								SetVariable(CustomVariable.PPExecName, _secsGemImplUsingFabLink.SelectedRecipe);

								_secsGemImplUsingFabLink._bondTester.SelectRecipeForExecution(SelectAutomationRecipyBy.Name, _secsGemImplUsingFabLink.SelectedRecipe);
								_secsGemImplUsingFabLink._bondTester.ExchangeRemoteOnline(_secsGemImplUsingFabLink._remoteOnline);

								SendAcknowledgeRemoteCommand(RemoteCommandAcknowledgeCode.OK);

								// The flag is set after the OK acknowledge. The
								// ProcessRecipeSelected event is sent from a thread-pool task, so
								// the handler does not wait for it, and a failure there is only
								// logged.
								_ppselectRecieved = true;
								Task.Run(() =>
								{
									try
									{
										this.RaiseEvent(GemCollectionEvent.ProcessRecipeSelected);
									}
									catch (Exception ex)
									{
										Utils.HandleException(ex, false);
									}

								});
							}
						}
						catch (CannotFindAutomationRecipeException ex)
						{
							Utils.HandleException(ex, false);
							SendAcknowledgeRemoteCommand(RemoteCommandAcknowledgeCode.DoesNotExist);
						}
						catch (Exception ex)
						{
							Utils.HandleException(ex, false);
							SendAcknowledgeRemoteCommand(RemoteCommandAcknowledgeCode.CannotPerform);
						}
						break;

					case "START":
						// START passes three gates in order: an allowed process state, a selected
						// recipe and a received PP-SELECT. The second gate returns without any
						// acknowledge.
						if (!RemoteCommandsAllowed())
						{
							Utils.ReportProgress(string.Format("Remote command '{0}' rejected because {1} = {2})", strCommand, nameof(_secsGemImplUsingFabLink.ProcessState), _secsGemImplUsingFabLink.ProcessState));
							SendAcknowledgeRemoteCommand(RemoteCommandAcknowledgeCode.AlreadyInDesiredCondition);
							return;
						}

						if(string.IsNullOrEmpty(_secsGemImplUsingFabLink.SelectedRecipe))
						{
							Utils.ReportProgress("Secs/Gem host intends to start a recipe, but no recipe has yet been selected");
							return;
						}
						if (!_ppselectRecieved)
						{
							Utils.ReportProgress($"Remote command '{strCommand}' rejected because no PP-SELECT Command recieved for this run");
							SendAcknowledgeRemoteCommand(RemoteCommandAcknowledgeCode.AlreadyInDesiredCondition);
							return;
						}

						// This check runs outside the task's try block, so a bad parameter name
						// reaches the outer catch and no acknowledge is sent.
						this.CheckRemoteCommandParameters(strCommand, parameters, new[] { "SLOTNUMBERS" });
						// PrepareProcessing is not Idle or Aborted, so a second START arriving now
						// fails the first gate. EnterApprovedState is acknowledged before
						// execution begins on the task.
						this.ChangeProcessState(ProcessState.PrepareProcessing);
						SendAcknowledgeRemoteCommand(RemoteCommandAcknowledgeCode.EnterApprovedState);

						Task.Factory.StartNew(
							() =>
							{
								try
								{
									var startArguments = new Dictionary<string, string>();

									if (TryGetStringParameter(parameters, "SLOTNUMBERS", out var slotNumbers))
									{
										startArguments.Add("SlotNumbers", slotNumbers);

										// SLOTNUMBERS is a comma list read by int.Parse: "3,12"
										// adds "Slot03" and "Slot12" to SlotList and 3 and 12 to
										// SlotNumberList. Entries are appended, since the lists
										// are emptied only at initialization. A non-number throws
										// FormatException, which the catch below handles.
										var lSlotNumbers = new List<int>(slotNumbers?.Split(',').Select(int.Parse));
										foreach (var slot in lSlotNumbers)
										{
											if (slot < 10)
											{
												var sSlot = "Slot0" + slot;
												_secsGemImplUsingFabLink.SlotList.Add(sSlot);
											}
											else
											{
												var sSlot = "Slot" + slot;
												_secsGemImplUsingFabLink.SlotList.Add(sSlot);
											}
											_secsGemImplUsingFabLink.SlotNumberList.Add(slot);
										}
									}


									// Cleared before execution, so a further START needs a new
									// PP-SELECT even if this run succeeds.
									_ppselectRecieved = false;

									// Both branches execute the same way; the approval flag only
									// adds a progress message.
									if (_secsGemImplUsingFabLink.RecipeStartRequiresApprovalFromHost)
									{
										Utils.ReportProgress("Secs/Gem host permitted '" + _secsGemImplUsingFabLink.SelectedRecipe + "' to start");
										_secsGemImplUsingFabLink._bondTester.ExecuteSelectedRecipe(_secsGemImplUsingFabLink._remoteOnline, startArguments);
									}
									else
									{
										_secsGemImplUsingFabLink._bondTester.ExecuteSelectedRecipe(_secsGemImplUsingFabLink._remoteOnline, startArguments);
									}
								}
								catch (Exception ex)
								{
									// On failure the run is rolled back: the flag is cleared, the
									// state returns to Idle and ProcessingStopped is raised so the
									// host learns that the run ended.
									_ppselectRecieved = false;
									this.ChangeProcessState(ProcessState.Idle);
									Utils.HandleException(ex, false);
									this.RaiseEvent(GemCollectionEvent.ProcessingStopped);
								}
							}, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
						break;

					case "STOP":
						// STOP does not check the process state. Its parameter check runs inside
						// the task, so a bad name acknowledges CannotPerform.
						Task.Factory.StartNew(
							() =>
							{
								try
								{
									this.CheckRemoteCommandParameters(strCommand, parameters, new[] { "ERRORMESSAGE", "ERRORCODE" });

									var errorReceived = false;
									var errorCode = "";
									var errorMessage = "";

									if (TryGetStringParameter(parameters, "ERRORCODE", out string code))
									{
										errorReceived = true;
										errorCode = code;
									}

									if (TryGetStringParameter(parameters, "ERRORMESSAGE", out string message))
									{
										errorReceived = true;
										errorMessage = message;
									}

									if (errorReceived)
									{
										// Missing parts stay empty: ERRORCODE=E1 alone gives
										// "Errorcode:E1 \nErrormessage: ". When an error is given,
										// OK is sent here and again after Abort.
										_secsGemImplUsingFabLink.LastMessageFromHost = "Errorcode:" + errorCode + " \nErrormessage: " + errorMessage;
										SendAcknowledgeRemoteCommand(RemoteCommandAcknowledgeCode.OK);
									}

									Abort();

									SendAcknowledgeRemoteCommand(RemoteCommandAcknowledgeCode.OK);
								}
								catch (Exception ex)
								{
									Utils.HandleException(ex, false);
									SendAcknowledgeRemoteCommand(RemoteCommandAcknowledgeCode.CannotPerform);
								}
							}, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
						break;

					case "PAUSE":
						// PAUSE and RESUME skip the process-state check; OK follows the bond
						// tester call and CannotPerform follows any exception.
						Task.Factory.StartNew(
							() =>
							{
								try
								{
									_secsGemImplUsingFabLink._bondTester.PauseSelectedRecipe(_secsGemImplUsingFabLink._remoteOnline);

									SendAcknowledgeRemoteCommand(RemoteCommandAcknowledgeCode.OK);
								}
								catch (Exception ex)
								{
									Utils.HandleException(ex, false);
									SendAcknowledgeRemoteCommand(RemoteCommandAcknowledgeCode.CannotPerform);
								}
							}, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
						break;

					case "RESUME":
						Task.Factory.StartNew(
							() =>
							{
								try
								{
									_secsGemImplUsingFabLink._bondTester.ResumeSelectedRecipe(_secsGemImplUsingFabLink._remoteOnline);

									SendAcknowledgeRemoteCommand(RemoteCommandAcknowledgeCode.OK);
								}
								catch (Exception ex)
								{
									Utils.HandleException(ex, false);
									SendAcknowledgeRemoteCommand(RemoteCommandAcknowledgeCode.CannotPerform);
								}
							}, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
						break;

					case "INITIALIZE":
						// When allowed, INITIALIZE only sets the state to Idle and sends no
						// acknowledge. A rejection is written to Trace instead of being reported
						// as progress.
						if (!RemoteCommandsAllowed())
						{
							Trace.WriteLine(string.Format("Remote command '{0}' rejected because {1} = {2})", strCommand, nameof(_secsGemImplUsingFabLink.ProcessState), _secsGemImplUsingFabLink.ProcessState));
							SendAcknowledgeRemoteCommand(RemoteCommandAcknowledgeCode.AlreadyInDesiredCondition);
						}
						else
						{
							this.ChangeProcessState(ProcessState.Idle);
						}
						break;

					default:
						SendAcknowledgeRemoteCommand(RemoteCommandAcknowledgeCode.UnknownCommand);
						break;
				}
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex, false);
			}
		}

		/// <summary>
		/// PP-SELECT calls ResetMapping on this service, so it is injected before remote recipe
		/// selection.
		/// </summary>
		public void InjectMapVariableNameToFieldNameService(IMapVariableNameToFieldNameServiceUI mapservice)
		{
			_mapservice = mapservice;
		}

		#endregion Common handlers
	}
}
