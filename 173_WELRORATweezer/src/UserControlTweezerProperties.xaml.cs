/*
 * Editor for one tweezer's stored configuration. The constructor takes the tweezer as data context
 * and as the object serialized for backup and restore, and maps the service level to two flags:
 * Operator unlocks editing, Supervisor turns on service mode, and Factory leaves everything
 * locked. The button handlers then store, clear, reset to defaults, view, back up and restore that
 * configuration through the tweezer, file dialogs and TweezerStorageHelper, each logging the
 * operator action first and sending failures to the shared error handlers.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.ControlLibrary;
using Microsoft.Win32;

namespace WELRORA.Tweezer
{
    /// <summary>
    /// Interaction logic for UserControlTweezerProperties.xaml
    /// </summary>
    public partial class UserControlTweezerProperties : UserControlNotifyPropertyChanged
    {
        private readonly Tweezer tweezer;
        private readonly IXmlSerializableConfiguration objectToSerialize;
        /// <summary>
        /// Name of the image store shown in the clear and restore messages, fetched once when the
        /// control is built.
        /// </summary>
        private string imageStoreName = TweezerStorageHelper.GetImageStoreName();
        private string initialDirectory;

        /// <summary>
        /// Registered as a dependency property with a null default, so it can be set from XAML or
        /// bindings as well as by the constructor.
        /// </summary>
        public static readonly DependencyProperty UserRightsEvaluatorProperty =
            DependencyProperty.Register("UserRightsEvaluator", typeof(IUserRightsEvaluator), 
            typeof(UserControlTweezerProperties), new FrameworkPropertyMetadata(null));

        private bool _serviceMode;

        /// <summary>
        /// Starts true, so the view stays read-only in non-service mode unless the constructor sees
        /// the Operator level.
        /// </summary>
        private bool _nonServiceModeReadOnly = true;

        private string _preferredForceUnit;

        public bool ServiceMode
        {
            get => this._serviceMode;
            private set
            {
                if (this._serviceMode != value)
                {
                    this._serviceMode = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool NonServiceModeReadOnly
        {
            get => this._nonServiceModeReadOnly;
            private set
            {
                if(this._nonServiceModeReadOnly != value)
                {
                    this._nonServiceModeReadOnly = value;
                    this.OnPropertyChanged();
                }
            }
        }

        public string PreferredForceUnit
        {
            get => this._preferredForceUnit;
            set
            {
                if (this._preferredForceUnit != value)
                {
                    this._preferredForceUnit = value;
                    OnPropertyChanged();
                }
            }
        }

        public IUserRightsEvaluator UserRightsEvaluator
        {
            get
            {
                return (IUserRightsEvaluator)GetValue(UserRightsEvaluatorProperty);
            }
            set
            {
                this.SetValue(UserRightsEvaluatorProperty, value);
            }
        }

        public UserControlTweezerProperties()
        {
            InitializeComponent();
        }

        public UserControlTweezerProperties(Tweezer tweezer
            , IUserRightsEvaluator userRightsEvaluator
            , TweezerServiceLevel level) :
            this()
        {
            this.DataContext = tweezer;
            this.tweezer = tweezer;
            this.UserRightsEvaluator = userRightsEvaluator;

            // Example: Operator gives ServiceMode false and NonServiceModeReadOnly false;
            // Supervisor gives true and true; Factory, or any level not listed, keeps false and
            // true.
            switch (level)
            {
                case TweezerServiceLevel.Operator:
                    this.NonServiceModeReadOnly = false;
                    break;
                case TweezerServiceLevel.Supervisor:
                    this.ServiceMode = true;
                    break;
                case TweezerServiceLevel.Factory:
                    // for Factory user all stayes hidden/locked
                    break;
            }
            // Assigning the property to itself changes nothing, since the setter notifies only
            // when the value differs.
            this.NonServiceModeReadOnly = this.NonServiceModeReadOnly;

            // Reads the force unit preset once, at construction.
            this.PreferredForceUnit = UnitForcePreset.Unit;

            this.objectToSerialize = tweezer;
            // Backup and restore dialogs open in the application base directory.
            this.initialDirectory = Utils.BaseDir;
        }

        private void btnProgram_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnProgram_Click");
            Utils45.GetNameOfCallingFunction(System.Reflection.MethodBase.GetCurrentMethod().Name);

            // Passes both the tweezer and this control to the storage helper.
            TweezerStorageHelper.StoreTweezerConfiguration(this.tweezer, this);
        }

        private async void btnClear_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnClear_Click");
            Utils45.GetNameOfCallingFunction(nameof(btnClear_Click));
            // Any answer other than No goes on to erase; No is passed as the default result.
            if (MessageBoxResult.No == Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this)
                , "This will erase the configuration for '" + this.imageStoreName + "'. Are you sure?"
                , MessageBoxButton.YesNo
                , MessageBoxImage.Question, MessageBoxResult.No, false))
            {
                return;
            }

            // The erase runs on a worker task; ConfigureAwait(true) brings the continuation back
            // to the UI thread, where clearing DataContext is allowed.
            await Task.Factory.StartNew(() =>
            {
                try
                {
                    Utils45.LogStartBackgroundTask(this, "Clear '" + this.imageStoreName + "'"
                        , nameof(btnClear_Click));
                    Utils.ReportProgress(String.Format("'{0}' has been cleared", this.imageStoreName));
                    // Passing null as the byte image is how the configuration is cleared.
                    this.objectToSerialize.SetConfigFromBytes(null);
                }
                catch (ApplicationException ex)
                {
                    // An ApplicationException is wrapped in an EepromException naming the store;
                    // any other exception is handled as is.
                    Utils.HandleException(new EepromException("Error while clearing '" + this.imageStoreName + "'", ex));
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
            }
            ).ConfigureAwait(true);

            // Detaches the bindings from the tweezer after the clear, even if it failed, since
            // exceptions are already handled inside the task.
            DataContext = null;
        }

        private void btnDefaults_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnDefaults_Click");
            Utils45.GetNameOfCallingFunction(System.Reflection.MethodBase.GetCurrentMethod().Name);

            try
            {
                // Defaults are applied first, then the voltage and current check values are
                // recomputed, in that order.
                this.tweezer.SetConfigurationToDefault();
                this.tweezer.DetermineMostAccurateValuesForVoltageCheckAndCurrentCheck();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void btnViewDetails_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnViewDetails_Click");
            Utils45.GetNameOfCallingFunction(System.Reflection.MethodBase.GetCurrentMethod().Name);

            string tempFile = Utils.GetTempFileName(".xml");

            // Started without await, so the handler returns at once while retrieval, writing and
            // viewing run in the background.
            Task.Factory.StartNew(() =>
            {
                Utils45.LogStartBackgroundTask(this, "imageStore.Retrieve and WriteAllBytes", nameof(btnViewDetails_Click));
                try
                {
                    byte[] memory = this.tweezer.RetrieveConfiguration();
                    File.WriteAllBytes(tempFile, memory);
                    // Opens the retrieved image in Notepad; the temp file is deleted in finally,
                    // once Launch returns.
                    Utils.Launch("notepad.exe", tempFile, true, true, false);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
                finally
                {
                    File.Delete(tempFile);
                }
            }
            );
        }

        private void btnRestore_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnRestore_Click");
            Utils45.GetNameOfCallingFunction(System.Reflection.MethodBase.GetCurrentMethod().Name);

            string fileName = null;
            try
            {
                OpenFileDialog dlg = new OpenFileDialog();
                // Offers TW2_*.tw2 and TW2_*.xml files first, with an all-files fallback.
                dlg.Filter = "Tweezer configuration files (TW2_*.tw2)|TW2_*.tw2|XML files (TW2_*.xml)|TW2_*.xml|All files (*.*)|*.*";
                dlg.InitialDirectory = this.initialDirectory;
                // ShowDialog returns a nullable bool; anything but true, a cancel included, leaves
                // without changes.
                if (dlg.ShowDialog() != true)
                {
                    return;
                }
                fileName = dlg.FileName;

                // A chosen name whose file no longer exists falls through silently, with no
                // message.
                if (File.Exists(fileName))
                {
                    Utils.ReportProgress($"Restoring '{this.imageStoreName}' from file '{Path.GetFileName(fileName)}'");

                    byte[] memory = File.ReadAllBytes(fileName);
                    this.objectToSerialize.SetConfigFromBytes(memory);

                    Utils.ReportProgress($"Configuration of '{this.imageStoreName}' has been restored from file '{Path.GetFileName(fileName)}'. Do not forget to press the <store> button to make it permanent!");
                }
            }
            catch (System.Xml.XmlException ex)
            {
                // Malformed XML in the chosen file is reported through ReportError as an
                // EepromException carrying the file path; other failures go to HandleException.
                Utils.ReportError(new EepromException("Error while trying to restore '" + fileName + "'", ex));
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void btnBackup_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnBackup_Click");
            Utils45.GetNameOfCallingFunction(System.Reflection.MethodBase.GetCurrentMethod().Name);

            try
            {
                SaveFileDialog dlg = new SaveFileDialog();
                dlg.Filter = "Tweezer configuration files (TW2_*.tw2)|TW2_*.tw2|" +
                    "XML files (TW2_*.xml)|TW2_*.xml|" +
                    "All files (*.*)|*.*";
                // Proposes a file name from the configured object itself; the cast throws if that
                // object does not implement INameProvider, and the catch reports it.
                dlg.FileName = ((INameProvider)this.objectToSerialize).SuggestFilename();

                dlg.InitialDirectory = this.initialDirectory;
                if (dlg.ShowDialog() == true)
                {
                    // Only a confirmed dialog writes the backup.
                    TweezerStorageHelper.MakeBackup(dlg.FileName, this.objectToSerialize);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void btnManufacturingDateNow_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnManufacturingDateNow_Click");
            // Stamps the local current time, not UTC.
            this.tweezer.ManufacturingDate = System.DateTime.Now;
        }
    }
}
