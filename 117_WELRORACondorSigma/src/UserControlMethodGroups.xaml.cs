/*
 * Lists the method groups from the repository, lets the user add, copy or delete a group after
 * confirming, and shows one checkbox per method that writes the method's membership in the
 * selected group straight to the repository. The repository and the method list are set once in
 * the tester constructor and shared by every handler. Each group change reloads the list through
 * LoadMethodGroups, whose new selection drives listMethodGroups_SelectionChanged to rebuild the
 * checkboxes. Edits to the group name go through the data binding and are written only when the
 * name box loses focus.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using WELRORA.DatabaseFunctionality;
using WELRORA.SharedClasses;
using WELRORA.SPCDatabase;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// The method groups screen (shown when EnableMethodGroups is on): lists the method groups,
    /// adds, copies, renames and deletes them, and ticks the methods each group holds. The method
    /// filter of the sensor's method selection offers these groups.
    /// </summary>
    public partial class UserControlMethodGroups : UserControl
    {
        private readonly CollectedDatabaseFunctions repository;
        private readonly List<METH_Methods> methods;

        /// <summary>
        /// Run first by the tester constructor, so the named controls exist before the list is
        /// filled.
        /// </summary>
        public UserControlMethodGroups()
        {
            InitializeComponent();
        }

        public UserControlMethodGroups(ITester tester)
            : this()
        {
            Context context = Context.GetInstance();
            repository = (CollectedDatabaseFunctions)context.TesterRepository;

            // With FilterOnTester off, all methods are listed regardless of tester serial number.
            string serialNumber = ((MachineParameters)context.MachineParameters).FilterOnTester ? tester?.SerialNumber : null;
            // The method list is read once here; the checkboxes and the delete loop use this list,
            // so methods added later are not offered until the control is created again.
            methods = repository.GetAllMethods(automationMethods: false, testerSerialNr: serialNumber);
            LoadMethodGroups(null);
        }

        private void LoadMethodGroups(MGRP_MethodGroups selected)
        {
            // The list is read again from the repository on every call, so inserted, copied or
            // deleted groups show up. Passing null leaves nothing selected, and the method
            // checkboxes are cleared.
            listMethodGroups.ItemsSource = repository.GetAllMethodGroups();
            listMethodGroups.SelectedItem = selected;
        }

        private void buttonNewMethodGroup_Click(object sender, RoutedEventArgs e)
        {
            // Logged before the try, so the press is logged even when the insert fails.
            Utils45.OperatorLogSend(this);
            try
            {
                // A group without a number is stored as a new one, named after the highest number.
                LoadMethodGroups(repository.InsertorCopyMethodGroup(new MGRP_MethodGroups()));
            }
            catch (Exception ex)
            {
                ex.HandleException(false);
            }
        }

        private void buttonCopyMethodGroup_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                if (listMethodGroups.SelectedItem is MGRP_MethodGroups group
                    && MessageBoxResult.Yes == Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this), string.Format(CondorSigma.Resources.F1_The_method_group_0_will_be_copied_Are_you_sure, group.MGRP_GroupName),
                        MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No))
                {
                    // The group returned by the copy becomes the selection, so its methods are
                    // shown at once.
                    LoadMethodGroups(repository.InsertorCopyMethodGroup(group));
                }
            }
            catch (Exception ex)
            {
                ex.HandleException(false);
            }
        }

        private void buttonDeleteMethodGroup_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                if (listMethodGroups.SelectedItem is MGRP_MethodGroups group
                    && MessageBoxResult.Yes == Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this), CondorSigma.Resources.F1_The_method_group_will_be_deleted_Are_you_sure,
                        MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No))
                {
                    // The group's methods reference it, so they leave it first.
                    foreach (METH_Methods method in methods)
                    {
                        // Every method in the list is taken out of the group, whether it was
                        // ticked or not.
                        repository.DeleteMethodinGroup(method.METH_MethodNr, group.MGRP_GroupNr);
                    }
                    repository.DeleteMethodGroup(group);
                    // Null selection clears the method checkboxes, because the deleted group can
                    // no longer be shown.
                    LoadMethodGroups(null);
                }
            }
            catch (Exception ex)
            {
                ex.HandleException(false);
            }
        }

        private void textMethodGroupName_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // The name box writes the selected group's name: it is stored when the box is left.
                repository.SavePendingChanges();
            }
            catch (Exception ex)
            {
                ex.HandleException(false);
            }
        }

        private void listMethodGroups_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Cleared before the type check, so with no group selected the method list is empty.
            listMethods.Items.Clear();
            if (!(listMethodGroups.SelectedItem is MGRP_MethodGroups group))
            {
                return;
            }

            try
            {
                foreach (METH_Methods method in methods)
                {
                    // Ticking a method puts it in the group, clearing it takes it out.
                    var checkBox = new CheckBox { Content = method.METH_MethodName, IsChecked = repository.CheckifMethodinGroupExists(method.METH_MethodNr, group.MGRP_GroupNr) };
                    // Each handler captures its own method and group. WPF has already toggled
                    // IsChecked when Click fires, so it holds the new state: ticking an unticked
                    // box inserts the membership, and unticking deletes it.
                    checkBox.Click += (_, __) =>
                    {
                        try
                        {
                            if (checkBox.IsChecked == true)
                                repository.InsertMethodinGroup(method.METH_MethodNr, group.MGRP_GroupNr);
                            else
                                repository.DeleteMethodinGroup(method.METH_MethodNr, group.MGRP_GroupNr);
                        }
                        catch (Exception ex)
                        {
                            // Each click handles its own exception, so a failed write leaves the
                            // other checkboxes working, although the box keeps the state it was
                            // toggled to.
                            ex.HandleException(false);
                        }
                    };
                    listMethods.Items.Add(checkBox);
                }
            }
            catch (Exception ex)
            {
                ex.HandleException(false);
            }
        }
    }
}
