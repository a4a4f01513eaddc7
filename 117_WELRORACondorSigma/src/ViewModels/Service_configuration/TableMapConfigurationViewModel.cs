/*
 * Connects a configuration view to an ITester's XY table map settings. The bound properties are
 * read from the tester at construction and again on view load. The user edits them, including a
 * file chosen through the browse command. The update command writes them back, stores the tester
 * configuration, then reloads the properties from the tester, so the view ends up showing what the
 * tester holds. Settings supplies the file extension used in multiple-values mode.
 */
using System;
using System.Windows.Input;
using Microsoft.Win32;
using WELRORA.ApplicationService.Models;
using WELRORA.NuGet.InfrastructureModels;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;
using WELRORA.Wpf.MVVM;
using Path = System.IO.Path;

namespace WELRORA.CondorSigma.ViewModels.Service_configuration
{
    public class TableMapConfigurationViewModel : BindableBase
    {
        #region private fields

        /// <summary>
        /// This may be null. Refresh and update then return early, and IsXyTableMapActive reports
        /// false.
        /// </summary>
        private ITester _tester;
        /// <summary>
        /// Base folder for the chosen map file; Path.Combine joins it with LocationXyTableMapData
        /// when building paths.
        /// </summary>
        private string _xyTableMapDataDir;

        #endregion

        #region public properties

        /// <summary>
        /// Computed live from the tester rather than stored, so refresh raises its change notice to
        /// make bindings read it again.
        /// </summary>
        public bool IsXyTableMapActive => _tester?.XYTableMapEnabled == true;

        /// <summary>
        /// Holds either a name relative to _xyTableMapDataDir or a full path.
        /// </summary>
        public string LocationXyTableMapData
        {
            get { return GetProperty<string>(nameof(LocationXyTableMapData)); }
            set { SetProperty(value, nameof(LocationXyTableMapData)); }
        }

        public bool UseMultipleXyTableMapValues
        {
            get { return GetProperty<bool>(nameof(UseMultipleXyTableMapValues)); }
            set { SetProperty(value, nameof(UseMultipleXyTableMapValues)); }
        }

        /// <summary>
        /// Holds the state the user asks for; IsXyTableMapActive reports the tester's own flag
        /// instead.
        /// </summary>
        public bool IsEnableXyTableMap
        {
            get { return GetProperty<bool>(nameof(IsEnableXyTableMap)); }
            set { SetProperty(value, nameof(IsEnableXyTableMap)); }
        }

        public ICommand LoadCommand { get; private set; }

        public TableMapServiceSettings Settings { get; set; }

        #endregion

        #region public commands

        public ICommand BrowseLocationXyTableMapDataCommand { get; private set; }

        public ICommand UpdateTesterWithTableMapSettingsCommand { get; private set; }

        #endregion

        #region ctor

        public TableMapConfigurationViewModel(
            string xyTableMapDataDir,
            TableMapServiceSettings settings,
            ITester tester)
        {
            _xyTableMapDataDir = xyTableMapDataDir;
            _tester = tester;
            Settings = settings;
            // Fills the bound properties from the tester before the commands exist, so the view's
            // first read shows tester values.
            RefreshTesterTableMapStatus();
            InitCommands();
        }

        private void InitCommands()
        {
            BrowseLocationXyTableMapDataCommand = new RelayCommand(BrowseLocationXyTableMapData, "TableMapConfigurationViewModel.BrowseLocationXyTableMapData", true);
            UpdateTesterWithTableMapSettingsCommand = new AsyncRelayCommand(UpdateTesterWithTableMapSettings, "TableMapConfigurationViewModel.UpdateTesterWithTableMapSettings");
            // Reading the tester again on view load picks up changes made since construction.
            LoadCommand = new RelayCommand(OnViewLoad, "TableMapConfigurationViewModel.OnViewLoad", true);
        }

        #endregion

        #region command handlers

        protected virtual void BrowseLocationXyTableMapData()
        {
            try
            {
                string myDocs = _xyTableMapDataDir;
                string filter;

                // With an extension ".ext", the filter becomes "file with XY table map data
                // (*.ext)|*.ext|All files (*.*)|*.*".
                if (UseMultipleXyTableMapValues)
                {
                    filter = "file with XY table map data (*" + Settings.MultipleXyTableMapValuesFileExtension + ")|*" +
                             Settings.MultipleXyTableMapValuesFileExtension;
                }
                else
                {
                    filter = "file with XY table map data (*.xml)|*.xml";
                }
                // The catch-all filter is the second entry, and FilterIndex 1 is 1-based, so the
                // map-file filter is preselected.
                filter += "|All files (*.*)|*.*";

                OpenFileDialog openFileDialog = new OpenFileDialog
                                {
                                    Filter = filter,
                                    FilterIndex = 1,
                                    InitialDirectory = myDocs
                                };

                if (!string.IsNullOrEmpty(LocationXyTableMapData))
                {
                    // Preselects the current file; a name without folder is taken inside the map
                    // data directory.
                    openFileDialog.FileName = Path.Combine(myDocs, LocationXyTableMapData);
                }

                if (openFileDialog.ShowDialog() == true)
                {
                    // The full path is kept. Applying combines it with _xyTableMapDataDir, which
                    // leaves a rooted path as it is, so a file from any folder is sent.
                    LocationXyTableMapData = openFileDialog.FileName;
                }
            }
            catch (Exception ex)
            {
                // Exceptions from building the filter or showing the dialog end here, and the
                // command returns without changing the location.
                Utils.HandleException(ex, false);
            }
        }

        protected virtual void UpdateTesterWithTableMapSettings()
        {
            // If either is missing, nothing is written or stored.
            if (Settings == null || _tester == null)
            {
                return;
            }

            // This flag is written even when no location is set.
            _tester.UseMultipleXYTableMapValues = UseMultipleXyTableMapValues;

            // With an empty location, neither the file nor the enable state reaches the tester,
            // and the refresh below resets IsEnableXyTableMap from the tester.
            if (!string.IsNullOrEmpty(LocationXyTableMapData))
            {
                string locationXyTableMapData = Path.Combine(_xyTableMapDataDir, LocationXyTableMapData);

                // Enabling sends the file's values to the tester; disabling only records the
                // location there.
                if (IsEnableXyTableMap)
                {
                    _tester.SendXYTableMapValues(locationXyTableMapData);
                }
                else
                {
                    _tester.LocationXYTableMapData = locationXyTableMapData;
                }

                _tester.UseTableMap(IsEnableXyTableMap);
                _tester.EnableXYTableMap = IsEnableXyTableMap;
            }

            // Refreshing after storing replaces the user's edits with the tester's values.
            // LocationXyTableMapData then takes the tester's location, which after an update is
            // the combined path.
            _tester.StoreConfiguration();
            RefreshTesterTableMapStatus();
        }

        protected virtual void OnViewLoad()
        {
            RefreshTesterTableMapStatus();
        }

        private void RefreshTesterTableMapStatus()
        {
            if (_tester == null)
            {
                return;
            }

            // All three values are overwritten, so unapplied edits are lost each time this runs.
            IsEnableXyTableMap = _tester.EnableXYTableMap;
            UseMultipleXyTableMapValues = _tester.UseMultipleXYTableMapValues;
            LocationXyTableMapData = _tester.LocationXYTableMapData;
            RaisePropertyChanged(nameof(IsXyTableMapActive));
        }

        #endregion
    }
}
