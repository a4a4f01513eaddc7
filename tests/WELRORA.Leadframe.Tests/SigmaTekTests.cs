using System.Collections.Generic;
using WELRORA.SigmaTek.Base;
using WELRORA.SigmaTek.ControlHighForceEngine;
using Xunit;

namespace WELRORA.Leadframe.Tests
{
    // SigmaTekBase (the PLC link: connect, read, write, offline) holds a WPF UserControl and every
    // SigmaTekServer declares a WPF UIElement, so neither loads under Mono. The PLC variables
    // beneath them are tested here: how a raw 32-bit value from the PLC becomes a typed value, and
    // how the high-force engine's system master (126) turns the PLC's state word into safety events.
    public class SigmaTekTests
    {
        private sealed class SystemMasterEvents : ISystemMasterEventHandler
        {
            public readonly List<string> Events = new List<string>();
            public void HandleEventEmergencyActive(bool flagIsSet) => Events.Add($"Emergency {flagIsSet}");
            public void HandleEventGuardsOpenRequest(bool flagIsSet) => Events.Add($"OpenRequest {flagIsSet}");
            public void HandleEventGuardsOk(bool flagIsSet) => Events.Add($"GuardsOk {flagIsSet}");
            public void HandleEventUnsafe(bool @unsafe) => Events.Add($"Unsafe {@unsafe}");
            public bool HandleEventSlowSpeedModeActive(bool flagIsSet) { Events.Add($"SlowSpeed {flagIsSet}"); return flagIsSet; }
        }

        [Fact]
        public void PlcStateWordGivesOneSafetyEventPerChangedFlag()
        {
            var events = new SystemMasterEvents();
            ISystemMasterEventHandler handler = events;
            var systemState = new SigmaTekObjectSystemState(in handler) { ObjectName = "SystemState" };

            systemState.Update((uint)(tSystemState.SystemSafe | tSystemState.EmergencyOk | tSystemState.GuardsOk));
            systemState.Update((uint)(tSystemState.SystemSafe | tSystemState.EmergencyOk | tSystemState.GuardsOk));
            systemState.Update((uint)tSystemState.GuardsOpenRequest);

            Assert.Equal(new[]
            {
                "Emergency False", "GuardsOk True",
                "Emergency True", "OpenRequest True", "GuardsOk False", "Unsafe True",
            }, events.Events);
        }

        [Fact]
        public void RawPlcValuesTakeTheTypeOfTheirObject()
        {
            var signed = new SigmaTekObjectInt();
            var position = new SigmaTekObjectDouble();
            var flag = new SigmaTekObjectBoolean();

            signed.Update(0xFFFFFFFF);
            position.Update(0xFFFFFC18);
            flag.Update(2);

            Assert.Equal(-1, signed.Value);
            Assert.Equal(-1000.0, position.Value);
            Assert.True(flag.Value);
        }
    }
}
