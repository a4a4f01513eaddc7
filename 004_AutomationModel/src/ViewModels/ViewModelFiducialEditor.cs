using AutomationModel.Entries;
using WELRORA.Wpf.MVVM;

namespace AutomationModel.ViewModels
{
    /// <summary>
    /// View model of <see cref="Views.ViewWindowFiducialEditor"/> for one fiducial entry.
    /// </summary>
    public class ViewModelFiducialEditor : ViewModelBase
    {
        public ViewModelFiducialEditor(SetFiducialEntry setFiducialEntry, IndexedAutomationEntry indexedAutomationEntry)
        {
            SetFiducialEntry = setFiducialEntry;
            IndexedAutomationEntry = indexedAutomationEntry;
        }

        public SetFiducialEntry SetFiducialEntry { get; }

        public IndexedAutomationEntry IndexedAutomationEntry { get; }

        /// <summary>
        /// True once the operator confirmed the fiducial settings; false when the editor was closed otherwise.
        /// </summary>
        public bool SettingsConfirmed { get; set; }
    }
}
