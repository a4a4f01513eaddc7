/*
 * A WPF control that lets an operator browse, create, edit, copy and delete result code groups
 * kept in the tester repository. When it is loaded while its parent tab is selected, it reads
 * every group into a collection bound to the combo box and caches every result code. Each selected
 * group is then shown as a UserControlResultcodes view in a placeholder. The insert, copy and edit
 * handlers open a modal WindowResultcodeGroup for a group, then keep the bound collection and the
 * combo selection in step with the repository.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WELRORA.DatabaseFunctionality.TesterRepository;
using WELRORA.ResultCodesCore;
using WELRORA.SPCDatabase;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.SharedClasses;

namespace WELRORA.CondorSigma
{
    public partial class UserControlResultcodeGroup : UserControl
    {
        /// <summary>
        /// Bound through the combo box's DataContext. It stays null until the Loaded handler runs
        /// with the parent tab selected, and the insert, delete and copy handlers add to it or
        /// remove from it directly.
        /// </summary>
        private ObservableCollection<RCGR_ResultcodeGroups> _resultcodegroups;
        /// <summary>
        /// Result code cache passed to every UserControlResultcodes this control builds.
        /// LoadAllResultcodes replaces the instance, so views built earlier keep the older
        /// collection.
        /// </summary>
        private ObservableCollection<RCOD_Resultcodes> _resultcodes = new ObservableCollection<RCOD_Resultcodes>();
        private readonly ITesterRepository _repository;

        public UserControlResultcodeGroup()
        {
            InitializeComponent();

            Context context = Context.GetInstance();
            _repository = context.TesterRepository;
            // Export and import buttons are hidden as soon as the control is built; their click
            // handlers only log.
            foreach (UIElement element in new UIElement[] { btnExportResultcodeGroups, btnImportResultcodeGroups })
                element.Visibility = System.Windows.Visibility.Collapsed;
        }

        #region private methods
        /// <summary>
        /// Rebuilds the result code view on every combo selection change. A null selection, such as
        /// index -1 after the last group is deleted, leaves the previous view in the placeholder.
        /// </summary>
        private void LoadResultcodesPlaceholder(object sender, SelectionChangedEventArgs e)
        {
            Utils45.LogFunctionCall(this);

            try
            {
                if (comboResultcodeGroups.SelectedItem != null)
                {
                    RCGR_ResultcodeGroups rcgr = (RCGR_ResultcodeGroups)comboResultcodeGroups.SelectedItem;
                    groupPlaceholderResultcodes.Content = new UserControlResultcodes(rcgr, _resultcodes, null, true, true);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void LoadResultcodeGroupWindow(RCGR_ResultcodeGroups rcgr)
        {
            Utils45.LogFunctionCall(this);

            try
            {
                // Modal dialog owned by the window that hosts this control; callers read rcgr's
                // fields once ShowDialog returns.
                WindowResultcodeGroup wnd = new WindowResultcodeGroup(Window.GetWindow(this), rcgr);
                wnd.ShowInTaskbar = false;
                wnd.ShowDialog();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// No try/catch here, so repository exceptions reach the calling handler's catch. A null
        /// result keeps the current cache, and the second check only covers a field that is still
        /// null.
        /// </summary>
        private void LoadAllResultcodes()
        {
            var collection = _repository.GetAllResultcodes();
            if (collection != null)
                _resultcodes = new ObservableCollection<RCOD_Resultcodes>(collection);
            if (_resultcodes == null)
                _resultcodes = new ObservableCollection<RCOD_Resultcodes>();
        }

        #endregion

        #region Event handler methods

        private void UserControlResultcodeGroup_Loaded(object sender, RoutedEventArgs e)
        {
            Utils45.LogFunctionCall(this);

            // Data is fetched only when the parent tab is the selected one, and fetched again on
            // each Loaded event that passes this check.
            if (Utils.IsParentTabItemSelected(Parent))
                try
                {
                    var collection = _repository.GetAllResultcodeGroups();
                    if (collection == null)
                        _resultcodegroups = new ObservableCollection<RCGR_ResultcodeGroups>();
                    else
                        _resultcodegroups = new ObservableCollection<RCGR_ResultcodeGroups>(collection);

                    LoadAllResultcodes();

                    // Binding happens only after both collections are ready; any selection the
                    // combo already holds gets its view built directly below.
                    comboResultcodeGroups.DataContext = _resultcodegroups;

                    if (comboResultcodeGroups.SelectedItem != null)
                    {
                        RCGR_ResultcodeGroups rcgr = (RCGR_ResultcodeGroups)comboResultcodeGroups.SelectedItem;
                        groupPlaceholderResultcodes.Content = new UserControlResultcodes(rcgr, _resultcodes, null, true, true);
                    }

                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
        }

        private void Insert_ResultcodeGroup(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                // The repository creates the group row before the dialog is shown.
                var rcgr = _repository.InsertResultcodeGroup();
                if (rcgr != null)
                {
                    LoadResultcodeGroupWindow(rcgr);

                    // An empty description after the dialog closes counts as abandoned, so the new
                    // row is deleted from the repository instead of being added to the list.
                    if (rcgr.RCGR_ResultcodeGroupDescription != "")
                    {
                        _resultcodegroups.Add(rcgr);
                        comboResultcodeGroups.SelectedIndex = _resultcodegroups.IndexOf(rcgr);
                    }
                    else
                    {
                        _repository.DeleteResultcodeGroup(rcgr);
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void Delete_ResultcodeGroup(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                if (comboResultcodeGroups.SelectedItem != null)
                {
                    RCGR_ResultcodeGroups rcgr = (RCGR_ResultcodeGroups)comboResultcodeGroups.SelectedItem;

                    // No is the default button, so confirming deletion needs an explicit Yes.
                    if (MessageBoxResult.Yes == Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this), string.Format(CondorSigma.Resources.F1_The_resultcode_group_0_and_all_resultcodes_for_this_group_will_be_deleted_Are_you_sure, rcgr.RCGR_ResultcodeGroupDescription), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No, false))
                    {
                        // The repository row goes first, then the images for the group number,
                        // then the bound entry. Selecting Count - 1 picks the last remaining
                        // group: with 3 groups, deleting one leaves 2 and selects index 1, while
                        // deleting the only group gives -1.
                        _repository.DeleteResultcodeGroup(rcgr);
                        ResultCode.DeleteResultcodeGroupImages(rcgr.RCGR_ResultcodeGroupNr);
                        _resultcodegroups.Remove(rcgr);

                        comboResultcodeGroups.SelectedIndex = _resultcodegroups.Count() - 1;
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void Edit_ResultcodeGroup(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                RCGR_ResultcodeGroups resultcodeGroup = comboResultcodeGroups.SelectedItem as RCGR_ResultcodeGroups;
                if (resultcodeGroup != null)
                    LoadResultcodeGroupWindow(resultcodeGroup);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void Copy_ResultcodeGroup(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                RCGR_ResultcodeGroups rcgr = (RCGR_ResultcodeGroups)comboResultcodeGroups.SelectedItem;
                if (rcgr != null)
                {
                    // Yes is the default button here, unlike the delete prompt.
                    if (MessageBoxResult.Yes == Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this), string.Format(CondorSigma.Resources.F1_The_resultcode_group_0_and_all_resultcodes_for_this_group_will_be_copied_in_a_new_group_Are_you_sure, rcgr.RCGR_ResultcodeGroupDescription), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes, false))
                    {
                        // The copy gets its own group number; result codes and images are then
                        // duplicated from the source number to that number before the dialog opens
                        // for the copy.
                        RCGR_ResultcodeGroups rcgr_copy = _repository.CopyResultcodeGroup(rcgr);
                        _repository.CopyResultcodesFromTo(rcgr.RCGR_ResultcodeGroupNr, rcgr_copy.RCGR_ResultcodeGroupNr);
                        ResultCode.CopyResultcodeImagesFromTo(rcgr.RCGR_ResultcodeGroupNr, rcgr_copy.RCGR_ResultcodeGroupNr);
                        LoadResultcodeGroupWindow(rcgr_copy);
                        _resultcodegroups.Add(rcgr_copy);
                        // Refreshes the cache before the selection changes, so the view built for
                        // the copy includes the duplicated result codes.
                        LoadAllResultcodes();
                        comboResultcodeGroups.SelectedIndex = _resultcodegroups.IndexOf(rcgr_copy);
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Only logs the click; the button is collapsed in the constructor.
        /// </summary>
        private void btnExportResultcodeGroups_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
        }

        /// <summary>
        /// Only logs the click; the button is collapsed in the constructor.
        /// </summary>
        private void btnImportResultcodeGroups_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
        }
        #endregion
    }
}
