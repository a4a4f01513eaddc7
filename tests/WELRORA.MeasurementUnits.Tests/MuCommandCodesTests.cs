using System;
using System.Linq;
using System.Reflection;
using WELRORA.CondorSigmaMeasurementUnits;
using WELRORA.MeasurementUnitInterface;
using WELRORA.TesterInterface;
using Xunit;

namespace WELRORA.MeasurementUnits.Tests
{
    /// <summary>
    /// The MU class itself does not load under Mono (its base, BaseMUWithTypeInfo, has virtual
    /// members that return WPF elements), so its commands cannot be sent here. What lies beneath
    /// them is checked instead: the bytes its commands start with are the firmware's codes.
    /// </summary>
    public class MuCommandCodesTests
    {
        [Fact]
        public void MuCommandsCarryTheMeasurementUnitGroupAndFirmwareCommandCodes()
        {
            FieldInfo[] codes = typeof(MU).GetNestedType("MuCommandMessage", BindingFlags.NonPublic)
                .GetFields(BindingFlags.Public | BindingFlags.Static);

            byte header = (byte)codes.Single(f => f.Name == "HEADER").GetValue(null);
            var commands = codes.Where(f => f.Name.StartsWith("CMD_", StringComparison.Ordinal)).ToList();

            Assert.Equal((byte)commandGroups.MU, header);
            Assert.NotEmpty(commands);
            Assert.All(commands, f => Assert.True(Enum.IsDefined(typeof(commandGroupMU), (byte)f.GetValue(null)), f.Name));
        }
    }
}
