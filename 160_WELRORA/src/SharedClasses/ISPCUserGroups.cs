/*
 * One user group with a byte number, so at most 256 groups, a name, serialized authorizations and
 * a Filtered flag.
 */
namespace WELRORA.SharedClasses
{
    using System;

    public interface ISPCUserGroups
    {
        byte UserGroupNr { get; set; }

        string UserGroupName { get; set; }

        DateTimeOffset CreationDateTime { get; }

        DateTimeOffset ModificationDateTime { get; set; }

        byte[] Authorizations { get; set; }

        bool Filtered { get; set; }
    }
}
