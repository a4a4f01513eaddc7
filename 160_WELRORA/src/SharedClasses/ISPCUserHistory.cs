/*
 * Read-only snapshot of a user at one history number, with group name and serialized settings and
 * authorisations.
 */
namespace WELRORA.SharedClasses
{
    using System;

    public interface ISPCUserHistory
    {
        int HistoryNr { get; }

        int UserNr { get; }

        string UserName { get; }

        string UserGroupName { get; }

        DateTimeOffset ModificationDateTime { get; }

        byte[] UserSettings { get; }

        byte[] Authorisations { get; }
    }
}
