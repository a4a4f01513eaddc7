/*
 * A move step like MoveEntry that adds the run settings' CurrentOffset to the calculated absolute
 * target. It throws an OffsetNotSet error when no offset is present and skips the base move's
 * alignment-height adjustment. Called through this type, its useSafeZHeight parameter defaults to
 * false.
 */
using System;
using WELRORA.SharedClasses;
using WELRORA.MoveApi;
using System.Threading.Tasks;
using System.Xml.Serialization;
using AutomationModel.Helpers;
using AutomationModel.Services;

namespace AutomationModel.Entries
{
    [Serializable]
    public class MoveWithOffsetEntry : MoveEntry
    {
        [XmlIgnore]
        public override string TypeName { get { return Resources.Move_with_offset; } }

        public MoveWithOffsetEntry() { CommandType = (byte)ENAutomationCommandTypes.MoveWithOffset; }

        public override Task ExecuteAsync(IndexedAutomationEntry indexedentry, bool useSafeZHeight = false, bool error = false)
        {
            var tester = GetTester();
            var rs = GetActiveRunSettings();

            SetLogAutomationMessage(string.Format("Moving from stage position {0} to tool position", tester.CurrentStagePosition));

            Parent.ToToolStagePosition(false);

            // The offset is checked after the switch to tool stage position, so a missing offset
            // fails after that switch but before any move.
            Position offset = GetActiveRunSettings().CurrentOffset;
            if (offset == null) throw new RunAutomationException("No Offset defined for MoveWithOffset", 
                AutomationApplicationErrors.OffsetNotSet);

            Position absolutecalcpos = CalculateMoveHelpersForIndexedItems.CalculateMove(indexedentry, false);
            if (absolutecalcpos != null)
                 TesterServices.GotoPosition(
                    tester,
                    rs,
                    Parent.EasyAutomation,
                    this,
                    Position.Add(absolutecalcpos, offset),
                    HighSpeedMove ? rs.MaxSpeed : rs.LowSpeed, useSafeZHeight, Spread, HomePAxis);
            return Task.CompletedTask;
        }

        public override string ToString()
        {
            return "Move with offset entry, " + Parameters();
        }
    }
}
