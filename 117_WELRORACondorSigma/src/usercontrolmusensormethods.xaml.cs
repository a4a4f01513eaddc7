/*
 * Lets the user pick a sensor force range for a method, the measurement unit's sensor assemblies
 * the method uses, and a form, next to a picture of the unit. The constructor fills the force
 * range combo first and then the sensor list, which is filtered by the method's stored range;
 * changing the range writes it to the method and rebuilds the list. Both selection handlers check
 * IsLoaded, so selections made while the constructor fills the controls write nothing back. Sensor
 * links are read and changed in the tester repository by sensor serial number and method number.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using WELRORA.SharedClasses;
using WELRORA.SPCDatabase;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.SigmaInterfaces;
using WELRORA.CondorSigma;
using WELRORA.DatabaseFunctionality.TesterRepository;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Shows the sensor-assemblies of a tester that can be used with a method, including
    /// a picture of the MU.
    /// </summary>
    public partial class UserControlMUSensorMethods : UserControl
    {
        private ITester _tester;
        private IMeasurementUnit _measurementunit;
        private MachineParameters machineParameters;
        private ITesterRepository repository;
        private IMethod _methodsetting;
        private METH_Methods _method;
        /// <summary>
        /// Offered force ranges: one entry per distinct value plus a blank first entry.
        /// </summary>
        private List<SensorForceRange> sensorForceRanges;

        /// <summary>
        /// Forms offered in the form combo, with the repository's none form first.
        /// </summary>
        List<FORM_Forms> _all_forms;

        // Needed for the initial Default button hide hack
        private bool _isNew;
        private IUserRightsEvaluator userRightsEvaluator;
        public UserControlMUSensorMethods()
        {
            InitializeComponent();
        }
        public UserControlMUSensorMethods(ITester tester, METH_Methods method, IMethod methodSetting, bool isNew, IUserRightsEvaluator userRightsEvaluator)
            : this()
        {
            _tester = tester;
            _method = method;
            _methodsetting = methodSetting;
            _isNew = isNew;
            this.userRightsEvaluator = userRightsEvaluator;

            DataContext = method;
            _measurementunit = tester.MeasurementUnit;
            machineParameters = App.MachineParameters;
            repository = machineParameters.repository;

            if (_tester != null && _measurementunit != null)
            {
                // The picture is sized to the group box it fills.
                groupMU.Content = _measurementunit.GetUserControlMUPicture(groupMU.Width, groupMU.Height);
                // Without a method there is no stored range to preselect or filter by, so both
                // lists stay empty.
                if (method != null)
                {
                    LoadForceRanges();
                    LoadMUSensorMethods();
                }
            }
            // The Default button stays hidden until the force range is changed.
            buttonDefault.Visibility = Visibility.Hidden;


            // With tester filtering on, the tester's serial number is passed to the form query;
            // otherwise null is passed.
            string filterTester = machineParameters.FilterOnTester && _tester != null ? _tester.SerialNumber : null;

            _all_forms = repository.GetAllForms(filterTester);
            // A null result becomes an empty list so the none form can still be inserted and
            // chosen.
            if( _all_forms == null)
                _all_forms = new List<FORM_Forms>();
            _all_forms.Insert(0, repository.GetNoneForm() );

            stFormSelection.DataContext = machineParameters;
            comboForms.DataContext = method;
            comboForms.ItemsSource = _all_forms;

        }

        private void LoadForceRanges()
        {
            if (_tester != null && _measurementunit != null)
            {
                // The blank first entry, with no force, stands for no range restriction:
                // LoadMUSensorMethods then lists every suitable sensor.
                sensorForceRanges = new List<SensorForceRange>();
                SensorForceRange sr = new SensorForceRange();
                sr.ForceInNewton = null;
                sr.SensorType = string.Empty;
                sr.Unit = string.Empty;
                sensorForceRanges.Add(sr);

                foreach (ISensorAssembly sa in _measurementunit.SensorAssemblies)
                {
                    // Only valid assemblies that the method accepts contribute a range.
                    if (sa != null && sa.IsValid())
                    {
                        ISensor sensor = sa.Sensor;

                        if (_methodsetting.IsSensorAssemblySuitable(sa))
                        {
                            double forcerange = sa.GetForceRange();

                            // One entry per distinct force value: two suitable assemblies rated
                            // 500 N give a single 500 N entry, whose sensor type comes from the
                            // first of them.
                            if (sensorForceRanges.Find(r => r.ForceInNewton == forcerange) == null)
                            {
                                SensorForceRange sfr = new SensorForceRange();
                                sfr.ForceInNewton = forcerange;
                                sfr.SensorType = sa.GetType().Name;
                                sfr.Unit = UnitForcePreset.Unit;

                                sensorForceRanges.Add(sfr);
                            }
                        }
                    }
                }
                // The blank entry makes this count at least one, so the fallback below can always
                // use index 0.
                if (sensorForceRanges.Count > 0)
                {
                    // Preselects the entry equal to the method's stored range; a stored range that
                    // no suitable sensor offers falls back to the blank entry and resets the
                    // method's range to null.
                    SensorForceRange sfr = sensorForceRanges.Find(r => r.ForceInNewton == _method.METH_SensorMaxForceRange);
                    if (sfr != null)
                    {
                        comboForceRange.SelectedIndex = sensorForceRanges.IndexOf(sfr);
                    }
                    else
                    {
                        comboForceRange.SelectedIndex = 0;
                        sfr = sensorForceRanges[0];     // very ultimate error handling
                        // When nothing was set because of corrupt application files
                        if (sfr != null)
                            _method.METH_SensorMaxForceRange = sfr.ForceInNewton;
                    }
                }
                comboForceRange.ItemsSource = sensorForceRanges;
            }
        }

        // This one is called for the first time at startup, and after every force range change.
        private void LoadMUSensorMethods()
        {
            if (_tester != null && _measurementunit != null)
            {
                sensorForceRanges = new List<SensorForceRange>();
                // Rebuilds the list from scratch. It lists every valid, suitable assembly whose
                // force range equals the method's stored range, or all of them when no range is
                // stored. With 500 N stored and assemblies of 500 N and 1000 N, only the 500 N one
                // appears.
                listMUSensors.Items.Clear();

                foreach (ISensorAssembly sa in _measurementunit.SensorAssemblies)
                {
                    if (sa != null && sa.IsValid())
                    {
                        ISensor sensor = sa.Sensor;
                        if (_methodsetting.IsSensorAssemblySuitable(sa))
                        {
                            double forcerange = sa.GetForceRange();

                            if (_method.METH_SensorMaxForceRange != null && _method.METH_SensorMaxForceRange != forcerange)
                                continue;

                            UserControlSensorMethod msm = new UserControlSensorMethod(sa, userRightsEvaluator);
                            listMUSensors.Items.Add(msm);

                            // Sensors the repository already links to this method number start
                            // selected; during construction the IsLoaded check in the selection
                            // handler keeps this preselection from writing back.
                            if (repository.CheckSensorSerialMethodNr(sensor.SerialNumber, _methodsetting.Nr))
                            {
                                if (_method.METH_SensorMaxForceRange != null && _method.METH_SensorMaxForceRange != forcerange)
                                    continue;

                                listMUSensors.SelectedItems.Add(msm);
                            }
                        }
                    }
                }
            }
        }

        private void listMUSensors_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "listMUSensors_SelectionChanged");
            try
            {
                // Ignores changes made before the list is loaded, such as the preselection during
                // construction.
                if (listMUSensors.IsLoaded)
                {
                    if (e.RemovedItems.Count > 0)
                    {
                        if (listMUSensors.SelectedItems.Count > 0)
                        {
                            foreach (object o in e.RemovedItems)
                            {
                                // Each list item is a UserControlSensorMethod whose DataContext is
                                // taken as its sensor assembly; other items are skipped.
                                UserControlSensorMethod usmp = o as UserControlSensorMethod;
                                if (usmp != null)
                                {
                                    ISensorAssembly sa = usmp.DataContext as ISensorAssembly;
                                    if (sa != null && sa.IsValid())
                                    {
                                        ISensor sensor = sa.Sensor;

                                        repository.AddMethodSensor(sensor.SerialNumber, _methodsetting.Nr);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Programmatically add items that were removed while none remained.
                            // This causes all of them to be readded.
                            foreach (Object o in e.RemovedItems)
                            {
                                listMUSensors.SelectedItems.Add(o);
                            }
                        }
                    }
                    if (e.AddedItems.Count > 0)
                    {
                        foreach (object o in e.AddedItems)
                        {
                            UserControlSensorMethod usmp = o as UserControlSensorMethod;
                            if (usmp != null)
                            {
                                ISensorAssembly sa = usmp.DataContext as ISensorAssembly;
                                if (sa != null && sa.IsValid())
                                {
                                    ISensor sensor = sa.Sensor;

                                    if (!repository.CheckSensorSerialMethodNr(sensor.SerialNumber, _methodsetting.Nr))
                                    {
                                        repository.DelMethodSensor(sensor.SerialNumber, _methodsetting.Nr);
                                    }

                                    double forcerange = sa.GetForceRange();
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

        private void comboForceRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "comboForceRange_SelectionChanged");
            try
            {
                if (comboForceRange.IsLoaded)
                {
                    // The blank entry has a null force, so choosing it clears the method's range,
                    // skips the default initialisation and lists all suitable sensors.
                    SensorForceRange sfr = comboForceRange.SelectedItem as SensorForceRange;
                    if (sfr != null)
                    {
                        // Reselecting the range already stored does nothing, so the Default button
                        // and the sensor list stay as they are.
                        if (_method.METH_SensorMaxForceRange != sfr.ForceInNewton)
                        {
                            _method.METH_SensorMaxForceRange = sfr.ForceInNewton;

                            // Only new methods get their force-range-dependent parameters reset
                            // automatically; existing ones keep them until the user presses
                            // Default.
                            if (sfr.ForceInNewton != null && _isNew)
                                _methodsetting.InitializeForceRangeDependenciesToDefault((double)sfr.ForceInNewton);

                            buttonDefault.Visibility = Visibility.Visible;

                            LoadMUSensorMethods();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void buttonDefault_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "buttonDefault_Click");
            try
            {
                // The reset needs a stored range and runs only when the user answers Yes; the
                // question defaults to No, and with no range set no question is asked.
                if (_method.METH_SensorMaxForceRange != null
                     && Utils.MessageBoxImpl.MessageBoxShow(
                        Window.GetWindow(this),
                        WELRORA.CondorSigma.Resources.Certain_sensor_related_parameters_will_be_set_to_their_defaults_etc,
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Question, MessageBoxResult.No, false) == MessageBoxResult.Yes)
                {
                    _methodsetting.InitializeForceRangeDependenciesToDefault((double)_method.METH_SensorMaxForceRange);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
    }
}
