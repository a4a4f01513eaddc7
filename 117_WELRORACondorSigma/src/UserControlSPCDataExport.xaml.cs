/*
 * Manages the list of SPC export definitions. On load it fills a data-structure template from the
 * repository's latest sample and measurement, loads the saved definitions against that template,
 * and builds one filled structure per measurement of that sample as export input. Buttons add a
 * definition of a chosen type, delete one after confirmation, open format or settings editors, and
 * run the selected export over the collected structures. Definitions are saved on unload and on
 * application exit. The exit handler is attached on load and detached on unload, so it only fires
 * while the control is loaded.
 */
using System.ComponentModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WELRORA.SigmaInterfaces;
using WELRORA.DatabaseFunctionality.TesterRepository;
using WELRORA.SPCDatabase;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Interaction logic for UserControlSPCDataExport.xaml
    /// </summary>
    public partial class UserControlSPCDataExport : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// The value from the context is cast to the concrete MachineParameters, so the constructor
        /// throws InvalidCastException if the context holds another implementation.
        /// </summary>
        private readonly MachineParameters machineParameters;
        private readonly ITesterRepository repository;
        /// <summary>
        /// These are the export types offered by the insert dialog, and they are also handed to
        /// LoadExportSettings.
        /// </summary>
        private readonly List<ISPCDataExport> availableExportTypes;
        /// <summary>
        /// Template filled from the latest sample and measurement, used for new sample exports and
        /// by the format editor; it is null until the Loaded handler has run.
        /// </summary>
        private Dictionary<string, object> dataStructure;

        private ObservableCollection<ISPCDataExport> _availableExports;
        /// <summary>
        /// The setter is private and raises a notification only when a different instance is
        /// assigned; Add and Remove rely on the ObservableCollection's own notifications.
        /// </summary>
        public ObservableCollection<ISPCDataExport> AvailableExports
        {
            get { return _availableExports; }
            private set{
                if(_availableExports != value) {
                    _availableExports = value; OnPropertyChanged("AvailableExports");
                    }
            }
        }

        /// <summary>
        /// One filled data structure per measurement of the latest sample, rebuilt on each load;
        /// this list is what RunExport receives.
        /// </summary>
        private List<Dictionary<string, object>> dataStructures = new List<Dictionary<string, object>>();

        public UserControlSPCDataExport()
        {
            InitializeComponent();

            var context = Context.GetInstance();
            machineParameters = (MachineParameters)context.MachineParameters;
            availableExportTypes = machineParameters.AvailableExportTypes;
            repository = context.TesterRepository;

            // If loading throws, the exception is handled and AvailableExports may stay null, in
            // which case SaveExports later writes nothing.
            this.Loaded += (s, e) => {try{
                PrepareDataStructureAndLoadSampleData();
                Application.Current.Exit += Current_Exit;
            } catch(Exception ex){Utils.HandleException(ex, false);}};

            // Unsubscribing happens before saving, so an application exit after the control is
            // unloaded does not save again through this instance.
            this.Unloaded += (s, e) => {try{
                Application.Current.Exit -= Current_Exit;
                SaveExports();
            } catch(Exception ex){Utils.HandleException(ex, false);}};
        }

        /// <summary>
        /// Persists definitions on application exit while the control is still loaded, using the
        /// same empty-list guard as unload.
        /// </summary>
        private void Current_Exit(object sender, ExitEventArgs e)
        {
            Utils45.LogStartBackgroundTask(this, null);
            try
            {
                SaveExports();
            }
            catch (Exception ex) { Utils.HandleException(ex, false); }
        }

        private void SaveExports()
        {
            if(Utils.IsNullOrEmpty(AvailableExports))
            {
                return;//to avoid overwriting with an accidentally (or because of some bug) cleared list or one that was not yet loaded. User has to delete the file manually if he wants to remove all definitions!
            }
            // Passes the whole current list, as a BindingList, to be written under
            // machineParameters.BaseDir.
            SPCDataExportList.SaveExportSettings(machineParameters.BaseDir, new BindingList<ISPCDataExport>(AvailableExports));
        }

        private void PrepareDataStructureAndLoadSampleData()
        {
            // Order matters: the last sample number and then its last measurement number must be
            // known before FillDataStructureDefinition can populate the template, and
            // LoadExportSettings receives the already filled template.
            dataStructure = repository.ExportDataStructureDefinition();
            var lastSampleNrInDatabase = repository.GetLastSampleNrInDatabase();
            var lastMeasurementNr = repository.GetLastMeasurementNr(lastSampleNrInDatabase);
            repository.FillDataStructureDefinition(dataStructure, lastSampleNrInDatabase, lastMeasurementNr);

            var loadedExports = SPCDataExportList.LoadExportSettings(machineParameters.BaseDir, availableExportTypes, dataStructure);
            // A null result keeps any existing collection, and the next check ensures
            // AvailableExports is never null after this method. For example, if nothing is loaded
            // on the first load, the list becomes empty.
            if(loadedExports != null)
            {
                AvailableExports = new ObservableCollection<ISPCDataExport>(loadedExports);
            }

            if (AvailableExports == null)
            {
                AvailableExports = new ObservableCollection<ISPCDataExport>();
            }

            // The list is recreated, so repeated loads do not accumulate structures from earlier
            // loads.
            dataStructures = new List<Dictionary<string, object>>();

            var lastMeasurements = repository.GetMeasurementsForSampleNr(lastSampleNrInDatabase, 10);
            if (lastMeasurements != null && lastMeasurements.Count() > 0)
            {
                // Each measurement gets a freshly requested template filled with its own sample
                // and measurement numbers, instead of reusing dataStructure.
                foreach (MEAS_Measurements measurement in lastMeasurements)
                {
                    var ds = repository.ExportDataStructureDefinition();
                    repository.FillDataStructureDefinition(ds, measurement.MEAS_SampleNr, measurement.MEAS_MeasurementNr);
                    dataStructures.Add(ds); 
                }
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling member's name when none is passed;
        /// AvailableExports passes its name explicitly.
        /// </summary>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
        {
            if(PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// The dialog reports its choice through the static WindowExportTypes.SelectedExportType,
        /// which is read after the modal ShowDialog returns. The new definition is built from the
        /// template filled at load.
        /// </summary>
        void buttonInsert_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "buttonInsert_Click");
            try
            {
                var window = new WindowExportTypes(availableExportTypes);
                window.ShowDialog();
                if(WindowExportTypes.SelectedExportType != null)
                {
                    var export = WindowExportTypes.SelectedExportType.GetSampleExport(dataStructure);
                    if(export != null)
                    {
                        AvailableExports.Add(export);
                    }
                }
            }
            catch (Exception ex) { Utils.HandleException(ex, false); }
        }

        void buttonDelete_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "buttonDelete_Click");
            try
            {
                // A definition is removed only after an explicit Yes, and the dialog defaults to
                // No. The removal is written to disk only when SaveExports runs on unload or exit.
                var export = lbExports.SelectedItem as ISPCDataExport;
                if(export != null && Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this), $"The export definition {export.ExportDescription} will be deleted. Are you sure?",
                        MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    AvailableExports.Remove(export);
                }
            }
            catch (Exception ex) { Utils.HandleException(ex, false); }
        }

        void buttonSPCTokenFormatEditor_Click(object sender, RoutedEventArgs e)
        {//I would prefer to have an ICommand here but let's see if this is ok as well...
            Utils45.OperatorLogSend(this, "buttonSPCTokenFormatEditor_Click");
            try
            {
                // The definition is taken from the clicked button's DataContext, not from
                // lbExports.SelectedItem.
                if (sender is Button button)
                {
                    var exportDef = button.DataContext as ISPCDataExport;
                    if(exportDef != null)
                    {
                        // The format editor receives the template filled from the latest sample,
                        // then opens as a modal window owned by this control's window.
                        var window = Utils.GetSimpleWindowClose(WELRORA.CondorSigma.Resources.Change_how_exports_are_formatted,
                            exportDef.GetUserControlFormatSettings(dataStructure), Window.GetWindow(this));
                        window.ShowDialog();
                    }
                }   
            }
            catch (Exception ex) { Utils.HandleException(ex, false); }
        }

        void buttonSPCSettingsEditor_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "buttonSPCSettingsEditor_Click");
            try
            {
                if (sender is Button button)
                {
                    // This uses the same DataContext lookup as the format editor, but the settings
                    // control is built without the data template.
                    var exportDef = button.DataContext as ISPCDataExport;
                    if (exportDef != null)
                    {
                        var window = Utils.GetSimpleWindowClose(WELRORA.CondorSigma.Resources.Change_the_data_export_settings,
                            exportDef.GetUserControlExportSettings(), Window.GetWindow(this));
                        window.ShowDialog();
                    }
                }
            }
            catch (Exception ex) { Utils.HandleException(ex, false); }
        }

        void buttonRun_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "buttonRun_Click");
            try
            {
                var export = lbExports.SelectedItem as ISPCDataExport;
                // With no selection, this throws an exception flagged with ShowInMessageBox; the
                // catch below passes it to HandleException.
                if(export == null) { var exception = new CondorSigmaException("Select one of the exports", ApplicationErrors.NoExportDefinitionSelected); exception.ShowInMessageBox = true; throw exception; }
                if (export != null)
                {
                    // The export runs over the structures gathered at load time, so newer database
                    // rows appear only after the control is loaded again.
                    export.RunExport(dataStructures);
                }
            }
            catch (Exception ex) { Utils.HandleException(ex, false); }
        }
    }
}
