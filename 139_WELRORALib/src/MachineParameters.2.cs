/*
 * Holds machine-wide settings: the logged-in user and their rights, a lazily loaded list of result
 * code groups, a set of directory paths derived from one base directory, and a tester to which
 * errors are passed on. The base-directory constructor derives the Export, Tmp and Configuration
 * subpaths and points ResultCode's image directory at the result-code-groups folder;
 * CreateDirectories then creates them on disk. ResultCodeGroups loads from
 * configDirResultCodeGroups on first read, so that path must be set before the first access.
 * Paths, groups and tester are excluded from XML serialization.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Xml.Serialization;
using WELRORA.UtilsManaged;

namespace WELRORA.Lib
{
    [Serializable]
    public class MachineParameters
    {
        User _currentUser;
        public User currentUser
        {
            get { return _currentUser; }
            // Assigning the same user again does nothing. Assigning null keeps the previous
            // currentRights instead of clearing them. Rights are created on first need and
            // afterwards updated in place through Change, so an existing UserRights instance is
            // reused.
            set {
                if (_currentUser != value) {
                    _currentUser = value;
                    if (_currentUser != null)
                    {
                        if (currentRights == null)
                            currentRights = new UserRights();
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
                // Loaded lazily: the first read makes sure the group files exist in
                // configDirResultCodeGroups, then reads them; later reads return the cached
                // collection. Setting the property to null makes the next read load from disk
                // again.
                if (_resultCodeGroups == null)
                {
                    ResultCodeGroup.GenerateResultCodeGroupsIfNeeded(configDirResultCodeGroups);
                    _resultCodeGroups = ResultCodeGroup.GetResultCodeGroups(configDirResultCodeGroups);
                }
                return _resultCodeGroups;
            }
            set
            {
                _resultCodeGroups = value;
            }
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

        public MachineParameters() { }

        /// <summary>
        /// With a null or empty baseDir every path stays null. For baseDir "C:\W", exportDir
        /// becomes "C:\W\Export" and configDirUsers becomes "C:\W\Configuration\Users".
        /// dirForMethods is not set by either constructor.
        /// </summary>
        public MachineParameters(string baseDir)
        {
            if (!string.IsNullOrEmpty(baseDir))
            {
                this.baseDir = baseDir;

                string configDir = Path.Combine(baseDir, "Configuration");

                exportDir = Path.Combine(baseDir, "Export");
                tmpDir = Path.Combine(baseDir, "Tmp");

                configDirResultCodeGroups = Path.Combine(configDir, "ResultCodeGroups");
                configDirUsers = Path.Combine(configDir, "Users");

                // This is a static assignment, so it applies to every ResultCode, not only those
                // of this instance.
                ResultCode.ImageDirectory = configDirResultCodeGroups;
            }
        }
        /// <summary>
        /// dirForMethods is included in the list even though neither constructor assigns it.
        /// </summary>
        public void CreateDirectories()
        {
            Utils.CreateDirectories(new string[] { 
                baseDir, 
                configDirUsers, 
                exportDir, 
                dirForMethods,
                configDirResultCodeGroups,
                tmpDir
            });
        }

        /// <summary>
        /// When no tester is attached, errors from all three overloads are dropped silently.
        /// </summary>
        public void AddError(ErrorMsgExtended errorMsg)
        {
            if (tester != null)
                tester.AddError(errorMsg);
        }

        public void AddError(ExceptionForUI ex)
        {
            if (tester != null)
                tester.AddError(ex);
        }

        public void AddError(Exception ex)
        {
            if (tester != null)
                tester.AddError(ex);
        }
    }
}
