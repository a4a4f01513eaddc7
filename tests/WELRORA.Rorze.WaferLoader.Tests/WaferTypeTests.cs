using System;
using Xunit;

namespace WELRORA.Rorze.WaferLoader.Tests
{
    // WaferLoader itself implements ILaunchableAssembly, whose members carry WPF types, so Mono cannot
    // load it (nor the 105 simulator); the rule beneath PrepareToReceiveWafer is tested here.
    public class WaferTypeTests
    {
        [Fact]
        public void WaferTypeNamedByTheLoaderDecidesWhetherThePinsLiftTheWafer()
        {
            Assert.True(WaferTypeHelper.WaferType2LiftWafer(WaferTypeHelper.a2WaferType("n")));
            Assert.False(WaferTypeHelper.WaferType2LiftWafer(WaferTypeHelper.a2WaferType("F")));
            Assert.Equal("F", WaferTypeHelper.WaferType2a(WaferType.Framed));
            Assert.Throws<ApplicationException>(() => WaferTypeHelper.a2WaferType("X"));
            Assert.Throws<ApplicationException>(() => WaferTypeHelper.WaferType2LiftWafer(WaferType.Unknown));
        }
    }
}
