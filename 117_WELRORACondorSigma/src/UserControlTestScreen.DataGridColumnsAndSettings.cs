/*
 * Builds and tunes the columns of the dbSamples Xceed data grid and restores or persists its
 * layout, then redraws whichever graph views the radio buttons select. Result, user, GRR weight
 * and form-field columns are each backed by an unbound item property registered by name on the
 * _dvs_measurements view source, which supplies the cell values. The _grrmode flag runs through
 * every step: it picks which columns show and whether the layout is kept in an XML file in the
 * base directory or in the database per method and form. LoadResultColumns ends by calling
 * LoadGRRColumn, so both agree on the current mode.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Xml;
using System.Xml.Serialization;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Threading;


using Xceed.Wpf.DataGrid;
using Xceed.Wpf.DataGrid.Settings;

using WELRORA.BaseClasses;
using WELRORA.PluggableDeviceFactory;
using WELRORA.SharedClasses;
using WELRORA.SPCDatabase;
using WELRORA.Statistics;
using WELRORA.UtilsManaged;

using MessageBoxResult=System.Windows.MessageBoxResult;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Interaction logic for UserControlTestScreen.xaml
    /// </summary>
	public partial class UserControlTestScreen : UserControl , IUserControlWithAuthorisations, IUserControlWithPictureIcon, System.ComponentModel.INotifyPropertyChanged, IAutomationContainerControl, IMeasurementCalculationProvider, IMeasurementsCurrentSampleProvider, ICanSaveCameraPictures
    {
        #region dbsample DataGrid result and user columns
        /// <summary>
        /// Loads the result columns into the datagrid, verify to the current method
        /// </summary>
        private void LoadResultColumns()
        {
            // Logs the caller only when the database-activity trace switch is at Info level or
            // higher.
            Trace.WriteLineIf(tsLogDatabaseActivity.TraceInfo, Utils45.GetNameOfCallingFunction());
            try
            {
                // With no selected method, or a method with no result definitions, the grid keeps
                // its current columns and no property is registered.
                var method = this.machineParameters.CurrentlySelectedMethod;

                if (method == null) 
                    return;
                var testresultdefs = method.TestResultDefinitions;
                if (testresultdefs == null || testresultdefs.Count == 0) 
                    return;

                // Runs before any column is prepared, so the result-column setup below finds its
                // unbound properties in place.
                PrepareTestResultUnboundProperties();
                var columns = dbSamples.Columns;
                // Starts at 6 and grows by one for each result column prepared below; the count
                // then sets the remark column width.
                int nrofstdcolumns = 6;
                // The columns show values from unbound item properties on this view source, looked
                // up by name, so each is added only when its name is not there yet.
                var collection = ((DataGridCollectionViewSourceBase)_dvs_measurements).ItemProperties;
                if (collection != null && columns != null)
                {
                    var property_list = collection.ToList();
                    if (property_list != null)
                    {
                        // Looking the name up first keeps repeated calls from registering
                        // "corrfac" twice.
                        var corrprop = property_list.Find(p => p.Name == "corrfac");
                        if (corrprop == null)
                        {
                            var unbounditem = UtilsXceed.GetColumnProperty(typeof (string),
                                                                           "corrfac",
                                                                           this.corrfac_QueryValue);
                            if (unbounditem != null)
                            {
                                // Distinct values, used for filtering, are worked out for the
                                // correction factor only in normal mode, where the column is also
                                // shown.
                                unbounditem.CalculateDistinctValues = !_grrmode;
                                collection.Add(unbounditem);
                            }
                        }
                        var corrcol = columns.FirstOrDefault(c => c.FieldName == "corrfac");
                        if (corrcol != null)
                        {
                            // Hides the column in GRR mode and also drops it from the column
                            // chooser, so the user cannot bring it back by hand.
                            corrcol.Visible = !_grrmode;
                            corrcol.ShowInColumnChooser = !_grrmode;
                        }
                    }
                }
                DataTemplate template;

                // Each result definition picks a cell template from the grid resources and a unit
                // caption; types with no case of their own are shown as forces.
                foreach (var testresultdef in method.TestResultDefinitions)
                {
                    // Definitions without SPC parameters get no column and do not count toward
                    // nrofstdcolumns.
                    if (testresultdef.SPCParameters == null)
                        continue;
                    switch (testresultdef.TestResultType)
                    {
                        case TestResultType.PalletSeatingForce:
                            template = (DataTemplate) this.dbSamples.FindResource("column_grrforce");
                            this.PrepareColumn(TestResultType.PalletSeatingForce, UnitForcePreset.UnitInBrackets, template);
                            break;
                        case TestResultType.SealingForce:
                            template = (DataTemplate) this.dbSamples.FindResource("column_grrforce");
                            this.PrepareColumn(TestResultType.SealingForce, UnitForcePreset.UnitInBrackets, template);
                            break;
                        case TestResultType.HermetThickness:
                            template = (DataTemplate) this.dbSamples.FindResource("column_length");
                            this.PrepareColumn(TestResultType.HermetThickness, UnitLengthPreset.UnitInBrackets, template);
                            break;
                        case TestResultType.DrillBreakingEnergy:
                            template = (DataTemplate) this.dbSamples.FindResource("column_energy");
                            this.PrepareColumn(TestResultType.DrillBreakingEnergy, UnitEnergyPreset.UnitInBrackets, template);
                            break;
                        case TestResultType.HeaderBreakingEnergy:
                            template = (DataTemplate) this.dbSamples.FindResource("column_energy");
                            this.PrepareColumn(TestResultType.HeaderBreakingEnergy, UnitEnergyPreset.UnitInBrackets, template);
                            break;
                        // Both ADC result types share one template and carry the fixed caption
                        // "[AD]" instead of a physical unit.
                        case TestResultType.HermetADC:
                            template = (DataTemplate) this.dbSamples.FindResource("column_ADC");
                            this.PrepareColumn(TestResultType.HermetADC, "[AD]", template);
                            break;
                        case TestResultType.HermetInfraredADC:
                            template = (DataTemplate) this.dbSamples.FindResource("column_ADC");
                            this.PrepareColumn(TestResultType.HermetInfraredADC, "[AD]", template);
                            break;
                        case TestResultType.GRRSealingForce:
                            template = (DataTemplate) this.dbSamples.FindResource("column_grrforce");
                            this.PrepareColumn(TestResultType.GRRSealingForce, UnitForcePreset.UnitInBrackets, template);
                            break;
                        case TestResultType.PressureUnderPalletHead:
                            template = (DataTemplate) this.dbSamples.FindResource("column_Pressure");
                            this.PrepareColumn(TestResultType.PressureUnderPalletHead, UnitPressurePreset.UnitInBrackets, template);
                            break;
                        case TestResultType.ForceSlope:
                            template = (DataTemplate)this.dbSamples.FindResource("column_Slope");
                            this.PrepareColumn(TestResultType.ForceSlope,UnitForceSlopePreset.UnitInBrackets,template);
                            break;
                        case TestResultType.PercentageResult:
                            template =(DataTemplate) this.dbSamples.FindResource("column_PercentageResult");
                            this.PrepareColumn(TestResultType.PercentageResult,UnitPercentagePreset.UnitInBrackets,template);
                            break;
                        default: // standard = a column containing a number representing a force
                            // Uses the definition's own result type, so each unlisted type gets
                            // its own force column.
                            template =  (DataTemplate) this.dbSamples.FindResource("column_force");
                            this.PrepareColumn(testresultdef.TestResultType, UnitForcePreset.UnitInBrackets, template);
                            break;
                    }   
                    // Counted only after a column was prepared for this definition.
                    nrofstdcolumns++;
                }

                // Both grading columns stay in the column chooser whether or not the method is
                // gradable; only their visibility changes below.
                meas_code.ShowInColumnChooser = true; 
                meas_percentage.ShowInColumnChooser = true; 
                // Gradable methods show the grading code and percentage and give the remark column
                // 225 to start; the width formula then narrows it only when the result stays
                // positive.
                if (IsMethodGradable())
                {
                    this.meas_code.Visible = true;
                    this.meas_percentage.Visible = true;
                    meas_remark.Width = 225;
                    if (nrofstdcolumns < 3 && 225 - nrofstdcolumns * 102 > 0)
                        meas_remark.Width = 225 - nrofstdcolumns * 102;
                }
                else
                {
                    // For a method that cannot be graded, the grading columns are hidden, the
                    // remark width comes from 405 less 102 per counted column, and is kept only if
                    // that comes out positive.
                    this.meas_code.Visible = false;
                    this.meas_percentage.Visible = false;
                    var remarksize = 405 - nrofstdcolumns * 102;
                    if (remarksize > 0)
                        meas_remark.Width = remarksize;

                    // Clears any grading result left from a gradable method, so no stale code or
                    // percentage stays on the machine parameters.
                    this.machineParameters.ResultCode = (int?)null;
                    this.machineParameters.ResultcodePercentage = (byte?)null;
                }
                // Shows or hides the weight column to suit the current mode.
                this.LoadGRRColumn();
                
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
        /// <summary>
        /// Registers the unbound "user_name" property once, taking its values from
        /// usercolumn_QueryValue; it adds no column, so a column bound to that name must come from
        /// somewhere else.
        /// </summary>
        private void LoadUserColumn()
        {
            Trace.WriteLineIf(tsLogDatabaseActivity.TraceInfo, Utils45.GetNameOfCallingFunction());
            try
            {
                var collection = ((DataGridCollectionViewSourceBase)_dvs_measurements).ItemProperties;
                if (collection != null)
                { 
                    var property_list = collection.ToList();
                    var userprop = property_list.Find(p => p.Name == "user_name");
                    if (userprop == null)
                    {
                        userprop = UtilsXceed.GetColumnProperty(typeof(string),
                                                                "user_name",
                                                                this.usercolumn_QueryValue);
                        collection.Add(userprop); 
                    }
                }

            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
        /// <summary>
        /// Registers the unbound "samp_weight_01" property and sets the matching column to the
        /// mode, the reverse of the correction-factor column: shown and filterable only in GRR
        /// mode.
        /// </summary>
        private void LoadGRRColumn()
        {
            if (logBuildingUpUI.TraceVerbose) Utils45.LogFunctionCall(this);

            try
            {
                var collection = ((DataGridCollectionViewSourceBase)_dvs_measurements).ItemProperties;
                var columns = dbSamples.Columns;
                if (collection != null)
                {
                    var property_list = collection.ToList();
                    // The lookup by name keeps repeated calls from registering the weight property
                    // twice.
                    var weightprop = property_list.Find(p => p.Name == "samp_weight_01");
                    if (weightprop == null)
                    {
                        var unbounditem = UtilsXceed.GetColumnProperty(typeof (double),
                                                                       "samp_weight_01",
                                                                       this.weightcolumn_QueryValue);
                        if (unbounditem != null)
                        {
                            // Distinct values are computed only in GRR mode, the only mode where
                            // the column is visible.
                            unbounditem.CalculateDistinctValues = _grrmode;
                            collection.Add(unbounditem);
                        }
                    }
                }
                var method = this.machineParameters.CurrentlySelectedMethod;
                if (columns != null)
                {
                    var weightcol = columns.FirstOrDefault(c => c.FieldName == "samp_weight_01");
                    if (weightcol != null)
                    {
                        weightcol.Visible = _grrmode;
                        weightcol.ShowInColumnChooser = _grrmode;
                        // The same column holds either weight or force: a method whose comparison
                        // input is not force gets a "Weight" title with the mass unit, otherwise
                        // "Force" with the force unit.
                        if (method.ComparisonInputIsForce == false)
                            weightcol.Title = "Weight " + UnitMassPreset.UnitInBrackets;
                        else
                            weightcol.Title = "Force " + UnitForcePreset.UnitInBrackets;
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Rebuilds itemdictionary from the repository when asked, then makes sure every field from
        /// the repository has an unbound property and a column that is shown or hidden by the
        /// form's filter; with loadColumnHeaderOnly true only the columns are adjusted.
        /// </summary>
        void LoadFormFields(bool loadColumnHeaderOnly)
        {
            try
            {
                // In GRR mode itemdictionary keeps whatever it held before; only the column step
                // below runs.
                if (_grrmode == false)
                { // treat normal mode, grr gets no field columns
                    //Get the properties from the database
                    if (FormNr > 0 && loadColumnHeaderOnly == false)
                    {
                        // A fresh dictionary means a failed lookup below leaves it empty, not full
                        // of values from the last load.
                        itemdictionary = new Dictionary<int, Dictionary<int, string>>();
                        // In all-samples mode values come for the distinct measurements together
                        // with the work sample, or for everything when no distinct list exists;
                        // otherwise only for one sample.
                        if (AllSamples == true)
                        {
                            if (distinctmeasurements != null)
                                itemdictionary = this.repository.GetSampleFieldValuesAsDictionary(distinctmeasurements, this.WorkSample);
                            else
                                itemdictionary = this.repository.GetSampleFieldValuesAsDictionary();
                        }
                        else
                        {
                            // The first measurement's sample number picks the sample; with no
                            // measurements the work sample is used, and with neither the
                            // dictionary stays empty.
                            if (measurements != null && measurements.Count > 0)
                            {
                                var workmeas = measurements.FirstOrDefault();
                                if (workmeas != null)
                                    itemdictionary = this.repository.GetSampleFieldValuesAsDictionary(workmeas.MEAS_SampleNr);
                            }
                            else if (WorkSample != null)
                                itemdictionary = this.repository.GetSampleFieldValuesAsDictionary(WorkSample.SAMP_SampNr);
                        }
                    }
                }

                // The list keeps the form-field columns this method added, so they can be told
                // apart from the grid's other columns.
                if (formfield_columns == null) 
                    this.formfield_columns = new List<ColumnBase>();

                // TryFindResource returns null rather than throwing, so a grid without the
                // form-field template skips all column work.
                var template = (DataTemplate) this.dbSamples.TryFindResource("column_FormField");
                if (template != null)
                {
                    var collection = ((DataGridCollectionViewSourceBase) this._dvs_measurements).ItemProperties;
                    var columns = this.dbSamples.Columns;
                    var fields = repository.GetAllFields();

                    if (fields != null && collection != null && columns != null)
                    {
                        // The picture flag property "MEAS_Pict" is registered only when a picture
                        // template exists and no property of that name is there yet.
                        var picttemplate = (DataTemplate) dbSamples.TryFindResource("column_picture");
                        if (picttemplate != null)
                        {
                            var pictproperty = UtilsXceed.GetColumnProperty(typeof (Boolean), "MEAS_Pict", this.picture_QueryValue);
                            if(pictproperty != null)
                            if (collection.FirstOrDefault(i => i.Name == pictproperty.Name) == null)
                                collection.Add(pictproperty);
                        }

                        // Each field's column key is its number padded to ten digits, so field 42
                        // becomes "0000000042"; the same key names the unbound property and the
                        // column.
                        foreach (var field in fields)
                        {
                            //create an xceed key from the fieldnr
                            var collname = string.Format(string.Format("{0:D10}", field.FIELD_FieldNr));
                            
                            var formfield = repository.TryGetFormField(this.FormNr, field.FIELD_FieldNr);
                            // A field missing from the current form, or filtered by it, still gets
                            // its unbound property, but with distinct values off and its column
                            // hidden.
                            if (formfield == null || formfield.FFLD_Filter == true)
                            { // formfield filtered, column not needed
                                var column = columns.FirstOrDefault(c => c.FieldName == collname);
                                var itemproperty = collection.ToList().Find(p => p.Name == collname);
                                if (itemproperty == null)
                                {
                                    var unbounditem = UtilsXceed.GetColumnProperty(typeof (string), string.Format(string.Format("{0:D10}", field.FIELD_FieldNr)), this.fieldcolumn_QueryValue);
                                    if (unbounditem != null)
                                    {
                                        unbounditem.CalculateDistinctValues = false; 
                                        collection.Add(unbounditem);
                                    }
                                }
                                else itemproperty.CalculateDistinctValues = false;
                                
                                // The column is dropped from formfield_columns but stays in the
                                // grid, hidden and out of the chooser, so it can be shown again
                                // when the filter changes.
                                if (column != null)
                                {
                                    this.formfield_columns.Remove(column);
                                    if (column.Visible == true)
                                    {
                                        column.Visible = false;
                                        column.ShowInColumnChooser = false;
                                    }
                                }
                            }
                            else
                            {
                                var column = columns.FirstOrDefault(c => c.FieldName == collname);
                                var itemproperty = collection.ToList().Find(p => p.Name == collname);
                                if (itemproperty == null)
                                {
                                    var unbounditem = UtilsXceed.GetColumnProperty(typeof (string), string.Format(string.Format("{0:D10}", field.FIELD_FieldNr)), this.fieldcolumn_QueryValue);
                                    if (unbounditem != null)
                                    {
                                        // Fields the form uses are filterable, so distinct values
                                        // are turned on, including on a property made earlier with
                                        // them off.
                                        unbounditem.CalculateDistinctValues = true;
                                        collection.Add(unbounditem);
                                    }
                                }
                                else itemproperty.CalculateDistinctValues = true;

                                // A new column is made with the form-field template and the
                                // field's name as title, added to the grid and tracked; an
                                // existing hidden one is shown again.
                                if (column == null)
                                {
                                    var col = UtilsXceed.GetColumn(string.Format(string.Format("{0:D10}", field.FIELD_FieldNr)),
                                                              field.FIELD_Name,
                                                              true,
                                                              true,
                                                              template,
                                                              template);
                                    if (col != null)
                                    {
                                        columns.Add(col); // add the column
                                        this.formfield_columns.Add(col);
                                    }
                                }
                                else if (column.Visible == false)
                                {
                                    column.Visible = true;   
                                    column.ShowInColumnChooser = true;
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Data.Entity.Core.EntityException x)
            {
                // Only Entity Framework entity exceptions are handled here; any other exception
                // thrown above goes on to the caller.
                Utils.HandleException(x);
            }
        }

        #endregion dbsample DataGrid result and user columns

        #region gridsettings loading/saving
        /// <summary>
        /// Saves the datagrid settings for the methodform it is working for
        /// </summary>
        void DataGridSaveTestscreenSettings()
        {
            // GRR mode writes the layout to a shared XML file; normal mode stores it in the
            // database under the selected method and form number.
            try
            {
                // Every kind of user setting is read from the grid into an Xceed settings
                // repository, which is wrapped in a DataGridFilterSettings for XML serialization.
                DataGridFilterSettings savesettings = new DataGridFilterSettings();
                Xceed.Wpf.DataGrid.Settings.SettingsRepository repository = new Xceed.Wpf.DataGrid.Settings.SettingsRepository();
                dbSamples.SaveUserSettings(repository,
                                           Xceed.Wpf.DataGrid.Settings.UserSettings.All);
                savesettings.settingsrepository = repository;
                // The GRR file has a fixed name in the base directory, so all GRR sessions share
                // one layout.
                if (_grrmode == true)
                {
                    const string filename = "dbsamples_grr.xml";
                    var fcname = System.IO.Path.Combine(App.MachineParameters.BaseDir, filename);
                    // The old file is deleted first because FileMode.CreateNew throws when the
                    // file already exists.
                    if (File.Exists(fcname))
                        File.Delete(fcname);
                    XmlSerializer serializer = new XmlSerializer(typeof (DataGridFilterSettings));
                    using (FileStream stream = new FileStream(fcname, FileMode.CreateNew))
                    {
                        serializer.Serialize(stream, savesettings);
                    }

                    Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this),
                        string.Format(CondorSigma.Resources.F1_Settings_for_the_GRR_screens_datagrid_are_saved_in, filename),
                        MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK, false);
                }
                else
                {
                    // With no selected method nothing is saved and no message is shown.
                    var method = this.machineParameters.CurrentlySelectedMethod;
                    if (method != null)
                    {
                        // Settings are keyed by method number and form number; when no row exists
                        // yet one is inserted first, holding the current all-samples flag and
                        // repeat count.
                        var methodsettings = this.repository.GetMethodFormSettings(method.Nr, this.FormNr);
                        if (methodsettings == null)
                        {
                            methodsettings = new MEFO_MethodFormSettings();
                            methodsettings = this.repository.InsertMethodFormSetting(method.Nr, this.FormNr, this.AllSamples, this.NrOfRepeats);
                        }

                        // The grid layout and the SPC statistics parameters are stored on the same
                        // settings row, which the repository hands back after each step.
                        methodsettings = this.repository.SaveMethodFormDataGridFilterSettings(methodsettings, savesettings);
                        methodsettings = this.repository.SaveSPCParametersForStatistics(methodsettings, spcstatisticparameters);
                        // The all-samples flag and repeat count are copied again, since the row
                        // may have been loaded, not just inserted.
                        methodsettings.MEFO_ShowAllSamples = this.AllSamples;
                        methodsettings.MEFO_NrOfRepeats = this.NrOfRepeats;
                        // Nothing reaches the database until this call; the confirmation appears
                        // only after it returns without throwing.
                        this.repository.SavePendingChanges();
                        Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this),
                            CondorSigma.Resources.Settings_for_the_test_screen_datagrid_and_SPC_are_saved_in_the_database_etc,
                            MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK, false);
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Loads the datagrid settings for the methodform it is working for
        /// </summary>
        private void DataGridLoadTestScreenSettings()
        {
            // Reads the layout from the same place DataGridSaveTestscreenSettings wrote it: the
            // GRR XML file or the method-and-form row in the database.
            Trace.WriteLineIf(tsLogDatabaseActivity.TraceInfo, Utils45.GetNameOfCallingFunction());
            // Stays null when nothing is stored, and the grid then keeps its present layout.
            DataGridFilterSettings savesettings = null;
            try
            {
                // A missing GRR file is not an error; the layout just stays as it is.
                if (_grrmode == true)
                {
                    const string filename = "dbsamples_grr.xml";
                    Trace.WriteLine("File name for datagrid: " + filename);
                    var fcname = System.IO.Path.Combine(App.MachineParameters.BaseDir, filename);
                    if (File.Exists(fcname))
                    {
                        using (FileStream stream = new FileStream(fcname, FileMode.Open))
                        {
                            // Construct an instance of the XmlSerializer with the type
                            // of object that is being deserialized.
                            XmlSerializer mySerializer = new XmlSerializer(typeof (DataGridFilterSettings));
                            // If Deserialize throws, savesettings keeps this empty instance, and
                            // the repository null check further down decides whether anything is
                            // applied.
                            savesettings = new DataGridFilterSettings();
                            // DTD processing is prohibited and no resolver is set, so the XML is
                            // read without resolving any external reference.
                            using (var reader = XmlReader.Create(stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                            {
                                // Call the Deserialize method and cast to the object type.
                                savesettings = mySerializer.Deserialize(reader) as DataGridFilterSettings;
                            }
                        }
                    }
				}
                else
                {
                    // Normal mode also loads the SPC statistics parameters; when none are stored
                    // for this method and form a new set is built from the method, otherwise the
                    // stored set is checked against it.
                    var method = this.machineParameters.CurrentlySelectedMethod;
                    if (method != null)
                    {
                        var methodsettings = this.repository.GetMethodFormSettings(method.Nr, this.FormNr);
                        if (methodsettings != null)
                        {
                            savesettings = this.repository.LoadMethodFormDataGridFilterSettings(methodsettings);
                            spcstatisticparameters = this.repository.LoadSPCParametersForStatistics(methodsettings);
                            if (spcstatisticparameters == null)
                                spcstatisticparameters = new SPCParametersForStatistics(method);
                            else
                                spcstatisticparameters.VerifySPCParametersForStatistics(method);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }

			// Runs outside the try, so an exception thrown while applying settings to the grid
			// goes to the caller.
			if (savesettings != null)
			{
				var settingsrepository = savesettings.settingsrepository;
				if (settingsrepository != null)
				{
					// Applies every kind of stored user setting back to dbSamples.
					this.dbSamples.LoadUserSettings(settingsrepository, Xceed.Wpf.DataGrid.Settings.UserSettings.All);
				}
			}
        }
        #endregion gridsettings saving/loading

        #region items and screen refreshers

        /// <summary>
        /// Gets the dynanmic calibration control using the current measurement for data
        /// </summary>
        /// <returns></returns>
        private Control GetDynamicCalibrationSelectedMeasurement()
        {
            
            // The selected measurement's details are read from the results directory before the
            // control is built.
            try
            {
                var measurement = selectedmeas.measurement;
                // With no selected measurement the details stay null and the evaluator gets null,
                // the same as after a missing file.
                IMeasurement results = measurement != null ? this.repository.MeasurementReadDetails(App.MachineParameters.ResultsDir, measurement) : null;

                return DynamicCalibrationEvaluator.GetControl(results);
            }
            catch (FileNotFoundException ex)
            {
                // Only a missing result file is caught; other exceptions go to the caller.
                Utils.HandleException(ex);
            }
            //In case no measurement was selected or exception in method: Empty DC check:
            return DynamicCalibrationEvaluator.GetControl(null);
        }
        /// <summary>
        /// Checkifanygraphviewisselected
        /// </summary>
        private void CheckIfAnyGraphViewIsSelected()
        {
            // Of the stackGraphViews children, only radio buttons in the measurement-graph
            // button's group are checked; the flag stays true once a checked one is found.
            bool selected = false;
            var groupname = this.radioButtonShowMeasGraphs.GroupName;
            foreach (var item in this.stackGraphViews.Children)
            {
                var radiobutton = item as RadioButton;
                if (radiobutton != null && radiobutton.GroupName == groupname && selected == false)
                { 
                    if(radiobutton.IsChecked.HasValue)
                        selected = radiobutton.IsChecked.Value;
                }
            }
            // Same scan for the group of radioButtonMeasView, which holds the second set of view
            // choices in the same panel.
            var selected2 = false;
            groupname = this.radioButtonMeasView.GroupName;
            foreach (var item in this.stackGraphViews.Children)
            {
                var radiobutton = item as RadioButton;
                if (radiobutton != null && radiobutton.GroupName == groupname && selected2 == false)
                {
                    if(radiobutton.IsChecked.HasValue)
                        selected2 = radiobutton.IsChecked.Value;
                }
            }

            // When nothing in the first group is checked, single-sample mode falls back to
            // measurement graphs and all-samples mode to all trends.
            if (selected == false)
            {
                if (AllSamples == false)
                    this.radioButtonShowMeasGraphs.IsChecked = true;
                else this.radioButtonShowAllTrends.IsChecked = true;
            }

            // The second group gets a default only in all-samples mode.
            if (selected2 == false && AllSamples)
                this.radioButtonMeasView.IsChecked = true;
        }
        /// <summary>
        /// Reload of all graphviews based upon the selected settings
        /// </summary>
        private void ReloadGraphViews()
        {
            // Each loader runs when its button is checked; these buttons cover views built from
            // sample and statistics data, not from one measurement.
            if (logBuildingUpUI.TraceVerbose) Utils45.LogFunctionCall(this);

            try
            {
                // Each test stands alone, so every checked button in this list gets its loader
                // run.
                if (radioButtonShowStatistics.IsChecked == true)
                    LoadShowStatistics();

                if (radioButtonShowAllTrends.IsChecked == true)
                    LoadAllTrends();

                if (radioButtonShowSampleTrends.IsChecked == true)
                    LoadSampleTrends();

                if (radioButtonShowGradingTrends.IsChecked == true)
                    LoadGradingTrends();

                if (radioButtonShowGroupTrends.IsChecked == true)
                    LoadGroupTrends();

                if (radioButtonShowMultiTrendGraphs.IsChecked == true)
                    LoadMultiTrendGraphs();
            }
            catch (FileNotFoundException ex) // this is a minor exception. 
            {
                // A missing file counts as expected and goes to HandleExpectedException; anything
                // else goes to the general handler.
                Utils.HandleExpectedException(ex);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
        /// <summary>
        /// Measurementbasedreloadgraphviews
        /// </summary>
        private void MeasurementBasedReloadGraphViews()
        {
            // In automation mode the measurement graphs are redrawn only when the
            // WhileRunningAutomationUpdateGraphs setting is on; otherwise the method returns
            // before logging.
            if (_automationmode)
            {
                if (Properties.Settings.Default.WhileRunningAutomationUpdateGraphs == false)
                    return;
            }

            if (logBuildingUpUI.TraceVerbose) Utils45.LogFunctionCall(this);

            try
            {
                // These views depend on the current measurement; each checked one is loaded in
                // turn, and a missing file ends the loop quietly through the expected-exception
                // handler.
                if (radionButtonShowImages.IsChecked == true)
                    LoadMeasurementImages();

                if (radioButtonShowMeasGraphs.IsChecked == true)
                    LoadMeasurementGraphs();

                if (radioButtonShowSpeedGraphs.IsChecked == true)
                    LoadSpeedGraphs();

                if (radioButtonShowmeasurementsinSampleTrends.IsChecked == true)
                    LoadMeasurementTrendsForSample();
            }
            catch (FileNotFoundException ex) // this is a minor exception. 
            {
                Utils.HandleExpectedException(ex);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
        #endregion items and screen refreshers
    }//class
}//ns
