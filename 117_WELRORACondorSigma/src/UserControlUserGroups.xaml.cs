using System;
using System.Windows;
using System.Windows.Controls;
using WELRORA.DatabaseFunctionality.TesterRepository;
using WELRORA.SharedClasses.Users;
using WELRORA.SPCDatabase;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// The user groups screen: lists the user groups; for the selected group the admin sets, in
    /// <see cref="WindowUserGroupSettings"/>, which of the software's UI elements
    /// (<see cref="UIAuthorisation"/> entries) its users see and may use, and saves them.
    /// </summary>
    public partial class UserControlUserGroups : UserControl
    {
        private readonly ITesterRepository repository;
        private readonly SoftwareUserInterfaceAuthorisations softwareAuthorisations;

        public UserControlUserGroups(SoftwareUserInterfaceAuthorisations softwareAuthorisations)
        {
            InitializeComponent();
            this.softwareAuthorisations = softwareAuthorisations;
            repository = Context.GetInstance().TesterRepository;
            dataGridUserGroups.ItemsSource = repository.GetAllUserGroups();
        }

        private void buttonEditUserGroup_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                var userGroup = dataGridUserGroups.SelectedItem as UGRP_UserGroups;
                if (userGroup != null)
                {
                    // The window stores the group's authorisations itself when confirmed.
                    new WindowUserGroupSettings(Window.GetWindow(this), userGroup, softwareAuthorisations).ShowDialog();
                    dataGridUserGroups.ItemsSource = repository.GetAllUserGroups();
                }
            }
            catch (Exception ex)
            {
                ex.HandleException(false);
            }
        }
    }
}
