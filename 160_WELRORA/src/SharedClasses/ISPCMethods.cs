/*
 * Editable SPC method record, filterable by tester and user group, that raises property change
 * notifications; its result code, result code group and form are held as numbers alongside display
 * names.
 */
namespace WELRORA.SharedClasses
{
    using System;
    using System.ComponentModel;

    public interface ISPCMethods : ISPCContainsFilteredForTester, ISPCContainsFilteredForUserGroup, INotifyPropertyChanged
    {
        int MethodNr { get; set; }

        string MethodName { get; set; }

        string MethodType { get; set; }

        bool Destructive { get; set; }

        int? ResultcodeGroupNr { get; set; }

        string ResultcodeGroupName { get; set; }

        bool AutoResultcode { get; set; }

        /// <summary>
        /// A long, matching ISPCResultcode.Index, while ResultcodeNr is a byte like
        /// ISPCResultcode.CodeNr.
        /// </summary>
        long? ResultcodeIndex { get; set; }

        byte? ResultcodeNr { get; set; }

        string ResultcodeDestription { get; set; }

        /// <summary>
        /// Denotes wether this method can be chosen in automation-mode. (not standard SIGMA)
        /// </summary>
        bool AutomationMethod { get; set; }

        DateTimeOffset CreationDateTime { get; }

        DateTimeOffset ModificationDateTime { get; }

        /// <summary>
        /// force to show in graph
        /// </summary>
        double? MaxForceRange { get; set; }

        int FormNr { get; set; }

        int OrderNr { get; set; }

        /// <summary>
        /// The only member here that takes creation and modification values, since both
        /// DateTimeOffset properties are get-only.
        /// </summary>
        void SetDateTime(int? creationdate, int? creationtime, int? modificationdate, int? modificationtime);
    }
}
