using System.Collections.ObjectModel;
using System.Linq;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged45;

namespace WELRORA.SPCModel.ViewModels
{
    /// <summary>
    /// The result code group editor: the groups from the database, and the shared editor state and
    /// commands that act on the selected group and its result codes.
    /// </summary>
    public class ViewModelResultcodeGroupEditor : SimpleINotifyPropertyChangedImplementation
    {
        public ObservableCollection<ISPCResultcodeGroup> AvailableSPCResultcodeGroups { get; } = new ObservableCollection<ISPCResultcodeGroup>();
        public ResultcodeGroupEditorSettings Settings => AvailableSPCModelCollections.ResultcodeGroupEditorSettings;
        public ObservableCollection<ResultcodeWithPicture> AvailableResultcodesWithPicture => AvailableSPCModelCollections.AvailableResultcodesWithPicture;
        public ResultcodeCommands Commands => ResultcodeCommands.AvailableResultcodeCommands;
        public ResultcodeEditCommands EditCommands => ResultcodeEditCommands.Instance;

        public ViewModelResultcodeGroupEditor()
        {
            LoadResultcodeGroups();
        }

        /// <summary>
        /// Reads the groups again; the first one is selected when none is.
        /// </summary>
        public void LoadResultcodeGroups()
        {
            AvailableSPCResultcodeGroups.Clear();
            var groups = SPCModel.GetSPCDataProviderInterface()?.GetAllSPCResultcodeGroupsWithNone();
            if (groups == null)
            {
                return;
            }
            foreach (ISPCResultcodeGroup group in groups)
            {
                AvailableSPCResultcodeGroups.Add(group);
            }
            if (Settings.SelectedSPCResultcodeGroup == null)
            {
                Settings.SelectedSPCResultcodeGroup = AvailableSPCResultcodeGroups.FirstOrDefault();
            }
        }
    }
}
