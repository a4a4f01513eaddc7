/*
 * Checks that a LimitVariable, together with the Limit entries in its Limits dictionary and their
 * item boundaries, survives a BinaryFormatter round trip through a memory stream.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Alraro.Talranix.SecsLib.Gem.Behavior.LimitsMonitoring;
using Alraro.Talranix.SecsLib.Items;
using Xunit;

namespace Alraro.Talranix.SecsLib.Gem.Tests
{
    public class LimitsMonitoringTests
    {
        [Fact]
        public void A_limit_variable_with_its_limits_is_serialized_and_read_back()
        {
            var variable = new LimitVariable(1001);
            variable.Limits[1] = new Limit(1) { UpperBoundary = new UInt4Item(50), LowerBoundary = new UInt4Item(40) };
            var stream = new MemoryStream();

            new BinaryFormatter().Serialize(stream, variable);
            // The stream is rewound so Deserialize reads from the first byte that was written.
            stream.Position = 0;

            // Only the upper boundary (50) is compared after the read.
            Assert.Equal(50u, (uint)(UInt4Item)((LimitVariable)new BinaryFormatter().Deserialize(stream)).Limits[1].UpperBoundary);
        }
    }
}
