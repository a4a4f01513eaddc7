/*
 * Edits the database connection string stored in the executable's configuration file under the
 * entry "SPCDatabaseEntities". On construction the entry is read, converted to a plain SQL
 * connection string and split into bindable properties. SaveConnectionStringSettings rebuilds a
 * SQL connection string from those properties, converts it back and writes it to the configuration
 * file. The DataSource setter keeps IsLocalDb and IntegratedSecurity in step, and loading depends
 * on that: the setter runs first, then the branch after it overrides its flags.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Threading.Tasks;
using System.Windows.Input;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.MVVM;
using Microsoft.Win32;
using WELRORA.SPCDatabase.Extensions;

namespace WELRORA.SPCDatabase.ViewModels
{
    public class ViewModelEditConnectionString : SimpleINotifyPropertyChangedImplementation
    {
        private string _errorMessage;
        public string ErrorMessage
        {
            get { return _errorMessage; }
            set { _errorMessage = value; OnPropertyChanged(); }
        }

        private string _dataSource;
        public string DataSource
        {
            get { return _dataSource; }
            set
            {
                _dataSource = value;

                // A LocalDB source forces integrated security on. A non-LocalDB source leaves
                // IntegratedSecurity as it was and only clears IsLocalDb.
                if (value.IsLocalDb())
                {
                    IntegratedSecurity = true;
                    IsLocalDb = true;
                }
                else
                {
                    IsLocalDb = false;
                }

                OnPropertyChanged();
            }
        }

        private string _initialCatalog;
        public string InitialCatalog
        {
            get { return _initialCatalog; }
            set { _initialCatalog = value; OnPropertyChanged(); }
        }

        private bool _integratedSecurity;
        public bool IntegratedSecurity
        {
            get { return _integratedSecurity; }
            set { _integratedSecurity = value; OnPropertyChanged(); }
        }

        private string _userId;
        public string UserId
        {
            get { return _userId; }
            set { _userId = value; OnPropertyChanged(); }
        }

        private string _password;
        public string Password
        {
            get { return _password; }
            set { _password = value; OnPropertyChanged(); }
        }

        private bool _isLocalDb;
        public bool IsLocalDb
        {
            get { return _isLocalDb; }
            set { _isLocalDb = value; OnPropertyChanged(); }
        }

        private string _attachDbFilename;
        public string AttachDbFilename
        {
            get { return _attachDbFilename; }
            set { _attachDbFilename = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// The command stores whatever BrowseFileAsync returns, so cancelling the dialog sets
        /// AttachDbFilename to an empty string. A later save then takes the InitialCatalog branch.
        /// </summary>
        public ICommand BrowseFileCommand { get; set; }

        public ViewModelEditConnectionString(string errorMessage = null)
        {
            // Initialize commands
            BrowseFileCommand = new RelayCommand(async () => AttachDbFilename = await BrowseFileAsync().ConfigureAwait(false), nameof(ViewModelEditConnectionString));

            // ErrorMessage is set before loading, so a message passed in by the caller is shown
            // alongside the loaded values.
            ErrorMessage = errorMessage;
            LoadConnectionStringSettings();
        }

        private Task<string> BrowseFileAsync()
        {
            // Configure open file dialog box
            OpenFileDialog openfiledialog = new OpenFileDialog
            {
                DefaultExt = "*.mdf",
                Multiselect = false,
                Filter = "SQL Database files|*.mdf",
                CheckFileExists = false
            };

            // Show open file dialog box
            bool? result = openfiledialog.ShowDialog();
            // ShowDialog returns a nullable bool, so comparing with true treats both cancel
            // (false) and null as no selection.
            if (result == true && !string.IsNullOrEmpty(openfiledialog.FileName))
            {
                // Open document 
                string filename = openfiledialog.FileName;

                return Task.FromResult(filename);
            }

            return Task.FromResult(string.Empty);
        }

        public void SaveConnectionStringSettings()
        {
            // DataSource is copied in both branches. The remaining keys depend on whether a
            // LocalDB file is being attached.
            var connectionString = new SqlConnectionStringBuilder {DataSource = DataSource};
            // For example, DataSource "(localdb)\MSSQLLocalDB" with AttachDbFilename "x.mdf"
            // writes AttachDBFilename plus integrated security and no catalog. The same source
            // with an empty file name falls through to the catalog branch.
            if (IsLocalDb && !string.IsNullOrEmpty(AttachDbFilename))
            {
                connectionString.AttachDBFilename = AttachDbFilename;
                connectionString.IntegratedSecurity = true;
            }
            else
            {
                connectionString.InitialCatalog = InitialCatalog;
                connectionString.IntegratedSecurity = IntegratedSecurity;

                // Credentials are written only for SQL authentication and only when both values
                // are non-null. Empty strings still pass this check.
                if (!IntegratedSecurity && UserId != null && Password != null)
                {
                    connectionString.UserID = UserId;
                    connectionString.Password = Password;
                    // With PersistSecurityInfo set, ADO.NET keeps the password in the connection's
                    // ConnectionString after the connection opens.
                    connectionString.PersistSecurityInfo = true;
                }
            }

            connectionString.MultipleActiveResultSets = true;

            var configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // The indexer returns null when no "SPCDatabaseEntities" entry exists, so the
            // assignment below then throws. The edit-window caller catches that exception.
            var section = (ConnectionStringsSection)configuration.GetSection("connectionStrings");

            // The load path reads this value back through ToSQLConnectionString.
            section.ConnectionStrings["SPCDatabaseEntities"].ConnectionString = connectionString.ToString().ToEntityConnectionString();
            // Save can throw a ConfigurationException, for example when the file is not writable.
            // The edit window reports that case separately.
            configuration.Save();
            // Without the refresh, later ConfigurationManager reads in this process would return
            // the cached, pre-save connection string.
            ConfigurationManager.RefreshSection("connectionStrings");
        }
        private void LoadConnectionStringSettings()
        {
            try
            {
                var configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                var section = (ConnectionStringsSection)configuration.GetSection("connectionStrings");

                // convert entity connection string to sql connection string
                var builder = new SqlConnectionStringBuilder(section.ConnectionStrings["SPCDatabaseEntities"].ConnectionString.ToSQLConnectionString());

                // Assigning DataSource runs its setter first, which may set IsLocalDb and
                // IntegratedSecurity. The branch below then overwrites them. For example, a
                // LocalDB source with no AttachDBFilename is flagged LocalDB by the setter, then
                // reset to false here, with IntegratedSecurity taken from the stored string.
                DataSource = builder.DataSource;
                if (!string.IsNullOrEmpty(builder.AttachDBFilename) && builder.DataSource.IsLocalDb())
                {
                    IsLocalDb = true;
                    AttachDbFilename = builder.AttachDBFilename;
                    IntegratedSecurity = true;
                }
                else
                {
                    IsLocalDb = false;
                    InitialCatalog = builder.InitialCatalog;
                    UserId = builder.UserID;
                    Password = builder.Password;
                    IntegratedSecurity = builder.IntegratedSecurity;
                    builder.PersistSecurityInfo = true;
                }
            }
            catch (Exception ex)
            {
                // A missing entry or an unparsable string ends up here. Properties assigned before
                // the failure keep their values, and the rest stay at their defaults.
                Utils.HandleException(ex);
            }
        }
    }
}
