/*
 * Wires the digital and analog IO pins of machine components to IO providers using connection
 * rules, and runs the wafer handling around loading, unloading and cleaning. Digital rules live in
 * IOConnectionRules and analog rules in IOConnectionRulesAnalog. The clear methods strip one
 * consumer's entries from the pin descriptions and from the matching rule list, while
 * MkConnections gathers the consumers and hands each one ports resolved from the rules.
 * Wafer-handling methods call EvaluateSpecialPositions before each AtPosition check, and guard on
 * optional components such as WaferTable, WaferPusher and WaferTableCleaner. WaferHasBeenRemoved
 * either cleans on a background task or at once clears MachineBusy and lets the wafer loader bring
 * another wafer.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime;
using System.Linq;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using System.Collections.Generic;
using WELRORA.SigmaOptions;
using System.Diagnostics;
using WELRORA.LeadframeDatastructures;
using WELRORA.MoveApi;
using WELRORA.SigmaInterfaces;
using System.ComponentModel;
using System.ComponentModel.Composition;
using WELRORA.SecsGemUsingFabLink;
using WELRORA.SharedClasses;
using WELRORA.Mock.BarcodeScanner;
using WELRORA.BaseClasses;
using WELRORA.EasyJoysticks;

namespace WELRORA.CoreCondorSigma
{
    public sealed partial class CoreCondorSigma : Motherboard,
                                                         ITester,
                                                         IServicesForAutomation,
                                                         IMoveApi,
                                                         ITesterSupportForFindingFiducial,
                                                         ICameraControl,
                                                         ICameraControlBasic, 
                                                         IMoveXY,
                                                         IMove,
                                                         IPerformActionAroundJoystick,
                                                         IResetRelativePositions,
                                                         IAbortable,
                                                         IMoveZ,
                                                         ILinearMoveApi,
                                                         ISimpleMoveApi,
                                                         ISimplePositionApi,
                                                         IWrapAroundJoystick,
                                                         IRotationalMoveApi,
                                                         IMoveZWithTDDetection,
                                                         IMoveApiWaferMap,
                                                         ITesterSupportForEditingMethods,
                                                         IFindFiducialApi,
                                                         IForceMeasurements,
                                                         IForceReaderExtended,
                                                         IForceReader,
                                                         IRawForceCountReader,
                                                         IGeneralControlApi,
                                                         IWrapAroundMachineBusy,
                                                         IRemotelyControllableBondTester,
                                                         ISensorController,
                                                         INotifyPropertyChanged,
                                                         IWaferTableHost,
                                                         ITouchdownExecution,
                                                         IAtomicStepsApi,
                                                         ITesterSupportForWaferLoader,
                                                         ITesterEvents,
                                                         IAbortRequestProvider,
                                                         ISupportsReportConfiguration,
                                                         ISupportsSanityCheck,
                                                         ISupportsGetOverView,
                                                         ISystemStateManager,
                                                         IAnalogOutputProvider,
                                                         IProgressIndicator,
                                                         ISafetyOverrideWithSlowSpeedMode,
                                                         IStageMover,
                                                         IHasRightEdgeLeadframePositions,
                                                         IBarcodeHost, 
                                                         IHasMaintenanceTasks,
                                                         IApplyLoadProvider, 
                                                         IJoystickPropertyProvider,
                                                         IExternalMotionPlatformEventHandler,
                                                         ILightController,
                                                         IMasterLightProvider,
                                                         ITouchdownDetectedEventHandler,
                                                         IJoystickEventHandler,
                                                         IPositionEventHandler,
                                                         IPositionEventHandler2,
                                                         ISafetyIssuesEventHandler,
                                                         IExceptionEventHandler,
                                                         IFiducialSink,
                                                         IGetStagePosition,
                                                         IEquatable<CoreCondorSigma>,
                                                         IDigitalIOProvider,
                                                         IIOProvider, IVirtualAxesProvider
    {
        // Builds the default rule set for this consumer and provider pair with
        // GetDefaultIOConnectionRules. It then passes that set and the current analog rule list,
        // both by ref, to IOConnectionRule.Modify. The trace line records both type names so a
        // wrong assignment can be matched to its pair in the log.
        internal void AssignIOPorts(IAnalogIOPortConsumer ioPortConsumer, IIOProvider provider)
        {
            Trace.WriteLine("Assigning IO ports for " + $"'{ioPortConsumer.TypeName}' with '{provider.TypeName}'");
            var ioConnectionRules = GetDefaultIOConnectionRules(provider.TypeName, ioPortConsumer);
            IList<IOConnectionRule> RulesAnalog = IOConnectionRulesAnalog;
            IList<IOConnectionRule> newRuleset = ioConnectionRules;
            IOConnectionRule.Modify(ref RulesAnalog, ref newRuleset);
        }

        // Forwards the consumer's TypeName to the string overload, so digital clearing uses that
        // overload's case-insensitive matching.
        internal void ClearConnectionsOfDigitalIOConsumer(IDigitalIOPortConsumer digitalIOPortConsumer)
        {
            ClearConnectionsOfDigitalIOConsumer(digitalIOPortConsumer.TypeName);
        }

        /// <summary>
        /// Before calling this, make sure reassigning digitalIOPortsproperty makes sense.
        /// </summary>
        /// <param name="digitalIoPortConsumerName"></param>
        public void ClearConnectionsOfDigitalIOConsumer(string digitalIoPortConsumerName)
        {
            // The name is lowercased once, and each pin function and rule consumer is lowercased
            // before comparing. For example, "WaferPusher" matches a rule whose Consumer is
            // "WAFERPUSHER".
            var lowercaseName = digitalIoPortConsumerName.ToLower();
            foreach (var ioPin in GetAllPins())
            {
                // Pins are matched by prefix, so any function that begins with the lowercased name
                // is released. Pins whose Function is null are skipped and never dereferenced.
                if (ioPin.Function != null && ioPin.Function.ToLower().StartsWith(lowercaseName))
                {
                    // Resetting both Consumer and Function to empty strings marks the pin as
                    // unassigned.
                    ioPin.Consumer = string.Empty;
                    ioPin.Function = string.Empty;
                }
            }
            // ToList materializes the kept rules before Clear. The query is lazy and reads
            // IOConnectionRules itself, so enumerating it after the Clear would yield nothing and
            // every rule would be lost.
            var filteredList = (from ioRule in IOConnectionRules where !ioRule.Consumer.ToLower().Equals(lowercaseName) select ioRule).ToList();
            IOConnectionRules.Clear();

            // The kept rules are added back into the same collection instance instead of replacing
            // it. Any code holding a reference to IOConnectionRules therefore sees the filtered
            // contents.
            foreach (var rule in filteredList)
            {
                IOConnectionRules.Add(rule);
            }
        }

        // Analog counterpart of the digital clear, and unlike it case-sensitive. Pins are released
        // when their Function starts with the consumer's TypeName, and rules are dropped from
        // IOConnectionRulesAnalog only on an exact Consumer match.
        internal void ClearConnectionsOfAnalogIOConsumer(IAnalogIOPortConsumer analogIOPortConsumer)
        {
            foreach (var ioPin in GetAllPins())
            {
                if (ioPin.Function != null && ioPin.Function.StartsWith(analogIOPortConsumer.TypeName))
                {
                    ioPin.Consumer = string.Empty;
                    ioPin.Function = string.Empty;
                }
            }
            // Materialized with ToList for the same reason as the digital case: the query reads
            // the list that is cleared on the next step.
            var filteredList = (from ioRule in IOConnectionRulesAnalog
                                where !ioRule.Consumer.Equals(analogIOPortConsumer.TypeName)
                                select ioRule
                                ).ToList();
            IOConnectionRulesAnalog.Clear();

            foreach (var rule in filteredList)
            {
                IOConnectionRulesAnalog.Add(rule);
            }
        }

        // Resets every pin description and empties both rule lists. No consumer is called here, so
        // ports already handed out stay with their consumers until the next matching.
        internal void ClearConnections()
        {
            ClearPinDescriptions();
            IOConnectionRules.Clear();
            IOConnectionRulesAnalog.Clear();
        }

        // Passes the machine components to Utils.GetInterfaceImplementers, which returns those
        // implementing IDigitalIOPortConsumer. It then appends the matches found among DoTriggers.
        // The order of the returned list is the order in which MatchDigitalIO hands ports to
        // consumers.
        public List<IDigitalIOPortConsumer> GetDigitalIOPortConsumers()
        {
            var digitalIOPortConsumers = Utils.GetInterfaceImplementers<IDigitalIOPortConsumer>(new object[]
                                                                                                    {
                                                                                                        WaferTable,
                                                                                                        AirValveImpl,
                                                                                                        ToolCleaner,
                                                                                                        HeatedCleaner,
                                                                                                        WaferPusher,
                                                                                                        WaferTableCleaner,
                                                                                                        ExternalInputTrigger,
                                                                                                        LightCurtain,
                                                                                                        WorkholderForLeadframes,
                                                                                                        LightCurtain,
                                                                                                        SimpleInlineMachine,
                                                                                                        Stacklight
                                                                                                    });
            digitalIOPortConsumers.AddRange(Utils.GetInterfaceImplementers<IDigitalIOPortConsumer>(DoTriggers));
            return digitalIOPortConsumers;
        }
        // Builds a new IOConnectionRule from each input rule and edits that new object, never the
        // input. Two vacuum consumers are renamed onto valves. For example, Consumer "VacuumImpl1"
        // with Function "ApplyVacuum" becomes Consumer "AirValveImpl" with Function "ApplyValve1",
        // and "VacuumImpl2" becomes "ApplyValve2". Every other rule is added unchanged, so the
        // count and order match the input.
        private static List<IOConnectionRule> Convert(IEnumerable<IOConnectionRule> ioConnectionRules)
        {
            var result = new List<IOConnectionRule>();
            foreach (var rule in ioConnectionRules)
            {
                var currentRule = new IOConnectionRule(rule);
                if (currentRule.Consumer == "VacuumImpl1" && currentRule.Function == "ApplyVacuum")
                {
                    currentRule.Consumer = "AirValveImpl";
                    currentRule.Function = "ApplyValve1";
                }
                if (currentRule.Consumer == "VacuumImpl2" && currentRule.Function == "ApplyVacuum")
                {
                    currentRule.Consumer = "AirValveImpl";
                    currentRule.Function = "ApplyValve2";
                }
                result.Add(currentRule);
            }
            return result;
        }

        // Takes the consumer list fresh on each call, so components created or replaced since the
        // last call are included when the given rules are applied.
        internal void MkConnections(IList<IOConnectionRule> ioConnectionRules)
        {
            var ioPortConsumers = GetDigitalIOPortConsumers();
            MatchDigitalIO(ioPortConsumers, ioConnectionRules);
        }

        // Resolves a consumer's named function to a physical analog output in two steps.
        // IOConnectionRule.LookupUpProvider first yields a provider name and a pin description.
        // StringToAnalogOutputProvider then turns the name into a provider object, and PinToIndex
        // turns the pin description into a channel index.
        private void LookupUpProvider(in IEnumerable<IOConnectionRule> ioConnectionRules,
                                      string consumerName,
                                      string function,
                                      out IAnalogOutputProvider provider,
                                      out int index)
        {
            string providerName, pinDescription;
            IOConnectionRule.LookupUpProvider(in ioConnectionRules,
                                              consumerName, function,
                                              out providerName, out pinDescription);
            provider = StringToAnalogOutputProvider(providerName);
            index = PinToIndex(pinDescription);
        }

        // For each rule, searches the providers for the first one whose TypeName equals the rule's
        // Provider, and asks it for the output port at the rule's PinDescription. The port is
        // labelled from the rule's AssociatedFunction split on '.'. For example, "WaferPusher.Up"
        // gives Consumer "WaferPusher" and Function "Up". The AssociatedFunction must contain a
        // dot for splitted[1] to exist, and any text after a second dot is dropped.
        private static List<IDigitalOutput> GetAllOutputPorts(
            in IEnumerable<IDigitalIOProvider> digitalIOProviders,
            in IEnumerable<IOConnectionRule> ioConnectionRules)
        {
            var result = new List<IDigitalOutput>();
            foreach (var currentRule in ioConnectionRules)
            {
                foreach (var currentprovider in digitalIOProviders)
                {
                    if (currentRule.Provider == currentprovider.TypeName)
                    {
                        try
                        {
                            var port =
                                currentprovider.GetOutputPortByPinDescription(currentRule.PinDescription);
                            if (port != null)
                            {
                                var splitted = currentRule.AssociatedFunction.Split('.');
                                port.Consumer = splitted[0];
                                port.Function = splitted[1];
                                result.Add(port);
                            }
                            // Breaks after the first provider with a matching name, whether or not
                            // a port came back. A null port, or an OutputPortNotFoundException,
                            // drops only this rule, and the loop carries on with the next rule.
                            break;
                        }
                        catch (OutputPortNotFoundException)
                        {
                            break;
                        }
                    }
                }
            }
            return result;
        }

        // Input-side mirror of GetAllOutputPorts. It has the same first-name-match provider
        // search, the same '.' split of AssociatedFunction, and the same per-rule skip when
        // GetInputPortByPinDescription returns null or throws InputPortNotFoundException.
        private static List<IDigitalInput> GetAllInputPorts(
            in IEnumerable<IDigitalIOProvider> digitalIOProviders,
            in IEnumerable<IOConnectionRule> ioConnectionRules)
        {
            var result = new List<IDigitalInput>();
            foreach (var currentRule in ioConnectionRules)
            {
                foreach (var currentprovider in digitalIOProviders)
                {
                    if (currentRule.Provider == currentprovider.TypeName)
                    {
                        try
                        {
                            var port =
                                currentprovider.GetInputPortByPinDescription(currentRule.PinDescription);
                            if (port != null)
                            {
                                var splitted = currentRule.AssociatedFunction.Split('.');
                                port.Consumer = splitted[0];
                                port.Function = splitted[1];
                                result.Add(port);
                            }
                            break;
                        }
                        catch (InputPortNotFoundException)
                        {
                            break;
                        }
                    }
                }
            }
            return result;
        }

        // Returns without doing anything when the rules are null or empty, or when the consumer
        // list is null. Each consumer gets only the rules filtered to its TypeName. A consumer
        // that implements both the output and the input interface is served by both branches in
        // turn.
        private void MatchDigitalIO(
            IEnumerable<IDigitalIOPortConsumer> ioPortConsumers,
            ICollection<IOConnectionRule> ioConnectionRules)
        {
            if (ioConnectionRules == null)
            {
                return;
            }
            if (ioConnectionRules.Count == 0)
            {
                return;
            }
            if (ioPortConsumers == null)
            {
                return;
            }

            foreach (IDigitalIOPortConsumer ioPortConsumer in ioPortConsumers)
            {
                var filteredIORules = IOConnectionRule.FilterForConsumer(ioConnectionRules, ioPortConsumer.TypeName);

                if (ioPortConsumer is IDigitalOutputConsumer digiOutputConsumer)
                {
                    // The providers searched here come from the digitalIOProviders field, not from
                    // a parameter, so providers must be registered before matching runs.
                    var ports = GetAllOutputPorts(digitalIOProviders, filteredIORules);
                    if (!ports.IsNullOrEmpty())
                    {
                        digiOutputConsumer.SetDigitalOutputs(ports);
                    }
                    else
                    {
                        // When no output resolves for a consumer, no ports are set on it. Instead
                        // an error with ApplicationTermination severity goes to Utils.ReportError.
                        Utils.ReportError(
                            new CoreCondorSigmaException(
                                $"No outputs for '{ioPortConsumer.TypeName}'",
                                ApplicationErrors.NoOutputs) { ErrorSeverity = ErrorSeverity.ApplicationTermination });
                    }
                }
                if (ioPortConsumer is IDigitalInputConsumer digiInputConsumer)
                {
                    var ports = GetAllInputPorts(digitalIOProviders, filteredIORules);
                    if (!ports.IsNullOrEmpty())
                    {
                        digiInputConsumer.SetDigitalInputs(ports);
                    }
                    else
                    {
                        // Same handling for inputs: with no resolved input ports, SetDigitalInputs
                        // is skipped and an error with ApplicationTermination severity is
                        // reported.
                        Utils.ReportError(
                            new CoreCondorSigmaException(
                                $"No inputs for '{ioPortConsumer.TypeName}'",
                                ApplicationErrors.NoInputs)
                            { ErrorSeverity = ErrorSeverity.ApplicationTermination });
                    }
                }
            }
        }

        // For every output name the consumer declares, looks up the provider and index and calls
        // SetAnalogOutputs with a one-element list. A consumer with two named outputs therefore
        // gets two separate SetAnalogOutputs calls, each holding one AnalogOutputImpl.
        private void MatchAnalogIO(
            IEnumerable<IAnalogOutputConsumer> analogOutputConsumers,
            ICollection<IOConnectionRule> ioConnectionRules)
        {
            if (ioConnectionRules == null)
            {
                return;
            }
            if (ioConnectionRules.Count == 0)
            {
                return;
            }
            if (analogOutputConsumers == null)
            {
                return;
            }

            foreach (var currentAnalogOutputConsumer in analogOutputConsumers)
            {
                foreach (var currentOutput in currentAnalogOutputConsumer.GetNamesOfOutputs())
                {
                    IAnalogOutputProvider provider;
                    int index;
                    LookupUpProvider(ioConnectionRules,
                        currentAnalogOutputConsumer.TypeName, currentOutput, out provider, out index);
                    currentAnalogOutputConsumer.SetAnalogOutputs(
                        new List<IAnalogOutput>
                        {
                            new AnalogOutputImpl(provider, index)
                        }
                    );
                }
            }
        }

        // True only when cleaning before unloading is configured and a WaferTableCleaner exists.
        // The setting alone, without cleaner hardware, gives false.
        public bool WaferCleaningEnabledAndMustBeCleanedBeforeUnloading
        {
            get { return WaferMustBeCleanedBeforeUnloading && WaferTableCleaner != null; }
        }

        // True only when cleaning after unloading is configured and a WaferTableCleaner exists.
        // WaferHasBeenRemoved uses this to decide whether to start background cleaning.
        public bool WaferTableCleaningEnabledAndMustBeCleanedAfterUnloading
        {
            get { return WaferTableMustBeCleanedAfterUnloading && WaferTableCleaner != null; }
        }

        // Re-evaluates special positions first so that AtPosition reflects the stage as it stands
        // now. It throws with the "SP" abbreviation when the stage is away from the robot
        // load/unload position, then requires the pushers to be up.
        public void AssertSafeToEjectLiftingPins()
        {
            EvaluateSpecialPositions();
            if (!SpecialPositionRobotLoadUnload.AtPosition)
            {
                throw new WaferLoaderRelatedExceptionWithTwoLetterAbbreviation(
                    "SP",
                    "The Sigma's stage is not at load/unload position for robot loader. Move stage and retry",
                    SubstrateLoadingErrors.MachineNotAtUnloadPos);
            }
            AssertWaferPusherUp();
        }

        // Passes when no WaferPusher is fitted. Otherwise it throws PushersNotUp unless PushersUp
        // is true.
        private void AssertWaferPusherUp()
        {
            if (WaferPusher != null)
            {
                if (!WaferPusher.PushersUp)
                    throw new WaferLoaderRelatedException("Cannot proceed when pusher(s) is/are not up", SubstrateLoadingErrors.PushersNotUp);
            }
        }

        // The else belongs to the inner bypass check, since the outer if has no braces. So when
        // the cleaner is not up, it throws CleanerNotUp unless bypassed, and with the bypass set
        // it only reports BypassedCleanerUp and returns. No cleaner fitted means no check.
        private void AssertWaferCleanerUp()
        {
            if (WaferTableCleaner != null)
            {
                if (!WaferTableCleaner.CleanerUp)
                    if (!WaferTableCleaner.ByPassCleanerUp)
                    {
                        throw new WaferLoaderRelatedException("Cannot proceed when wafer table cleaner is not up", SubstrateLoadingErrors.CleanerNotUp);
                    }
                    else
                    {
                        Utils.ReportError(
                            new WaferLoaderRelatedException("Bypassed cleaner up", SubstrateLoadingErrors.BypassedCleanerUp));
                    }
            }
        }

        // WaferTable is dereferenced without a null check here, so this call requires a wafer
        // table to be configured.
        public void CheckConditionsForAcceptingAWafer()
        {
            Utils45.LogFunctionCall(this);
            WaferTable.CheckConditionsForAcceptingAWafer();
        }

        // The wafer-table check uses ?. and is skipped when there is no table. The load/unload
        // position check still runs and throws when the stage is elsewhere.
        private void CheckConditionsForPreparingToAcceptAWaferWhenAlreadyAtLoadPosition()
        {
            Utils45.LogFunctionCall(this);
            WaferTable?.CheckConditionsForPreparingToAcceptAWaferWhenAlreadyAtWaferLoadPosition();

            EvaluateSpecialPositions();
            if (!SpecialPositionRobotLoadUnload.AtPosition)
            {
                throw new WaferLoaderRelatedExceptionWithTwoLetterAbbreviation(
                    "SP",
                    "The Sigma's stage is not at load/unload position for robot loader. Move stage and retry",
                    SubstrateLoadingErrors.MachineNotAtUnloadPos);
            }
        }

        // Cleans either the wafer or the bare table, as WaferWillBeCleaned selects. Inside
        // WrapAroundJoyStick it disables the XY table map, lowers the pins, and moves to the
        // cleaning start. It then lowers the cleaner and travels to the end at the cleaning speed,
        // raises the cleaner, returns to the start, and restores the map setting.
        public void CleanWaferOrWaferTable()
        {
            Utils45.LogFunctionCall(this);
            Utils.ReportProgress(WaferWillBeCleaned ? Resources.Cleaning_wafer : Resources.Cleaning_wafer_table);

            string deviceToClean = WaferWillBeCleaned ? "Wafer" : "Wafer table";

            // Rejects a zero or negative cleaning speed with WrongSpeed before any motion. The
            // message multiplies the value by 1000 to show it in mm/s.
            if (WaferTableCleaningSpeed <= 0)
                throw new WaferLoaderRelatedException(
                        FormattableString.Invariant($"Wafer / wafertable cleaning speed = {1000 * WaferTableCleaningSpeed} [mm/s]"),
                        SubstrateLoadingErrors.WrongSpeed);

            // When the wafer itself is to be cleaned, it is held to the workholder before any pin
            // or stage motion.
            if (WaferTable != null && WaferMustBeCleanedBeforeUnloading)
                WaferTable?.HoldWaferToWorkholder(true, true, new CancellationToken());

            WrapAroundJoyStick(() =>
                {
                    // Map values are switched off for all cleaning moves. The outer finally
                    // re-sends EnableXYTableMap, so the configured setting is restored even when a
                    // move throws.
                    SendEnableXYTableMapValues(false);
                    try
                    {
                        if (WaferTable != null)
                        {
                            Utils.ReportProgress("Moving wafer pins down");
                            // Pins go down before travel, so the cleaner passes over the
                            // workholder surface.
                            WaferTable.EjectWaferPins(false, true, new CancellationToken());

                            // A table-only clean is refused when a wafer is detected on the
                            // workholder. Cleaning the wafer skips this check.
                            if (!WaferWillBeCleaned && WaferTableCleaningEnabledAndMustBeCleanedAfterUnloading && WaferTable.AnyWaferOnWorkholder)
                                throw new WaferLoaderRelatedException("Clean " + deviceToClean + " aborted: a wafer is detected on the table", SubstrateLoadingErrors.DetectedWaferOnTable);
                        }

                        Utils.ReportProgress("Moving to start position cleaning " + deviceToClean);
                        EvaluateSpecialPositions();
                        var startPositionWithEnabledAxes = _specialPositionWaferTableCleanStart.Position;
                        Trace.WriteLine($"_specialPositionWaferTableCleanStart: {_specialPositionWaferTableCleanStart.AtPosition}");

                        //Without this, preceeding evaluation can skip this movement
                        if (!_specialPositionWaferTableCleanStart.AtPosition)
                        {
                            // Z is moved alone first, and the XY move then runs with MoveZ
                            // cleared. The lateral travel therefore happens at the start
                            // position's height.
                            if (startPositionWithEnabledAxes.MoveZ)
                            {
                                LinearAxisMoveAbsolute(LinearAxis.Z, startPositionWithEnabledAxes.z, true);
                            }
                            Position currentPosition2 = GetPosition(false, false);
                            var positionToMove2 = new PositionWithEnabledAxes(startPositionWithEnabledAxes) { MoveZ = false };
                            GotoPosition(in positionToMove2, in currentPosition2, in maxVelocityUser, true);
                            EvaluateSpecialPositions();
                        }

                        // The cleaner is lowered inside the try, so the finally raises it again
                        // even if the travel to the end position throws.
                        try
                        {
                            WaferTableCleaner.MoveCleanerDown(true);
                            var endPositionWithEnabledAxes = _specialPositionWaferTableCleanEnd.Position;
                            var currentPosition = GetPosition(false, false);

                            Utils.ReportProgress("Moving to end position cleaning " + deviceToClean);
                            var positionToMove = new PositionWithEnabledAxes(endPositionWithEnabledAxes) { MoveZ = false };
                            // The velocity is derived from the end position, the current position
                            // and WaferTableCleaningSpeed, so the sweep runs at the configured
                            // cleaning speed instead of maxVelocityUser.
                            var velocity = SpeedToVelocityXY(endPositionWithEnabledAxes, currentPosition, WaferTableCleaningSpeed);
                            GotoPosition(in positionToMove,
                                         in currentPosition,
                                         in velocity,
                                         true);
                            EvaluateSpecialPositions();
                        }
                        finally
                        {
                            WaferTableCleaner.MoveCleanerDown(false);
                        }
                        Utils.ReportProgress("Moving back to start position cleaning " + deviceToClean);

                        Position currentPosition1 = GetPosition(false, false);
                        // Targets the start coordinates but takes the X/Y enable flags from the
                        // end position, with Z left out. An axis disabled in the end position is
                        // therefore not driven back.
                        var positionToMove1 = new PositionWithEnabledAxes(startPositionWithEnabledAxes)
                        {
                            MoveX = _specialPositionWaferTableCleanEnd.Position.MoveX,
                            MoveY = _specialPositionWaferTableCleanEnd.Position.MoveY,
                            MoveZ = false
                        };
                        GotoPosition(in positionToMove1, in currentPosition1, in maxVelocityUser, true);

                        EvaluateSpecialPositions();
                    }
                    finally
                    {
                        SendEnableXYTableMapValues(EnableXYTableMap);
                    }
                }
                , true, true, false);

            Utils.ReportProgress(WaferWillBeCleaned ? Resources.Cleaning_wafer_ready : Resources.Cleaning_wafer_table_ready);
        }

        /// <summary>
        /// Used to disable abort on NVD failure, use sparingly.
        /// </summary>
        public void EnableAbortOnVacuumDetectFailure(bool enable)
        {
            // Enabling switches on safety switch 3 only when
            // AbortOnVacuumDetectFailureOnSafetySwitch3 is configured; otherwise nothing is sent
            // and the switch stays as it was. Disabling always sends false.
            if (enable)
            {
                if (AbortOnVacuumDetectFailureOnSafetySwitch3)
                {
                    SendCommandGenericEnableSafetySwitch(3, enable);
                }
            }
            else
            {
                SendCommandGenericEnableSafetySwitch(3, false);
            }
        }

        // The order matters. Table conditions are checked before moving, then the stage goes to
        // the robot unload position, then the at-position checks run, and only then do the pins
        // move. With liftWafer the pins go up and may hold the wafer by vacuum. Otherwise the pins
        // go down and the accepting conditions are checked.
        public void PrepareToReceiveWafer(bool liftWafer, bool applyVacuumToPinsBeforeReceivingWafer, CancellationToken cancellationToken)
        {
            Utils45.LogFunctionCall($"{nameof(liftWafer)}: {liftWafer}, {nameof(applyVacuumToPinsBeforeReceivingWafer)}: {applyVacuumToPinsBeforeReceivingWafer}");

            WaferTable?.CheckConditionsForPreparingToAcceptAWaferBeforeMovingToWaferLoadPosition(cancellationToken);

            // The same robot load/unload position serves both unloading and receiving, which is
            // why the following check tests SpecialPositionRobotLoadUnload.
            GotoRobotUnloadPosition();

            CheckConditionsForPreparingToAcceptAWaferWhenAlreadyAtLoadPosition();

            if (WaferTable != null)
            {
                if (liftWafer)
                {
                    WaferTable.EjectWaferPins(true, true, cancellationToken);
                    if (applyVacuumToPinsBeforeReceivingWafer)
                        WaferTable.HoldWaferToPins(true, false, cancellationToken);
                }
                else
                {
                    WaferTable.EjectWaferPins(false, true, cancellationToken);
                    WaferTable.CheckConditionsForAcceptingAWafer();
                }
            }

            Utils.ReportProgress("Waiting for something to test (wafer, strip etc)");
        }

        // Requires a non-null WaferTable. The memory check runs only when a wafer loader is
        // present. After that, MachineBusy is cleared and the loader is released, either at once
        // or after background cleaning.
        public void WaferHasBeenRemoved()
        {
            Utils45.LogFunctionCall(this);
            WaferTable.WaferHasBeenRemoved();
            if (WaferLoader != null)
            {
                UpdateMemoryUsageProperties();

                // Two thresholds in MByte. Above the critical limit a restart message is reported,
                // and above only the warning limit a "consider restarting" message. For example,
                // with a warning limit of 1500, a critical limit of 2500 and usage of 2000, the
                // warning is reported.
                if (PrivateBytesInMByte > PrivateBytesLowerlimitWarningInMByte)
                {
                    WaferLoaderRelatedException ex;
                    if (PrivateBytesInMByte > PrivateBytesLowerlimitCriticalInMByte)
                    {
                        ex = new WaferLoaderRelatedException("Restart the WELRORA Sigma software to release memory",
                            SubstrateLoadingErrors.CriticelMemoryUsage);
                    }
                    else
                    {
                        ex = new WaferLoaderRelatedException("Consider restarting the WELRORA Sigma software to release memory",
                            SubstrateLoadingErrors.WarningMemoryUsage);
                    }

                    Utils.ReportError(ex);
                }

            }
            if (WaferTableCleaningEnabledAndMustBeCleanedAfterUnloading)
            {
                // Cleaning runs as a long-running task so this method returns at once. MachineBusy
                // is cleared and the loader released only after CleanWaferOrWaferTable succeeds.
                // On an exception, HandleException is called and neither step happens.
                Task.Factory.StartNew(() =>
                    {
                        Utils45.LogStartBackgroundTask(this, "Clean wafer table");
                        try
                        {
                            CleanWaferOrWaferTable();
                            MachineBusy = false;
                            if (WaferLoader != null)
                                WaferLoader.WaferloaderMayMoveInWithAnotherWafer();
                        }
                        catch (Exception e)
                        {
                            Utils.HandleException(e, false);
                        }
                    }, CancellationToken.None, TaskCreationOptions.LongRunning | TaskCreationOptions.DenyChildAttach, TaskScheduler.Default);
            }
            else
            {
                // Without table cleaning, the machine is marked idle and the loader may bring the
                // next wafer right away.
                MachineBusy = false;
                if (WaferLoader != null)
                {
                    WaferLoader.WaferloaderMayMoveInWithAnotherWafer();
                }
            }
        }
    }
}
