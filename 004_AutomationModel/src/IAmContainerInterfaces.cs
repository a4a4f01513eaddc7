/*
 * Contracts for container entries. IAmContainer only reports a start position, while
 * IAmContainerReference adds the child entry list, a change event, and repeat counting through
 * get, reset, set-current and end checks. It also covers inserting entries, fiducial lookup by
 * name, and a way to decide whether an exception may be swallowed so the next leadframe can
 * continue.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using AutomationModel.Entries;
using AutomationModel.Matrices;
using WELRORA.MoveApi;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;

namespace AutomationModel
{
    public interface IAmContainer
    {
        Position GetStartPosition();
    }

    public interface IAmContainerReference
    {
        Position GetStartPosition();
        bool IsExpanded { get; set; }
        List<AutomationEntry> AutomationEntries { get; }
        bool IsFiducial();
        bool SupportsAdd();
        AutomationEntryContainer GetContainer();
        int GetNrOfRepeats();
        void ResetRepeatNr();
        bool EndRepeatingExecution();
        string SetCurrentRepeatNr(int repeatNr);
        /// <summary>
        /// nextTo and after let a new entry be placed relative to an existing one instead of at a
        /// default spot.
        /// </summary>
        int AddAutomationEntry(AutomationEntry entry, AutomationEntry nextTo = null, bool after = false);
        void PrepareImageProcessing();
        SetFiducialEntry GetFiducial(string name);

        event NotifyCollectionChangedEventHandler CollectionChanged;

        void LoadContainerLists();

        bool ExceptionMayBeSwallowedToContinueWithNextLeadframe(WELRORAApplicationException ex);
    }
}
