/*
 * Editable record of one tester, keyed by serial number, with serialized settings;
 * ISPCTesterHistory is its read-only history counterpart.
 */
namespace WELRORA.SharedClasses
{
    using System;

    public interface ISPCTesterSettings
    {
        int TesterSettingNr { get; set; }

        string SerialNr { get; set; }

        DateTimeOffset CreationDateTime { get; }

        DateTimeOffset ModificationDateTime { get; set; }

        string Description { get; set; }

        string Location { get; set; }

        string Code { get; set; }

        byte[] TesterSetting { get; set; }

        bool Filtered { get; set; }
    }
}
