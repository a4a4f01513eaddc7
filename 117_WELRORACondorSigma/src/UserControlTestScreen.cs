/*
 * Handles the operator's actions on the test screen: the all-samples check box, the radio buttons
 * that pick the graph, statistics or list view, the result-type combo, and the automation, method
 * and form combos. Most handlers log the action and act only once their control is loaded. Errors
 * go to Utils.HandleException rather than escaping into WPF. The method and form handlers keep the
 * tester's active sensor, the repository's sensor settings and
 * machineParameters.CurrentlySelectedMethod in step. Sensor switches run on background tasks, with
 * UI work passed back through Invoke. The flags formselectingmethodsensor and
 * methodselectingsensor mark which combo started a nested selection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Entity.Core.EntityClient;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Xceed.Wpf.DataGrid;
using WELRORA.SharedClasses;
using WELRORA.SPCDatabase;
using WELRORA.SPCExportFormatter;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.ControlLibrary;
using IMeasurement = WELRORA.CondorSigma.IMeasurement;
using WELRORA.Statistics;
using System.Management;
using System.Windows.Threading;
using WELRORA.CondorSigma.Services;
using WELRORA.MoveApi;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Interaction logic for UserControlTestScreen.xaml
    /// </summary>
    public partial class UserControlTestScreen : UserControl,
        IUserControlWithAuthorisations, IUserControlWithPictureIcon,
        INotifyPropertyChanged,
        WELRORA.SharedClasses.IAutomationContainerControl,
        IMeasurementCalculationProvider,
        IMeasurementsCurrentSampleProvider,
        ICanSaveCameraPictures
    {
        /// <summary>
        /// Pairs each measurement's start position with a png file name built from the configured
        /// picture directory, its sample number and its sequence number, in enumeration order. A
        /// null input gives null rather than an empty list, so callers must tell "no measurements"
        /// apart from "none given"; an empty input gives an empty list.
        /// </summary>
        private static List<PositionAndFilename> Measurements2PositionsAndFileNames(IEnumerable<IMeasurement> measurements)
        {
            if (measurements == null) { return null; }

            List<PositionAndFilename> list = new List<PositionAndFilename>();
            foreach (var m in measurements)
            {
                list.Add(new PositionAndFilename()
                    {
                        Position = m.StartPosition,
                        Filename = BaseMeasurement.SuggestFileName(App.MachineParameters.PictureDir, m.SampleNr, m.SequenceNr, "png")
                    });
            }

            return list;
        }

        /// <summary>
        /// Same projection as above but keeps only the start positions. Null in gives null out, and
        /// the list order follows the enumeration order of the measurements.
        /// </summary>
        private static List<Position> Measurements2Positions(IEnumerable<IMeasurement> measurements)
        {
            if (measurements == null) { return null; }

            List<Position> list = new List<Position>();
            foreach (var m in measurements)
            {
                list.Add(m.StartPosition);
            }

            return list;
        }

        /// <summary>
        /// Logging happens before the IsLoaded guard, so the action is logged even for events
        /// raised while the control is still loading.
        /// </summary>
        private void checkAllSamples_Checked(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                // The guard skips the Checked event that can fire while the XAML initialises the
                // box, before the form fields or filter exist.
                if (checkAllSamples.IsLoaded)
                {
                    // In GRR mode the current graph view is kept; otherwise the all-trends view is
                    // selected, because checking the box widens the data to all samples.
                    if (!_grrmode)
                    {
                        radioButtonShowAllTrends.IsChecked = true;
                    }

                    // Form fields are reloaded before the filter is prepared, because the filter
                    // is built over the loaded fields. select_all is false here, so the selection
                    // is not forced to every entry.
                    this.LoadFormFields(showmessage: true);
                    this.PrepareFilter(select_all: false);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void checkAllSamples_Unchecked(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                if (checkAllSamples.IsLoaded)
                {
                    // Mirror of the checked case: leaving all-samples mode moves the view back to
                    // per-measurement graphs unless GRR mode is active.
                    if (!_grrmode)
                    {
                        radioButtonShowMeasGraphs.IsChecked = true;
                    }

                    this.LoadFormFields(showmessage: true);
                    this.PrepareFilter(select_all: false);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void menuitemMeasRemarkShowHide_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(classType: this);

            try
            {
                // Flips the remark column's visibility on each click, so two clicks restore the
                // starting state.
                if (meas_remark.Visible)
                {
                    meas_remark.Visible = false;
                }
                else
                {
                    meas_remark.Visible = true;
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Files a camera picture under the currently selected measurement. The destination name
        /// comes from the picture directory, the measurement's sample number and its measurement
        /// number. With no selected measurement, or when the source file does not exist, the method
        /// returns without doing anything.
        /// </summary>
        public void SaveCameraPicture(string pictureFileName)
        {
            try
            {
                MEAS_Measurements m = selectedmeas.measurement;
                if (m == null)
                {
                    return;
                }

                string destinationfn = WELRORA.SharedClasses.BaseMeasurement.SuggestFileName(machineParameters.PictureDir, m.MEAS_SampleNr, m.MEAS_MeasurementNr, "png");

                if (File.Exists(pictureFileName))
                {
                    // File.Move throws when the destination already exists. That exception lands
                    // in the outer catch, and then the views are not refreshed.
                    File.Move(pictureFileName, destinationfn);
                    // The refresh touches WPF controls, so it goes through Invoke. Graph views are
                    // rebuilt only when the images view is showing, so the new picture appears
                    // there; the data reload runs in every case.
                    this.Invoke(new Action(() =>
                    {
                        try
                        {
                            if (radionButtonShowImages.IsChecked == true)
                            { 
                                this.MeasurementBasedReloadGraphViews();
                        }

                        this.UnloadandReloadData(showmessages: true);
                    }
                        catch (Exception ex)
                        {
                            Utils.HandleException(ex);
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Each view radio button below follows the same pattern. When loaded, it logs the action
        /// and builds its view. Unlike the check box handlers, logging happens only inside the
        /// IsLoaded guard, so events raised during initialisation are neither logged nor acted on.
        /// </summary>
        private void radioButtonShowImages_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (radionButtonShowImages.IsLoaded)
                {
                    Utils45.OperatorLogSend(this);
                    this.LoadMeasurementImages();
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void radioButtonShowMeasGraphs_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (radioButtonShowMeasGraphs.IsLoaded)
                {
                    Utils45.OperatorLogSend(this);
                    this.LoadMeasurementGraphs();
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void radioButtonShowStatistics_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (radioButtonShowStatistics.IsLoaded)
                {
                    Utils45.OperatorLogSend(this);
                    this.LoadShowStatistics();
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void radioButtonShowAllTrends_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (radioButtonShowAllTrends.IsLoaded)
                {
                    Utils45.OperatorLogSend(this);
                    this.LoadAllTrends();
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void radioButtonShowMeasurentTrendsinSample_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (radioButtonShowmeasurementsinSampleTrends.IsLoaded)
                {
                    Utils45.OperatorLogSend(this);
                    this.LoadMeasurementTrendsForSample();
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void radioButtonShowSampleTrends_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (radioButtonShowSampleTrends.IsLoaded)
                {
                    Utils45.OperatorLogSend(this);
                    this.LoadSampleTrends();
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void radioButtonShowGradingTrends_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (radioButtonShowGradingTrends.IsLoaded)
                {
                    Utils45.OperatorLogSend(this);
                    this.LoadGradingTrends();
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void radioButtonShowGroupTrends_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (radioButtonShowGroupTrends.IsLoaded)
                {
                    Utils45.OperatorLogSend(this);
                    this.LoadGroupTrends();
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void radioButtonShowMultiTrendGraphs_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (radioButtonShowMultiTrendGraphs.IsLoaded)
                {
                    Utils45.OperatorLogSend(this);
                    this.LoadMultiTrendGraphs();
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void radioButtonShowSpeedGraphs_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (radioButtonShowSpeedGraphs.IsLoaded)
                {
                    Utils45.OperatorLogSend(this);
                    this.LoadSpeedGraphs();
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Switches to the measurement list: clears and collapses the sample statistics panel,
        /// shrinks grid row 1 to 35 units and makes the sample grid visible.
        /// </summary>
        private void radioButtonMeasView_Checked(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try 
            {
                if (radioButtonMeasView.IsLoaded)
                {
                    this.borderSampleStatistics.Child = null;
                    // Row 1 is 35 units high in measurement view and 70 in sample view; the two
                    // handlers set it explicitly so switching back and forth never leaves the
                    // wrong height.
                    gridTestResults.RowDefinitions[1].Height = new GridLength(35);

                    this.borderSampleStatistics.Visibility = Visibility.Collapsed;
                    groupMeasData.Visibility = Visibility.Collapsed;
                    // Visibility is only written when it differs, so no layout change is triggered
                    // when the grid is already showing.
                    if (dbSamples.Visibility != Visibility.Visible)
                    {
                        dbSamples.Visibility = Visibility.Visible;
                    }
                }
            }

            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Switches to sample statistics: hides the sample grid, widens row 1 to 70 and shows the
        /// statistics border and measurement-data group.
        /// </summary>
        private void radioButtonSampView_Checked(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(classType: this);

            try
            {
                if (radioButtonSampView.IsLoaded)
                {
                    // The statistics store is keyed by the result type as a byte, so the current
                    // result type is converted before the lookup.
                    byte restype = Convert.ToByte(resulttype);
                    Utility.TestResultTypeStatistic tp = this.measresultstats.GetTestResultTypeStatistic(restype);

                    dbSamples.Visibility = Visibility.Collapsed;
                    // The old child is removed first, so with no statistics for this result type
                    // the border is left visible but empty instead of showing stale data.
                    this.borderSampleStatistics.Child = null;

                    gridTestResults.RowDefinitions[1].Height = new GridLength(70);
                    this.borderSampleStatistics.Visibility = Visibility.Visible;
                    groupMeasData.Visibility = Visibility.Visible;

                    if (tp != null)
                    {
                        ObservableCollection<WELRORA.Statistics.GeneralStatisticsWithCategory> src = tp.samp_stats;
                        // A statistics grid is only created when sample statistics exist and
                        // contain at least one row.
                        if (src != null && src.Count > 0)
                        {
                            borderSampleStatistics.Child = new UserControlDataGridStatistics(src, itemdictionary, formfield_columns, resulttype, CondorSigma.Resources.F2_Sample_statistics_for, CondorSigma.Resources.Sample_nr, _grrmode);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void radioShowDynamicCalibration_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (radioShowDynamicCalibration.IsLoaded)
                {
                    Utils45.OperatorLogSend(this);

                    // Replaces the whole graph area content with the dynamic calibration view of
                    // the selected measurement.
                    this.groupGraphView.Content = this.GetDynamicCalibrationSelectedMeasurement();
                }
            }

            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Acts only when the chosen definition's result type differs from the current one, so
        /// reselecting the same entry causes no log entry or reload.
        /// </summary>
        private void comboResultTypes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (comboResultTypes.IsLoaded)
                {
                    TestResultDefinition res = comboResultTypes.SelectedItem as TestResultDefinition;

                    if (res != null)
                    {
                        TestResultType newtestresulttype = res.TestResultType;
                        if (newtestresulttype != resulttype)
                        {
                            Utils45.OperatorLogSend(this);

                            // The new type is stored even when nobody is logged in. In that case
                            // the unit setting is not saved and the views are not reloaded, so the
                            // graphs keep showing the old type until something else reloads them.
                            resulttype = newtestresulttype;

                            User currentuser = machineParameters.CurrentUser;
                            if (currentuser != null)
                            {
                                TestResultUnitSettings.SetUserUnitforTestResult(currentuser, resulttype);

                                // Both reload paths run, the measurement-based one first, so every
                                // open graph view picks up the new result type and the user's
                                // unit.
                                this.MeasurementBasedReloadGraphViews();
                                this.ReloadGraphViews();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// sensor wechseln, geschieht im Hintergrund, da dies einige Zeit in Anspruch nehmen kann.
        /// </summary>
        private void SelectSensor(int posNr, [CallerMemberName]string functionName = "")
        {
            // Runs off the UI thread, as callers start it with Task.Run. It returns early when
            // there is no measurement unit or when the requested position already holds the active
            // sensor, so no UI lock or joystick change happens then.
            IMeasurementUnit mu = _tester.MeasurementUnit;
            if (mu == null) { return; }

            if (posNr == mu.PositionIndexActiveSensor) { return; }

            // Blocks clicks on the sensor list and shows the wait cursor through Invoke, since
            // this method runs on a background thread.
            this.Invoke(new Action(() =>
            {
                try
                {
                    stackSensorList.IsHitTestVisible = false;
                    Mouse.OverrideCursor = Cursors.Wait;
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
            }
            ));

            // Joysticks are switched off before the sensor change starts, so no manual movement
            // can happen during the switch.
            _tester.EnableJoysticks(false);

            try
            {
                // unloadposition: true is passed, so the change goes through the unload position.
                _tester.SelectSensorByPosition(posNr, unloadposition: true);

                // The special-position flags depend on the newly active sensor's serial, so they
                // are re-read only after the switch.
                EvaluateSensorSpecificSpecialPositions();

            }
            catch (DisposingException ex)
            {
                // DisposingException is reported as expected, separately from other failures.
                Utils.HandleExpectedException(ex, true);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
            finally
            {
                // Runs whether the switch worked or not. The combo is set to the index the unit
                // reports as active, so after a failed switch it shows the sensor actually mounted
                // instead of the one requested.
                this.Invoke(new Action(() =>
                {
                    try
                    {
                        if (comboSensorList.SelectedIndex != mu.PositionIndexActiveSensor)
                        {
                            comboSensorList.SelectedIndex = mu.PositionIndexActiveSensor;
                        }
                    }
                    catch (Exception ex)
                    {
                        Utils.HandleException(ex);
                    }
                    finally
                    {
                        // Hit testing and the cursor are restored in a nested finally, so even a
                        // failure while syncing the combo cannot leave the list locked.
                        stackSensorList.IsHitTestVisible = true;
                        Mouse.OverrideCursor = null;
                    }
                }));
            }
        }

        /// <summary>
        /// Copies the three availability flags of the active sensor into the bound properties in
        /// one place, after every sensor change.
        /// </summary>
        private void EvaluateSensorSpecificSpecialPositions()
        {
            bool initial;
            bool unload;
            bool clean;
            GetAvailabilitySensorSpecificSpecialPositions(out initial, out unload, out clean);

            SensorAssemblyHasCleanPosition = clean;
            SensorAssemblyHasInitialPosition = initial;
            SensorAssemblyHasUnloadPosition = unload;
        }

        /// <summary>
        /// All three flags start false and stay false when there is no active sensor, no serial
        /// number, or no sensor-specific storage in the configuration.
        /// </summary>
        private void GetAvailabilitySensorSpecificSpecialPositions(out bool sensorHasInitialPosition, out bool sensorHasUnloadPosition, out bool sensorHasCleanPosition)
        {
            sensorHasInitialPosition = false;
            sensorHasUnloadPosition = false;
            sensorHasCleanPosition = false;

            string serial = _tester.CurrentlyActiveSensorAssembly?.Sensor?.SerialNumber;
            if (!string.IsNullOrEmpty(serial))
            {
                SerializableDictionary<string, SensorSpecificStorage> dic = machineParameters?.Config?.SensorSpecificStorages;
                if (dic != null)
                {
                    // A sensor seen for the first time gets a new default storage entry added to
                    // the configuration dictionary. After that the flags are read from the entry,
                    // so the lookup below always finds the key.
                    if (!dic.ContainsKey(serial))
                    {
                        dic[serial] = new SensorSpecificStorage();
                    }
                    SensorSpecificStorage sensorSpecific = dic[serial];
                    // A missing position object counts as disabled, through the ?? false fallback.
                    sensorHasInitialPosition = sensorSpecific.InitialPosition?.Enabled ?? false;
                    sensorHasUnloadPosition = sensorSpecific.UnloadPosition?.Enabled ?? false;
                    sensorHasCleanPosition = sensorSpecific.CleanPosition?.Enabled ?? false;
                }
            }
        }

        /// <summary>
        /// ob Sensor für eine Methode nutzbar ist
        /// </summary>
        private bool IsAssemblyValidForMethod(ISensorAssembly assembly, METH_Methods method, IMethod methodsetting)
        {
            // All five conditions must hold, and they are checked in order. Because the null check
            // comes first, the other checks never run on a null assembly. method and methodsetting
            // are dereferenced without a null check, so callers must pass non-null values. A
            // method with no maximum force range accepts any force range, while a set value must
            // equal the assembly's range exactly.
            if (assembly != null 
                && assembly.IsValid() 
                && repository.CheckSensorSerialMethodNr(assembly.GetSensorSerialNumber(), method.METH_MethodNr)
                && methodsetting.IsSensorAssemblySuitable(assembly)
                && (method.METH_SensorMaxForceRange == null || method.METH_SensorMaxForceRange == assembly.GetForceRange())
                )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// wenn SensorFilter disabled wird , kann es sein, dass ein Sensor bereits eingebaut ist, der im gewählten Verfahren nicht genutzt werden kann. Dann muss er
        /// ausgebaut und ein anderer eingebaut werden
        /// </summary>
        private int LookupSensorAssemblyFromMethod(METH_Methods method, IMethod methodSetting, [CallerMemberName]string functionName = "")
        {
            // -1 means no suitable assembly was found. Example: with assemblies [invalid, valid,
            // valid], the candidates are {1, 2}, so the tester's chooser decides. With only index
            // 2 valid, the result is 2 without asking.
            int sensorpos = -1;

            IMeasurementUnit mu = _tester.MeasurementUnit;
            if (mu != null)
            {
                ISensorAssembly[] assemblies = mu.SensorAssemblies;
                if (assemblies != null)
                {
                    int count = assemblies.Length;

                    List<int> list = new List<int>();

                    // Indices follow the position of each assembly in the unit's array, which is
                    // the value SelectSensor later expects as posNr.
                    for (int i=0; i< count;i++)
                    {
                        ISensorAssembly assembly = assemblies[i];
                        if (IsAssemblyValidForMethod(assembly,method,methodSetting))
                        {
                            list.Add(i);
                        }
                    }
                    if (list.Count == 1)
                    {
                        sensorpos = list[0];
                    }
                    else if (list.Count > 1)
                    {
                        // sicherheitshalber auswahl anzeigen
                        sensorpos = _tester.GetSensorPositionFromMethod(Window.GetWindow(this),methodSetting,method.METH_SensorMaxForceRange, automode: true, silent: true );
                    }
                }
            }
            return sensorpos;
        }

        /// <summary>
        /// Two nulls match and one null never matches. Otherwise only the first min(length)
        /// characters are compared, case-sensitive and ordinal. Example: "12345" and "123" compare
        /// "123" with "123" and match, while "12345" and "124" compare "123" with "124" and do not
        /// match.
        /// </summary>
        private bool SerialNumberCompare(string serialNr1, string serialNr2)
        {
            if (serialNr1 == null && serialNr2 == null)
            {
                return true;
            }
            if (serialNr1 == null && serialNr2 != null) { return false; }
            if (serialNr1 != null && serialNr2 == null) { return false; }
            int length1 = serialNr1.Length;
            int length2 = serialNr2.Length;
            int length = length1 >= length2 ? length2 : length1;
            var str1 = serialNr1.Substring(0, length);
            var str2 = serialNr2.Substring(0, length);

            return str1.Equals(str2);
        }

        /// <summary>
        /// Only reacts in automation mode, and only when the chosen method differs from the current
        /// one. It tries to mount the sensor used by the last measurement of that method, found
        /// through that measurement's sensor history serial number.
        /// </summary>
        private async void comboAutomationMethods_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (_automationmode)
                {
                    METH_Methods selectedMethod = comboAutomationMethods.SelectedItem as METH_Methods;
                    if (selectedMethod != null)
                    {
                        if (machineParameters.CurrentlySelectedMethod == null || machineParameters.CurrentlySelectedMethod.Nr != selectedMethod.METH_MethodNr)
                        {
                            Utils45.OperatorLogSend(this);

                            IMethod selectedmethodsetting = repository.GetMethodSetting(selectedMethod);
                            if (selectedmethodsetting != null)
                            {
                                Mouse.OverrideCursor = Cursors.Wait;

                                try
                                {
                                    bool sensor_change = false;

                                    // Without a previous measurement, a sensor history number or a
                                    // history record, sensor_change stays false and the method is
                                    // simply applied to the present sensor.
                                    MEAS_Measurements meas = repository.GetLastMeasurementForMethodNr(selectedMethod.METH_MethodNr);
                                    if (meas != null)
                                    {
                                        int? sensorhisnr = meas.MEAS_SensorHistoryNr;
                                        if (sensorhisnr != null)
                                        {
                                            SHIS_SensorSettingHistory shis = repository.TryGetSensorHistoryFromNumber(sensorhisnr.Value);
                                            if (shis != null)
                                            {
                                                string serial = shis.SHIS_SensorSerialNr;

                                                IMeasurementUnit mu = _tester.MeasurementUnit;
                                                if (mu != null)
                                                {
                                                    ISensorAssembly[] assemblies = mu.SensorAssemblies;
                                                    if (assemblies != null)
                                                    {
                                                        int sensorpos = -1;

                                                        int count = assemblies.Length;
                                                        // Takes the first valid assembly whose serial
                                                        // prefix-matches the historic one.
                                                        for (int i = 0; i < count; i++)
                                                        {
                                                            ISensorAssembly sa = assemblies[i];
                                                            if (sa != null && sa.IsValid())
                                                            {
                                                                if (SerialNumberCompare(serial, sa.GetSensorSerialNumber()))
                                                                {
                                                                    sensorpos = i;
                                                                    break;
                                                                }
                                                            }
                                                        }

                                                        ISensorAssembly actsensorassembly = _tester.CurrentlyActiveSensorAssembly;
                                                        // A change is needed only when a valid sensor is
                                                        // active and its serial differs from the historic
                                                        // one. If no matching assembly was found (sensorpos
                                                        // -1), sensor_change can still be true; then no
                                                        // switch happens, but the data is still reloaded
                                                        // below.
                                                        if (actsensorassembly != null && actsensorassembly.IsValid()
                                                            && !SerialNumberCompare(serial, actsensorassembly.GetSensorSerialNumber()))
                                                        {
                                                            sensor_change = true;
                                                        }

                                                        // The switch is awaited on a long-running task on
                                                        // the default scheduler, so the UI thread stays free
                                                        // while the wait cursor is shown.
                                                        if (sensorpos > -1 && sensor_change)
                                                        {
                                                            // automode um Kurzzeitanzeige zu vermeiden immer async
                                                            await
                                                                System.Threading.Tasks.Task.Factory.StartNew(
                                                                    () =>
                                                                    {
                                                                        Utils45.LogStartBackgroundTask("Select sensor", nameof(comboAutomationMethods_SelectionChanged));

                                                                        _tester.SelectSensorByPosition(sensorpos,unloadposition: true);
                                                                    }
                                                                    , CancellationToken.None
                                                                    , System.Threading.Tasks.TaskCreationOptions.LongRunning
                                                                    | System.Threading.Tasks.TaskCreationOptions.
                                                                    DenyChildAttach
                                                                    , System.Threading.Tasks.TaskScheduler.Default);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // After a sensor change the full unload and reload path runs,
                                    // and CurrentlySelectedMethod is not assigned here. Without a
                                    // change, the method is set directly and the fields and filter
                                    // are rebuilt with every entry selected.
                                    if (sensor_change)
                                    {
                                        this.UnloadandReloadData(showmessages: true);
                                    }
                                    else
                                    {
                                        machineParameters.CurrentlySelectedMethod = selectedmethodsetting;
                                        this.LoadFormFields(showmessage: true);
                                        this.PrepareFilter(select_all: true);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Utils.HandleException(ex);
                                }
                                finally
                                {
                                    Mouse.OverrideCursor = null;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private async void comboMethods_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The caller name is taken once here and passed along to the sensor lookup and
            // SelectSensor.
            string functionName = Utils45.GetNameOfCallingFunction();

            // The flag is cleared on every entry and set again only when this selection goes on to
            // choose a sensor for the method.
            methodselectingsensor = false;

            try
            {
                // Ignores selections made while the combo is hidden, disabled, not hit-testable or
                // not loaded. This also drops changes made in code while it is locked.
                if (!comboMethods.IsVisible || !comboMethods.IsHitTestVisible || !comboMethods.IsLoaded || !comboMethods.IsEnabled)
                {
                    return;
                }

                METH_Methods selectedMethod = comboMethods.SelectedItem as METH_Methods;
                if (selectedMethod != null)
                {
                    IMethod im = machineParameters.CurrentlySelectedMethod;
                    // Nothing happens when the chosen method is already current. That is what
                    // stops the form handler's own assignment of comboMethods.SelectedItem from
                    // running this logic a second time.
                    if (im == null || machineParameters.CurrentlySelectedMethod.Nr != selectedMethod.METH_MethodNr)
                    {
                        Utils45.OperatorLogSend(this);

                        IMethod selectedmethodsetting = repository.GetMethodSetting(selectedMethod);
                        ISensorAssembly currentsensorassembly = _tester.CurrentlyActiveSensorAssembly;
                        if (selectedmethodsetting != null)
                        {
                            if (im == null || !im.Equals(selectedmethodsetting))
                            {
                                // When the mounted sensor suits the method, the method is bound to
                                // the sensor's setting. Otherwise the code may look for another
                                // sensor, in the else branch below.
                                if (IsAssemblyValidForMethod(currentsensorassembly, selectedMethod, selectedmethodsetting))
                                {

                                    Mouse.OverrideCursor = Cursors.Wait;

                                    try
                                    {

                                        SSET_SensorSetting ssetting = repository.GetSensorSetting(currentsensorassembly);
                                        if (ssetting != null)
                                        {
                                            // The setting is saved only when its method number
                                            // actually changes; SSET_CalibrationChange is cleared
                                            // together with the new number.
                                            if (ssetting.SSET_MethodNr != selectedMethod.METH_MethodNr)
                                            {
                                                ssetting.SSET_MethodNr = selectedMethod.METH_MethodNr;
                                                ssetting.SSET_CalibrationChange = false;
                                                repository.SavePendingChanges();
                                            }
                                        }

                                        machineParameters.CurrentlySelectedMethod = selectedmethodsetting;

                                        bool comboform_selected = false;

                                        // wenn verfahren eine formularnr hat, dann muss ggf die combo der formularnr auf die gewünschte gesetzt werden
                                        // da dies einen neuen aufruf der filter funktion auslöst, ist der nachgelagerte aufruf nicht notwendig
                                        if (!machineParameters.FormSelectsMethod && selectedMethod.METH_FormNr != 0)
                                        {
                                            FORM_Forms form = repository.TryGetFormNr(selectedMethod.METH_FormNr);
                                            if (form != null)
                                            {
                                                // SelectedItem is typed object, so this is a
                                                // reference comparison. Assigning the form raises
                                                // comboForms_SelectionChanged, which rebuilds fields
                                                // and filter itself; comboform_selected then stops a
                                                // second PrepareFilter here.
                                                if (comboForms.SelectedItem != form)
                                                {
                                                    comboForms.SelectedItem = form;
                                                    this.FormNr = form.FORM_FormNr;

                                                    comboform_selected = true;
                                                }
                                            }
                                        }

                                        if (!comboform_selected)
                                        {
                                            this.PrepareFilter(select_all: true);
                                        }
                                    }

                                    finally
                                    {
                                        Mouse.OverrideCursor = null;
                                    }
                                }
                                // Kein Sensor, der für dieses Verfahren verwendet werden kann, ist eingebaut
                                else
                                    // keine zuweisung des Verfahrens auf den Sensor

                                    // wenn abhängigkeit zwischen verfahren und sensor besteht, muss gesucht werden, ob der zum verfahren passende sensor eingebaut ist

                                    if (!formselectingmethodsensor && machineParameters.DisableFilterMethodsOnSensor)
                                    {
                                        // keine zuweisung des Verfahrens vom Sensor
                                        methodselectingsensor = true;
                                        int pos = LookupSensorAssemblyFromMethod(selectedMethod, selectedmethodsetting, functionName);
                                        if (pos > -1 && pos > -1)
                                        {
                                            // SelectSensor runs on a thread-pool task, since it
                                            // blocks during the mechanical switch; it marshals its
                                            // own UI work back through Invoke.
                                            await System.Threading.Tasks.Task.Run(() => SelectSensor(pos,functionName));
                                        }
                                    }
                           
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private async void comboForms_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var functionName = Utils45.GetNameOfCallingFunction();

            try
            {
                // Cleared at entry and again in finally, so the flag is only true while this
                // handler runs. That covers the nested comboMethods event raised from inside it.
                formselectingmethodsensor = false;

                if (!comboForms.IsLoaded || !comboForms.IsHitTestVisible || !comboForms.IsEnabled || !comboForms.IsVisible)
                {
                    return;
                }

                FORM_Forms form = comboForms.SelectedItem as FORM_Forms;
                ISensorAssembly currentsensorassembly = _tester.CurrentlyActiveSensorAssembly;
                // formnr stays null for no selection or for form number 0, so "no form" is stored
                // as null on the sensor setting but as 0 in FormNr.
                int? formnr = null;
                if (form != null)
                {
                    if (form.FORM_FormNr != 0)
                    {
                        formnr = form.FORM_FormNr;
                        if (form.FORM_LimitSamples)
                        {
                            // The sample limit is taken from the form only when the form enables
                            // it; otherwise MaxNrSamples keeps its previous value.
                            this.MaxNrSamples = form.FORM_NrSamples;
                        }
                    }
                }

                SSET_SensorSetting sensorsetting = repository.GetSensorSetting(currentsensorassembly);
                // The handler only continues when the active sensor has a setting and its stored
                // form differs from the selection. Reselecting the form already stored does
                // nothing, not even the wait cursor.
                if (sensorsetting != null && sensorsetting.SSET_FormNr != formnr)
                {
                    Utils45.OperatorLogSend(this);

                    Mouse.OverrideCursor = Cursors.Wait;

                    if (formnr != null)
                    {
                        FormNr = formnr.Value;
                    }
                    else
                    {
                        FormNr = 0;
                    }

                    // Computed before any work, so it records whether the form names a method, not
                    // whether that method could be applied.
                    bool methodfromform = machineParameters.FormSelectsMethod && form != null && form.FORM_MethodNr != null;

                    if (machineParameters.FormSelectsMethod)
                    {
                        if (form != null && form.FORM_MethodNr != null)
                        {
                            METH_Methods method = repository.TryGetMethodByNumber(form.FORM_MethodNr.Value);
                            if (method != null)
                            {
                                IMethod methodsetting = repository.GetMethodSetting(method);
                                ISensorAssembly currentsens = _tester.CurrentlyActiveSensorAssembly;
                                // CurrentlySelectedMethod is set before comboMethods.SelectedItem.
                                // The method handler raised by that assignment then finds no
                                // change and returns, so it does not rebind the sensor again.
                                if (IsAssemblyValidForMethod(currentsens, method, methodsetting))
                                {
                                    formselectingmethodsensor = true;
                                    machineParameters.CurrentlySelectedMethod = methodsetting;
                                    sensorsetting.SSET_MethodNr = method.METH_MethodNr;
                                    sensorsetting.SSET_FormNr = FormNr;
                                    sensorsetting.SSET_CalibrationChange = false;
                                    repository.SavePendingChanges();

                                    comboMethods.SelectedItem = method;
                                }
                                else if (machineParameters.DisableFilterMethodsOnSensor)
                                {
                                    // The target assembly's setting gets the method and form
                                    // first, then the sensor is mounted in the background.
                                    int pos = LookupSensorAssemblyFromMethod(method, methodsetting, functionName);
                                    if (pos > -1)
                                    {
                                        formselectingmethodsensor = true;
                                        IMeasurementUnit mu = _tester.MeasurementUnit;
                                        if (mu != null)
                                        {
                                            ISensorAssembly[] assemblies = mu.SensorAssemblies;
                                            if (assemblies != null)
                                            {
                                                ISensorAssembly sa = assemblies[pos];
                                                if (sa != null)
                                                {
                                                    SSET_SensorSetting senset = repository.GetSensorSetting(sa);
                                                    if (senset != null)
                                                    {
                                                        senset.SSET_MethodNr = method.METH_MethodNr;
                                                        senset.SSET_FormNr = FormNr;
                                                        senset.SSET_CalibrationChange = false;
                                                        repository.SavePendingChanges();
                                                    }
                                                }
                                            }
                                        }

                                        await System.Threading.Tasks.Task.Run(() => SelectSensor(pos,functionName));
                                    }
                                }
                            }
                        }
                    }

                    // When the form supplies the method, the form number was written on the paths
                    // above, so it is not written again here. If neither path applied (unsuitable
                    // sensor and filtering enabled), the form number is not stored on the sensor
                    // setting.
                    if (!methodfromform)
                    {
                        sensorsetting.SSET_FormNr = formnr;
                        sensorsetting.SSET_CalibrationChange = false;
                        repository.SavePendingChanges();
                    }

                    // Fields and filter are rebuilt here only when no method or sensor selection
                    // was started above.
                    if (!formselectingmethodsensor)
                    {
                        this.LoadFormFields(showmessage: true);
                        this.PrepareFilter(select_all: true);
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
            finally
            {
                // Always restores the flag and the cursor, including on the early return, where
                // the cursor was never changed.
                formselectingmethodsensor = false;
                Mouse.OverrideCursor = null;
            }
        }
    }
}
