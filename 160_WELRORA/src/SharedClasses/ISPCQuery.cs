/*
 * A stored query with its name, report name, serialized query and unit settings as byte arrays,
 * plus creation and modification timestamps.
 */
namespace WELRORA.SharedClasses
{
    using System;
    using WELRORA.CondorSigma;

    public interface ISPCQuery
    {
        int QueryNr { get; set; }

        string Name { get; set; }

        DateTime CreationDate { get; }

        TimeSpan CreationTime { get; }

        DateTimeOffset CreationDateTime { get; }

        DateTime ModificationDate { get; }

        TimeSpan ModificationTime { get; }

        /// <summary>
        /// Only ModificationDateTime is settable; the split date and time members are get-only.
        /// </summary>
        DateTimeOffset ModificationDateTime { get; set; }

        bool UseCurrentUsersUnitSettings { get; set; }

        byte[] UnitSettings { get; set; }

        string ReportName { get; set; }

        byte[] StoredQuery { get; set; }
    }
}
