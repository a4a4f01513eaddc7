/*
 * Exposes the auto adjustable workholder to a service UI by forwarding calls to two services
 * resolved from a dependency container: the workholder service for motion, cylinder, vacuum, strip
 * and settings operations, and the digital IO service for leadframe detection and the IO port,
 * input and output consumer calls. Initialize must run first, since it builds the container, fills
 * both service fields and stores the move API that the other members dereference. The leadframe
 * event handle created there is handed to the IO service, and that IO service is in turn passed to
 * the workholder service.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using WELRORA.ApplicationService.Models;
using WELRORA.MoveApi;
using WELRORA.NuGet.GenericIocContainer;
using WELRORA.NuGet.MainLogger;
using WELRORA.NuGet.SerializationService.Helper;
using WELRORA.NuGet.SerializationService.ServiceUI;
using WELRORA.SigmaInterfaces;
using WELRORA.WorkholderForLeadframesAutoAdjustable.Bootstrap;
using WELRORA.WorkholderForLeadframesAutoAdjustable.Models;
using WELRORA.WorkholderForLeadframesAutoAdjustable.Services;

namespace WELRORA.WorkholderForLeadframesAutoAdjustable.ServiceUI
{
    public class WorkholderForLeadframesAutoAdjustableServiceUi : IWorkholderForLeadframesAutoAdjustableServiceUi
    {

        /// <summary>
        /// Set only in Initialize and null until then, like the other two service fields.
        /// </summary>
        private IAutoAdjustableWorkholderService _workholderService;
        private IAutoAdjustableWorkholderDigitalIoService _digitalIoService;
        private ISimpleMoveApi _simpleMoveApi;

        public string Name => "Auto adjustable workholder";
        public EventWaitHandle LeadframeDetectedChanged { get; set; }
        public bool IsVacuumOn { get; }

        public void Initialize(ISimpleMoveApi simpleMoveApi, AutoAdjustableWorkholderSettings settings)
        {
            _simpleMoveApi = simpleMoveApi;
            // The container must be built before any Resolve call, so Build precedes the three
            // resolutions.
            GenericContainerBuilder container = new WorkholderStripsAutomaticallyAdjustableSetupContainer().Bootstrap();
            container.Build();
            ISerializationServiceUi serializationServiceUi = container.Resolve<ISerializationServiceUi>();
            this._digitalIoService = container.Resolve<IAutoAdjustableWorkholderDigitalIoService>();
            this._workholderService = container.Resolve<IAutoAdjustableWorkholderService>();
            // Auto-reset event starting unsignaled: each Set releases one waiting thread and then
            // resets itself. It is created before the IO service's Initialize so the service
            // receives a live handle rather than null.
            this.LeadframeDetectedChanged = new AutoResetEvent(false);
            this._digitalIoService.Initialize(this.LeadframeDetectedChanged);
            // Serialization is set to XML before the serializer is passed on, so the workholder
            // service receives an already configured serializer.
            serializationServiceUi.Initialize(SerializationType.Xml);
            // Runs last because it takes the already initialized IO service and serializer
            // together with the caller's move API and settings.
            this._workholderService.Initialize(serializationServiceUi, this._digitalIoService, simpleMoveApi, settings);
        }

        /// <summary>
        /// Requires Initialize to have run, since the handler is stored by the IO service resolved
        /// there.
        /// </summary>
        public void AddOnIoChangedHandler(EventHandler onIoChanged)
        {
            this._digitalIoService.AddOnIoChangedHandler(onIoChanged);
        }

        public void RemoveOnIoChangedHandler(EventHandler onIoChanged)
        {
            this._digitalIoService.RemoveOnIoChangedHandler(onIoChanged);
        }

        public void SaveConfiguration(string filePath)
        {
            this._workholderService.SaveConfiguration(filePath);
        }
        
        public void ClampGrippers(bool clamp, CancellationToken cancellationToken)
        {
            this._workholderService.ClampGrippers(clamp, cancellationToken);
        }

        public void MoveAdjustingCylinder(bool down, CancellationToken cancellationToken)
        {
            this._workholderService.MoveAdjustingCylinder(down, cancellationToken);
        }

        public void PositionCylinder(bool open, CancellationToken cancellationToken)
        {
            this._workholderService.PositionCylinder(open, cancellationToken);
        }

        public void FoilHomeCylinder(bool on, CancellationToken cancellationToken)
        {
            this._workholderService.FoilHomeCylinder(on, cancellationToken);
        }

        public void XCylinder(bool @out, CancellationToken cancellationToken)
        {
            this._workholderService.XCylinder(@out, cancellationToken);
        }

        public void VacuumFoil(bool on, CancellationToken cancellationToken)
        {
            this._workholderService.VacuumFoil(on, cancellationToken);
        }

        public void VacuumStrip(bool on, CancellationToken cancellationToken)
        {
            this._workholderService.VacuumStrip(on, cancellationToken);
        }

        /// <summary>
        /// Read from the IO service's model on each access rather than cached here.
        /// </summary>
        public bool LeadframeDetected => this._digitalIoService.DigitalIo.LeadframeDetected;

        /// <summary>
        /// The mask clamp is carried out through the foil vacuum, so ClampMask(true) and
        /// VacuumFoil(true) issue the same call.
        /// </summary>
        public void ClampMask(bool clamp, CancellationToken cancellationToken)
        {
            this._workholderService.VacuumFoil(clamp, cancellationToken);
        }

        /// <summary>
        /// Likewise, the leadframe vacuum clamp is the strip vacuum call with the flag passed
        /// through unchanged.
        /// </summary>
        public void ClampLeadframeWithVacuum(bool clamp, CancellationToken cancellationToken)
        {
            this._workholderService.VacuumStrip(clamp, cancellationToken);
        }

        public void UnclampLeadframeFromWorkholder(CancellationToken cancellationToken)
        {
            this._workholderService.UnclampLeadframeFromWorkholder(cancellationToken);
        }
        
        /// <summary>
        /// The verdict comes back through the out parameter set by the workholder service; this
        /// wrapper adds no check of its own.
        /// </summary>
        public void CheckStripSize(double length, double width, out bool mustBeChanged)
        {
            this._workholderService.CheckStripSize(length, width, out mustBeChanged);
        }

        /// <summary>
        /// The adjustment runs inside the move API's joystick wrapper with the given flags.
        /// </summary>
        public void AdjustToStripSize(double length, double width, CancellationToken cancellationToken)
        {
            // The adjustment is passed as a lambda capturing length, width and the token, so it
            // runs only when the wrapper invokes it.
            this._simpleMoveApi.WrapAroundJoyStick(() => this._workholderService.AdjustToStripSize(length, width, cancellationToken), true, true, false);
        }

        public void Stop()
        {

        }

        public void PrepareToLoad(CancellationToken cancellationToken)
        {
            this._workholderService.PrepareToLoad(cancellationToken);
        }

        public void PrepareToUnload(CancellationToken cancellationToken)
        {
            this._workholderService.PrepareToUnload(cancellationToken);
        }

        public void MoveToLoadPosition(CancellationToken cancellationToken)
        {
            this._workholderService.MoveToLoadPosition(cancellationToken);
        }
        public void MoveToUnloadPosition(CancellationToken cancellationToken)
        {
            this._workholderService.MoveToUnloadPosition(cancellationToken);
        }

        public void LoadStrip(CancellationToken cancellationToken)
        {
            this._workholderService.LoadStrip(cancellationToken);
        }

        public void UnloadStrip(CancellationToken cancellationToken)
        {
            this._workholderService.UnloadStrip(cancellationToken);
        }

        /// <summary>
        /// Returns the model held by the IO service, the same source LeadframeDetected reads.
        /// </summary>
        public DigitalIoModel GetDigitalIo()
        {
            return this._digitalIoService.DigitalIo;
        }

        /// <summary>
        /// Turning the byte array into settings is left entirely to the workholder service.
        /// </summary>
        public AutoAdjustableWorkholderSettings GetSettings(byte[] bytes)
        {
            return this._workholderService.GetSettings(bytes);
        }

        #region IIOPortConsumer

        /// <summary>
        /// GetType returns the runtime type, so a derived class reports its own name rather than
        /// this one.
        /// </summary>
        public string TypeName => this.GetType().Name;

        public IEnumerable<string> GetAssociatedFunctions()
        {
            // Each consumer method below casts the IO service with as to the matching interface
            // and forwards the call, so it depends on that service implementing IIOPortConsumer,
            // IInputConsumer, IDigitalInputConsumer, IOutputConsumer and IDigitalOutputConsumer.
            return (this._digitalIoService as IIOPortConsumer).GetAssociatedFunctions();
        }

        #endregion

        #region IInputConsumer

        public IList<string> GetNamesOfInputs()
        {
            return (this._digitalIoService as IInputConsumer).GetNamesOfInputs();
        }

        /// <summary>
        /// Clearing goes through the digital input interface, while the input names above come from
        /// the plainer input interface.
        /// </summary>
        public void ClearDigitalInputs()
        {
            (this._digitalIoService as IDigitalInputConsumer).ClearDigitalInputs();
        }

        public void SetDigitalInputs(IList<IDigitalInput> input)
        {
            (this._digitalIoService as IDigitalInputConsumer).SetDigitalInputs(input);
        }

        #endregion

        #region IOutputConsumer

        public IList<string> GetNamesOfOutputs()
        {
            return (this._digitalIoService as IOutputConsumer).GetNamesOfOutputs();
        }

        /// <summary>
        /// Outputs are handed over as the given list to the IO service's digital output consumer.
        /// </summary>
        public void SetDigitalOutputs(IList<IDigitalOutput> output)
        {
            (this._digitalIoService as IDigitalOutputConsumer).SetDigitalOutputs(output);
        }

        /// <summary>
        /// Switches the named output function to the given value through the same output consumer.
        /// </summary>
        public void ExecuteOutputFunction(string function, bool value)
        {
            (this._digitalIoService as IDigitalOutputConsumer).ExecuteOutputFunction(function, value);
        }

        #endregion

    }
}
