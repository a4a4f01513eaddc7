using System.Threading.Tasks;
using WELRORA.WaferPusher;
using Xunit;

namespace WELRORA.WaferHandling.Tests
{
    // WaferPusher and WaferCleaner carry WPF members and do not load under Mono; the waits the
    // pusher's moves rest on are SinglePusher's, tested here.
    public class WaferPusherTests
    {
        [Fact]
        public void PusherWaitsForItsSensorAndStopsWithoutIt()
        {
            var pusher = new SinglePusher("12\"");
            Task.Delay(300).ContinueWith(_ => pusher.PusherDown = true);
            pusher.WaitArrival(goDown: true, maxWaitTime: 5);
            Assert.True(pusher.PusherDown);

            // The up sensor never comes.
            var timeout = Assert.Throws<WaferPusherException>(() => pusher.WaitArrival(goDown: false, maxWaitTime: 0.6));
            Assert.Equal((int)ApplicationErrorsWaferPusher.TimeoutWaitingForWaferPusherUp, timeout.ErrorNumber);

            pusher.PusherUp = true;
            var both = Assert.Throws<WaferPusherException>(() => pusher.CheckBothSensors());
            Assert.Equal((int)ApplicationErrorsWaferPusher.UpAndDownSensorsPusherAreBothSet, both.ErrorNumber);
        }
    }
}
