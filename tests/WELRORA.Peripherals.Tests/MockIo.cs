using System;
using System.Diagnostics;
using System.Threading;
using WELRORA.ApplicationService.Models;
using WELRORA.Mock.DigitalIo.ServiceUI;
using WELRORA.NuGet.MainLogger.Services;
using WELRORA.SigmaInterfaces;

namespace WELRORA.Peripherals.Tests
{
    /// <summary>
    /// The 087 mock I/O board as the program sets it up (MockDigitalIoServiceSettings from the
    /// configuration, the main logger); the upline machine puts its board on at once (T3 = 0).
    /// </summary>
    internal sealed class MockIo
    {
        public readonly IMockDigitalIoServiceUi Board = new MockDigitalIoServiceUi();

        public MockIo(bool simulateSmema = false)
        {
            var settings = new MockDigitalIoServiceSettings { ShouldSimulateSmema = simulateSmema };
            settings.UplineMachineSettings.T3 = 0;
            Board.Initialize(settings, new MainLoggerInterceptor());
        }

        public bool Output(int pin) => Board.GetDigitalOutputProviderPins()[pin - 1].Value;

        public static bool WaitFor(Func<bool> condition, double seconds = 10)
        {
            var stopwatch = Stopwatch.StartNew();
            while (!condition())
            {
                if (stopwatch.Elapsed.TotalSeconds > seconds) return false;
                Thread.Sleep(20);
            }
            return true;
        }
    }

    internal static class PinExtensions
    {
        public static int Index(this object pin) => ((IOProviderPin)pin).Index;
    }
}
