/*
 * Edits the UI authorisations of one user group. The three-argument constructor loads the group's
 * stored authorisations, or copies the software's when none are stored, and syncs them with the
 * software set. It then binds them to a grid grouped by UCText. The toggle buttons flip the
 * visibility or enabled flag of the selected row in memory. OK writes the authorisations to the
 * repository, saves them, and applies them to the running software when the logged-on user belongs
 * to this group; the static UserGroupConfirmed tells the caller that OK completed.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Diagnostics;
using WELRORA.SharedClasses;
using WELRORA.SharedClasses.Users;
using WELRORA.SPCDatabase;
using WELRORA.UtilsManaged;
using WELRORA.SigmaInterfaces;
using WELRORA.DatabaseFunctionality.TesterRepository;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
    public partial class WindowUserGroupSettings : Window
    {
        /// <summary>
        /// Shared by all instances; the constructor resets it to false, and only a successful OK
        /// sets it to true.
        /// </summary>
        public static bool UserGroupConfirmed { get; set; }
        private UGRP_UserGroups _userGroup;
        private readonly User _currentuser;
        private readonly UserInterfaceAuthorisations _groupAuthorisations;
        private readonly SoftwareUserInterfaceAuthorisations _softwareAuthorisations;
        private readonly ITesterRepository _repository;

        public WindowUserGroupSettings()
        {
            InitializeComponent();
            UserGroupConfirmed = false;
        }

        #region Constructors

        /// <summary>
        /// Chains to the parameterless constructor first, so the controls exist and the flag is
        /// reset before the fields are filled. Only this constructor sets the readonly fields.
        /// </summary>
        public WindowUserGroupSettings(Window owner, UGRP_UserGroups userGroup, SoftwareUserInterfaceAuthorisations softwareAuthorisations)
            : this()
        {
            this.Owner = owner;

            Context context = Context.GetInstance();
            IMachineParameters machineParameters = context.MachineParameters;
            _repository = context.TesterRepository;

            _currentuser = machineParameters.CurrentUser as User;
            _softwareAuthorisations = softwareAuthorisations;
            _userGroup = userGroup;
            _groupAuthorisations = _repository.GetUserGroupAuthorisations(userGroup);

            // With no stored authorisations, the group starts from a copy of the software's.
            // Otherwise the stored list is replaced by the result of syncing it with the software
            // set.
            if (_groupAuthorisations == null)
            {
                Trace.WriteLine("Group authorisations are not available.");
                _groupAuthorisations = new UserInterfaceAuthorisations();
                _groupAuthorisations.Authorisations = softwareAuthorisations.CopyUserInterfaceAuthorisationsFromSoftware();
            }
            else
            {
                Trace.WriteLine("Group authorisations are available and will be synced.");
                _groupAuthorisations.Authorisations = softwareAuthorisations.SyncGroupAuthorisationsWithSoftwareAuthorisations(_groupAuthorisations);
            }

            this.DataContext = userGroup;
            stackLevel.DataContext = _groupAuthorisations;

            comboUserLevel.ItemsSource = GetAllowedLevels();
            Xceed.Wpf.DataGrid.DataGridCollectionViewSource cvs = new Xceed.Wpf.DataGrid.DataGridCollectionViewSource();
            cvs.Source = _groupAuthorisations.Authorisations;
            // Rows are grouped by their UCText value, one section per distinct value.
            cvs.GroupDescriptions.Add(new Xceed.Wpf.DataGrid.DataGridGroupDescription("UCText"));
            dbEditAuthorisations.ItemsSource = cvs.View;
        }

        #endregion Constructors

        /// <summary>
        /// Returns the three operator levels offered for a group, in the order the combo box lists
        /// them.
        /// </summary>
        static List<EnOperatorLevel> GetAllowedLevels()
        {
            List<EnOperatorLevel> result = new List<EnOperatorLevel>(3)
            {
                EnOperatorLevel.Engineer,
                EnOperatorLevel.Operator,
                EnOperatorLevel.Supervisor,
            };
            return result;
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The field is replaced by the group the repository returns. The changes must be
                // saved before the running software is touched; an exception skips everything
                // below, leaving the window open and UserGroupConfirmed false.
                _userGroup = _repository.SetUserGroupAuthorisations(_userGroup, _groupAuthorisations);
                _repository.SavePendingChanges();

                //if we have modified the authorizations for our own user group, then we should sync those changes with the software authorizations.
                //we need this synchronization for our current user who is currently logged on to the machine.
                if (_groupAuthorisations != null && _currentuser != null)
                {
                    USER_Users user = _repository.TryGetUserFromUserName(_currentuser.Name);
                    if (user != null)
                    {
                        // Compares the user's nullable group number with the group's, so a user
                        // without a group never matches. Only members of the edited group get
                        // their live authorisations updated.
                        if (user.USER_UserGroupNr == (byte?)_userGroup.UGRP_UserGroupNr)
                        {
                            Trace.WriteLine("Software authorisations are synced with group authorisations.");
                            _softwareAuthorisations.SyncSoftwareAuthorisationsWithGroupAuthorisations(_groupAuthorisations);
                            foreach (UIAuthorisation a in _softwareAuthorisations.Authorisations)
                            {
                                Trace.WriteLine(a.ToString());
                            }
                        }
                    }
                }
                UserGroupConfirmed = true;
                this.Close();
            }
            catch (Exception ex)
            {
                ex.HandleException(false);
            }
        }

        private void ButtonChangeVisibility_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                UIAuthorisation selauth = dbEditAuthorisations.SelectedItem as UIAuthorisation;
                if (selauth != null)
                {
                    // Visible becomes Collapsed; any other value, including Hidden, becomes
                    // Visible.
                    selauth.UAVisibility = selauth.UAVisibility == System.Windows.Visibility.Visible ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                ex.HandleException(false);
            }
        }

        private void ButtonChangeEnabled_Clicked(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                UIAuthorisation selauth = dbEditAuthorisations.SelectedItem as UIAuthorisation;
                if (selauth != null)
                {
                    // XOR with true flips the flag, so true becomes false and false becomes true.
                    selauth.UAEnabled ^= true;
                }
            }
            catch (Exception ex)
            {
                ex.HandleException(false);
            }
        }

    }
}
