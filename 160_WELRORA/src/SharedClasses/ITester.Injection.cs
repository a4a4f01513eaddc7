/*
 * Declares the injection part of ITester: one method for each kind of service, device or group of
 * them that the tester is given. Every parameter is passed with in, so the implementation receives
 * a read-only reference to the caller's variable and cannot reassign it, although it can still
 * change the state of the object it refers to. Single devices have methods named after the device,
 * while several kinds share the name Inject and are told apart only by the argument type. Groups
 * of items arrive as IList or IEnumerable.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using WELRORA.CondorSigma;
using WELRORA.LightCurtain.ServiceUI;
using WELRORA.SigmaInterfaces;

namespace WELRORA.SharedClasses
{
    public partial interface ITester
    {
        // The main window hands the tester the services and devices it found (MEF, IoC
        // container, configuration) before it asks for the tester's screens.
        void InjectCompositionContainer(in CompositionContainer compositionContainer);
        /// <summary>
        /// The compiler picks among these Inject overloads by the static type of the argument, so
        /// an argument typed as a common base type may select a different overload or none.
        /// </summary>
        void Inject(in IObjectFactory objectFactory);
        void Inject(in IMachineParameters machineParameters);
        /// <summary>
        /// The tweezers arrive together with their container in one call rather than through
        /// separate injections.
        /// </summary>
        void InjectTweezers(in ITweezerContainer tweezerContainer, in IList<ITweezer> tweezers);
        void Inject(in IList<IPeripheral> peripherals);
        void Inject(in ISystemStateManager systemStateManager);
        void InjectBuzzer(in IBuzzer buzzer);
        void InjectStacklight(in IStacklight stacklight);
        void InjectBarcodeScanner(in IBarcodeScanner barcodeScanner);
        void InjectMockLeadframeHandlingModule(in IControlMockWorkholderLeadframes mockLeadframeHandlingModule);
        void InjectSimpleInlineMachine(in ISimpleInlineMachine simpleInlineMachine);
        void InjectWaferloader(in IWaferLoader waferLoader);
        void InjectClampableChuck(in IClampableChuck clampableChuck);
        void InjectLightCurtain(in ILightCurtainServiceUi lightCurtain);
        void InjectExternalMotionPlatform(in IExternalMotionPlatform externalMotionPlatform);
        void InjectSafetyControl(in ISafetyControl safetyControl);
        void InjectExternalTouchdownProvider(in IExternalTouchdownProvider externalTouchdownProvider);
        void InjectExternalProgressIndicator(in IExternalProgressIndicator externalProgressIndicator);
        void InjectSlowSpeedModeProvider(in ISlowSpeedModeProvider slowSpeedModeProvider);
        void InjectExternalInputTrigger(in IExternalInputTrigger externalInputTrigger);
        void InjectComponentsWithStatusBar(in IList<IHasUIElementForStatusbar> componentsWithStatusBar);
        /// <summary>
        /// Unlike the IList parameters, these arrive as IEnumerable, so the implementation is given
        /// a sequence to enumerate rather than an indexable list.
        /// </summary>
        void InjectDigitalIOExtensions(in IEnumerable<IDigitalIOProvider> digitalIOExtensions);
        void InjectAnalogIOConsumers(in IEnumerable<IAnalogOutputConsumer> analogOutputConsumers);
        void InjectDoTriggers(in IList<IDoTrigger> doTriggers);
        void InjectRotatingTable(in IRotatingTable rotatingTable);
        void InjectIKnowModuleEPTStatus(in IKnownModuleEPTStatus EPTStatus);
    }
}
