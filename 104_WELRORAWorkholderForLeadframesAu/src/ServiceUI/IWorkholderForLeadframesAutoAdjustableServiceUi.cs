/*
 * Declares the public workholder service: on top of the I/O consumer roles it inherits, it exposes
 * a lead-frame presence flag with a wait handle, I/O change callbacks, single-actuator commands,
 * load and unload steps, and configuration save and parse.
 */
using System;
using System.Threading;
using WELRORA.ApplicationService.Models;
using WELRORA.MoveApi;
using WELRORA.SigmaInterfaces;
using WELRORA.WorkholderForLeadframesAutoAdjustable.Models;

namespace WELRORA.WorkholderForLeadframesAutoAdjustable.ServiceUI
{
    /// <summary>
    /// The automatically adjustable strip workholder as an application service: a leadframe
    /// workholder that fits itself to the strip size, with digital I/O connected by associated
    /// functions.
    /// </summary>
    public interface IWorkholderForLeadframesAutoAdjustableServiceUi : IWorkholderForLeadframesAdjustable, IDigitalInputConsumer, IDigitalOutputConsumer, IInputConsumer, IOutputConsumer
    {
        string Name { get; }
        /// <summary>
        /// A wait handle lets a caller block on it, also together with other handles, instead of
        /// polling LeadframeDetected.
        /// </summary>
        EventWaitHandle LeadframeDetectedChanged { get; }
        bool LeadframeDetected { get; }

        void Initialize(ISimpleMoveApi simpleMoveApi, AutoAdjustableWorkholderSettings settings);
        /// <summary>
        /// Add and remove come as a pair; removing needs the same delegate instance that was added.
        /// </summary>
        void AddOnIoChangedHandler(EventHandler onIoChanged);
        void RemoveOnIoChangedHandler(EventHandler onIoChanged);
        void SaveConfiguration(string filePath);
        /// <summary>
        /// Each actuator command takes a bool for the target state and a token to cancel it.
        /// </summary>
        void MoveAdjustingCylinder(bool down, CancellationToken cancellationToken);
        void PositionCylinder(bool open, CancellationToken cancellationToken);
        void FoilHomeCylinder(bool on, CancellationToken cancellationToken);
        void XCylinder(bool @out, CancellationToken cancellationToken);
        void VacuumFoil(bool on, CancellationToken cancellationToken);
        void VacuumStrip(bool on, CancellationToken cancellationToken);
        /// <summary>
        /// Unlike the motion commands around it, Stop takes no cancellation token.
        /// </summary>
        void Stop();
        void PrepareToLoad(CancellationToken cancellationToken);
        void PrepareToUnload(CancellationToken cancellationToken);
        void MoveToLoadPosition(CancellationToken cancellationToken);
        void MoveToUnloadPosition(CancellationToken cancellationToken);
        void LoadStrip(CancellationToken cancellationToken);
        void UnloadStrip(CancellationToken cancellationToken);
        DigitalIoModel GetDigitalIo();
        AutoAdjustableWorkholderSettings GetSettings(byte[] bytes);
    }
}
