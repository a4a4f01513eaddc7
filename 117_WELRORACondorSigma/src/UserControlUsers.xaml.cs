using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Objects;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WELRORA.DatabaseFunctionality.TesterRepository;
using WELRORA.SPCDatabase;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// The users screen: lists the users of the database with their group, adds, edits (name,
    /// password, group, cultures and units, in <see cref="WindowUserSettings"/>) and deletes them.
    /// </summary>
    public partial class UserControlUsers : UserControl
    {
        private readonly ITesterRepository repository;

        public UserControlUsers()
        {
            InitializeComponent();
            repository = Context.GetInstance().TesterRepository;
            LoadUsers();
        }

        private void LoadUsers()
        {
            columnUserGroup.ItemsSource = repository.GetAllUserGroups();
            dataGridUsers.ItemsSource = repository.GetAllUsers();
        }

        private void buttonNewUser_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                List<USER_Users> users = repository.GetAllUsers();
                // A new user starts in the group with the lowest operator level (a group without
                // stored authorisations comes last: it gets every right at log on).
                UGRP_UserGroups group = repository.GetAllUserGroups()
                    .OrderBy(g => (int?)repository.GetUserGroupAuthorisations(g)?.Level ?? int.MaxValue)
                    .FirstOrDefault();
                var user = new USER_Users { USER_UserGroupNr = group?.UGRP_UserGroupNr };
                repository.UserCopyFromSetting(user, new User { Name = "User " + (users.Count == 0 ? 1 : users.Max(u => u.USER_UserNr) + 1) });

                new WindowUserSettings(Window.GetWindow(this), user).ShowDialog();
                // The user is stored only when confirmed with a name no other user has and a group.
                if (WindowUserSettings.UserSettingsConfirmed && !IsNameTakenByOtherUser(user) && user.USER_UserGroupNr.HasValue)
                {
                    repository.DataContext.AddObject("USER_Users", user);
                    repository.SavePendingChanges();
                }
                LoadUsers();
            }
            catch (Exception ex)
            {
                ex.HandleException(false);
            }
        }

        private void buttonEditUser_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                var user = dataGridUsers.SelectedItem as USER_Users;
                if (user == null)
                {
                    Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this), CondorSigma.Resources.No_valid_user_selected, CondorSigma.Resources.User_error,
                        MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK, false);
                    return;
                }

                new WindowUserSettings(Window.GetWindow(this), user).ShowDialog();
                if (WindowUserSettings.UserSettingsConfirmed && !IsNameTakenByOtherUser(user))
                {
                    repository.SavePendingChanges();
                }
                else
                {
                    // The settings window changes the group on the user itself: a cancelled edit
                    // is undone, so that no later save stores it.
                    repository.DataContext.Refresh(RefreshMode.StoreWins, user);
                }
                LoadUsers();
            }
            catch (Exception ex)
            {
                ex.HandleException(false);
            }
        }

        private void buttonDeleteUsers_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                List<USER_Users> users = dataGridUsers.SelectedItems.OfType<USER_Users>().ToList();
                if (users.Count == 0)
                {
                    return;
                }

                if (MessageBoxResult.Yes == Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this), CondorSigma.Resources.Are_you_sure_you_want_to_delete_the_selected_users,
                        MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No))
                {
                    foreach (USER_Users user in users)
                    {
                        repository.DeleteObject(user);
                    }
                }
                LoadUsers();
            }
            catch (Exception ex)
            {
                ex.HandleException(false);
            }
        }

        /// <summary>
        /// Users are found by name at log on, so two users may not share one; tells the admin when
        /// the name is taken.
        /// </summary>
        private bool IsNameTakenByOtherUser(USER_Users user)
        {
            USER_Users other = repository.TryGetUserFromUserName(user.USER_UserName);
            if (other == null || ReferenceEquals(other, user))
            {
                return false;
            }
            Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this), user.USER_UserName, CondorSigma.Resources.User_name_error,
                MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK, false);
            return true;
        }
    }
}
