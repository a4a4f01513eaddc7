/*
 * Shows a picker filled with every user group from the tester repository and passes the chosen
 * group's number to the caller through the static UserGroupNr. The constructor resets UserGroupNr
 * to null, so it stays null unless OK is clicked with a group selected.
 */
using System.Windows;
using System.Collections.Generic;
using WELRORA.SPCDatabase;

namespace WELRORA.CondorSigma
{
    public partial class WindowSelectUserGroup : Window
    {
        MachineParameters machineParameters;
        public static byte? UserGroupNr = null;
        WELRORA.DatabaseFunctionality.TesterRepository.ITesterRepository repository;

        public WindowSelectUserGroup()
        {
            InitializeComponent();
            UserGroupNr = null;

            Context context = Context.GetInstance();
            machineParameters = context.MachineParameters as MachineParameters;
            repository = context.TesterRepository;
            List<UGRP_UserGroups> userGroupsList = repository.GetAllUserGroups();
            comboUserGroups.ItemsSource = userGroupsList;
            // Preselects the first group; if the list is empty, nothing is selected and OK leaves
            // UserGroupNr null.
            comboUserGroups.SelectedIndex = 0;

            ButtonOK.Click += (s, e) =>
            {
                var userGroup = comboUserGroups.SelectedItem as UGRP_UserGroups;
                if (userGroup != null)
                {
                    UserGroupNr = userGroup.UGRP_UserGroupNr;
                }
            };
        }
    }
}
