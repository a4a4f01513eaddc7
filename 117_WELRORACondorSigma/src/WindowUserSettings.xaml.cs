/*
 * Edits one user's settings in a dialog. The constructor loads the user's setting object from the
 * repository and fills both password boxes from the stored password. It also fills the group
 * combo, shows the unit settings editor, and builds the culture list, which is rebuilt whenever
 * the show-all option changes. OK checks the name and the passwords, stores the password in the
 * setting, and copies the setting back onto the user record through the repository. If the edited
 * user is the logged-on one, the setting also becomes the machine's current user; the static
 * UserSettingsConfirmed tells the caller that OK completed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using WELRORA.DatabaseFunctionality.TesterRepository;
using WELRORA.SPCDatabase;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using System.Security;

namespace WELRORA.CondorSigma
{
    public partial class WindowUserSettings : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Shared by all instances; the constructor resets it to false, and only the end of a
        /// successful OK sets it to true.
        /// </summary>
        public static bool UserSettingsConfirmed = false;

        MachineParameters machineParameters;
        WELRORA.DatabaseFunctionality.TesterRepository.ITesterRepository repository;

        private USER_Users _user;
        public USER_Users User
        {
            get { return _user; }
            // The literal name must match the property name, or bindings to User will not refresh.
            set { _user = value; OnPropertyChanged("User"); }
        }

        private User _userSetting;
        public User UserSetting
        {
            get { return _userSetting; }
            set { _userSetting = value; OnPropertyChanged("UserSetting"); }
        }

        private bool _cultureAndLanguageMayDiffer;
        /// <summary>
        /// Keeps track of collapsed status of the culture selection:
        /// false: UI language culture will be same as UserSetting.Culture
        /// true: UI culture may differ
        /// </summary>
        public bool CultureAndLanguageMayDiffer
        {
            get { return _cultureAndLanguageMayDiffer; }
            set { _cultureAndLanguageMayDiffer = value; OnPropertyChanged("CultureAndLanguageMayDiffer"); }
        }

        private bool _showAllCultures;
        public bool ShowAllCultures
        {
            get { return _showAllCultures; }
            set { _showAllCultures = value; OnPropertyChanged("ShowAllCultures"); }
        }

        private List<System.Globalization.CultureInfo> _cultures;
        public List<System.Globalization.CultureInfo> Cultures
        {
            get { return _cultures; }
            set { _cultures = value; OnPropertyChanged("Cultures"); }
        }

        public WindowUserSettings()
        {
            InitializeComponent();
        }

        #region Constructors

        public WindowUserSettings(Window owner, USER_Users user)
            : this()
        {
            this.Owner = owner;

            this.DataContext = this;
            try
            {
                Context context = Context.GetInstance();
                machineParameters = context.MachineParameters as MachineParameters;
                repository = context.TesterRepository;
                UserSettingsConfirmed = false;
                UserSetting = repository.GetUserSetting(user);
                this.User = user;

                // When Culture already differs from UICulture, the option starts on, so the
                // selection handlers do not overwrite Culture with UICulture.
                if (!UserSetting.Culture.Equals(UserSetting.UICulture))
                {
                    CultureAndLanguageMayDiffer = true;
                }
                
                // Set before GetCultures, so the first list shown is the full, sorted set.
                ShowAllCultures = true;
                Cultures = GetCultures();

                // A non-null USER_Password is decrypted into both boxes. When it is null, the
                // setting's byte password, if present, is turned back into text instead; that byte
                // form is the one OK stores.
                SecureString securePass = UtilsPasswordEncryption.DecryptString(this.User.USER_Password);

                // check string password (take over from ralnoTor very old data) or new encrypted one
                if (user.USER_Password != null)
                {
                    textPassword.Password = UtilsPasswordEncryption.ToInsecureString(securePass);
                    textConfirm.Password = UtilsPasswordEncryption.ToInsecureString(securePass);
                }
                else
                {
                    if (UserSetting.Password != null)
                    {
                        textPassword.Password = Utils.ByteArrayToString(UserSetting.Password);
                        textConfirm.Password = Utils.ByteArrayToString(UserSetting.Password);
                    }
                }

                if (UserSetting != null)
                {
                    // Preselects the user's group by number, matched against the UGRP_UserGroupNr
                    // of each group in the list set below.
                    comboUserGroups.SelectedValue = this.User.USER_UserGroupNr;
                    comboUserGroups.SelectedValuePath = "UGRP_UserGroupNr";
                    var userGroupsList = repository.GetAllUserGroups();
                    if (userGroupsList != null)
                    {
                        comboUserGroups.DataContext = userGroupsList;
                    }

                    UnitSettings us = UserSetting.UserUnitSettings;
                    if (us != null)
                    {
                        // The unit settings editor comes from the setting object and is shown only
                        // when the setting has unit settings.
                        groupUnitSettings.Content = us.GetUnitSettingsUI(true);
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure while loading is reported, but the window is still created with
                // whatever was filled in before the exception.
                ex.HandleException(false);
            }

        }

        #endregion Constructors

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copying the delegate to a local keeps it from turning null between the check and the
        /// call; without an argument, CallerMemberName supplies the caller's name.
        /// </summary>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// With ShowAllCultures on, every culture known to .NET is returned, sorted by
        /// CultureInfoComparer; otherwise the short list from GetAllAvailableCultures is used.
        /// </summary>
        List<CultureInfo> GetCultures()
        {
            if (ShowAllCultures)
            {
                List<CultureInfo> cultures = CultureInfo.GetCultures(CultureTypes.AllCultures).ToList();
                cultures.Sort(new CultureInfoComparer());
                return cultures;
            }
            else
            {
                return GetAllAvailableCultures().ToList();
            }
        }

        static CultureInfo[] GetAllAvailableCultures()
        {
            List<CultureInfo> result = new List<CultureInfo>
            {
                CultureInfo.InvariantCulture,
                CultureInfo.DefaultThreadCurrentCulture,

                new CultureInfo("de"),
                new CultureInfo("en"),
                new CultureInfo("fr"),
                new CultureInfo("it"),
                new CultureInfo("ja"),
                new CultureInfo("ko"),
                new CultureInfo("ru"),
                new CultureInfo("vi"),
                new CultureInfo("zh"),
                new CultureInfo("zh-hant"),
            };
            // our own cultures are de, en, fr, it, ja, ko, ru, vi, zh and zh-hant
            // but starting culture or say current,default cultures are also needed for selection to work.
            // there might be an error in culture determination logic if initial cultures are not added.

            List<CultureInfo> othercultures = new List<CultureInfo>();
            // These are appended only if they are not already in the list. CultureInfo equality
            // compares culture names, so a current culture of en is skipped as a duplicate of the
            // fixed en entry, while en-US is appended.
            othercultures.Add(CultureInfo.CurrentCulture);
            othercultures.Add(CultureInfo.CurrentUICulture);
            othercultures.Add(CultureInfo.DefaultThreadCurrentCulture);
            othercultures.Add(CultureInfo.DefaultThreadCurrentUICulture);
            othercultures.Add(CultureInfo.InstalledUICulture);

            foreach (var c in othercultures)
            {
                if (!result.Contains(c))
                {
                    result.Add(c);
                }
            }
            return result.ToArray();
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // The name is compared without regard to case against a reserved name. A match
                // shows an error and returns, so nothing is saved and the window stays open.
                if (string.Compare(UserSetting.Name, "welrora", true) == 0)
                {
                    Utils.MessageBoxImpl.MessageBoxShow(this,
                        string.Format(CondorSigma.Resources.F1_The_user_name_is_not_allowed_Please_change_this_name, UserSetting.Name),
                        CondorSigma.Resources.User_name_error,
                        MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK, false);
                    return;
                }
                else
                {
                    // If both passwords are null, both stored passwords are cleared. A null
                    // password alone returns silently, and differing entries show an error and
                    // return; each return leaves the window open and UserSettingsConfirmed false.
                    if (textPassword.Password == null && textConfirm.Password == null)
                    {
                        _userSetting.Password = null;
                        _user.USER_Password = null;
                    }
                    else
                    {
                        if (textPassword.Password == null)
                        {
                            return;
                        }
                        else
                        {
                            if (textPassword.Password != textConfirm.Password)
                            {
                                Utils.MessageBoxImpl.MessageBoxShow(this,
                                    CondorSigma.Resources.The_user_password_and_the_confirm_password_must_be_the_same_Please_check_the_password_or_confirmation,
                                    CondorSigma.Resources.Password_not_confirmed_error,
                                    MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK, false);
                                return;
                            }
                        }
                    }
                }

                // Once the checks pass, the user record's encrypted password is cleared and the
                // password box text is kept as bytes in the setting. UserCopyFromSetting then
                // copies the setting onto the user record.
                _user.USER_Password = null;
                string sPass = UtilsPasswordEncryption.ToInsecureString(textPassword.SecurePassword);
                _userSetting.Password = Utils.StringToByteArray(sPass);

                repository.UserCopyFromSetting(_user, UserSetting);

                // the edited user might be the current user:
                if (machineParameters.CurrentUser.Name == _user.USER_UserName)
                {
                    // The edited user is the logged-on one, so the machine's current user becomes
                    // this setting object and the running session uses the new values.
                    machineParameters.CurrentUser = UserSetting;
                }

                UserSettingsConfirmed = true;
                this.Close();
            }
            catch (Exception ex)
            {
                ex.HandleException(false);                
            }
        }

        private void comboUserGroups_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // Changes raised before the combo has loaded are skipped, so only the operator's
                // choice writes a group number to the user record.
                if (comboUserGroups.IsLoaded)
                {
                    var userGroup = comboUserGroups.SelectedItem as UGRP_UserGroups;
                    if (userGroup != null)
                    {
                        _user.USER_UserGroupNr = userGroup.UGRP_UserGroupNr;
                    }
                }
            }
            catch (Exception ex)
            {
                ex.HandleException(false);
            }
        }

        private void comboUICultures_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // While the two cultures may not differ, each UI language choice also becomes the
                // formatting culture.
                if (!CultureAndLanguageMayDiffer)
                {
                    // don't want to tell user that it's collapsed:
                    UserSetting.Culture = UserSetting.UICulture;
                }
            }
            catch (Exception ex)
            {
                ex.HandleException(false);
            }
        }

        private void cbCultureAndLanguageMayDiffer_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // Turning the option off sets Culture to the current UICulture at once; turning it
                // on changes nothing.
                if (!CultureAndLanguageMayDiffer)
                {
                    // don't want to tell user that it's collapsed:
                    UserSetting.Culture = UserSetting.UICulture;
                }
            }
            catch (Exception ex)
            {
                ex.HandleException(false);
            }
        }

        private void cbShowAllCultures_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // Rebuilds the list from the current ShowAllCultures value, switching between
                // every culture and the short list.
                Cultures = GetCultures();
            }
            catch (Exception ex)
            {
                ex.HandleException(false);
            }
        }
    }
}
