namespace WELRORA.CoreCondorSigma
{
    using System;
    using System.ComponentModel.Composition;
    using System.ComponentModel;
    using System.Collections.Generic;
    using System.Linq;

    using BaseClasses;
    using TesterInterface;
    using SharedClasses;
    using SigmaInterfaces;
    using UtilsManaged;
    using UtilsManaged45;
    using EasyJoysticks;
    using WELRORA.WorkholderForLeadframesAutoAdjustable.ServiceUI;
    using System.Diagnostics.CodeAnalysis;

    public sealed partial class CoreCondorSigma
        : Motherboard,
        ITester, IServicesForAutomation, IMoveApi, ITesterSupportForFindingFiducial, ICameraControl,
        ICameraControlBasic, IMoveXY, IMove, IPerformActionAroundJoystick, IResetRelativePositions, IAbortable, IMoveZ,
        ILinearMoveApi, ISimpleMoveApi, ISimplePositionApi, IWrapAroundJoystick, IRotationalMoveApi,
        IMoveZWithTDDetection, IMoveApiWaferMap, ITesterSupportForEditingMethods, IFindFiducialApi,
        IForceMeasurements, IForceReaderExtended, IForceReader, IRawForceCountReader, IGeneralControlApi,
        IWrapAroundMachineBusy, IRemotelyControllableBondTester, ISensorController, INotifyPropertyChanged,
        IWaferTableHost, ITouchdownExecution, IAtomicStepsApi, ITesterSupportForWaferLoader, ITesterEvents,
        IAbortRequestProvider, ISupportsReportConfiguration, ISupportsSanityCheck, ISupportsGetOverView,
        ISystemStateManager, IAnalogOutputProvider, IProgressIndicator, ISafetyOverrideWithSlowSpeedMode,
        IStageMover, IHasRightEdgeLeadframePositions, IBarcodeHost, IHasMaintenanceTasks, IApplyLoadProvider,
        IJoystickPropertyProvider, ILightController, IMasterLightProvider,
        IFiducialSink, IEquatable<CoreCondorSigma>, IVirtualAxesProvider,
        IExternalMotionPlatformEventHandler, ITouchdownDetectedEventHandler, IJoystickEventHandler,
        IPositionEventHandler, IPositionEventHandler2, ISafetyIssuesEventHandler, IExceptionEventHandler, IGetStagePosition,
        IDigitalIOProvider, IIOProvider
    {
        #region Methods

        /// <summary>
        /// Executes an IOConnectionrule (i.e. writes a specified value to a specified digital ouptut)
        /// </summary>
        /// <param name="rule"></param>
        /// <param name="value"></param>
        public void ExecuteIOConnectionRule(IOConnectionRule rule, bool value)
        {
#pragma warning disable CS0618 // Type or member is obsolete
            // The rule is logged before the consumer is looked up, so a rule that later throws
            // still appears in the log.
            Utils45.LogFunctionCall(rule.ToString(), "ExecuteIOConnectionRule");
#pragma warning restore CS0618 // Type or member is obsolete
            // The first consumer whose TypeName equals rule.Consumer wins, and the method returns
            // after it. If several consumers share a TypeName, the later ones are never switched.
            foreach (var ioConsumer in this.GetDigitalIOPortConsumers())
            {
                if (ioConsumer.TypeName == rule.Consumer)
                {
                    // A consumer can match by name and still be unable to drive outputs. That case
                    // is a configuration error, so it throws instead of silently doing nothing.
                    IDigitalOutputConsumer digitalOutputConsumer = ioConsumer as IDigitalOutputConsumer;
                    if (digitalOutputConsumer == null)
                    {
                        throw new ProgramErrorException(ioConsumer.TypeName + " is no IDigitalOutputConsumer");
                    }
                    digitalOutputConsumer.ExecuteOutputFunction(rule.Function, value);
                    return;
                }
            }
            // Reaching this line means no consumer matched the rule. That includes the case where
            // the consumer list is empty.
            throw new ProgramErrorException("Cannot find a '" + rule.Consumer + "'");
        }

        // Resolves the provider through the digital rule set. The same consumer can get a
        // different provider from GetAnalogIOProvider, because that uses IOConnectionRulesAnalog.
        internal IIOProvider GetDigitalIOProvider(IIOPortConsumer ioConsumer)
        {
            return this.GetIOProvider(ioConsumer, this.IOConnectionRules);
        }

        // The analog rules are looked up, but the provider is still searched in
        // digitalIOProviders. An analog provider must therefore also be registered there to be
        // found.
        internal IIOProvider GetAnalogIOProvider(IIOPortConsumer ioConsumer)
        {
            return this.GetIOProvider(ioConsumer, this.IOConnectionRulesAnalog);
        }

        // Returns null when no rule names a provider, when the providers are not yet set, or when
        // no provider has that TypeName. Callers must handle null rather than expect an exception.
        private IIOProvider GetIOProvider(IIOPortConsumer ioConsumer, IEnumerable<IOConnectionRule> ioConnectionRules)
        {
            string providerName = GetProviderName(ioConsumer, ioConnectionRules);

            // A null or empty provider name means the consumer has no connection rule. That case
            // is treated as "no provider", not as an error.
            if (string.IsNullOrEmpty(providerName))
            {
                return null;
            }

            // The provider list can still be null before the digital IO is initialized.
            if (this.digitalIOProviders == null)
            {
                return null;
            }

            // The match is by exact TypeName, and the first match is returned.
            foreach (var ioProvider in this.digitalIOProviders)
            {
                if (ioProvider.TypeName == providerName)
                {
                    return ioProvider;
                }
            }
            return null;
        }

        // The ioConsumer argument is not used, so every consumer receives the full provider list.
        // Because a new list is returned, callers can modify it without changing the internal
        // field. The List constructor throws if digitalIOProviders is still null.
        internal List<IIOProvider> GetSupportedIOProviders(IIOPortConsumer ioConsumer)
        {
            return new List<IIOProvider>(this.digitalIOProviders);
        }

        /// <summary>
        /// Implements the abstract methods of <see cref="Motherboard"/>
        /// </summary>
        /// <param name="i">port number</param>
        /// <param name="value">new value to write</param>
        public void WriteDigitalOutput(int i, bool value)
        {
            // The int is cast straight to GPOUT_port, so i must be a valid port value. true is
            // written as 1 and false as 0.
            this.SendCommandGenericSetExternalOutput((GPOUT_port)i, value ? 1 : 0);
        }

        /// <summary>
        /// Implements the abstract methods of <see cref="Motherboard"/>
        /// </summary>
        /// <param name="i">input to read</param>
        /// <returns>current value</returns>
        public bool ReadDigitalInput(int i)
        {
            // This indexes DigitalInputs directly. An index outside the list throws, and a null
            // list throws too, because unlike GetAllInputs there is no initialization check here.
            var output = this.DigitalInputs[i];
            return output.Value;
        }

        /// <summary>
        /// Gets all available digital inputs of the 'domino motherboard', i.e. all
        /// IO provider slots, that show up at the top of the motherboard.
        /// </summary>
        /// <remarks>
        /// Similar to GetAllInputsSystemWide, but simpler: Because here we know that
        /// we only need to go through all of our Motherboard IO slots; whereas in
        /// GetAllInputsSystemWite we need to look for all Mainboard DigitalIO plugins
        /// </remarks>
        /// <returns></returns>
        public List<IDigitalInput> GetAllInputs()
        {
            // A null list means InitializeDigitalIO has not run. It is reported as a program error
            // instead of returning an empty list.
            if (this.DigitalInputs == null)
            {
                throw new ProgramErrorException("DigitalInputs = null; call InitializeDigitalIO first");
            }
            // The method returns a copy, so callers cannot add pins to or remove pins from the
            // motherboard's own list.
            List<IDigitalInput> digitalInputs = new List<IDigitalInput>();
            digitalInputs.AddRange(this.DigitalInputs);
            return digitalInputs;
        }

        // Returns a copy of this board's outputs only, not those of other providers. It throws if
        // InitializeDigitalIO has not run.
        public List<IDigitalOutput> GetAllOutputs()
        {
            if (this.DigitalOutputs == null)
            {
                throw new ProgramErrorException("DigitalOutputs = null; call InitializeDigitalIO first");
            }
            List<IDigitalOutput> digitalOutputs = new List<IDigitalOutput>();
            digitalOutputs.AddRange(this.DigitalOutputs);
            return digitalOutputs;
        }

        /// <summary>
        /// Implements the abstract methods of <see cref="Motherboard"/>
        /// </summary>
        /// <param name="pinDescription">input pin description (e.g. 'CN15.2')</param>
        /// <returns>input port managed object</returns>
        public IDigitalInput GetInputPortByPinDescription(string pinDescription)
        {
            // A local variable is used because the helper takes the sequence by ref, and a
            // property cannot be passed by ref.
            IEnumerable<DigitalInputProviderPin> inputs = this.DigitalInputs;
            return DigitalInputProviderPin.GetInputPortByPinDescription(TypeName, ref inputs, pinDescription);
        }

        /// <summary>
        /// Implements the abstract methods of <see cref="Motherboard"/>
        /// </summary>
        /// <param name="pinDescription">output pin description (e.g. 'CN16.2')</param>
        /// <returns>output port managed object</returns>
        public IDigitalOutput GetOutputPortByPinDescription(string pinDescription)
        {
            // A local variable is needed here because the lookup helper takes its sequence by ref.
            IEnumerable<DigitalOutputProviderPin> outputs = this.DigitalOutputs;
            return DigitalOutputProviderPin.GetOutputPortByPinDescription(TypeName, ref outputs, pinDescription);
        }

        /// <summary>
        /// Returns the vendor-specified pin description, e.g. CN15.2
        /// </summary>
        /// <param name="index">the index</param>
        /// <returns>IOPortCNxxID</returns>
        private static string[] InputPinDescription(int index)
        {
            // Each entry is { connector pin, signal label }. Indices 0-3 are CN15.2/4/6/8, and 4-5
            // are on CN14. Any other index gives "?" with a null label, so callers must allow for
            // a null second element.
            switch (index)
            {
                case 0:
                    return new string[] { "CN15.2", "IN1" };
                case 1:
                    return new string[] { "CN15.4", "IN2" };
                case 2:
                    return new string[] { "CN15.6", "IN3" };
                case 3:
                    return new string[] { "CN15.8", "IN4" };
                case 4:
                    return new string[] { "CN14.6", "door 3 / vacuum detect" };
                case 5:
                    return new string[] { "CN14.4", "door 2" };
                default:
                    return new string[] { "?", null };
            }
        }

        /// <summary>
        /// Returns the vendor-specified pin description, e.g. CN16.2
        /// </summary>
        /// <param name="index">the index</param>
        /// <returns>IOPortCNxxID</returns>
        private static string[] OutputPinDescription(int index)
        {
            // Only four outputs, indices 0-3, exist. They use the odd pins CN16.1/3/5/7. Any other
            // index gives "?" and null.
            switch (index)
            {
                case 0:
                    return new string[] { "CN16.1", "OC1" };
                case 1:
                    return new string[] { "CN16.3", "OC2" };
                case 2:
                    return new string[] { "CN16.5", "OC3" };
                case 3:
                    return new string[] { "CN16.7", "OC4" };
                default:
                    return new string[] { "?", null };
            }
        }

        /// <summary>
        /// Gets the digital input/output index from the pin description.
        /// </summary>
        /// <param name="pin">pin description (e.g CN16.1)</param>
        /// <returns>IO port index</returns>
        private static int PinToIndex(string pin)
        {
            // Only output pins are mapped; this is the inverse of OutputPinDescription. For
            // example "CN16.5" gives 2. An input pin such as "CN15.2" throws IOPinNotFound.
            switch (pin)
            {
                case "CN16.1":
                    return 0;
                case "CN16.3":
                    return 1;
                case "CN16.5":
                    return 2;
                case "CN16.7":
                    return 3;
                default:
                    throw new DigitalIOException("Pin '" + pin + "' not found", ApplicationErrors.IOPinNotFound);
            }
        }

        /// <summary>
        /// Gets all digital inputs system wide
        /// </summary>
        /// <returns>list of all DigitalInputs</returns>
        private List<IDigitalInput> GetAllInputsSystemWide()
        {
            // Returns null, not an empty list, when no providers are set. GetAllFunctions accepts
            // null for this reason.
            if (this.digitalIOProviders == null)
            {
                return null;
            }
            List<IDigitalInput> allInputs = new List<IDigitalInput>();
            foreach (var provider in this.digitalIOProviders)
            {
                var inputs = provider.GetAllInputs();
                // A provider may report no inputs. It is skipped instead of failing the whole
                // collection.
                if (inputs != null)
                {
                    allInputs.AddRange(inputs);
                }
            }
            return allInputs;
        }

        /// <summary>
        /// Gets all digital output system wide
        /// </summary>
        /// <returns>list of all DigitalOutputs</returns>
        private List<IDigitalOutput> GetAllOutputsSystemWide()
        {
            // As with the inputs, a missing provider list gives null rather than an empty list.
            if (this.digitalIOProviders == null)
            {
                return null;
            }
            List<IDigitalOutput> allOutputs = new List<IDigitalOutput>();
            foreach (var provider in this.digitalIOProviders)
            {
                var outputs = provider.GetAllOutputs();
                if (outputs != null)
                {
                    allOutputs.AddRange(outputs);
                }
            }
            return allOutputs;
        }

        // Collects function names from every provider, not just this board's pins.
        private List<string> GetAllInputFunctions()
        {
            return GetAllFunctions(this.GetAllInputsSystemWide());
        }

        private List<string> GetAllOutputFunctions()
        {
            return GetAllFunctions(this.GetAllOutputsSystemWide());
        }

        [SuppressMessage("DotNet", "S1309:Adding \"where T : class\" constraint for T:WELRORA.SigmaInterfaces.IOPin", Justification = "Platform independency and copies")]
        private static List<string> GetAllFunctions<T>(IList<T> ioPins) where T : IOPin
        {
            var functions = new List<string>();
            if (ioPins != null)
            {
                foreach (T item in ioPins)
                {
                    if (item != null)
                    {
                        string funcDescr = item.DescriptionOfAssociatedFunction;
                        if (!string.IsNullOrEmpty(funcDescr))
                        {
                            functions.Add(funcDescr);
                        }
                    }
                }
            }
            return functions;
        }

        // Builds a text report of the function assignments per provider. An input header is always
        // written, but the output section appears only when the provider returns outputs.
        private static string DigitalIOAssignment2a(IEnumerable<IDigitalIOProvider> digitalIOs)
        {
            if (digitalIOs == null)
            {
                throw new DigitalIOException("No digital IOs", ApplicationErrors.NoDigitalIOs);
            }
            var sb = new System.Text.StringBuilder();
            // sb was just created with new, so this check is always true.
            if (sb != null)
            {
                foreach (var one in digitalIOs)
                {
                    if (one != null)
                    {
                        sb.AppendLine(string.Format("Inputs '{0}'", one.GetType().Name));
                        var inputs = one.GetAllInputs();
                        IEnumerable<IOPin> pins;
                        if (inputs != null)
                        {
                            pins = inputs;
                            sb.AppendLine(IOConnectionRule.GetFunctionDescriptionAllPins(ref pins));
                        }
                        // GetAllOutputs is called twice, once for the null check and once for the
                        // pins. Both calls are expected to return the same list.
                        if (one.GetAllOutputs() != null)
                        {
                            sb.AppendLine(string.Format("Outputs '{0}'", one.GetType().Name));
                            pins = one.GetAllOutputs();
                            sb.AppendLine(IOConnectionRule.GetFunctionDescriptionAllPins(ref pins));
                        }
                    }
                }
            }
            return sb.ToString();
        }

        // Unlike the SystemWide getters, this throws when the providers are missing instead of
        // returning null. The result is therefore never null.
        private List<IOPin> GetAllPins()
        {
            var ioProviders = this.digitalIOProviders;
            if (ioProviders == null)
            {
                throw new DigitalIOException("No digital IOs", ApplicationErrors.NoDigitalIOs);
            }
            var allIOs = new List<IOPin>();
            foreach (var provider in ioProviders)
            {
                if (provider != null)
                {
                    var inputs = provider.GetAllInputs();
                    if (inputs != null)
                    {
                        allIOs.AddRange(inputs);
                    }
                    var outputs = provider.GetAllOutputs();
                    if (outputs != null)
                    {
                        allIOs.AddRange(outputs);
                    }
                }
            }
            return allIOs;
        }

        // Pins are reset to empty strings rather than null. Code that checks string.IsNullOrEmpty,
        // such as GetAllFunctions, then treats them as unassigned. A null pin in the sequence
        // would throw.
        private static void ClearPinDescriptions(IEnumerable<IOPin> pins)
        {
            foreach (var one in pins)
            {
                one.Consumer = string.Empty;
                one.Function = string.Empty;
            }
        }

        private void ClearPinDescriptions()
        {
            // GetAllPins never returns null, so the null check only guards against a change in
            // that method. A missing provider list throws before this point.
            var allIOs = GetAllPins();
            if (allIOs != null)
            {
                ClearPinDescriptions(allIOs);
            }
        }

        /// <summary>
        /// Returns all digital Io Providers (e.g. MainBoardDigitalIOSigmaTek or PollableMainBoardDigitalIOInterface)
        /// of the system
        /// </summary>
        /// <returns>List of IDigitalIOProviders</returns>
        public IEnumerable<IDigitalIOProvider> GetAllDigitalIOProviders()
        {
            // Returns the internal list itself, not a copy, and it can be null before
            // initialization.
            return this.digitalIOProviders;
        }

        /// <summary>
        /// Returns the list of Associated Functions with the default pins
        /// </summary>
        /// <returns>List of Associated Functions with the default pins</returns>
        public Dictionary<string, string> GetAllAssociatedFunctions()
        {
            // The dictionary is filled lazily, on the first call that finds it empty. If the fill
            // adds no keys, for example when no matching wafer table or workholder is present, the
            // fill runs again on every call.
            if (!this.AssociatedFunctionsWithDefaultPinWithoutCN.Any())
            {
                this.FillAssociatedFunctionsDictionaryKeys();
            }

            // Callers get the live dictionary, so any changes they make persist.
            return AssociatedFunctionsWithDefaultPinWithoutCN;
        }

        private void FillWaferTableMark1AssociatedFunctionsDictionaryKeys()
        {
            // The match uses Contains on the type name, so any table type whose name contains
            // constWaferMark1 matches. With no wafer table, nothing is added.
            var wfrTableType = this.WaferTable?.GetType().Name;

            if (wfrTableType is not null && wfrTableType.Contains(CoreCondorSigma.constWaferMark1))
            {
                // Dictionary.Add throws on a duplicate key, so this must run only once per
                // dictionary, while it is still empty.
                AssociatedFunctionsWithDefaultPinWithoutCN.Add("WaferTableMarkI.VacuumDetect1Inv", string.Empty); //bond sub stage 1 vacuum not ok (must not be detected) I6
                AssociatedFunctionsWithDefaultPinWithoutCN.Add("WaferTableMarkI.VacuumDetect2Inv", string.Empty); //bond sub stage 2 vacuum not ok (must not be detected) I5
                AssociatedFunctionsWithDefaultPinWithoutCN.Add("WaferTableMarkI.WaferLiftingPinsDownInv", string.Empty); //wafer lifting pins are down (ID15.2)
                AssociatedFunctionsWithDefaultPinWithoutCN.Add("WaferTableMarkI.WaferLiftingPinsUpInv", string.Empty); //wafer lifting pins are up (ID15.4)
                AssociatedFunctionsWithDefaultPinWithoutCN.Add("WaferTableMarkI.WaferHandleSafeInv", string.Empty); //Wafer Handle checks if door 2 or 3 are open (ID 15.6)
                AssociatedFunctionsWithDefaultPinWithoutCN.Add("WaferTableMarkI.WaferDetect12Inch", string.Empty); //wafer 12 inch is present (ID 15.8)
                AssociatedFunctionsWithDefaultPinWithoutCN.Add("WaferTableMarkI.VacuumChuck12Inch", string.Empty); //vacuum for 12 inch wafer chuck (OD16.3)
                AssociatedFunctionsWithDefaultPinWithoutCN.Add("WaferTableMarkI.VacuumWaferLiftingPins", string.Empty); //vacuum for wafer lifting pins (OD16.5)
                AssociatedFunctionsWithDefaultPinWithoutCN.Add("WaferTableMarkI.MoveWaferLiftingPinsUp", string.Empty); //wafer lifting pins shall move up (OD16.7)
            }
        }

        private void SetWaferTableMark1AssociatedFunctionsDictionaryValuesForCondorSigma()
        {
            var wfrTableType = this.WaferTable?.GetType().Name;

            if (wfrTableType is not null && wfrTableType.Contains(CoreCondorSigma.constWaferMark1))
            {
                AssociatedFunctionsWithDefaultPinWithoutCN["WaferTableMarkI.VacuumDetect1Inv"] = "14.6"; //bond sub stage 1 vacuum not ok (must not be detected) I6
                AssociatedFunctionsWithDefaultPinWithoutCN["WaferTableMarkI.VacuumDetect2Inv"] = "14.4"; //bond sub stage 2 vacuum not ok (must not be detected) I5
                AssociatedFunctionsWithDefaultPinWithoutCN["WaferTableMarkI.WaferLiftingPinsDownInv"] = "15.2"; //wafer lifting pins are down (ID15.2)
                AssociatedFunctionsWithDefaultPinWithoutCN["WaferTableMarkI.WaferLiftingPinsUpInv"] = "15.4"; //wafer lifting pins are up (ID15.4)
                AssociatedFunctionsWithDefaultPinWithoutCN["WaferTableMarkI.WaferHandleSafeInv"] = "15.6"; //Wafer Handle checks if door 2 or 3 are open (ID 15.6)
                AssociatedFunctionsWithDefaultPinWithoutCN["WaferTableMarkI.WaferDetect12Inch"] = "15.8"; //wafer 12 inch is present (ID 15.8)
                AssociatedFunctionsWithDefaultPinWithoutCN["WaferTableMarkI.VacuumChuck12Inch"] = "16.3"; //vacuum for 12 inch wafer chuck (OD16.3)
                AssociatedFunctionsWithDefaultPinWithoutCN["WaferTableMarkI.VacuumWaferLiftingPins"] = "16.5"; //vacuum for wafer lifting pins (OD16.5)
                AssociatedFunctionsWithDefaultPinWithoutCN["WaferTableMarkI.MoveWaferLiftingPinsUp"] = "16.7"; //wafer lifting pins shall move up (OD16.7)
            }
        }

        // This is the same key set as the Condor Sigma map, but the values are provider pin labels
        // such as "O1" and "I1". Only one of the two value setters should apply to a given
        // machine.
        private void SetWaferTableMark1AssociatedFunctionsDictionaryValuesForSigmaTek()
        {
            string wfrTableType = this.WaferTable?.GetType().Name;

            if (wfrTableType is not null && wfrTableType.Contains(CoreCondorSigma.constWaferMark1))
            {
                AssociatedFunctionsWithDefaultPinWithoutCN["WaferTableMarkI.VacuumDetect1Inv"] = "O1"; //bond sub stage 1 vacuum not ok (must not be detected) output to PC
                AssociatedFunctionsWithDefaultPinWithoutCN["WaferTableMarkI.VacuumDetect2Inv"] = "O2"; //bond sub stage 2 vacuum not ok (must not be detected) output to PC
                AssociatedFunctionsWithDefaultPinWithoutCN["WaferTableMarkI.WaferLiftingPinsDownInv"] = "I1"; //wafer lifting pins are down (ID15.2)
                AssociatedFunctionsWithDefaultPinWithoutCN["WaferTableMarkI.WaferLiftingPinsUpInv"] = "I2"; //wafer lifting pins are up (ID15.4)
                AssociatedFunctionsWithDefaultPinWithoutCN["WaferTableMarkI.WaferHandleSafeInv"] = "I3"; //Wafer Handle checks if door 2 or 3 are open (ID 15.6)
                AssociatedFunctionsWithDefaultPinWithoutCN["WaferTableMarkI.WaferDetect12Inch"] = "I4"; //wafer 12 inch is present (ID 15.8)
                AssociatedFunctionsWithDefaultPinWithoutCN["WaferTableMarkI.VacuumChuck12Inch"] = "O3"; //vacuum for 12 inch wafer chuck (OD16.3)
                AssociatedFunctionsWithDefaultPinWithoutCN["WaferTableMarkI.VacuumWaferLiftingPins"] = "O4"; //vacuum for wafer lifting pins (OD16.5)
                AssociatedFunctionsWithDefaultPinWithoutCN["WaferTableMarkI.MoveWaferLiftingPinsUp"] = "O5"; //wafer lifting pins shall move up (OD16.7)
            }
        }

        // Mark II adds the two VerifyPosition inputs on top of Mark I's set. Add throws if a key
        // already exists, so this must not run twice.
        private void FillWaferTableMarkIIAssociatedFunctionsDictionaryKeys()
        {
            var wfrTableType = this.WaferTable?.GetType().Name;

            // If a type name contains both constWaferMark1 and constWaferMarkII, both key sets are
            // added. Each uses its own key prefix, so the keys do not collide.
            if (wfrTableType is not null && wfrTableType.Contains(CoreCondorSigma.constWaferMarkII))
            {
                //input
                AssociatedFunctionsWithDefaultPinWithoutCN.Add("WaferTableMarkII.VerifyPositionX", string.Empty); //I7
                AssociatedFunctionsWithDefaultPinWithoutCN.Add("WaferTableMarkII.VerifyPositionY", string.Empty); //I8
                AssociatedFunctionsWithDefaultPinWithoutCN.Add("WaferTableMarkII.VacuumDetect2Inv", string.Empty); //vacuum sensor not ok (must not be detected) I5
                AssociatedFunctionsWithDefaultPinWithoutCN.Add("WaferTableMarkII.WaferLiftingPinsDownInv", string.Empty); //wafer lifting pins are down (ID15.2)
                AssociatedFunctionsWithDefaultPinWithoutCN.Add("WaferTableMarkII.WaferLiftingPinsUpInv", string.Empty); //wafer lifting pins are up (ID15.4)
                AssociatedFunctionsWithDefaultPinWithoutCN.Add("WaferTableMarkII.WaferDetect8Inch", string.Empty); //wafer 8 inch is present (ID15.6)
                AssociatedFunctionsWithDefaultPinWithoutCN.Add("WaferTableMarkII.WaferDetect12Inch", string.Empty); //wafer 12 inch is present (ID 15.8)
                // output
                AssociatedFunctionsWithDefaultPinWithoutCN.Add("WaferTableMarkII.VacuumChuck8Inch", string.Empty); //vacuum for 8 inch wafer chuck (OD16.1)
                AssociatedFunctionsWithDefaultPinWithoutCN.Add("WaferTableMarkII.VacuumChuck12Inch", string.Empty); //vacuum for 12 inch wafer chuck (OD16.3)
                AssociatedFunctionsWithDefaultPinWithoutCN.Add("WaferTableMarkII.VacuumWaferLiftingPins", string.Empty); //vacuum for wafer lifting pins (OD16.5)
                AssociatedFunctionsWithDefaultPinWithoutCN.Add("WaferTableMarkII.MoveWaferLiftingPinsUp", string.Empty); //wafer lifting pins shall move up (OD16.7)
                AssociatedFunctionsWithDefaultPinWithoutCN.Add("WaferTableMarkII.VacuumDetect1Inv", string.Empty);//wafer chuck not ok (must not be detected) I6
            }
        }

        // VerifyPositionX and VerifyPositionY get no value here, so they keep the empty string
        // from the key fill.
        private void SetWaferTableMarkIIAssociatedFunctionsDictionaryValuesForCondorSigma()
        {
            var wfrTableType = this.WaferTable?.GetType().Name;
            if (wfrTableType is not null && wfrTableType.Contains(CoreCondorSigma.constWaferMarkII))
            {
                // input
                AssociatedFunctionsWithDefaultPinWithoutCN["WaferTableMarkII.VacuumDetect2Inv"] = "14.4"; //vacuum sensor not ok (must not be detected) I5
                AssociatedFunctionsWithDefaultPinWithoutCN["WaferTableMarkII.WaferLiftingPinsDownInv"] = "15.2"; //wafer lifting pins are down (ID15.2)
                AssociatedFunctionsWithDefaultPinWithoutCN["WaferTableMarkII.WaferLiftingPinsUpInv"] = "15.4"; //wafer lifting pins are up (ID15.4)
                AssociatedFunctionsWithDefaultPinWithoutCN["WaferTableMarkII.WaferDetect8Inch"] = "15.6"; //wafer 8 inch is present (ID15.6)
                AssociatedFunctionsWithDefaultPinWithoutCN["WaferTableMarkII.WaferDetect12Inch"] = "15.8"; //wafer 12 inch is present (ID 15.8)
                // output
                AssociatedFunctionsWithDefaultPinWithoutCN["WaferTableMarkII.VacuumChuck8Inch"] = "16.1"; //vacuum for 8 inch wafer chuck (OD16.1)
                AssociatedFunctionsWithDefaultPinWithoutCN["WaferTableMarkII.VacuumChuck12Inch"] = "16.3"; //vacuum for 12 inch wafer chuck (OD16.3)
                AssociatedFunctionsWithDefaultPinWithoutCN["WaferTableMarkII.VacuumWaferLiftingPins"] = "16.5"; //vacuum for wafer lifting pins (OD16.5)
                AssociatedFunctionsWithDefaultPinWithoutCN["WaferTableMarkII.MoveWaferLiftingPinsUp"] = "16.7"; //wafer lifting pins shall move up (OD16.7)
                AssociatedFunctionsWithDefaultPinWithoutCN["WaferTableMarkII.VacuumDetect1Inv"] = "14.6";//wafer chuck not ok (must not be detected) I6
            }
        }

        // Here all eleven keys get a value, including VerifyPositionX and VerifyPositionY on I7
        // and I8.
        private void SetWaferTableMarkIIAssociatedFunctionsDictionaryValuesForSigmaTek()
        {
            var wfrTableType = this.WaferTable?.GetType().Name;
            if (wfrTableType is not null && wfrTableType.Contains(CoreCondorSigma.constWaferMarkII))
            {
                // input
                AssociatedFunctionsWithDefaultPinWithoutCN["WaferTableMarkII.VacuumDetect2Inv"] = "I1"; //vacuum sensor not ok (must not be detected) I5
                AssociatedFunctionsWithDefaultPinWithoutCN["WaferTableMarkII.WaferLiftingPinsDownInv"] = "I2"; //wafer lifting pins are down (ID15.2)
                AssociatedFunctionsWithDefaultPinWithoutCN["WaferTableMarkII.WaferLiftingPinsUpInv"] = "I3"; //wafer lifting pins are up (ID15.4)
                AssociatedFunctionsWithDefaultPinWithoutCN["WaferTableMarkII.WaferDetect8Inch"] = "I4"; //wafer 8 inch is present (ID15.6)
                AssociatedFunctionsWithDefaultPinWithoutCN["WaferTableMarkII.WaferDetect12Inch"] = "I5"; //wafer 12 inch is present (ID 15.8)
                // output
                AssociatedFunctionsWithDefaultPinWithoutCN["WaferTableMarkII.VacuumChuck8Inch"] = "O1"; //vacuum for 8 inch wafer chuck (OD16.1)
                AssociatedFunctionsWithDefaultPinWithoutCN["WaferTableMarkII.VacuumChuck12Inch"] = "O2"; //vacuum for 12 inch wafer chuck (OD16.3)
                AssociatedFunctionsWithDefaultPinWithoutCN["WaferTableMarkII.VacuumWaferLiftingPins"] = "O3"; //vacuum for wafer lifting pins (OD16.5)
                AssociatedFunctionsWithDefaultPinWithoutCN["WaferTableMarkII.MoveWaferLiftingPinsUp"] = "O4"; //wafer lifting pins shall move up (OD16.7)
                AssociatedFunctionsWithDefaultPinWithoutCN["WaferTableMarkII.VacuumDetect1Inv"] = "I6";//wafer chuck not ok (must not be detected) I6
                AssociatedFunctionsWithDefaultPinWithoutCN["WaferTableMarkII.VerifyPositionX"] = "I7"; //I7
                AssociatedFunctionsWithDefaultPinWithoutCN["WaferTableMarkII.VerifyPositionY"] = "I8"; //I8
            }
        }

        private void FillAssociatedFunctionDictionaryKeysForAdjustableLeadframeLoader()
        {
            // Keys are added only when the workholder implements the adjustable service UI
            // interface. Nothing here sets their values, so they stay empty.
            if (this.WorkholderForLeadframes is IWorkholderForLeadframesAutoAdjustableServiceUi)
            {
                //input
                AssociatedFunctionsWithDefaultPinWithoutCN.Add("WorkholderForLeadframesAutoAdjustableServiceUi.InputAdjustingCylinderUp", string.Empty); //AD01(out to PC) input
                AssociatedFunctionsWithDefaultPinWithoutCN.Add("WorkholderForLeadframesAutoAdjustableServiceUi.InputAdjustingCylinderDown", string.Empty); //AD02(out to PC) input
                AssociatedFunctionsWithDefaultPinWithoutCN.Add("WorkholderForLeadframesAutoAdjustableServiceUi.InputMaskAdjustingPosOK", string.Empty); //AD03(out to PC) input
                AssociatedFunctionsWithDefaultPinWithoutCN.Add("WorkholderForLeadframesAutoAdjustableServiceUi.InputStripPresent", string.Empty); //AD05(out to PC) input
                AssociatedFunctionsWithDefaultPinWithoutCN.Add("WorkholderForLeadframesAutoAdjustableServiceUi.InputXCylinderOut", string.Empty); //AD07(out to PC) input
                AssociatedFunctionsWithDefaultPinWithoutCN.Add("WorkholderForLeadframesAutoAdjustableServiceUi.InputGripperOpen", string.Empty); //AD09(out to PC) input
                AssociatedFunctionsWithDefaultPinWithoutCN.Add("WorkholderForLeadframesAutoAdjustableServiceUi.InputPositionCylinderOpen", string.Empty); //AD010(out to PC) input
                AssociatedFunctionsWithDefaultPinWithoutCN.Add("WorkholderForLeadframesAutoAdjustableServiceUi.InputVacuumStrip", string.Empty); //AD11(out to PC) input
                //output
                AssociatedFunctionsWithDefaultPinWithoutCN.Add("WorkholderForLeadframesAutoAdjustableServiceUi.OutputVacuumStrip", string.Empty); //AD12(out to PC) output
                AssociatedFunctionsWithDefaultPinWithoutCN.Add("WorkholderForLeadframesAutoAdjustableServiceUi.OutputVacuumFoil", string.Empty); //AD13(out to PC)output
                AssociatedFunctionsWithDefaultPinWithoutCN.Add("WorkholderForLeadframesAutoAdjustableServiceUi.OutputFoilHomeCylinder", string.Empty); //AD14(out to PC)output
                AssociatedFunctionsWithDefaultPinWithoutCN.Add("WorkholderForLeadframesAutoAdjustableServiceUi.OutputPositionCylinderOpen", string.Empty); //AD15(out to PC)output
                AssociatedFunctionsWithDefaultPinWithoutCN.Add("WorkholderForLeadframesAutoAdjustableServiceUi.OutputPositionCylinderClose", string.Empty); //AD16(out to PC)
                AssociatedFunctionsWithDefaultPinWithoutCN.Add("WorkholderForLeadframesAutoAdjustableServiceUi.OutputGripperCylinder", string.Empty); //AD18(out to PC) output
                AssociatedFunctionsWithDefaultPinWithoutCN.Add("WorkholderForLeadframesAutoAdjustableServiceUi.OutputXCylinderIn", string.Empty); //AD19(out to PC) output
                AssociatedFunctionsWithDefaultPinWithoutCN.Add("WorkholderForLeadframesAutoAdjustableServiceUi.OutputXCylinderOut", string.Empty); //AD20(out to PC) output
                AssociatedFunctionsWithDefaultPinWithoutCN.Add("WorkholderForLeadframesAutoAdjustableServiceUi.OutputMoveAdjustingCylinderDown", string.Empty); //AD22(out to PC) output
            }
        }
        #endregion
    }
}
