/*
 * Checks the SEMI E10 to stack-light mapping. A mapper built without a dialog service and filled
 * with the default E10 tables turns each sub-state into the segments to light. Its configuration,
 * and a stack-light state's mode, survive an XML save and load. Segments renders a state as
 * id:colour pairs sorted by segment, with * for blinking and off for a null state, so each
 * expectation is one string.
 */
using System;
using System.Linq;
using System.Text;
using WELRORA.SemiE10SystemStateManager;
using WELRORA.UtilsManaged;
using Xunit;

namespace WELRORA.SigmaInterfaces.Tests
{
    // SystemStateManager itself has WPF members and does not load under Mono; the SEMI E10 rules
    // it applies to the stack light are those of the mapper tested here.
    public class StacklightMappingTests
    {
        private static SemiE10ToStacklightStateMapper CreateSemiE10Mapper()
        {
            // null is cast to IDialogService, so the constructor taking that interface is the one
            // called.
            var mapper = new SemiE10ToStacklightStateMapper((IDialogService)null);
            // Loads the default SEMI E10 lookup tables that every test here starts from.
            mapper.InitializeAccordingToSemiE10();
            return mapper;
        }

        /// <summary>
        /// Ordering by SegmentId makes the string independent of segment order; a blinking green
        /// segment 2, for example, gives 2:Green*.
        /// </summary>
        private static string Segments(IStacklightState state) =>
            state == null ? "off" : string.Join(" ", state.Segments.OrderBy(s => s.SegmentId).Select(s => $"{s.SegmentId}:{s.SegmentColor}{(s.Blink ? "*" : "")}"));

        [Fact]
        public void SemiE10StatesShowTheirColours()
        {
            var mapper = CreateSemiE10Mapper();

            // Unscheduled breakdown lights segment 0 red.
            Assert.Equal("0:Red", Segments(mapper.StacklightStateFromSubState(SystemStateSubStateUnscheduledDownTime.BreakDown)));
            Assert.Equal("1:Yellow", Segments(mapper.StacklightStateFromSubState(SystemStateSubStateScheduledDownTime.PreventiveMaintenance)));
            Assert.Equal("1:Yellow", Segments(mapper.StacklightStateFromSubState(SystemStateSubStateStandbyTime.NoOperator)));
            Assert.Equal("2:Green*", Segments(mapper.StacklightStateFromSubState(SystemStateSubStateProductiveTime.SemiAutomaticOperation)));
            Assert.Equal("3:Blue", Segments(mapper.StacklightStateFromSubState(SystemStateSubStateProductiveTime.FullyAutomaticOperation)));
            // Leaving a category shows nothing for it.
            Assert.Equal("off", Segments(mapper.StacklightStateFromSubState(SystemStateSubStateStandbyTime.OutOfStandByTime)));
            Assert.Equal("off", Segments(mapper.StacklightStateFromSubState(SystemStateSubStateUnscheduledDownTime.OutOfUnscheduledDownTime)));
        }

        [Fact]
        public void SubstateWithoutMappingIsRefused()
        {
            var mapper = CreateSemiE10Mapper();

            // MachineStarting has no entry in the SEMI E10 default mapping.
            Assert.Throws<ArgumentException>(() => mapper.StacklightStateFromSubState(SystemStateSubStateUnscheduledDownTime.MachineStarting));
        }

        [Fact]
        public void MappingSurvivesSaveAndLoad()
        {
            var mapper = CreateSemiE10Mapper();
            // Adds a NotLoggedIn row to the standby table, so the round trip must carry a custom
            // entry as well as the defaults.
            mapper.LookupStructsStandbyTime.Add(new LookupStructStandbyTime { SubState = SystemStateSubStateStandbyTime.NotLoggedIn, LookupString = "Simply blue" });

            var loaded = new SemiE10ToStacklightStateMapper((IDialogService)null);
            // The output of GetConfiguration feeds straight into SetConfiguration of a fresh
            // mapper.
            loaded.SetConfiguration(mapper.GetConfiguration());

            Assert.True(mapper.Equals(loaded));
            // The custom lookup string resolves to segment 3 lit blue.
            Assert.Equal("3:Blue", Segments(loaded.StacklightStateFromSubState(SystemStateSubStateStandbyTime.NotLoggedIn)));
        }

        [Fact]
        public void StateKeepsItsModeThroughSaveAndLoad()
        {
            var loaded = new StacklightState.StacklightState();
            // Writes a state with mode 2 under a State root and reads it into a new state.
            XmlUtils.SetConfiguration(XmlUtils.GetConfiguration(new StacklightState.StacklightState { Mode = (tBalluffMode)2 }.WriteXml, "State"), loaded.ReadXml, "State");
            var old = new StacklightState.StacklightState();
            // Older XML that holds DirTopDown but no Mode element.
            XmlUtils.SetConfiguration(Encoding.UTF8.GetBytes("<State><DirTopDown>True</DirTopDown></State>"), old.ReadXml, "State");

            Assert.Equal((tBalluffMode)2, loaded.Mode);
            // A missing Mode leaves the enum default, so older files still load.
            Assert.Equal(default(tBalluffMode), old.Mode);
        }
    }
}
