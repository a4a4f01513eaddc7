using System.Collections.ObjectModel;

namespace WELRORA.SPCModel.ViewModels
{
    /// <summary>
    /// The collections and editor state that the result code group editor, its commands and its
    /// views share: one instance of each for the whole module.
    /// </summary>
    public static class AvailableSPCModelCollections
    {
        public static ResultcodeGroupEditorSettings ResultcodeGroupEditorSettings { get; } = new ResultcodeGroupEditorSettings();

        /// <summary>
        /// The result codes of the group selected in <see cref="ResultcodeGroupEditorSettings"/>.
        /// </summary>
        public static ObservableCollection<ResultcodeWithPicture> AvailableResultcodesWithPicture { get; } = new ObservableCollection<ResultcodeWithPicture>();
    }
}
