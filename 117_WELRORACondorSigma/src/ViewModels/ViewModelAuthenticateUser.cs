/*
 * Offers the users who may clear an error and checks a typed password for the one picked. The
 * constructor reads every user from the tester repository of the shared Context instance. It keeps
 * each user whose group exists and whose group authorisation level is at least the required
 * minimum. VerifyPassword loads the user setting for SelectedUser and passes it, with the typed
 * SecureString, to Evaluate. Any exception along the way is handled and turned into false.
 */
namespace WELRORA.CondorSigma.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Security;
    using System.Windows;
    using DatabaseFunctionality.TesterRepository;
    using SPCDatabase;
	using UtilsManaged;
    using UtilsManaged45;
    using WELRORA.SigmaInterfaces;

    public class ViewModelAuthenticateUser : SimpleINotifyPropertyChangedImplementation
    {
        private readonly EnOperatorLevel _minimumOperatorLevelToClear;
        private readonly ITesterRepository _repository;
        private USER_Users _selectedUser;

        public ViewModelAuthenticateUser(EnOperatorLevel minimumOperatorLevelToClear)
        {
            _minimumOperatorLevelToClear = minimumOperatorLevelToClear;
            this._repository = Context.GetInstance().TesterRepository;

            foreach (USER_Users user in _repository.GetAllUsers())
            {
                // USER_UserGroupNr is nullable, and a user without a group number makes .Value
                // throw here. A group number with no matching group gives null, and that user is
                // left out.
                UGRP_UserGroups userGroup = _repository.TryGetUserGroupFromGroupNr(user.USER_UserGroupNr.Value);
                if (userGroup != null && _repository.GetUserGroupAuthorisations(userGroup).Level >= minimumOperatorLevelToClear)
                {
                    this.Users.Add(user);
                }
            }

            // This is null when no user reaches the level. VerifyPassword then ends in an
            // exception and returns false through its catch.
            SelectedUser = this.Users.FirstOrDefault();
        }

        public List<USER_Users> Users { get; private set; } = new List<USER_Users>();

        public USER_Users SelectedUser
        {
            set
            {
                _selectedUser = value;
                OnPropertyChanged("SelectedUser");
            }
            get
            {
                return _selectedUser;
            }
        }

        public bool VerifyPassword(SecureString securePassword)
        {
            try
            {
                var user = _repository.GetUserSetting(SelectedUser);
                return Evaluate(user, securePassword, SelectedUser.USER_Password);
            }
            catch (Exception ex)
            {
                ex.HandleExpectedException(false);
                return false;
            }
        }

        private bool Evaluate(User user, SecureString securePasswordFromPasswordBox, string encryptedPassword)
        {
            if (user?.Password != null)
            {
                // A byte password stored in the user setting takes precedence. It is turned into a
                // string and wrapped as a SecureString before being compared with the typed value.
                var passwordFromDatabase = UtilsPasswordEncryption.ToSecureString(Utils.ByteArrayToString(user.Password));
                if (passwordFromDatabase != null)
                {
                    if (UtilsPasswordEncryption.CompareSecureStrings(securePasswordFromPasswordBox, passwordFromDatabase))
                    {
                        return true;
                    }

                    return false;
                }
            }
            else
            {
                // This is the fallback when the setting has no byte password: the encrypted string
                // from USER_Users is decrypted and compared. A null encrypted string counts as a
                // match without any comparison.
                var encryptedPasswordConvertedToSecureString =
                    encryptedPassword != null ? UtilsPasswordEncryption.DecryptString(encryptedPassword) : new SecureString();
                if (encryptedPassword == null ||
                    UtilsPasswordEncryption.CompareSecureStrings(securePasswordFromPasswordBox,
                        encryptedPasswordConvertedToSecureString))
                {
                    // Even on a match, a missing user setting gives false.
                    if (user != null)
                    {
                        return true;
                    }

                    return false;
                }

                return false;
            }

            return true;
        }
    }
}
