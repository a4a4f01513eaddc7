/*
 * Read-only snapshot of a tester's settings at one history number, as referenced by measurements.
 */
namespace WELRORA.SharedClasses
{
    using System;

    public interface ISPCTesterHistory
    {
        int HistoryNr { get; }

        string SerialNr { get; }

        DateTimeOffset ModificationDateTime { get; }

        string Description { get; }

        string Location { get; }

        string Code { get; }

        byte[] TesterSetting { get; }
    }
}
