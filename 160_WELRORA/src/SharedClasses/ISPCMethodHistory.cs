/*
 * Read-only snapshot of a method as it stood at one history number; samples and measurements refer
 * to it through MethodHistory.
 */
namespace WELRORA.SharedClasses
{
    using System;

    public interface ISPCMethodHistory
    {
        int MethodNr { get; }

        int HistoryNr { get; }

        string MethodName { get; }

        DateTimeOffset ModificationDateTime { get; }

        /// <summary>
        /// Nullable here, unlike the plain bool Destructive on ISPCMethods.
        /// </summary>
        bool? Destructive { get; }

        int? ResultcodeGroupNr { get; }

        bool AutoResultcode { get; }

        long? ResultcodeIndex { get; }

        double? ForceRange { get; }

        int? UserHistoryNr { get; }

        int? MethodOrderNr { get; }

        string MethodType { get; }
    }
}
