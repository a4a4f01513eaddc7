/*
 * Finishes bringing up the tester after its peripherals are initialized, and loads, saves and
 * compares its configuration. InitializeAfterInitializationOfPeripherals runs a fixed sequence:
 * camera mapping, leadframe data, lights, event handler registration, peripheral homing, an
 * optional machine homing prompt, an optional hand-off to the wafer loader, then leadframe
 * preparation. Most steps handle their own exceptions so the sequence continues, but a
 * cancellation or a failed hand-off check ends the remaining steps. ReadXml fills settings, camera
 * mappings and IO rules until the closing "Tester" tag, then builds the named special positions
 * from the absolute positions just read. WriteXml writes the settings back, mostly under
 * syncObjectWriteXml, and Equals compares a subset of them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Xml;
using System.Windows;
using System.Windows.Threading;

using WELRORA.Calibration;
using WELRORA.BaseClasses;
using WELRORA.BridgeInterfaces;
using WELRORA.CondorSigma;
using WELRORA.EasyJoysticks;
using WELRORA.MoveApi;
using WELRORA.SecsGemUsingFabLink;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.TesterInterface;
using WELRORA.UtilsManaged;
using WELRORA.Wpf.ControlLibrary;

namespace WELRORA.CoreCondorSigma
{
	public sealed partial class CoreCondorSigma
	{
        /// <summary>
        /// Passes wafer table IO changes on to the wafer loader when one exists; a failure while
        /// reporting is handled here, so it never reaches the code that raised the event.
        /// </summary>
        private void WaferTable_IOStatusChanged(object sender, EventArgs e)
		{
			if (WaferLoader != null)
			{
				try
				{
					WaferLoader.ReportIOStatusWaferTable();
				}
				catch (Exception ex)
				{
					Utils.HandleException(ex, false);
				}
			}
		}
		/// <summary>
		/// Collects the four candidate peripherals. The `as` casts yield null for any that is
		/// absent or does not implement IMustBeHomed, and FilterDevicesThatMustBeHomed decides
		/// which of them remain in the returned list.
		/// </summary>
		private List<IMustBeHomed> GetDevicesThatMustBeHomed()
		{
			IEnumerable<IMustBeHomed> instances = new List<IMustBeHomed>
										 {
											 WaferPusher as IMustBeHomed,
											 WaferTableCleaner as IMustBeHomed,
											 WorkholderForLeadframes as IMustBeHomed,
											 LeadframeLoader as IMustBeHomed
										 };
			return FilterDevicesThatMustBeHomed(in instances);
		}
		#region IApplyLoadController, IStartDetector and IExternalMotionPlatformEventHandler
		/// <summary>
		/// Every step runs inside the outer try. An exception that escapes a step, including a
		/// cancellation, goes to the outer catch and skips every step after it.
		/// </summary>
		public void InitializeAfterInitializationOfPeripherals(Window parentWindow, CancellationToken cancellationToken)
		{
			try
			{
				Utils.ReportProgress("Setting camera parameters");
				try
				{
					// A camera mapping failure is reported without stopping the sequence.
					CheckCameraMapping();
				}
				catch (Exception ex)
				{
					Utils.HandleException(ex, false);
				}
				if (LeadframeLoader != null)
				{
					Utils.ReportProgress("Reading leadframe loader magazine parameters");
					try
					{
						LeadframeLoader.InitLeadframeDataStructures();
					}
					catch (NoLeadframeTypeSelectedException ex)
					{
						// A missing leadframe type is treated as an expected condition, not as an
						// error.
						Utils.HandleExpectedException(ex, false, false);
					}
					catch (Exception ex)
					{
						Utils.HandleException(ex, false);
					}
				}
				Utils.ReportProgress("Switch all lights");
				ApplyMasterLight();
				try
				{
					if (externalMotionPlatform != null)
					{
						Utils.ReportProgress("Setting external motion platform parameters");
						// The handler goes into a local variable because SetEventHandler takes it
						// by ref.
						IExternalMotionPlatformEventHandler motionPlatformEventHandler = this;
						externalMotionPlatform.SetEventHandler(ref motionPlatformEventHandler);
					}
				}
				catch (Exception ex)
				{
					Utils.HandleException(ex, false);
				}

				if (SafetyControl != null)
				{
					Utils.ReportProgress("Setting safety control (doors etc.) parameters");
					ISafetyIssuesEventHandler eventHandler = this;
					SafetyControl.SetSafetyIssuesEventHandler(eventHandler);
				}

				// Peripherals are homed before the machine's own homing state is checked, and only
				// after the safety handler has been registered.
				HomePeripherals(parentWindow, cancellationToken);
				cancellationToken.ThrowIfCancellationRequested();

				if (IsConnected)
				{
					try
					{
						Utils.ReportProgress("Check homing state");
						// The homing question appears only when connected and when either the
						// machine or its measurement unit reports that it needs homing. Answering
						// No leaves it unhomed.
						if (MustBeHomed || MeasurementUnitMustbeHomed())
						{
							string message = Resources.TheSigmaShouldBeHomedProceed;
							if (Utils.MessageBoxImpl.MessageBoxShow(message, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes)
								== MessageBoxResult.Yes)
							{
								PerformHomingAction(cancellationToken, false, false);
							}
						}
					}
					catch (Exception ex)
					{
						Utils.HandleException(ex, false);
					}
				}
				cancellationToken.ThrowIfCancellationRequested();

				// The early returns below also skip the final leadframe preparation step, because
				// they leave the whole method.
				if (GiveControlToRemoteHostAutomatically)
				{
					Utils.ReportProgress("Giving control to wafer loader");
					if (WaferLoader == null)
					{
						Trace.WriteLine("Cannot give control to wafer loader automatically if there is no");
						return;
					}
					if (!((IRemoteOnline)WaferLoader).Online)
					{
						Trace.WriteLine("Cannot give control to wafer loader automatically if it is not online");
						return;
					}
					// The special positions are evaluated first so that AtPosition reflects the
					// current stage position before it is tested.
					EvaluateSpecialPositions();
					Trace.WriteLine($"At {"SpecialPositionRobotLoadUnload"}: {SpecialPositionRobotLoadUnload.AtPosition}");
					if (!SpecialPositionRobotLoadUnload.AtPosition)
					{
						Trace.WriteLine("Cannot give control to wafer loader automatically if not in unload position. Any moves must initially be started by the operator");
						return;
					}
					if (WaferPusher != null && !WaferPusher.PushersUp)
					{
						throw new WaferLoaderRelatedException("Cannot proceed when pusher is not up", SubstrateLoadingErrors.WaferPusherNotDown);
					}
					// A cleaner that is not up blocks the hand-off unless ByPassCleanerUp is set.
					// In that case a warning is reported and the hand-off continues.
					if (WaferTableCleaner != null && !WaferTableCleaner.CleanerUp)
					{
						if (!WaferTableCleaner.ByPassCleanerUp)
						{
							throw new WaferLoaderRelatedException("Cannot proceed when wafer table cleaner is not up", SubstrateLoadingErrors.WaferCleanerNotUp);
						}
						Utils.ReportError(new WaferLoaderRelatedException("Bypassed cleaner up", SubstrateLoadingErrors.WarningBypassedCleanerCheck));
					}
					if (WaferTable == null)
					{
						WaferLoaderRelatedException exception = new WaferLoaderRelatedException("No wafer table configured", SubstrateLoadingErrors.NoWafertableConfigured);
						exception.Accumulate = true;
						throw exception;
					}
					// These calls run in this order, and OnlineRemote is set last. An exception
					// from any of them therefore leaves OnlineRemote unchanged and jumps to the
					// outer catch.
					WaferTable.EjectWaferPins(false, true, cancellationToken: default);
					WaferTable.CheckConditionsForGiveControlToWaferLoader(false);
					WaferTable.HoldWaferToWorkholder(false, true, cancellationToken: default);
					EnableJoysticks(false, false);
					OnlineRemote = true;
				}
				cancellationToken.ThrowIfCancellationRequested();

				if (LeadframeLoader != null)
				{
					Utils.ReportProgress("Setting leadframe loader parameters");
					try
					{
						// The equipment is prepared with the leadframe parameter set that was used
						// last, so the previous leadframe type is restored at startup.
						LeadframeLoadingAlgorithm.PrepareEquipmentForLeadframe(LeadframeLoader.NameOfLastLeadframeParameters, false, true);
					}
					catch (NoLeadframeTypeSelectedException ex)
					{
						Utils.HandleExpectedException(ex, false, false);
					}
					catch (Exception ex)
					{
						Utils.HandleException(ex, false);
					}
				}
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex, false);
			}
		}

		internal void SingleTestLoadPortEtc(CancellationToken cancellationToken)
		{
			// Loads and then unloads one carrier as a round trip. Without a leadframe loader
			// neither call runs.
			LeadframeLoader?.LoadCarrier(cancellationToken);
			LeadframeLoader?.UnloadCarrier(cancellationToken);
		}

		/// <summary>
		/// Does nothing, and shows no prompt, when no device needs homing. The prompt defaults to
		/// Cancel, and any answer other than OK skips all homing.
		/// </summary>
		internal void HomePeripherals(Window parentWindow, CancellationToken cancellationToken)
		{
			List<IMustBeHomed> peripheralsThatMustBeHomed = GetDevicesThatMustBeHomed();
			if (peripheralsThatMustBeHomed.IsNullOrEmpty()) return;
			string message = "The following device(s) must be homed or moved to an initial position: {0}";
			string caption = string.Format(message, GetNamesOfDevicesThatMustBeHomed(peripheralsThatMustBeHomed));
			if (MessageBoxResult.OK == Utils.MessageBoxImpl.MessageBoxShow(parentWindow,
				caption, MessageBoxButton.OKCancel, MessageBoxImage.Warning, MessageBoxResult.Cancel, false))
			{
				foreach (IMustBeHomed peripheral in peripheralsThatMustBeHomed)
				{
					// The cancellation check sits inside the try. A cancel is therefore handled
					// for each peripheral in turn: the loop keeps going, but Home is not called
					// for any of the remaining peripherals.
					try
					{
						Utils.ReportProgress("Homing '" + peripheral.Name + "'");
						cancellationToken.ThrowIfCancellationRequested();
						peripheral.Home(cancellationToken);
					}
					catch (Exception ex)
					{
						Utils.HandleException(ex, false);
					}
				}
			}
		}
        #endregion IApplyLoadController

        #region IResetableTester implementation
		public override void Setup(CancellationToken cancellationToken, bool deviceDetected)
		{
			//RAII: re-add handlers if configuration is read more than once
			MuChanged -= CoreCondorSigma_MuChanged;
			// Removing the handler before adding it keeps exactly one subscription, however many
			// times Setup runs.
			MuChanged += CoreCondorSigma_MuChanged;

			UpdateMemoryUsageProperties();

			base.Setup(cancellationToken, deviceDetected);

			if (externalMotionPlatform != null)
			{
				//Prevents BondToolPinnedDownToActiveTouchdownToolHolder but does not clamp back
				ClampTouchdownTool(false);
			}
			// The two cleaning flags are made consistent after base.Setup, before anything relies
			// on them.
			SanityCheckWaferOrWaferTableCleaning();

			if (_memoryMonitorTimer == null)
			{
				// The timer is created once and reused on later Setup calls. The callback runs on
				// a thread-pool thread, so its exceptions are handled here instead of escaping.
				_memoryMonitorTimer = new Timer(o => {
					try
					{
						UpdateMemoryUsageProperties();
					}
					catch (Exception ex)
					{
						Utils.HandleException(ex, false);
					}
				});
			}
			// This (re)starts the timer: first tick after 1 second, then every 5 seconds. Calling
			// Setup again restarts the schedule.
			_memoryMonitorTimer.Change(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(5));
		}
		#endregion IResetableTester implementation

		/// <summary>
		/// Keeps the two cleaning options mutually exclusive, and the before-unloading option wins
		/// a conflict. If both are true, the first check clears the table flag; the second check
		/// then sees false and leaves the wafer flag set.
		/// </summary>
		internal void SanityCheckWaferOrWaferTableCleaning()
		{
			if (WaferMustBeCleanedBeforeUnloading)
			{
				WaferTableMustBeCleanedAfterUnloading = false;
			}
			if (WaferTableMustBeCleanedAfterUnloading)
			{
				WaferMustBeCleanedBeforeUnloading = false;
			}
		}

		#region ITester members
		/// <summary>
		/// Throws NoWaferTableConfiguredException when there is no wafer table. Otherwise
		/// waferPresent tells whether any wafer lies on the workholder.
		/// </summary>
		public void GetMachineStatus(out bool machineBusy, out bool waferPresent)
		{
			machineBusy = SigmaBusy();
			if (WaferTable == null)  {
				throw new NoWaferTableConfiguredException("No wafer table configured", SubstrateLoadingErrors.NoWafertableConfigured);
			}
			waferPresent = WaferTable.AnyWaferOnWorkholder;
		}
		#endregion ITester members

		#region IXmlConfigurable
		/// <summary>
		/// Reads elements until the end tag of "Tester". Empty elements such as
		/// &lt;EnableVacuum1/&gt; are skipped, so the matching property keeps its current value.
		/// Legacy element names map onto the current properties.
		/// </summary>
		public override void ReadXml(XmlReader reader)
		{
			ObservableCollection<IOConnectionRule> ioConnectionRules = null;

			while (reader.Read())
			{
				try
				{
					switch (reader.NodeType)
					{
						case XmlNodeType.Element:
							if (!reader.IsEmptyElement)
							{
								switch (reader.Name)
								{
									case "CameraToPositionMappings":	//legacy
									case "CameraToStagePositionMappings":
										// A mappings container starts a new list, so mapping
										// entries read afterwards replace, not extend, any earlier
										// ones.
										_cameraToStagePositionMappings = new List<CameraToStagePositionMapping>();
										break;
									case "CameraToPositionMapping":		//legacy
									case "CameraToStagePositionMapping":
										CameraToStagePositionMapping cameraToStagePositionMapping = CameraToStagePositionMapping.FromXml(reader);
										AddCameraToStagePosition(cameraToStagePositionMapping);
										break;
									case "OptimizeMuWhenMovingToCameraPosition":
										OptimizeMuWhenMovingToCameraPosition = bool.Parse(reader.ReadString());
										break;
									case "StagePositionForPicturesAfterMeasurement":
										StagePositionForPicturesAfterMeasurement = (StagePosition)Enum.Parse(typeof(StagePosition), reader.ReadString());
										break;
									case "StagePositionForPicturesOfDie":
										StagePositionForPicturesOfDie = (StagePosition)Enum.Parse(typeof(StagePosition), reader.ReadString());
										break;
									case "EnableVacuum1":
										EnableVacuum1 = Boolean.Parse(reader.ReadString());
										break;
									case "EnableVacuum2":
										EnableVacuum2 = Boolean.Parse(reader.ReadString());
										break;
									case "EnableWaferTableMarkI":
										EnableWaferTableMarkI = bool.Parse(reader.ReadString());
										break;
									case "EnableWaferTableMarkII":
										EnableWaferTableMarkII = bool.Parse(reader.ReadString());
										break;
									case "EnableExternalTrigger":	//legacy
										// The legacy value is parsed and thrown away, so a
										// malformed value is still reported but has no effect.
										bool.Parse(reader.ReadString());
										break;
									case "EnableToolCleaner":
										EnableToolCleaner = bool.Parse(reader.ReadString());
										break;
									case "EnableContactlessCavityCleaner":
										EnableContactlessCavityCleaner = bool.Parse(reader.ReadString());
										break;
									case "EnableWaferCleaner":		//legacy
									case "EnableWaferTableCleaner":
										EnableWaferTableCleaner = bool.Parse(reader.ReadString());
										break;
									case "EnableWaferPusher":
										EnableWaferPusher = bool.Parse(reader.ReadString());
										// Single-pusher and multiple-pusher modes exclude each
										// other. If both are true in the file, the element read
										// last wins.
										if (EnableWaferPusher)
										{
											EnableWaferPusherMultiplePushers = false;
										}
										break;
									case "EnableWaferPusherMultiplePushers":
										EnableWaferPusherMultiplePushers = bool.Parse(reader.ReadString());
										if (EnableWaferPusherMultiplePushers)
										{
											EnableWaferPusher = false;
										}
										break;
									case "WaferMustBePushed":
										WaferMustBePushed = bool.Parse(reader.ReadString());
										break;
									case "WaferMustBeCleanedBeforeTest":    //legacy
										bool.Parse(reader.ReadString());
										break;
									case "WaferMustBeCleanedBeforeUnloading":
										WaferMustBeCleanedBeforeUnloading = bool.Parse(reader.ReadString());
										break;
									case "WaferMustBeCleanedAfterTest":		//legacy
									case "WaferTableMustBeCleanedAfterTest": //legacy
									case "WaferTableMustBeCleanedAfterUnloading":
										WaferTableMustBeCleanedAfterUnloading = bool.Parse(reader.ReadString());
										break;
									case "WaferCleaningSpeed":		//legacy
									case "WaferTableCleaningSpeed":
										WaferTableCleaningSpeed = Double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
										break;
									case "GiveControlToRemoteHostAutomatically":
										GiveControlToRemoteHostAutomatically = bool.Parse(reader.ReadString());
										break;
									case "EnableLeadframeIndexer":	//legacy
									case "EnableLeadframeHandlingModule":
										EnableLeadframeHandlingModule = bool.Parse(reader.ReadString());
										break;
									case "configWord1":
										int configWord1 = Int32.Parse(reader.ReadString());
										// The integer is cast to ConfigFlags, and each setting
										// becomes true when its flag bit is present.
										MoveUpAutomaticallyWhenTweezerOrSensorTooHot = ((ConfigFlags)configWord1).HasFlag(ConfigFlags.MoveUpAutomaticallyWhenTweezerOrSensorTooHot);
										BlockMovingDownWhenTweezerOrSensorTooHot = ((ConfigFlags)configWord1).HasFlag(ConfigFlags.BlockMovingDownWhenTweezerOrSensorTooHot);
										break;
									case "IOConnectionRules":
										IOConnectionRules = new ObservableCollection<IOConnectionRule>();
										// Records which collection the IOConnectionRule entries
										// that follow belong to: digital or analog, depending on
										// the container read last.
										ioConnectionRules = IOConnectionRules;
										break;
									case "IOConnectionRulesAnalog":
										IOConnectionRulesAnalog = new ObservableCollection<IOConnectionRule>();
										ioConnectionRules = IOConnectionRulesAnalog;
										break;
									case "IOConnectionRule":
										ioConnectionRules.Add(IOConnectionRule.FromXml(reader));
										break;
									case "ConfigurationPeripherals":
										ConfigurationPeripherals.ReadXml(reader);
										break;
									case "TemperatureCorrectionT0":
										TemperatureCorrectionT0 = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
										break;
									case "TemperatureCorrectionH0":
										TemperatureCorrectionH0 = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
										break;
									default:
										// Any element not matched here is passed to the base class
										// to parse.
										base.ReadXMLElement(reader.Name, reader);
										break;
								}
							}
							break;
						case XmlNodeType.EndElement:
							if (reader.Name == "Tester")
							{
								// Only the digital rules are passed through Convert, and they are
								// rewrapped in a new collection.
								IOConnectionRules = new ObservableCollection<IOConnectionRule>(Convert(IOConnectionRules));
								FinishReadXml();
								AddSpecialPositions();
								if(AxesLinear != null && AxesLinear[0] != null)
								{
									// The sign is +1 when the first linear axis moves the head and
									// -1 otherwise. It is set only when that axis exists.
									ConcentricityCorrection.MathematicalAxisInvertedSign = AxesLinear[0].MovesHead
										? 1 : -1;
								}
								// Returning here leaves the reader just after the Tester end tag,
								// so the caller can keep reading the rest of the document.
								return;
							}
							break;
					}
				}
				catch (ArgumentException ex)
				{
					// Errors are handled per node, so one bad value is reported and reading
					// continues with the next node.
					Utils.HandleException(ex, false);
				}
				catch (Exception ex)
				{
					Utils.HandleException(ex, false);
				}
			}
		}

		/// <summary>
		/// Writes the base configuration first, then this class's settings in the same XML scope,
		/// under syncObjectWriteXml.
		/// </summary>
		public override void WriteXml(XmlWriter writer)
		{
			lock (syncObjectWriteXml)
			{
				base.WriteXml(writer);
				// Mappings are written inside the container element that ReadXml expects before
				// the mapping entries.
				if (_cameraToStagePositionMappings != null)
				{
					writer.WriteStartElement("CameraToStagePositionMappings");
					foreach (var cameraToStagePositionMapping in _cameraToStagePositionMappings)
					{
						writer.WriteStartElement("CameraToStagePositionMapping");
						cameraToStagePositionMapping.WriteXml(writer);
						writer.WriteEndElement();
					}
					writer.WriteEndElement();
				}
				writer.WriteElementString("OptimizeMuWhenMovingToCameraPosition",
					OptimizeMuWhenMovingToCameraPosition.ToString(CultureInfo.InvariantCulture));
				writer.WriteElementString("StagePositionForPicturesAfterMeasurement",
					StagePositionForPicturesAfterMeasurement.ToString());
				writer.WriteElementString("StagePositionForPicturesOfDie",
					StagePositionForPicturesOfDie.ToString());
				// Booleans are written with ToString, which gives "True" or "False"; bool.Parse in
				// ReadXml accepts both.
				writer.WriteElementString("WaferMustBePushed", WaferMustBePushed.ToString());
				writer.WriteElementString("WaferMustBeCleanedBeforeUnloading",
					WaferMustBeCleanedBeforeUnloading.ToString());
				writer.WriteElementString("WaferTableMustBeCleanedAfterUnloading",
					WaferTableMustBeCleanedAfterUnloading.ToString());
				writer.WriteElementString("WaferTableCleaningSpeed",
					WaferTableCleaningSpeed.ToString("R", CultureInfo.InvariantCulture));
				writer.WriteElementString("GiveControlToRemoteHostAutomatically", GiveControlToRemoteHostAutomatically.ToString());
				//Configwords
				int configWord1 = 0;
				if (MoveUpAutomaticallyWhenTweezerOrSensorTooHot)
				{
					configWord1 |= (int)ConfigFlags.MoveUpAutomaticallyWhenTweezerOrSensorTooHot;
				}
				if (BlockMovingDownWhenTweezerOrSensorTooHot)
				{
					configWord1 |= (int)ConfigFlags.BlockMovingDownWhenTweezerOrSensorTooHot;
				}
				// Both flags are packed into one integer and written as eight uppercase
				// hexadecimal digits.
				writer.WriteElementString("configWord1", configWord1.ToString("X8"));

				// Iterates the digital and analog rule collections under their element names. An
				// empty collection writes no element, so reading leaves that collection as it was.
				foreach (var ruleName in new[] { new { Name = "IOConnectionRules", Instance = IOConnectionRules }, new { Name = "IOConnectionRulesAnalog", Instance = IOConnectionRulesAnalog } })
				{
					if (!ruleName.Instance.IsNullOrEmpty())
					{
						writer.WriteStartElement(ruleName.Name);
						foreach (IOConnectionRule ioConnectionRule in ruleName.Instance)
						{
							writer.WriteStartElement("IOConnectionRule");
							ioConnectionRule.WriteXml(writer);
							writer.WriteEndElement();
						}
						writer.WriteEndElement();
					}
				}
				// The peripherals configuration is written only when writeAllConfigurationData is
				// set. It is refreshed from _peripherals first so the written data is current.
				if (writeAllConfigurationData)
				{
					IBackupHelper.UpdateConfigurationPeripherals(_peripherals, ConfigurationPeripherals);
					writer.WriteStartElement("ConfigurationPeripherals");
					ConfigurationPeripherals.WriteXml(writer);
					writer.WriteEndElement();
				}
			}

			// The temperature correction values are written after the locked section, as the last
			// elements.
			writer.WriteElementString("TemperatureCorrectionT0", TemperatureCorrectionT0.ToString("R", CultureInfo.InvariantCulture));
			writer.WriteElementString("TemperatureCorrectionH0", TemperatureCorrectionH0.ToString("R", CultureInfo.InvariantCulture));


		}
		#endregion IXmlConfigurable

		private void AddCameraToStagePosition(CameraToStagePositionMapping cameraToStagePositionMapping)
		{
			// Null mappings and mappings already in the list are ignored. Contains uses the
			// mapping type's equality to detect duplicates.
			if (cameraToStagePositionMapping == null) return;
			if (_cameraToStagePositionMappings.Contains(cameraToStagePositionMapping)) return;
			_cameraToStagePositionMappings.Add(cameraToStagePositionMapping);
			if (CameraManagementService != null)
			{
				// The camera service, if present, is told the camera serial number and the stage
				// position as an integer, so the mapping takes effect there as well as in the
				// list.
				CameraManagementService.SetCameraPosition(cameraToStagePositionMapping.CameraSerialNumber, (int)cameraToStagePositionMapping.StagePosition);
			}
		}

		private void AddSpecialPositions()
		{
			// Every call rebuilds all special positions from the current absolute positions, so
			// values read from XML replace the earlier objects.
			_specialPositionPark = new NamedSpecialPosition
			{
				Position = AbsPositionPark,
				Name = "Park",
				ToolTip = "Safe position for changing tools, samples, measurement unit, rotating the rmu, power down etc.",
			};
			_specialPositionRotateRmu = new NamedSpecialPosition
			{
				Position = AbsPositionRmuRotation,
				Name = "Rmu rotation",
				ToolTip = "Position high enough to safely rotate the rmu",
			};
			// This position uses the park height for Z and carries its own moving and arrival
			// messages.
			SpecialPositionRobotLoadUnload = new NamedSpecialPosition
			{
				Position = AbsPositionRobotLoadUnload,
				Name = "Load/unload (robot for wafer, leadframe etc.)",
				UseZHeightOfPark = true,
				MovingToMessage = Resources.Moving_to_robot_unload_position,
				ArrivedAtMessage = Resources.At_load_unload_position_for_robot_wafer_loader
			};
			SpecialPositionWaferPush = new NamedSpecialPosition
			{
				Position = AbsPositionWaferPusher,
				Name = "Push wafer",
			};
			_specialPositionWaferTableCleanStart = new NamedSpecialPosition
			{
				Position = AbsPositionWaferCleanerStart,
				Name = "Start clean wafer / wafertable",
			};
			_specialPositionWaferTableCleanEnd = new NamedSpecialPosition
			{
				Position = AbsPositionWaferCleanerEnd,
				Name = "End clean wafer / wafertable",
			};
			SpecialPositionRotationTableSafe = new NamedSpecialPosition
			{
				Position = AbsPositionRotationTableSafe,
				Name = "Safe to rotate table when y-axis below",
			};

			// The list contains all seven positions in a fixed order: park, rmu rotation, robot
			// load/unload, wafer push, cleaning start, cleaning end, rotation table safe.
			NamedSpecialPositions = new List<NamedSpecialPosition>()
			{
				_specialPositionPark,
				_specialPositionRotateRmu,
				SpecialPositionRobotLoadUnload,
				SpecialPositionWaferPush,
				_specialPositionWaferTableCleanStart,
				_specialPositionWaferTableCleanEnd,
				SpecialPositionRotationTableSafe,
			};
		}

		public List<MaintenanceTaskWithDuration> GetMaintenanceTasks()
		{
			// Memory usage properties are refreshed first. Tasks come only from a measurement unit
			// that implements IHasMaintenanceTasks; otherwise the list is empty.
			UpdateMemoryUsageProperties();
			var result = new List<MaintenanceTaskWithDuration>();
			var measurementUnitWithTasks = MeasurementUnit as IHasMaintenanceTasks;
			if (measurementUnitWithTasks != null)
			{
				result.AddRange(measurementUnitWithTasks.GetMaintenanceTasks());
			}
			return result;
		}

		#region Implementation of IEquatable<CoreCondorSigma>
		public bool Equals(CoreCondorSigma other)
		{
			// The base comparison runs first, then the settings listed here. Camera mappings, IO
			// rules and vacuum or peripheral flags are not compared, and doubles are compared for
			// exact equality.
			if (!base.Equals(other)) return false;
			if (OptimizeMuWhenMovingToCameraPosition != other.OptimizeMuWhenMovingToCameraPosition) return false;
			if (StagePositionForPicturesAfterMeasurement != other.StagePositionForPicturesAfterMeasurement) return false;
			if (StagePositionForPicturesOfDie != other.StagePositionForPicturesOfDie) return false;
			if (WaferMustBePushed != other.WaferMustBePushed) return false;
			if (WaferMustBeCleanedBeforeUnloading != other.WaferMustBeCleanedBeforeUnloading) return false;
			if (WaferTableMustBeCleanedAfterUnloading != other.WaferTableMustBeCleanedAfterUnloading) return false;
			if (WaferTableCleaningSpeed != other.WaferTableCleaningSpeed) return false;
			if (GiveControlToRemoteHostAutomatically != other.GiveControlToRemoteHostAutomatically) return false;
			if (TemperatureCorrectionT0 != other.TemperatureCorrectionT0) return false;
			if (TemperatureCorrectionH0 != other.TemperatureCorrectionH0) return false;
			return true;
		}

		public override bool Equals(object other)
		{
			// Any object that is not a CoreCondorSigma, including null, is unequal. Otherwise the
			// typed overload decides.
			if (!(other is CoreCondorSigma)) return false;
			return Equals((CoreCondorSigma) other);
		}
		#endregion
	}
}
