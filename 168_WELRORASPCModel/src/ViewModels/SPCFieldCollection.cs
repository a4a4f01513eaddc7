using System.Collections.ObjectModel;
using WELRORA.SharedClasses;

namespace WELRORA.SPCModel.ViewModels
{
    /// <summary>
    /// This class is used to read in all available fields, ID and Header text, which will be used
    /// for creating AnimatedListBox elements.
    /// </summary>
    public static class SPCFieldCollection
    {
        /// <summary>
        /// Shared by the whole process and settable from anywhere; null until some caller assigns
        /// it.
        /// </summary>
        public static ObservableCollection<ISPCFields> AvailableFields { get; set; }
    }
}
