/*
 * Lets the operator choose a test method and a form for one sensor assembly, and copies each
 * choice into that assembly's sensor setting object. The constructor loads the setting from the
 * repository and fills three collection views (methods, method groups, forms). When the filter
 * panel is shown, it also hooks ApplyMethodFilter to the methods view. The filter combos'
 * SelectionChanged handlers add that filter again and rebind the methods combo, which makes the
 * view run its filter anew. The Loaded handlers preselect the stored method and form numbers, and
 * the SelectionChanged handlers of those two combos write the operator's pick back into
 * sensorsetting.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using WELRORA.CommunicationsManaged;
using WELRORA.PluggableDeviceFactory;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.ControlLibrary;
using System.Diagnostics;
using System.Management;
using System.Timers;
using WELRORA.SPCDatabase;
using WELRORA.SPCExportFormatter;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using WELRORA.SPCExport;
using WELRORA.ResultCodesCore;
using WELRORA.DatabaseFunctionality.TesterRepository;
using WELRORA.DatabaseFunctionality;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Interaction logic for UserControlSensorMethodandForm.xaml
    /// </summary>
    public partial class UserControlSensorMethodandForm : UserControl
    {
        /// <summary>
        /// Assembly that CheckMethodforSensor tests each method against; it may be null.
        /// </summary>
        private ISensorAssembly _sensorAssembly;
        /// <summary>
        /// Setting loaded for the assembly in the constructor. It stays null when the assembly is
        /// null or invalid or the repository returns none, and then the Loaded and SelectionChanged
        /// handlers leave it untouched.
        /// </summary>
        private SSET_SensorSetting sensorsetting;
        private MachineParameters machineParameters;
        private ITesterRepository repository;

        public UserControlSensorMethodandForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// show_filter decides whether the method filter panel is visible. That visibility also
        /// chooses which branch ApplyMethodFilter takes.
        /// </summary>
        public UserControlSensorMethodandForm(List<METH_Methods> sel_methods,
            List<MGRP_MethodGroups> all_groups,
            List<FORM_Forms> all_forms,
            ISensorAssembly sensorAssembly,
            Visibility show_filter)
            : this()
        {
            // The repository comes from the application-wide machine parameters and must be set
            // before the sensor setting is looked up below.
            machineParameters = App.MachineParameters;
            repository = machineParameters.repository;

            if (tsBuildingUpUI.TraceVerbose) Utils45.LogFunctionCall(this, ".ctor");

            _sensorAssembly = sensorAssembly;

            try
            {
                // Set up sensor control
                this.blockSensorName.Text = "<" + CondorSigma.Resources.None + ">";

                if (sensorAssembly != null)
                {
                    try
                    {
                        if (sensorAssembly.IsValid())
                        {
                            this.stackMethodFilter.Visibility = show_filter;
                            this.methodGrid.Visibility = Visibility.Visible;
                            this.formGrid.Visibility = Visibility.Visible;   // Allways show the Forms Combo Box

                            // The filter is attached here only in panel mode, so with the panel
                            // hidden the constructor attaches no filter to the methods view.
                            if (this.stackMethodFilter.Visibility == Visibility.Visible)
                            {
                                _cvs_methods.Filter += new FilterEventHandler(ApplyMethodFilter);
                                comboMethodTypes.DataContext = machineParameters.CachedMethodTypes;
                                comboMethodTypes.SelectedItem = 0;

                                _cvs_methodgroups.Source = all_groups;
                                _cvs_methodgroups.SortDescriptions.Add(new SortDescription("MGRP_GroupName", ListSortDirection.Ascending));
                                comboMethodGroups.DataContext = _cvs_methodgroups;
                                // Index 0 is the first group in the name-sorted view.
                                comboMethodGroups.SelectedIndex = 0;
                            }

                            // Methods are only given a source for a valid assembly; otherwise the
                            // methods combo is bound to an empty view.
                            _cvs_methods.Source = sel_methods;

                            ISensor sensor = sensorAssembly.Sensor;
                            if (sensor != null)
                            {
                                this.blockSensorName.DataContext = sensor;
                                this.blockSensorName.Text = sensor.Name;
                            }

                            sensorsetting = repository.GetSensorSetting(sensorAssembly);
                            if (sensorsetting != null && (sensorsetting.SSET_MethodNr > 0))
                            {
                                METH_Methods method = repository.GetMethodByNumber(sensorsetting.SSET_MethodNr.Value);
                                if (method != null && (CheckMethodforSensor(method) || (stackMethodFilter.Visibility == System.Windows.Visibility.Collapsed)))
                                    MethodInScope = true;
                            }
                        }
                        else
                        {
                            this.blockSensorName.Text = "<" + CondorSigma.Resources.None + ">";
                        }
                    }
                    catch (CollectedDatabaseFunctionsException ex)
                    {
                        // Database errors are reported as expected errors, and setup then
                        // continues with sorting, binding and the forms list below.
                        Utils.HandleExpectedException(ex, true);
                    }
                }

                // Sorting and binding run even when no valid sensor was found, so the forms combo
                // is always filled.
                _cvs_methods.SortDescriptions.Add(new SortDescription("METH_MethodName", ListSortDirection.Ascending));
                comboMethods.DataContext = _cvs_methods.View;

                _cvs_forms.Source = all_forms;
                _cvs_forms.SortDescriptions.Add(new SortDescription("FORM_Name", ListSortDirection.Ascending));
                comboForms.DataContext = _cvs_forms;
            }
            catch (Exception e)
            {
                // Any other exception is reported and leaves the control only partly set up.
                Utils.HandleException(e);
            }
        }

        private bool MethodInScope = true;

        /// <summary>
        /// Items that are not METH_Methods keep the default Accepted value. In panel mode a method
        /// passes CheckFilter, or passes outright when neither a group nor a type is selected. With
        /// the panel hidden, a method is shown only if it suits the sensor assembly.
        /// </summary>
        private void ApplyMethodFilter(object sender, FilterEventArgs e)
        {
            METH_Methods Element = e.Item as METH_Methods;
            if (Element != null)
            {
                if (stackMethodFilter.Visibility == Visibility.Visible)
                // only apply Method Mutli Combobox filter when the Control is exposed
                {
                    MGRP_MethodGroups mgroup = comboMethodGroups.SelectedItem as MGRP_MethodGroups;
                    MethodTypeCache cache = comboMethodTypes.SelectedItem as MethodTypeCache;
                    if ((mgroup != null) || (cache != null))
                        e.Accepted = CheckFilter(Element, mgroup, cache, comboDestructive.SelectedIndex);
                    else e.Accepted = true;
                }
                else
                {
                    if (MethodInScope)
                        e.Accepted = CheckMethodforSensor(Element);
                    else
                        e.Accepted = true;
                }
            }
        }

        /// <summary>
        /// Returns false when the repository has no method setting for the method or throws the
        /// expected database exception, so such methods are filtered out.
        /// </summary>
        private bool CheckMethodforSensor(METH_Methods method)
        {
            try
            {
                IMethod methodset = repository.GetMethodSetting(method);
                if (methodset != null)
                    return methodset.IsSensorAssemblySuitable(_sensorAssembly);
            }
            catch (CollectedDatabaseFunctionsException ex)
            {
                Utils.HandleExpectedException(ex, true);
            }

            return false;
        }

        /// <summary>
        /// Applies three tests in order, each only if the earlier ones passed. A group number of 0
        /// or less means no group restriction, and an empty MethodTypeClass means any type. target
        /// is the destructive combo index, where 0 means any. For example, target 2 keeps only
        /// destructive methods, and target 1 keeps only non-destructive ones because (1 == 2) is
        /// false.
        /// </summary>
        bool CheckFilter(METH_Methods method, MGRP_MethodGroups mgroup, MethodTypeCache cache, int target)
        {
            bool accepted = true;

            if (mgroup != null && mgroup.MGRP_GroupNr > 0)
                accepted = repository.CheckifMethodinGroupExists(method.METH_MethodNr, mgroup.MGRP_GroupNr);

            if (accepted == true && cache != null && (cache.MethodTypeClass != ""))
                accepted = (method.METH_MethodType == cache.MethodTypeClass);

            if (accepted == true && (target > 0))
                accepted = ((method.METH_Destructive == (target == 2))); // backward lookup destructive

            return accepted;
        }

        /// <summary>
        /// Returns the stored form number, or 0 when there is no setting, no stored form, or an
        /// exception.
        /// </summary>
        private int GetFormNr()
        {
            if (tsBuildingUpUI.TraceVerbose) Utils45.LogFunctionCall(this, "GetFormNr");

            try
            {
                // Get form from sensor
                if (sensorsetting != null)
                    if (sensorsetting.SSET_FormNr.HasValue)
                        return sensorsetting.SSET_FormNr.Value;
            }
            catch (Exception e)
            {
                Utils.HandleException(e);
            }

            return 0;
        }

        /// <summary>
        /// Verbose-level switch, configured under the name logBuildingUpUI, that gates the trace
        /// logging in the constructor and the Loaded handlers.
        /// </summary>
        static System.Diagnostics.TraceSwitch tsBuildingUpUI = new System.Diagnostics.TraceSwitch("logBuildingUpUI", "");

        /// <summary>
        /// The methods view carries ApplyMethodFilter, while the groups and forms views are only
        /// sorted.
        /// </summary>
        System.Windows.Data.CollectionViewSource _cvs_methods = new System.Windows.Data.CollectionViewSource();
        System.Windows.Data.CollectionViewSource _cvs_methodgroups = new System.Windows.Data.CollectionViewSource();
        System.Windows.Data.CollectionViewSource _cvs_forms= new System.Windows.Data.CollectionViewSource();

        /// <summary>
        /// The IsLoaded check ignores selection changes raised while the control is still being
        /// built, such as the preselection in the constructor.
        /// </summary>
        private void comboMethodTypes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.comboMethodTypes.IsLoaded)
            {
                Utils45.OperatorLogSend(this);
                try
                {
                    // Adding the handler makes the view run its filter again with the new type
                    // selection.
                    _cvs_methods.Filter += new FilterEventHandler(ApplyMethodFilter);
                    comboMethods.DataContext = _cvs_methods.View;
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
            }
        }

        private void comboMethodGroups_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.comboMethodGroups.IsLoaded)
            {
                Utils45.OperatorLogSend(this);
                try
                {
                    // Same refresh as for the type combo, now for a changed group.
                    _cvs_methods.Filter += new FilterEventHandler(ApplyMethodFilter);
                    comboMethods.DataContext = _cvs_methods.View;
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
            }
        }

        private void comboDestructive_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.comboDestructive.IsLoaded)
            {
                Utils45.OperatorLogSend(this);
                try
                {
                    // Same refresh again, with the new SelectedIndex feeding CheckFilter's target.
                    _cvs_methods.Filter += new FilterEventHandler(ApplyMethodFilter);
                    comboMethods.DataContext = _cvs_methods.View;
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
            }
        }
        /// <summary>
        /// With no setting nothing is selected, because the else binds to the inner HasValue test.
        /// With a setting but no stored form, the first entry is picked.
        /// </summary>
        private void comboForms_Loaded(object sender, RoutedEventArgs e)
        {
            if (tsBuildingUpUI.TraceVerbose) Utils45.OperatorLogSend(this);
                try
                {
                    // Set Form Settings
                    if (sensorsetting != null)
                        if (sensorsetting.SSET_FormNr.HasValue)
                            comboForms.SelectedValue = sensorsetting.SSET_FormNr;
                        else comboForms.SelectedIndex = 0;
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
        }

        /// <summary>
        /// A form number of 0 is stored as null rather than 0. For example, picking an entry with
        /// FORM_FormNr 0 clears SSET_FormNr.
        /// </summary>
        private void comboForms_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.comboForms.IsLoaded)
            {
                Utils45.OperatorLogSend(this);
                try
                {
                    FORM_Forms selected = comboForms.SelectedItem as FORM_Forms;
                    if (selected != null)
                        if (sensorsetting != null)
                        { if (selected.FORM_FormNr != 0) sensorsetting.SSET_FormNr = selected.FORM_FormNr; else sensorsetting.SSET_FormNr = null; }

                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
            }
        }

        /// <summary>
        /// Preselects the stored method by value, or clears the value and picks the first entry
        /// when no method is stored. A null setting leaves the combo as it is.
        /// </summary>
        private void comboMethods_Loaded(object sender, RoutedEventArgs e)
        {
            if (tsBuildingUpUI.TraceVerbose) Utils45.OperatorLogSend(this);
            try
            {
                if (sensorsetting != null)
                    if (sensorsetting.SSET_MethodNr.HasValue)
                        comboMethods.SelectedValue = sensorsetting.SSET_MethodNr;
                    else { comboMethods.SelectedValue = null; comboMethods.SelectedIndex = 0; }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// A null selection, such as when filtering removes the selected item, leaves the stored
        /// method number unchanged.
        /// </summary>
        private void comboMethods_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.comboMethods.IsLoaded)
            {
                Utils45.OperatorLogSend(this);
                try
                {
                    METH_Methods selected = comboMethods.SelectedItem as METH_Methods;
                    if (selected != null)
                    {
                        if (sensorsetting != null)
                            sensorsetting.SSET_MethodNr = selected.METH_MethodNr;
                    }
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
            }
        }
    }
}
