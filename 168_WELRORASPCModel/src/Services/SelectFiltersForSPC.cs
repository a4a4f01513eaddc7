/*
 * Opens modal dialogs for choosing testers or user groups for an SPC filter. The choice is written
 * back to the filter only when the dialog is confirmed.
 */
using WELRORA.SharedClasses;
using WELRORA.SPCModel.ViewModels;
using WELRORA.SPCModel.Views;

namespace WELRORA.SPCModel.Services
{

    /// <summary>
    /// For Filtering the SPCs
    /// </summary>
    public static class SelectFiltersForSPC
    {
        /// <summary>
        /// For selecting Testers in Dialog
        /// </summary>
        /// <param name="spcfilter"></param>
        public static void ShowTesterSelection(ISPCContainsFilteredForTester spcfilter)
        {
            var viewmodel = new ViewModelTesterSelection(spcfilter);
            var wrp = new ViewTestersSelection
            {
                DataContext = viewmodel
            };
            bool? dialogok = wrp.ShowDialog();
            // ShowDialog gives a nullable result, and only true saves. A false or null result
            // leaves the filter unchanged.
            if (dialogok.HasValue && dialogok.Value)
                viewmodel.SaveTesterSelection(spcfilter);
        }

        /// <summary>
        /// For selecting Usergroups in Dialog
        /// </summary>
        /// <param name="spcgroupfilter"></param>
        public static void ShowUserGroupSelection(ISPCContainsFilteredForUserGroup spcgroupfilter)
        {
            var viewmodel = new ViewModelUserGroupSelection(spcgroupfilter);
            var wrp = new ViewUserGroupSelection
            {
                DataContext = viewmodel
            };
            bool? dialogok = wrp.ShowDialog();
            // Same rule for user groups: only a confirmed dialog calls SaveUserGroupSelection.
            if (dialogok.HasValue && dialogok.Value)
                viewmodel.SaveUserGroupSelection(spcgroupfilter);
        }
    }
}
