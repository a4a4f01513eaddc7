namespace WELRORA.WorkholderForLeadframesAutoAdjustable.Services
{
    using System;
    using System.Threading;
    using WELRORA.SigmaInterfaces;
    using WELRORA.WorkholderForLeadframesAutoAdjustable.Models;

    /// <summary>
    /// The digital inputs and outputs of the workholder, connected to pins of a digital I/O
    /// provider by their associated functions.
    /// </summary>
    public interface IAutoAdjustableWorkholderDigitalIoService : IDigitalInputConsumer, IDigitalOutputConsumer, IInputConsumer, IOutputConsumer
    {
        DigitalIoModel DigitalIo { get; }

        void Initialize(EventWaitHandle leadframeDetectedChanged);

        void AddOnIoChangedHandler(EventHandler onIoChanged);

        void RemoveOnIoChangedHandler(EventHandler onIoChanged);

        void WaitForSensorDetection(string sensorName, Func<bool> sensorDetects, TimeSpan sensorCheckFrequency, TimeSpan sensorStableTime, TimeSpan timeout, CancellationToken cancellationToken);

        void SetOutput(IDigitalOutput output, bool value);
    }
}
