/*
 * Runs the mock leadframe loader through one strip's whole cycle, using a Castle DynamicProxy
 * parameter service that reports a magazine of 3 strips. The loader must refuse work before a
 * carrier is loaded and hand out a strip only from a filled slot from 1 to 3. It takes a strip
 * back only after the prepare step, and refuses every slot once the magazine is discharged.
 */
using System.Threading;
using Castle.DynamicProxy;
using WELRORA.CoreCondorSigma;
using WELRORA.Mock.LeadframeLoader.Interfaces;
using WELRORA.Mock.LeadframeLoader.Services;
using WELRORA.NuGet.MainLogger.Services;
using WELRORA.SigmaInterfaces;
using Xunit;

namespace WELRORA.Mock.LeadframeLoader.Tests
{
    // The strip and magazine parameter classes declare a WPF UserControl and do not load under
    // Mono, so the parameter service is played here: it only tells the magazine holds 3 strips.
    public class MockLeadframeLoaderTests
    {
        private sealed class ThreeSlots : IInterceptor
        {
            public void Intercept(IInvocation invocation)
            {
                // Only the magazine size is answered; on every other call the proxy sets no return
                // value.
                if (invocation.Method.Name == nameof(IMockLeadframeLoaderParameterService.GetNumberOfLeadframesInMagazine))
                {
                    invocation.ReturnValue = 3;
                }
            }
        }

        [Fact]
        public void StripLeavesItsSlotForTheTesterAndComesBackAndAnEmptySlotStopsLoading()
        {
            var parameters = new ProxyGenerator().CreateInterfaceProxyWithoutTarget<IMockLeadframeLoaderParameterService>(new ThreeSlots());
            var loader = new MockLeadframeLoaderService();
            loader.Initialize(null, new MainLoggerInterceptor(), null, null, parameters, null);
            var none = CancellationToken.None;
            Assert.Throws<ErrorLoadingLeadframeException>(() => loader.CheckStateForLoadingOrUnloading(none));

            loader.LoadCarrier(none);
            loader.TransferLeadframeFromLoaderToTester(null, null, 1, none);
            // Slot 1 was just emptied, so a second take from it fails.
            Assert.Throws<ErrorLoadingLeadframeException>(() => loader.TransferLeadframeFromLoaderToTester(null, null, 1, none));
            // Slot 4 lies past the 3 slots the proxy reports.
            Assert.Throws<LeadframeLoaderException>(() => loader.TransferLeadframeFromLoaderToTester(null, null, 4, none));

            loader.PrepareTransferLeadframeFromTesterToLoader(null, none);
            loader.TransferLeadframeFromTesterToLoader(none);
            // The strip is already back, so no strip waits at the tester.
            Assert.Throws<LeadframeLoaderException>(() => loader.PrepareTransferLeadframeFromTesterToLoader(null, none));
            loader.TransferLeadframeFromLoaderToTester(null, null, 1, none);

            loader.DischargeMagazine(none);
            Assert.Throws<ErrorLoadingLeadframeException>(() => loader.TransferLeadframeFromLoaderToTester(null, null, 2, none));
        }
    }
}
