/*
 * Holds machine-wide settings: the current user and their rights, directory paths derived from a
 * base directory, result code groups loaded on first use, and a tester that receives errors. Only
 * currentUser and currentRights are serialized; the paths, groups and tester are XmlIgnore and
 * have to be set up at run time. The baseDir constructor derives every path except dirForMethods,
 * which is left for the caller to assign before CreateDirectories.
 */
using System.IO;
using System.Windows;
using System.Xml.Serialization;
using WELRORA.ResultCodesCore;
using WELRORA.UtilsManaged;
using System.Collections.ObjectModel;
using System;
using System.Runtime.InteropServices;
namespace WELRORA.Lib
{
    [Serializable]
    [ComVisible(false)]
    public class MachineParameters
    {
        private User _currentUser;
        public User currentUser
        {
            get
            {
                return _currentUser;
            }
            set
            {
                // Assigning the same instance does nothing, and assigning null keeps the previous
                // rights.
                if (!ReferenceEquals(_currentUser, value))
                {
                    _currentUser = value;
                    if (_currentUser != null)
                    {
                        // The UserRights object is created on first need and then kept, with
                        // Change called on that same instance for each new user.
                        if (currentRights == null)
                        {
                            currentRights = new UserRights();
                        }
                        currentRights.Change(_currentUser.UserRights);
                    }
                }
            }
        }
        public UserRights currentRights { get; set; }
        private ObservableCollection<ResultCodeGroup> _resultCodeGroups;
        [XmlIgnore]
        public ObservableCollection<ResultCodeGroup> ResultCodeGroups     
        {
            get
            {
                // On the first read, the groups are generated in configDirResultCodeGroups if
                // needed and then loaded, so that path must already be set. A value assigned
                // through the setter skips this loading.
                if (_resultCodeGroups == null)
                {
                    ResultCodeGroup.GenerateResultCodeGroupsIfNeeded(configDirResultCodeGroups);
                    _resultCodeGroups = ResultCodeGroup.GetResultCodeGroups(configDirResultCodeGroups);
                }
                return _resultCodeGroups;
            }
            set { _resultCodeGroups = value; }
        }
        [XmlIgnore]
        public string baseDir { get; set; }
        [XmlIgnore]
        public string exportDir { get; set; }
        [XmlIgnore]
        public string dirForMethods { get; set; }
        [XmlIgnore]
        public string configDirResultCodeGroups { get; set; }
        [XmlIgnore]
        public string configDirUsers { get; set; }
        [XmlIgnore]
        public string tmpDir { get; set; }


        [XmlIgnore]
        public ITester tester { get; set; }

        public MachineParameters()
        {
        }
        public MachineParameters(string baseDir)
        {
            // A null or empty baseDir leaves every path null. For a base directory B, the paths
            // become B\Export, B\Tmp, B\Configuration\ResultCodeGroups and B\Configuration\Users.
            if (!string.IsNullOrEmpty(baseDir))
            {
                this.baseDir = baseDir;

                string configDir = Path.Combine(baseDir, "Configuration");
                exportDir = Path.Combine(baseDir, "Export");
                tmpDir = Path.Combine(baseDir, "Tmp");
                configDirResultCodeGroups = Path.Combine(configDir, "ResultCodeGroups");
                configDirUsers = Path.Combine(configDir, "Users");
                // ImageDirectory is static, so the last instance constructed with a base directory
                // sets it for every ResultCode.
                ResultCode.ImageDirectory = configDirResultCodeGroups;
            }
        }
        public void CreateDirectories()
        {
            Utils.CreateDirectories(baseDir, configDirUsers, exportDir, dirForMethods,
                configDirResultCodeGroups, tmpDir);
        }

        /// <summary>
        /// Each AddError overload forwards to the tester, and errors are dropped when no tester is
        /// assigned.
        /// </summary>
        public void AddError(ErrorMsgExtended errorMsg)
        {
            if (tester != null)
            {
                tester.AddError(errorMsg);
            }
        }
        public void AddError(ExceptionForUI ex)
        {
            if (tester != null)
            {
                tester.AddError(ex);
            }
        }
        public void AddError(Exception ex)
        {
            if (tester != null)
            {
                tester.AddError(ex);
            }
        }
    }
}
