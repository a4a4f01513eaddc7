/*
 * Builds default digital IO pin assignments for the tester's peripherals and turns them into IO
 * connection rules for a chosen IO provider. One shared dictionary,
 * AssociatedFunctionsWithDefaultPinWithoutCN, keyed by "Consumer.Function", first receives empty
 * entries for the peripherals that are present, and then one of two value tables writes pin names
 * into it. The CoreCondorSigma table uses dotted numbers such as 16.7, which the lookup prefixes
 * with "CN", and the SigmaTek table uses names such as I1 or O3. GetDefaultIOConnectionRules picks
 * the table from the provider's type name and builds one rule per function the consumer reports,
 * and AssignIOPorts passes those rules together with the existing IOConnectionRules to
 * IOConnectionRule.Modify.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using MvvmFoundation.Wpf;
using WELRORA.BaseClasses;
using WELRORA.Buzzer;
using WELRORA.Calibration;
using WELRORA.CameraService.BackwardsCompatibility;
using WELRORA.CameraService.UI;
using WELRORA.ImageStoreImpl;
using WELRORA.MeasurementUnitInterface;
using WELRORA.MoveApi;
using WELRORA.PluggableDeviceFactory;
using WELRORA.SecsGemUsingFabLink;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.WorkholderForLeadframesAutoAdjustable.ServiceUI;
using WELRORA.Mock.LeadframeWorkholder.ServiceUI;
using WELRORA.Mock.LeadframeLoader.UI;
using WELRORA.Mock.LeadframeLoader.Interfaces;
using System.Windows;
using WELRORA.AutoFocus.Models;

namespace WELRORA.CoreCondorSigma {
    // The default IO connection rules name the peripherals' classes; these names would otherwise
    // resolve to the namespaces of the same name.
    using TriggerDigitalOutputImpl = WELRORA.TriggerDigitalOutput.TriggerDigitalOutputImpl;
    using SmemaImpl = WELRORA.Smema.SmemaImpl;
    using LeadframeHandlingModuleImpl = WELRORA.Indexer.LeadframeHandlingModuleImpl;
    using WaferCleaner = WELRORA.WaferCleanerAndPusher.WaferCleaner;
    using TriggerByDigitalInput = WELRORA.TriggerByDigitalInput.TriggerByDigitalInput;
    using SimpleStacklight = WELRORA.SimpleStacklight.SimpleStacklight;
    using ContactlessJawCleanerImpl = WELRORA.ContactlessCavityCleaner.ContactlessJawCleanerImpl;
    // ReSharper disable once CommentTypo
    /// <summary>
    /// CoreCondorSigma is the main class of CondorSigma. It houses in essence all functionality that the tester performs
    /// </summary>
    public sealed partial class CoreCondorSigma : Motherboard, IVirtualAxesProvider,
        IExternalMotionPlatformEventHandler, ITouchdownDetectedEventHandler, IJoystickEventHandler, IPositionEventHandler, IPositionEventHandler2,
        ISafetyIssuesEventHandler, IExceptionEventHandler, IGetStagePosition, IDigitalIOProvider {

        #region Variables / Properties

        /// <summary>
        /// Set the AssociatedFunctionDictionary values to adjustable leadframeLoader values used at SigmaTek
        /// </summary>
        private void SetAssociatedFunctionDictionaryForAdjustableLeadframeLoaderForSigmaTek() {
            // The as-cast yields null both for a null workholder and for one that does not
            // implement the auto-adjustable interface, so either case writes nothing here.
            var workHolderWithAutoAdjustable = WorkholderForLeadframes as IWorkholderForLeadframesAutoAdjustableServiceUi;

            // The block writes eight inputs (I1 to I8) and nine outputs (O1 to O9) through the
            // indexer, which adds a missing key as well as overwriting an existing one, so these
            // entries exist after this call even if no key fill created them.
            if (workHolderWithAutoAdjustable != null) {
                // Input digitalIO pin of the Leadframe handling module
                AssociatedFunctionsWithDefaultPinWithoutCN[
                    "WorkholderForLeadframesAutoAdjustableServiceUi.InputAdjustingCylinderUp"] =
                    "I7";

                AssociatedFunctionsWithDefaultPinWithoutCN[
                    "WorkholderForLeadframesAutoAdjustableServiceUi.InputAdjustingCylinderDown"] =
                    "I6";

                AssociatedFunctionsWithDefaultPinWithoutCN[
                    "WorkholderForLeadframesAutoAdjustableServiceUi.InputMaskAdjustingPosOK"] =
                    "I8";

                AssociatedFunctionsWithDefaultPinWithoutCN[
                    "WorkholderForLeadframesAutoAdjustableServiceUi.InputStripPresent"] =
                    "I2";

                AssociatedFunctionsWithDefaultPinWithoutCN[
                    "WorkholderForLeadframesAutoAdjustableServiceUi.InputXCylinderOut"] =
                    "I3";

                AssociatedFunctionsWithDefaultPinWithoutCN[
                    "WorkholderForLeadframesAutoAdjustableServiceUi.InputGripperOpen"] =
                    "I1";

                AssociatedFunctionsWithDefaultPinWithoutCN[
                    "WorkholderForLeadframesAutoAdjustableServiceUi.InputPositionCylinderOpen"] =
                    "I5";

                AssociatedFunctionsWithDefaultPinWithoutCN[
                    "WorkholderForLeadframesAutoAdjustableServiceUi.InputVacuumStrip"] =
                    "I4";
                //Output digitalIO pin of the Leadframe handling module
                AssociatedFunctionsWithDefaultPinWithoutCN[
                    "WorkholderForLeadframesAutoAdjustableServiceUi.OutputVacuumStrip"] =
                    "O2";
                AssociatedFunctionsWithDefaultPinWithoutCN[
                    "WorkholderForLeadframesAutoAdjustableServiceUi.OutputVacuumFoil"] =
                    "O1";
                AssociatedFunctionsWithDefaultPinWithoutCN[
                    "WorkholderForLeadframesAutoAdjustableServiceUi.OutputFoilHomeCylinder"] =
                    "O7";

                AssociatedFunctionsWithDefaultPinWithoutCN[
                    "WorkholderForLeadframesAutoAdjustableServiceUi.OutputPositionCylinderOpen"] =
                    "O5";

                AssociatedFunctionsWithDefaultPinWithoutCN[
                    "WorkholderForLeadframesAutoAdjustableServiceUi.OutputPositionCylinderClose"] =
                    "O6";

                AssociatedFunctionsWithDefaultPinWithoutCN[
                    "WorkholderForLeadframesAutoAdjustableServiceUi.OutputGripperCylinder"] =
                    "O8";

                AssociatedFunctionsWithDefaultPinWithoutCN[
                    "WorkholderForLeadframesAutoAdjustableServiceUi.OutputXCylinderIn"] =
                    "O4";
                AssociatedFunctionsWithDefaultPinWithoutCN[
                    "WorkholderForLeadframesAutoAdjustableServiceUi.OutputXCylinderOut"] =
                    "O3";



                AssociatedFunctionsWithDefaultPinWithoutCN[
                    "WorkholderForLeadframesAutoAdjustableServiceUi.OutputMoveAdjustingCylinderDown"] =
                    "O9";
            }
        }

        /// <summary>
        /// Fill the associated functions dictionary
        /// </summary>
        private void FillAssociatedFunctionsDictionaryKeys() {
            // Each Add below stores an empty value and only creates the key. Add, unlike the
            // indexer that the value fills use, fails on a key that is already present, so this
            // method must run on an empty dictionary; both callers either clear first or check
            // Any() first.
            if (Buzzer != null) {
                AssociatedFunctionsWithDefaultPinWithoutCN.Add($"{nameof(ControlBuzzer)}.ao01Buzzer", string.Empty);
            }

            // The air-blow and jaw-cleaner keys are added without checking for a peripheral, so
            // they exist on every machine configuration.
            AssociatedFunctionsWithDefaultPinWithoutCN.Add("CleanToolWithAirImpl.Blow", string.Empty);

            AssociatedFunctionsWithDefaultPinWithoutCN.Add($"{nameof(ContactlessJawCleanerImpl)}.Air", string.Empty);
            AssociatedFunctionsWithDefaultPinWithoutCN.Add($"{nameof(ContactlessJawCleanerImpl)}.Heat", string.Empty);

            // A mock workholder and an auto-adjustable workholder are both excluded from the plain
            // leadframe handling keys below; the auto-adjustable one gets its own keys and values
            // elsewhere.
            bool workHolderWithAutoAdjustable = (WorkholderForLeadframes is IWorkholderForLeadframesAutoAdjustableServiceUi);
            bool workHolderMockImpl = (WorkholderForLeadframes is IMockLeadframeWorkholderServiceUi);

            // The three LeadframeHandlingModuleImpl keys are added only for a workholder that is
            // present and is neither the mock nor the auto-adjustable kind.
            if (WorkholderForLeadframes != null && !workHolderMockImpl && !workHolderWithAutoAdjustable) {
                AssociatedFunctionsWithDefaultPinWithoutCN.Add(
                    $"{nameof(LeadframeHandlingModuleImpl)}.{nameof(LeadframeHandlingModuleImpl.LeadframeDetectedInput)}",
                    string.Empty);
                AssociatedFunctionsWithDefaultPinWithoutCN.Add(
                    $"{nameof(LeadframeHandlingModuleImpl)}.{nameof(LeadframeHandlingModuleImpl.DoClampMask)}",
                    string.Empty);
                AssociatedFunctionsWithDefaultPinWithoutCN.Add(
                    $"{nameof(LeadframeHandlingModuleImpl)}.{nameof(LeadframeHandlingModuleImpl.DoClampGrippers)}",
                    string.Empty);
            }

            // Three SMEMA inputs and three outputs are registered only when SimpleInlineMachine is
            // present; PinLoaderHasFailedBoardAvailable is written as a literal member name rather
            // than through nameof.
            if (SimpleInlineMachine != null) {
                AssociatedFunctionsWithDefaultPinWithoutCN.Add($"{nameof(SmemaImpl)}.{nameof(SmemaImpl.PinDownlineMachineIsReady)}", string.Empty);
                AssociatedFunctionsWithDefaultPinWithoutCN.Add($"{nameof(SmemaImpl)}.{nameof(SmemaImpl.PinUplineMachineHasBoardAvailable)}", string.Empty);
                AssociatedFunctionsWithDefaultPinWithoutCN.Add($"{nameof(SmemaImpl)}.PinLoaderHasFailedBoardAvailable", string.Empty);
                AssociatedFunctionsWithDefaultPinWithoutCN.Add($"{nameof(SmemaImpl)}.{nameof(SmemaImpl.PinSigmaIsReady)}", string.Empty);
                AssociatedFunctionsWithDefaultPinWithoutCN.Add($"{nameof(SmemaImpl)}.{nameof(SmemaImpl.PinSigmaHasBoardAvailable)}", string.Empty);
                AssociatedFunctionsWithDefaultPinWithoutCN.Add($"{nameof(SmemaImpl)}.{nameof(SmemaImpl.PinSigmaHasFailedBoardAvailable)}", string.Empty);
            }


            // Two end-of-test trigger inputs are registered only when ExternalInputTrigger is
            // present.
            if (ExternalInputTrigger != null) {
                AssociatedFunctionsWithDefaultPinWithoutCN.Add($"{nameof(TriggerByDigitalInput)}.{nameof(TriggerByDigitalInput.TriggerToEndContinousTest)}", string.Empty);
                AssociatedFunctionsWithDefaultPinWithoutCN.Add($"{nameof(TriggerByDigitalInput)}.{nameof(TriggerByDigitalInput.TriggerToEndTestGracefully)}", string.Empty);
            }

            // A DoTriggers collection that is null or empty adds none of the six trigger output
            // keys.
            if (DoTriggers != null && DoTriggers.Any()) {
                AssociatedFunctionsWithDefaultPinWithoutCN.Add($"{nameof(TriggerDigitalOutputImpl)}.TriggerToStartTesting", string.Empty);
                AssociatedFunctionsWithDefaultPinWithoutCN.Add($"{nameof(TriggerDigitalOutputImpl)}.TriggerToStopTesting", string.Empty);
                AssociatedFunctionsWithDefaultPinWithoutCN.Add($"{nameof(TriggerDigitalOutputImpl)}.TriggerIndicatingForceExceeded", string.Empty);
                AssociatedFunctionsWithDefaultPinWithoutCN.Add($"{nameof(TriggerDigitalOutputImpl)}.TriggerIndicatingStopSignalReceived", string.Empty);
                AssociatedFunctionsWithDefaultPinWithoutCN.Add($"{nameof(TriggerDigitalOutputImpl)}.TriggerSensorTemperatureTooHigh", string.Empty);
                AssociatedFunctionsWithDefaultPinWithoutCN.Add($"{nameof(TriggerDigitalOutputImpl)}.TriggerSensorTemperatureOk", string.Empty);
            }

            // The wafer cleaner gets two inputs and one output key, and only when
            // WaferTableCleaner is present.
            if (WaferTableCleaner != null) {
                AssociatedFunctionsWithDefaultPinWithoutCN.Add($"{nameof(WaferCleaner)}.{nameof(WaferCleaner.WaferCleanerUp)}", string.Empty);
                AssociatedFunctionsWithDefaultPinWithoutCN.Add($"{nameof(WaferCleaner)}.{nameof(WaferCleaner.WaferCleanerDown)}", string.Empty);
                AssociatedFunctionsWithDefaultPinWithoutCN.Add($"{nameof(WaferCleaner)}.{nameof(WaferCleaner.MoveWaferCleanerDown)}", string.Empty);
            }

            // The key prefix comes from nameof(WaferPusher), so every key in this block starts
            // with "WaferPusher.".
            if (WaferPusher != null) {
                AssociatedFunctionsWithDefaultPinWithoutCN.Add($"{nameof(WaferPusher)}.{nameof(WaferPusher.WaferPusherUp)}", string.Empty);
                AssociatedFunctionsWithDefaultPinWithoutCN.Add($"{nameof(WaferPusher)}.{nameof(WaferPusher.WaferPusherDown)}", string.Empty);
                AssociatedFunctionsWithDefaultPinWithoutCN.Add($"{nameof(WaferPusher)}.{nameof(WaferPusher.MoveWaferPusherDown)}", string.Empty);
                AssociatedFunctionsWithDefaultPinWithoutCN.Add($"{nameof(WaferPusher)}.{nameof(WaferPusher.WaferPusher08InchUp)}", string.Empty);
                AssociatedFunctionsWithDefaultPinWithoutCN.Add($"{nameof(WaferPusher)}.{nameof(WaferPusher.WaferPusher08InchDown)}", string.Empty);
                AssociatedFunctionsWithDefaultPinWithoutCN.Add($"{nameof(WaferPusher)}.{nameof(WaferPusher.MoveWaferPusher08InchDown)}", string.Empty);
            }

            // Both air valve keys are added without a presence check, unlike most peripherals
            // here.
            AssociatedFunctionsWithDefaultPinWithoutCN.Add($"{nameof(AirValveImpl)}.ApplyValve1", string.Empty);
            AssociatedFunctionsWithDefaultPinWithoutCN.Add($"{nameof(AirValveImpl)}.ApplyValve2", string.Empty);

            // The four stack light keys share the SimpleStacklight prefix and depend only on
            // Stacklight being present.
            if (Stacklight != null) {
                AssociatedFunctionsWithDefaultPinWithoutCN.Add($"{nameof(SimpleStacklight)}.{nameof(SimpleStacklight.RedLight)}", string.Empty);
                AssociatedFunctionsWithDefaultPinWithoutCN.Add($"{nameof(SimpleStacklight)}.{nameof(SimpleStacklight.OrangeLight)}", string.Empty);
                AssociatedFunctionsWithDefaultPinWithoutCN.Add($"{nameof(SimpleStacklight)}.{nameof(SimpleStacklight.GreenLight)}", string.Empty);
                AssociatedFunctionsWithDefaultPinWithoutCN.Add($"{nameof(SimpleStacklight)}.{nameof(SimpleStacklight.Buzzer)}", string.Empty);
            }

            FillWaferTableMark1AssociatedFunctionsDictionaryKeys();

            FillWaferTableMarkIIAssociatedFunctionsDictionaryKeys();

            // Whatever keys this helper adds, the SigmaTek value fill writes the auto-adjustable
            // workholder pins with the indexer, so those entries exist after that fill either way.
            FillAssociatedFunctionDictionaryKeysForAdjustableLeadframeLoader();

            // The light curtain keys use nameof(LightCurtain) as the consumer part, so they read
            // "LightCurtain.InputLightDetected" and "LightCurtain.InputLightDetectedRedundant".
            if (LightCurtain != null) {
                AssociatedFunctionsWithDefaultPinWithoutCN.Add(
                    $"{nameof(LightCurtain)}.{nameof(WELRORA.LightCurtain.ServiceUI.LightCurtainServiceUi.InputLightDetected)}",
                    string.Empty);

                AssociatedFunctionsWithDefaultPinWithoutCN.Add(
                    $"{nameof(LightCurtain)}.{nameof(WELRORA.LightCurtain.ServiceUI.LightCurtainServiceUi.InputLightDetectedRedundant)}",
                    string.Empty);
            }
        }

        /// <summary>
        /// Clear the AssociatedFunctionsWithoutCN Dictionary
        /// </summary>
        private void ClearAssociatedFunctionsDictionaryDefaultPinValues() {
            // Clearing drops every value written by either table, and the refill below recomputes
            // the keys from the peripherals present now, so a peripheral added or removed since
            // the last fill is reflected.
            AssociatedFunctionsWithDefaultPinWithoutCN.Clear();

            // After this call every key holds an empty value until one of the value fills runs.
            FillAssociatedFunctionsDictionaryKeys();
        }

        /// <summary>
        /// Writes the CoreCondorSigma defaults through the indexer, so it can run any number of
        /// times and also adds a key the key fill did not create. Several functions share a default
        /// pin, for example 16.1 for CleanToolWithAirImpl.Blow, DoClampMask, PinSigmaIsReady,
        /// ApplyValve1 and RedLight.
        /// </summary>
        private void FillAssociatedFunctionsDictionaryDefaultPinValuesCoreCondorSigma() {
            // The buzzer value is written under the same presence check that guards its key, so
            // the two methods stay in step.
            if (Buzzer != null) {
                // Output digitalIO pin of the Stack light used for buzzer
                AssociatedFunctionsWithDefaultPinWithoutCN[$"{nameof(ControlBuzzer)}.ao01Buzzer"] = "16.7";
            }

            //Output digitalIO pin of the Pneumatic modules for blowing air

            AssociatedFunctionsWithDefaultPinWithoutCN["CleanToolWithAirImpl.Blow"] = "16.1";

            // The jaw cleaner uses 16.3 for air and 16.5 for heat; these values are written
            // without a presence check, matching the unconditional keys.
            AssociatedFunctionsWithDefaultPinWithoutCN[$"{nameof(ContactlessJawCleanerImpl)}.Air"] = "16.3";
            AssociatedFunctionsWithDefaultPinWithoutCN[$"{nameof(ContactlessJawCleanerImpl)}.Heat"] = "16.5";

            //Checking if leadframe handler is Mock Impl or Adjustable Mock Impl
            bool workHolderWithAutoAdjustable = (WorkholderForLeadframes is IWorkholderForLeadframesAutoAdjustableServiceUi);
            // The same two type checks as in the key fill decide whether the plain leadframe
            // handling pins are written, so keys and values cover the same workholder cases.
            bool workHolderMockImpl = (WorkholderForLeadframes is IMockLeadframeWorkholderServiceUi);

            // Only the input and two clamp outputs are set here; no CoreCondorSigma value is
            // written for the auto-adjustable workholder in this method.
            if (WorkholderForLeadframes != null && !workHolderMockImpl && !workHolderWithAutoAdjustable) {
                // Input digitalIO pin of the Leadframe handling module
                AssociatedFunctionsWithDefaultPinWithoutCN[
                    $"{nameof(LeadframeHandlingModuleImpl)}.{nameof(LeadframeHandlingModuleImpl.LeadframeDetectedInput)}"] =
                    "15.2";

                //Output digitalIO pin of the Leadframe handling module
                AssociatedFunctionsWithDefaultPinWithoutCN[
                    $"{nameof(LeadframeHandlingModuleImpl)}.{nameof(LeadframeHandlingModuleImpl.DoClampMask)}"] =
                    "16.1";

                AssociatedFunctionsWithDefaultPinWithoutCN[
                    $"{nameof(LeadframeHandlingModuleImpl)}.{nameof(LeadframeHandlingModuleImpl.DoClampGrippers)}"] =
                    "16.3";
            }

            // The SMEMA inputs are 15.2, 15.4 and 15.5, and the outputs are 16.1, 16.3 and 16.5.
            if (SimpleInlineMachine != null) {
                // Set pins for inline mode for SMEMA
                // Input digitalIOs
                AssociatedFunctionsWithDefaultPinWithoutCN[
                        $"{nameof(SmemaImpl)}.{nameof(SmemaImpl.PinDownlineMachineIsReady)}"] =
                    "15.2";
                AssociatedFunctionsWithDefaultPinWithoutCN[
                        $"{nameof(SmemaImpl)}.{nameof(SmemaImpl.PinUplineMachineHasBoardAvailable)}"] =
                    "15.4";
                AssociatedFunctionsWithDefaultPinWithoutCN[
                        $"{nameof(SmemaImpl)}.PinLoaderHasFailedBoardAvailable"] =
                    "15.5";
                // Output digitalIOs
                AssociatedFunctionsWithDefaultPinWithoutCN[$"{nameof(SmemaImpl)}.{nameof(SmemaImpl.PinSigmaIsReady)}"] = "16.1";
                AssociatedFunctionsWithDefaultPinWithoutCN[$"{nameof(SmemaImpl)}.{nameof(SmemaImpl.PinSigmaHasBoardAvailable)}"] =
                        "16.3";
                AssociatedFunctionsWithDefaultPinWithoutCN[
                        $"{nameof(SmemaImpl)}.{nameof(SmemaImpl.PinSigmaHasFailedBoardAvailable)}"] =
                    "16.5";
            }

            // The trigger input values are written under the same ExternalInputTrigger check that
            // governs their keys.
            if (ExternalInputTrigger != null) {
                // Input digitalIO pin
                AssociatedFunctionsWithDefaultPinWithoutCN[
                    $"{nameof(TriggerByDigitalInput)}.{nameof(TriggerByDigitalInput.TriggerToEndContinousTest)}"] =
                    "15.2";
                // Both end-of-test triggers default to the same input pin, 15.2.
                AssociatedFunctionsWithDefaultPinWithoutCN[
                    $"{nameof(TriggerByDigitalInput)}.{nameof(TriggerByDigitalInput.TriggerToEndTestGracefully)}"] =
                    "15.2";
            }

            // The six trigger outputs alternate between two pins: the start, force-exceeded and
            // temperature-too-high triggers use 16.5, and the other three use 16.7.
            if (DoTriggers != null && DoTriggers.Any()) {
                // Output digitalIO pin
                AssociatedFunctionsWithDefaultPinWithoutCN[$"{nameof(TriggerDigitalOutputImpl)}.TriggerToStartTesting"] = "16.5";
                AssociatedFunctionsWithDefaultPinWithoutCN[$"{nameof(TriggerDigitalOutputImpl)}.TriggerToStopTesting"] = "16.7";
                AssociatedFunctionsWithDefaultPinWithoutCN[$"{nameof(TriggerDigitalOutputImpl)}.TriggerIndicatingForceExceeded"] = "16.5";
                AssociatedFunctionsWithDefaultPinWithoutCN[$"{nameof(TriggerDigitalOutputImpl)}.TriggerIndicatingStopSignalReceived"] = "16.7";
                AssociatedFunctionsWithDefaultPinWithoutCN[$"{nameof(TriggerDigitalOutputImpl)}.TriggerSensorTemperatureTooHigh"] = "16.5";
                AssociatedFunctionsWithDefaultPinWithoutCN[$"{nameof(TriggerDigitalOutputImpl)}.TriggerSensorTemperatureOk"] = "16.7";
            }


            // The air valves default to 16.1 and 16.3 on every configuration, because their keys
            // are unconditional too.
            AssociatedFunctionsWithDefaultPinWithoutCN[$"{nameof(AirValveImpl)}.ApplyValve1"] = "16.1";
            AssociatedFunctionsWithDefaultPinWithoutCN[$"{nameof(AirValveImpl)}.ApplyValve2"] = "16.3";

            // The red, orange, green and buzzer lights take 16.1, 16.3, 16.5 and 16.7 in that
            // order.
            if (Stacklight != null) {
                AssociatedFunctionsWithDefaultPinWithoutCN[$"{nameof(SimpleStacklight)}.{nameof(SimpleStacklight.RedLight)}"] = "16.1";
                AssociatedFunctionsWithDefaultPinWithoutCN[$"{nameof(SimpleStacklight)}.{nameof(SimpleStacklight.OrangeLight)}"] = "16.3";
                AssociatedFunctionsWithDefaultPinWithoutCN[$"{nameof(SimpleStacklight)}.{nameof(SimpleStacklight.GreenLight)}"] = "16.5";
                AssociatedFunctionsWithDefaultPinWithoutCN[$"{nameof(SimpleStacklight)}.{nameof(SimpleStacklight.Buzzer)}"] = "16.7";
            }

            // No WaferCleaner or WaferPusher value is written in this method, so those keys keep
            // the empty value from the key fill unless these helpers write them.
            SetWaferTableMark1AssociatedFunctionsDictionaryValuesForCondorSigma();

            SetWaferTableMarkIIAssociatedFunctionsDictionaryValuesForCondorSigma();

            // The light curtain uses 15.2 for the primary input and 15.4 for the redundant one.
            if (LightCurtain != null) {
                AssociatedFunctionsWithDefaultPinWithoutCN[
                    $"{nameof(LightCurtain)}.{nameof(WELRORA.LightCurtain.ServiceUI.LightCurtainServiceUi.InputLightDetected)}"] =
                    "15.2";

                AssociatedFunctionsWithDefaultPinWithoutCN[
                    $"{nameof(LightCurtain)}.{nameof(WELRORA.LightCurtain.ServiceUI.LightCurtainServiceUi.InputLightDetectedRedundant)}"] =
                    "15.4";
            }
        }

        /// <summary>
        /// Writes the SigmaTek defaults into the same dictionary. No buzzer or air valve value is
        /// set here, so those keys keep their current value: empty after a fresh key fill, or the
        /// CoreCondorSigma value if that table was written earlier.
        /// </summary>
        private void FillAssociatedFunctionsDictionaryDefaultPinValuesSigmaTek() {
            // Blow, jaw cleaner air and jaw cleaner heat take O1, O2 and O3.
            AssociatedFunctionsWithDefaultPinWithoutCN["CleanToolWithAirImpl.Blow"] = "O1";

            AssociatedFunctionsWithDefaultPinWithoutCN[$"{nameof(ContactlessJawCleanerImpl)}.Air"] = "O2";
            AssociatedFunctionsWithDefaultPinWithoutCN[$"{nameof(ContactlessJawCleanerImpl)}.Heat"] = "O3";
            //Checking if leadframe handler is Mock Impl or Adjustable Mock Impl
            bool workHolderWithAutoAdjustable = (WorkholderForLeadframes is IWorkholderForLeadframesAutoAdjustableServiceUi);
            bool workHolderMockImpl = (WorkholderForLeadframes is IMockLeadframeWorkholderServiceUi);

            // For the plain leadframe handling module the input is I6 and the clamps are O6 and
            // O7. The auto-adjustable workholder also uses I6, but the two blocks have exclusive
            // conditions, so they never both apply.
            if (WorkholderForLeadframes != null && !workHolderMockImpl && !workHolderWithAutoAdjustable) {
                AssociatedFunctionsWithDefaultPinWithoutCN[$"{nameof(LeadframeHandlingModuleImpl)}.{nameof(LeadframeHandlingModuleImpl.LeadframeDetectedInput)}"] =
                    "I6";
                //Output digitalIO pin of the Leadframe handling module
                AssociatedFunctionsWithDefaultPinWithoutCN[$"{nameof(LeadframeHandlingModuleImpl)}.{nameof(LeadframeHandlingModuleImpl.DoClampMask)}"] =
                    "O6";

                AssociatedFunctionsWithDefaultPinWithoutCN[$"{nameof(LeadframeHandlingModuleImpl)}.{nameof(LeadframeHandlingModuleImpl.DoClampGrippers)}"] =
                    "O7";
            }

            // The SMEMA signals map in order to I1, I2 and I3 for inputs and O1, O2 and O3 for
            // outputs.
            if (SimpleInlineMachine != null) {
                // Set pins for inline mode for SMEMA
                // Input digitalIOs
                AssociatedFunctionsWithDefaultPinWithoutCN[
                        $"{nameof(SmemaImpl)}.{nameof(SmemaImpl.PinDownlineMachineIsReady)}"] =
                    "I1";
                AssociatedFunctionsWithDefaultPinWithoutCN[
                        $"{nameof(SmemaImpl)}.{nameof(SmemaImpl.PinUplineMachineHasBoardAvailable)}"] =
                    "I2";
                AssociatedFunctionsWithDefaultPinWithoutCN[
                        $"{nameof(SmemaImpl)}.PinLoaderHasFailedBoardAvailable"] =
                    "I3";
                // Output digitalIOs
                AssociatedFunctionsWithDefaultPinWithoutCN[
                        $"{nameof(SmemaImpl)}.{nameof(SmemaImpl.PinSigmaIsReady)}"] =
                    "O1";
                AssociatedFunctionsWithDefaultPinWithoutCN[
                        $"{nameof(SmemaImpl)}.{nameof(SmemaImpl.PinSigmaHasBoardAvailable)}"] =
                    "O2";
                AssociatedFunctionsWithDefaultPinWithoutCN[
                        $"{nameof(SmemaImpl)}.{nameof(SmemaImpl.PinSigmaHasFailedBoardAvailable)}"] =
                    "O3";
            }

            // As in the CoreCondorSigma table, both end-of-test triggers share one input, here I1.
            if (ExternalInputTrigger != null) {
                // Input digitalIO pin
                AssociatedFunctionsWithDefaultPinWithoutCN[
                    $"{nameof(TriggerByDigitalInput)}.{nameof(TriggerByDigitalInput.TriggerToEndContinousTest)}"] =
                    "I1";
                AssociatedFunctionsWithDefaultPinWithoutCN[
                    $"{nameof(TriggerByDigitalInput)}.{nameof(TriggerByDigitalInput.TriggerToEndTestGracefully)}"] =
                    "I1";
            }

            // Every one of the six trigger outputs defaults to O1 in this table.
            if (DoTriggers != null && DoTriggers.Any()) {
                // Output digitalIO pin
                AssociatedFunctionsWithDefaultPinWithoutCN[$"{nameof(TriggerDigitalOutputImpl)}.TriggerToStartTesting"] = "O1";
                AssociatedFunctionsWithDefaultPinWithoutCN[$"{nameof(TriggerDigitalOutputImpl)}.TriggerToStopTesting"] = "O1";
                AssociatedFunctionsWithDefaultPinWithoutCN[$"{nameof(TriggerDigitalOutputImpl)}.TriggerIndicatingForceExceeded"] = "O1";
                AssociatedFunctionsWithDefaultPinWithoutCN[$"{nameof(TriggerDigitalOutputImpl)}.TriggerIndicatingStopSignalReceived"] = "O1";
                AssociatedFunctionsWithDefaultPinWithoutCN[$"{nameof(TriggerDigitalOutputImpl)}.TriggerSensorTemperatureTooHigh"] = "O1";
                AssociatedFunctionsWithDefaultPinWithoutCN[$"{nameof(TriggerDigitalOutputImpl)}.TriggerSensorTemperatureOk"] = "O1";
            }

            // This table writes the wafer cleaner and pusher values directly with the indexer,
            // using I1 to I6 for feedback and O4 to O6 for the move outputs.
            if (WaferTableCleaner != null) {
                AssociatedFunctionsWithDefaultPinWithoutCN[$"{nameof(WaferCleaner)}.{nameof(WaferCleaner.WaferCleanerUp)}"] = "I1";
                AssociatedFunctionsWithDefaultPinWithoutCN[$"{nameof(WaferCleaner)}.{nameof(WaferCleaner.WaferCleanerDown)}"] = "I2";
                AssociatedFunctionsWithDefaultPinWithoutCN[$"{nameof(WaferCleaner)}.{nameof(WaferCleaner.MoveWaferCleanerDown)}"] = "O4";
            }

            // The pusher's four feedback inputs are I3 to I6, and the two move outputs are O5 and
            // O6.
            if (WaferPusher != null) {
                AssociatedFunctionsWithDefaultPinWithoutCN[$"{nameof(WaferPusher)}.{nameof(WaferPusher.WaferPusherUp)}"] = "I3";
                AssociatedFunctionsWithDefaultPinWithoutCN[$"{nameof(WaferPusher)}.{nameof(WaferPusher.WaferPusherDown)}"] = "I4";
                AssociatedFunctionsWithDefaultPinWithoutCN[$"{nameof(WaferPusher)}.{nameof(WaferPusher.WaferPusher08InchUp)}"] = "I5";
                AssociatedFunctionsWithDefaultPinWithoutCN[$"{nameof(WaferPusher)}.{nameof(WaferPusher.WaferPusher08InchDown)}"] = "I6";
                AssociatedFunctionsWithDefaultPinWithoutCN[$"{nameof(WaferPusher)}.{nameof(WaferPusher.MoveWaferPusherDown)}"] = "O5";
                AssociatedFunctionsWithDefaultPinWithoutCN[$"{nameof(WaferPusher)}.{nameof(WaferPusher.MoveWaferPusher08InchDown)}"] = "O6";
            }
            
            // The stack light takes O1 to O4, which overlaps with the trigger, SMEMA and blow
            // outputs above.
            if (Stacklight != null) {
                AssociatedFunctionsWithDefaultPinWithoutCN[$"{nameof(SimpleStacklight)}.{nameof(SimpleStacklight.RedLight)}"] = "O1";
                AssociatedFunctionsWithDefaultPinWithoutCN[$"{nameof(SimpleStacklight)}.{nameof(SimpleStacklight.OrangeLight)}"] = "O2";
                AssociatedFunctionsWithDefaultPinWithoutCN[$"{nameof(SimpleStacklight)}.{nameof(SimpleStacklight.GreenLight)}"] = "O3";
                AssociatedFunctionsWithDefaultPinWithoutCN[$"{nameof(SimpleStacklight)}.{nameof(SimpleStacklight.Buzzer)}"] = "O4";
            }

            // The wafer table helpers run after the direct wafer cleaner and pusher writes, so any
            // key they also write ends up with their value.
            SetWaferTableMark1AssociatedFunctionsDictionaryValuesForSigmaTek();

            SetWaferTableMarkIIAssociatedFunctionsDictionaryValuesForSigmaTek();

            // The auto-adjustable workholder values come after the plain leadframe block. That
            // block excludes this workholder type, so no leadframe key is written twice in one
            // call.
            SetAssociatedFunctionDictionaryForAdjustableLeadframeLoaderForSigmaTek();

            // The light curtain inputs are I1 and I2 here.
            if (LightCurtain != null) {
                AssociatedFunctionsWithDefaultPinWithoutCN[
                    $"{nameof(LightCurtain)}.{nameof(WELRORA.LightCurtain.ServiceUI.LightCurtainServiceUi.InputLightDetected)}"] =
                    "I1";

                AssociatedFunctionsWithDefaultPinWithoutCN[
                    $"{nameof(LightCurtain)}.{nameof(WELRORA.LightCurtain.ServiceUI.LightCurtainServiceUi.InputLightDetectedRedundant)}"] =
                    "I2";
            }
        }

        /// <summary>
        /// Prefixes the table value with "CN". A function found with value "16.7" gives "CN16.7",
        /// while an unknown function or a key left empty gives just "CN".
        /// </summary>
        private string AssociatedFunctionToDefaultPinDescriptionCoreCondorSigma(string associatedFunction) {
            // All of the dictionary work happens in the called method; this wrapper only adds the
            // prefix.
            return "CN" + AssociatedFunctionToDefaultPinDescriptionCoreCondorSigmaWithoutCN(associatedFunction);
        }

        /// <summary>
        /// Fills the keys only when the dictionary is empty, so keys created earlier are not
        /// recomputed when peripherals change; ClearAssociatedFunctionsDictionaryDefaultPinValues
        /// does that. The values are rewritten on every call.
        /// </summary>
        private string AssociatedFunctionToDefaultPinDescriptionCoreCondorSigmaWithoutCN(string associatedFunction) {
            //If AssociatedFunctionsWithoutCN does not contain any Keys fill it with functions
            if (!AssociatedFunctionsWithDefaultPinWithoutCN.Any()) {
                // The key fill uses Add, so it can only run safely here because the dictionary was
                // just found to be empty.
                FillAssociatedFunctionsDictionaryKeys();
            }

            // Rewriting the CoreCondorSigma values before each lookup overrides any SigmaTek
            // values left in the shared dictionary for the same keys.
            FillAssociatedFunctionsDictionaryDefaultPinValuesCoreCondorSigma();

            // Search in dictionary for a match of the AssociatedFunctions and it's Pin
            bool tryFindingValueInDictionary = AssociatedFunctionsWithDefaultPinWithoutCN.TryGetValue(associatedFunction, out string pin);

            // A function with no key yields an empty string rather than an exception, so the rule
            // is still created, just without a pin.
            if (!tryFindingValueInDictionary) {
                return string.Empty;
            }

            return pin;
        }

        /// <summary>
        /// Mirrors the CoreCondorSigma lookup but writes the SigmaTek table and returns the value
        /// with no prefix, so "SimpleStacklight.RedLight" gives "O1" when a stack light is present.
        /// </summary>
        private string AssociatedFunctionToDefaultPinDescriptionLeadframeHandlingModuleWithSigmatekImpl(string associatedFunction) {
            //If AssociatedFunctionsWithoutCN does not contain any Keys fill it with functions
            if (!AssociatedFunctionsWithDefaultPinWithoutCN.Any()) {
                FillAssociatedFunctionsDictionaryKeys();
            }

            // The SigmaTek values are rewritten before each lookup, just as the CoreCondorSigma
            // values are in the other lookup.
            FillAssociatedFunctionsDictionaryDefaultPinValuesSigmaTek();

            // Search in dictionary for a match of the AssociatedFunctions and it's Pin
            bool tryFindingValueInDictionary = AssociatedFunctionsWithDefaultPinWithoutCN.TryGetValue(associatedFunction, out string pin);

            // A function with no key returns an empty pin description, the same result as the
            // unknown-provider lookup.
            if (!tryFindingValueInDictionary) {
                return string.Empty;
            }

            return pin;
        }

        /// <summary>
        /// Ignores its argument, so every rule for an unrecognised provider gets an empty pin
        /// description.
        /// </summary>
        private static string AssociatedFunctionToDefaultPinDescriptionProviderUnknown(string associatedFunction) {
            return string.Empty;
        }

        /// <summary>
        /// Only the exact name "CoreCondorSigma" resolves, and it resolves to this instance. Any
        /// other name, including null, falls through the switch to the exception.
        /// </summary>
        private IAnalogOutputProvider StringToAnalogOutputProvider(string s) {
            switch (s) {
                case "CoreCondorSigma":
                    return this;
            }
            throw new ConfigurationException(
                $"Provider '{s}' not found", ApplicationErrors.AnalogIOProviderNotFound);
        }

        /// <summary>
        /// Chooses the pin-description function from the provider's type name; the provider name is
        /// still stored unchanged in every rule.
        /// </summary>
        private List<IOConnectionRule> GetDefaultIOConnectionRules(string providerName, IIOPortConsumer ioPortConsumer) {
            switch (providerName) {
                    
                // Only this provider receives the "CN"-prefixed CoreCondorSigma table.
                case "CoreCondorSigma":

                    return GetDefaultIOConnectionRules(providerName, ioPortConsumer,
                        AssociatedFunctionToDefaultPinDescriptionCoreCondorSigma);

                
                // Three provider names share the SigmaTek table: SigmaTek,
                // LeadframeHandlingModuleWithSigmatekImpl and IMockDigitalIoServiceUi.
                case "SigmaTek":

                    return GetDefaultIOConnectionRules(providerName, ioPortConsumer,
                        AssociatedFunctionToDefaultPinDescriptionLeadframeHandlingModuleWithSigmatekImpl);


                case "LeadframeHandlingModuleWithSigmatekImpl":

                    return GetDefaultIOConnectionRules(providerName, ioPortConsumer,
                        AssociatedFunctionToDefaultPinDescriptionLeadframeHandlingModuleWithSigmatekImpl);

                case "IMockDigitalIoServiceUi":
                    return GetDefaultIOConnectionRules(providerName, ioPortConsumer,
                        AssociatedFunctionToDefaultPinDescriptionLeadframeHandlingModuleWithSigmatekImpl);

                // Any other provider still gets one rule per consumer function, each with an empty
                // pin description.
                default:
                    return GetDefaultIOConnectionRules(providerName, ioPortConsumer,
                        AssociatedFunctionToDefaultPinDescriptionProviderUnknown);
            }
        }

        /// <summary>
        /// Builds one rule per associated function, in the order the consumer reports them; a
        /// consumer with no functions gives an empty list.
        /// </summary>
        private static List<IOConnectionRule> GetDefaultIOConnectionRules(string providerName,
            IIOPortConsumer ioPortConsumer, Func<string, string> associatedFunctionToPinDescription) {
            var list = new List<IOConnectionRule>();
            // The pin description is looked up with the full "Consumer.Function" string, while the
            // rule stores the two parts separately.
            foreach (string str in ioPortConsumer.GetAssociatedFunctions()) {
                // For "SmemaImpl.PinSigmaIsReady" the parts are "SmemaImpl" and "PinSigmaIsReady".
                // A string without a dot leaves a single part, and indexing split[1] then throws
                // IndexOutOfRangeException; any parts after the second are ignored.
                string[] split = str.Split(new[] {'.'});
                // Provider and consumer come from different sources: the provider name from the
                // caller and the consumer name from the function string's first part.
                var ioConnectionRule = new IOConnectionRule {
                    Provider = providerName, PinDescription = associatedFunctionToPinDescription(str), Consumer = split[0], Function = split[1]
                };
                list.Add(ioConnectionRule);
            }

            return list;
        }

        /// <summary>
        /// Requires a provider. Without one it throws an exception that is flagged to be shown in a
        /// message box, before any rules are built.
        /// </summary>
        internal void AssignIOPorts(IDigitalIOPortConsumer ioPortConsumer, IIOProvider provider) {
            // The check comes before the trace line and the rule building, because both of them
            // read provider.TypeName.
            if (provider == null) {
                var ex = new CoreCondorSigmaException($"Please select a provider for the IO of '{ioPortConsumer.TypeName}' first",
                    ApplicationErrors.SelectIOProviderFirst) {
                    ShowInMessageBox = true
                };
                throw ex;
            }
            // The trace records the consumer and provider type names for each assignment.
            System.Diagnostics.Trace.WriteLine($"Assigning IO ports for '{ioPortConsumer.TypeName}' with '{provider.TypeName}'");
            // The provider's TypeName, not its instance, selects which default pin table is used.
            List<IOConnectionRule> defaultIOConnectionRules = GetDefaultIOConnectionRules(provider.TypeName, ioPortConsumer);
            IList<IOConnectionRule> oldRules = IOConnectionRules;
            IList<IOConnectionRule> newRules = defaultIOConnectionRules;
            // The current IOConnectionRules and the freshly built defaults are both passed to
            // IOConnectionRule.Modify by reference, through local variables.
            IOConnectionRule.Modify(ref oldRules, ref newRules);
        }
        #endregion
    }
}
