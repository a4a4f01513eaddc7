/*
 * Bundles an entry type's display name and tooltip with an AutomationEntry instance as bindable
 * view-model data.
 */
using AutomationModel.Entries;
using WELRORA.UtilsManaged45;

namespace AutomationModel.ViewModels
{
    public class AutomationEntryWithTypeName : SimpleINotifyPropertyChangedImplementation
    {
        public string EntryTypeName { get; set; }

        public string EntryTypeTooltip { get; set; }

        public AutomationEntry NewEntry { get; set; }
    }
}
