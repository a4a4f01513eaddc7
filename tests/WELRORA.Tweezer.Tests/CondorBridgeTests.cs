using System.Configuration;
using System.Linq;
using c;
using WELRORA.CondorCommunication;
using Xunit;

namespace WELRORA.Tweezer.Tests
{
    // 058, the bridge of the native (Clarion) host to the older Condor line: the host holds up to three
    // Condor channels by handle, an index 0..2 into the bridge's table.
    public class CondorBridgeTests
    {
        [Fact]
        public void HandlesAreTheSlotsOfAtMostThreeChannels()
        {
            Assert.Throws<WrongHandleException>(() => HolderForGlobals.Wait(3));
            Assert.Throws<WrongHandleException>(() => HolderForGlobals.Ok(-1));
            Assert.Throws<NoHandleFoundException>(() => HolderForGlobals.Status(0));

            // With no Condor here the channels come from the simulator, as the setting fallbackToSimulator
            // says. (Mono's settings provider reads no test assembly config, so it is set here.)
            var settings = (SettingsBase)typeof(CommunicationFactory).Assembly.GetType("WELRORA.CondorCommunication.Settings").GetProperty("Default").GetValue(null);
            settings["fallbackToSimulator"] = true;
            int[] handles = Enumerable.Range(0, 4).Select(_ => Get()).ToArray();
            Assert.Equal(new[] { 0, 1, 2, -1 }, handles);
            Assert.True(HolderForGlobals.Ok(2));

            // A released handle is empty and is the next one handed out.
            HolderForGlobals.ReleaseCondorCommunicationChannel(1);
            Assert.Throws<NoHandleFoundException>(() => HolderForGlobals.Ok(1));
            Assert.Equal(1, Get());

            foreach (int handle in new[] { 0, 1, 2 })
            {
                HolderForGlobals.ReleaseCondorCommunicationChannel(handle);
            }
        }

        private static int Get() => HolderForGlobals.GetCondorCommunicationChannel(0x378, EnCondorCommunicationOptions.Automatic, "LPT1");
    }
}
