/*
 * Builds the tester's main test screen in code and handles its settings, positioning, SPC and
 * grading buttons. InitializeComponent creates every control field and wires each event handler,
 * so it must run before any handler can fire. The handlers share the control's `_tester`,
 * `repository`, `machineParameters` and measurement state: some open modal dialogs on the UI
 * thread, while the move and cleaning handlers await tester calls on the thread pool. Most
 * handlers log the operator action and pass exceptions to Utils.HandleException. The method lookup
 * path resolves a method and its form, stores both on the sensor setting, and then selects that
 * sensor on a worker thread.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Management;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Forms.Integration;
using System.Windows.Input;
using System.Windows.Threading;
using WELRORA.CondorSigma.Properties;
using WELRORA.CondorSigma.ViewModels;
using WELRORA.CondorSigma.Views;
using WELRORA.Methods;
using WELRORA.SigmaInterfaces;
using WELRORA.SPCDatabase;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.SharedClasses;

namespace WELRORA.CondorSigma
{
    public partial class UserControlTestScreen : UserControl, IUserControlWithAuthorisations,
        IUserControlWithPictureIcon, INotifyPropertyChanged, WELRORA.SharedClasses.IAutomationContainerControl, 
        IMeasurementCalculationProvider, IMeasurementsCurrentSampleProvider, ICanSaveCameraPictures
    {
        /// <summary>
        /// Trace switches are static and read from configuration by name; the names must match the
        /// configured switch names.
        /// </summary>
        private static TraceSwitch tsMEF = new TraceSwitch("monitorMEF", "");
        private static TraceSwitch tsLogDatabaseActivity = new TraceSwitch("logDatabaseActivity", "");
        /// <summary>
        /// Read from configuration by name like the switches above it; the string must match the
        /// configured switch name.
        /// </summary>
        private static TraceSwitch logBuildingUpUI = new TraceSwitch("logBuildingUpUI", "");
        /// <summary>
        /// Static, so the flag is shared across all instances of this control.
        /// </summary>
        private static bool engineerLoginBusy = false;

        /// <summary>
        /// Set to this at the start of InitializeComponent, so it is null until that method has
        /// run.
        /// </summary>
        internal UserControlTestScreen MyControl;
        internal Grid gridMainScreen;
        /// <summary>
        /// Kept as a field, unlike the first two column definitions, which are created inline; it
        /// is the third column of gridMainScreen and holds the graph area.
        /// </summary>
        internal ColumnDefinition gridGraphColumn;
        /// <summary>
        /// An empty GroupBox at the top of the settings column; InitializeComponent gives it no
        /// content.
        /// </summary>
        internal GroupBox placeHolderMU;
        internal GroupBox placeHolderBasicTesterControl;
        internal Button buttonSPCWarnings;
        internal Border placeHolderFilter;
        /// <summary>
        /// A horizontal row holding the initial-position, unload-position and tool-cleaning
        /// buttons. Those three buttons are locals in InitializeComponent and are not kept as
        /// fields.
        /// </summary>
        internal StackPanel stInitUnload;
        internal Button ButtonGRRTimed;
        internal Border borderFormFilter;
        internal StackPanel stackSensorList;
        /// <summary>
        /// Its DropDownClosed handler is wired, not SelectionChanged, so only closing the drop-down
        /// triggers a reaction.
        /// </summary>
        internal ComboBox comboSensorList;
        internal Grid gridAutomationSettings;
        internal ComboBox comboAutomationMethods;
        internal TextBlock textAutomationForm;
        /// <summary>
        /// A three-row grid: the sensor adjustment button in row 0, method settings in row 1 and
        /// form settings in row 2.
        /// </summary>
        internal Grid gridSelectedSensorAssembly;
        internal Grid gridSensorAdjustment;
        internal Button ButtonSensorAdjustment;
        internal Image SensorAdjustment;
        internal Grid gridMethodSettings;
        internal Button ButtonMethodSettings;
        internal Image SensorMethodSettings;
        /// <summary>
        /// Supplies the method selection; its SelectionChanged handler is wired in
        /// InitializeComponent.
        /// </summary>
        internal ComboBox comboMethods;
        internal Grid gridFormSettings;
        internal Button ButtonForms;
        internal Image SensorFormsSettings;
        /// <summary>
        /// Source of the form that ButtonForms_Click opens; the handler reads SelectedItem as
        /// FORM_Forms.
        /// </summary>
        internal ComboBox comboForms;
        internal RadioButton radioButtonMeasView;
        internal RadioButton radioButtonSampView;
        internal Grid gridTestResults;
        internal StackPanel stackSampleMeasInfo;
        internal GroupBox groupSampleData;
        internal GroupBox groupMeasData;
        internal Grid gridSPCWarnings;
        /// <summary>
        /// Holds the sample rows and sits in row 2 of gridTestResults, the only star-sized row. A
        /// Button style in its resources routes the Click of any implicitly styled button inside it
        /// to ButtonOpenCloseSample_Click.
        /// </summary>
        internal Xceed.Wpf.DataGrid.DataGridControl dbSamples;
        /// <summary>
        /// Has two submenus, one for sample actions and one for measurement actions; it is attached
        /// as the ContextMenu of dbSamples.
        /// </summary>
        internal ContextMenu contextmenudbSamples;
        internal MenuItem contextmenuSampleHeader;
        internal MenuItem menuitemOpenSample;
        internal MenuItem menuitemCloseSample;
        internal MenuItem menuitemChangeSample;
        internal MenuItem menuitemGradingRun;
        internal MenuItem menuItemPictureRun;
        internal MenuItem menuitemSampleRemark;
        internal MenuItem menuitemTriggerExportSample;
        internal MenuItem contextmenuMeasurementHeader;
        internal MenuItem menuitemEnable;
        internal MenuItem menuitemDisable;
        internal MenuItem menuitemGrading;
        internal MenuItem menuitemMeasDelete;
        internal MenuItem menuitemTransferMeasurement;
        internal MenuItem menuitemMeasExporttoCSV;
        internal MenuItem miExportToXML;
        internal MenuItem menuitemMakePicture;
        internal MenuItem menuitemMeasRemark;
        internal MenuItem menuitemTriggerExportMeasurement;
        internal MenuItem menuitemCorrelationFactor;
        /// <summary>
        /// These three columns are matched to row data by FieldName, so each string must equal a
        /// property or field name in the bound items.
        /// </summary>
        internal Xceed.Wpf.DataGrid.Column meas_code;
        internal Xceed.Wpf.DataGrid.Column meas_percentage;
        internal Xceed.Wpf.DataGrid.Column meas_remark;
        internal Xceed.Wpf.DataGrid.Views.TableflowView tbSamples;
        internal Border borderSampleStatistics;
        /// <summary>
        /// Carries its own context menu, whose only item opens the external-trigger configuration.
        /// </summary>
        internal StackPanel stackRepeat;
        internal CheckBox checkAllSamples;
        internal Button ButtonGradingOverview;
        internal Button ButtonClipboard;
        internal Button ButtonPrint;
        internal Image imagePrint;
        internal Button ButtonExport;
        internal Image imageExport;
        internal Button ButtonEdit;
        internal Image imageEdit;
        internal Button ButtonSaveSettings;
        internal Image imageSaveSettings;
        internal StackPanel stackGraphViews;
        internal RadioButton radionButtonShowImages;
        internal RadioButton radioButtonShowMeasGraphs;
        internal RadioButton radioButtonShowStatistics;
        internal RadioButton radioButtonShowAllTrends;
        internal RadioButton radioButtonShowmeasurementsinSampleTrends;
        internal RadioButton radioButtonShowSampleTrends;
        internal RadioButton radioButtonShowGradingTrends;
        internal RadioButton radioButtonShowGroupTrends;
        internal RadioButton radioButtonShowMultiTrendGraphs;
        internal RadioButton radioButtonShowSpeedGraphs;
        internal RadioButton radioShowDynamicCalibration;
        internal ComboBox comboResultTypes;
        /// <summary>
        /// The last child of the graph DockPanel, so it fills the space left below the radio
        /// buttons and the result-type combo.
        /// </summary>
        internal GroupBox groupGraphView;

        /// <summary>
        /// Builds the control tree in code: a settings column, a results column with the sample
        /// grid, and a graph column. Each handler is wired once here, so calling this again would
        /// attach duplicate handlers.
        /// </summary>
        public void InitializeComponent()
        {
            MyControl = this;

            gridMainScreen = new Grid();
            gridGraphColumn = new ColumnDefinition();
            gridMainScreen.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            gridMainScreen.ColumnDefinitions.Add(new ColumnDefinition());
            gridMainScreen.ColumnDefinitions.Add(gridGraphColumn);

            // Settings column
            var stackSettings = new StackPanel();
            Grid.SetColumn(stackSettings, 0);
            gridMainScreen.Children.Add(stackSettings);

            placeHolderMU = new GroupBox();
            stackSettings.Children.Add(placeHolderMU);

            placeHolderBasicTesterControl = new GroupBox();
            stackSettings.Children.Add(placeHolderBasicTesterControl);

            buttonSPCWarnings = new Button();
            buttonSPCWarnings.Click += buttonSPCWarnings_Click;
            stackSettings.Children.Add(buttonSPCWarnings);

            placeHolderFilter = new Border();
            stackSettings.Children.Add(placeHolderFilter);

            stInitUnload = new StackPanel { Orientation = Orientation.Horizontal };
            var buttonGotoInitialPosition = new Button();
            buttonGotoInitialPosition.Click += btnGotoInitialPosition_Click;
            stInitUnload.Children.Add(buttonGotoInitialPosition);
            var buttonGotoUnloadPosition = new Button();
            buttonGotoUnloadPosition.Click += btnGotoUnloadPosition_Click;
            stInitUnload.Children.Add(buttonGotoUnloadPosition);
            var buttonStartToolCleaningProcess = new Button();
            buttonStartToolCleaningProcess.Click += btnStartToolCleaningProcess_Click;
            stInitUnload.Children.Add(buttonStartToolCleaningProcess);
            stackSettings.Children.Add(stInitUnload);

            ButtonGRRTimed = new Button();
            ButtonGRRTimed.Click += ButtonGRRTimed_Click;
            stackSettings.Children.Add(ButtonGRRTimed);

            borderFormFilter = new Border();
            stackSensorList = new StackPanel();
            var textBoxMethodLookupString = new TextBox();
            textBoxMethodLookupString.SetBinding(TextBox.TextProperty,
                new Binding("MethodLookupString") { Source = this, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            textBoxMethodLookupString.LostFocus += tbMethodLookupString_LostFocus;
            stackSensorList.Children.Add(textBoxMethodLookupString);
            comboSensorList = new ComboBox();
            comboSensorList.DropDownClosed += comboSensorList_DropDownClosed;
            stackSensorList.Children.Add(comboSensorList);
            borderFormFilter.Child = stackSensorList;
            stackSettings.Children.Add(borderFormFilter);

            gridAutomationSettings = new Grid();
            gridAutomationSettings.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridAutomationSettings.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            comboAutomationMethods = new ComboBox();
            comboAutomationMethods.SelectionChanged += comboAutomationMethods_SelectionChanged;
            gridAutomationSettings.Children.Add(comboAutomationMethods);
            textAutomationForm = new TextBlock();
            Grid.SetRow(textAutomationForm, 1);
            gridAutomationSettings.Children.Add(textAutomationForm);
            stackSettings.Children.Add(gridAutomationSettings);

            gridSelectedSensorAssembly = new Grid();
            gridSelectedSensorAssembly.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridSelectedSensorAssembly.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridSelectedSensorAssembly.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            gridSensorAdjustment = new Grid();
            SensorAdjustment = new Image();
            ButtonSensorAdjustment = new Button { Content = SensorAdjustment };
            ButtonSensorAdjustment.Click += ButtonSensorAdjustment_Click;
            gridSensorAdjustment.Children.Add(ButtonSensorAdjustment);
            gridSelectedSensorAssembly.Children.Add(gridSensorAdjustment);

            gridMethodSettings = new Grid();
            gridMethodSettings.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            gridMethodSettings.ColumnDefinitions.Add(new ColumnDefinition());
            SensorMethodSettings = new Image();
            ButtonMethodSettings = new Button { Content = SensorMethodSettings };
            ButtonMethodSettings.Click += ButtonMethodSettings_Click;
            gridMethodSettings.Children.Add(ButtonMethodSettings);
            comboMethods = new ComboBox();
            comboMethods.SelectionChanged += comboMethods_SelectionChanged;
            Grid.SetColumn(comboMethods, 1);
            gridMethodSettings.Children.Add(comboMethods);
            Grid.SetRow(gridMethodSettings, 1);
            gridSelectedSensorAssembly.Children.Add(gridMethodSettings);

            gridFormSettings = new Grid();
            gridFormSettings.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            gridFormSettings.ColumnDefinitions.Add(new ColumnDefinition());
            SensorFormsSettings = new Image();
            ButtonForms = new Button { Content = SensorFormsSettings };
            ButtonForms.Click += ButtonForms_Click;
            gridFormSettings.Children.Add(ButtonForms);
            comboForms = new ComboBox();
            comboForms.SelectionChanged += comboForms_SelectionChanged;
            Grid.SetColumn(comboForms, 1);
            gridFormSettings.Children.Add(comboForms);
            Grid.SetRow(gridFormSettings, 2);
            gridSelectedSensorAssembly.Children.Add(gridFormSettings);

            stackSettings.Children.Add(gridSelectedSensorAssembly);

            radioButtonMeasView = new RadioButton();
            radioButtonMeasView.Checked += radioButtonMeasView_Checked;
            stackSettings.Children.Add(radioButtonMeasView);

            radioButtonSampView = new RadioButton();
            radioButtonSampView.Checked += radioButtonSampView_Checked;
            stackSettings.Children.Add(radioButtonSampView);

            // Test results column
            gridTestResults = new Grid();
            gridTestResults.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridTestResults.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridTestResults.RowDefinitions.Add(new RowDefinition());
            gridTestResults.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridTestResults.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            Grid.SetColumn(gridTestResults, 1);
            gridMainScreen.Children.Add(gridTestResults);

            stackSampleMeasInfo = new StackPanel { Orientation = Orientation.Horizontal };
            groupSampleData = new GroupBox();
            stackSampleMeasInfo.Children.Add(groupSampleData);
            groupMeasData = new GroupBox();
            stackSampleMeasInfo.Children.Add(groupMeasData);
            gridTestResults.Children.Add(stackSampleMeasInfo);

            gridSPCWarnings = new Grid();
            Grid.SetRow(gridSPCWarnings, 1);
            gridTestResults.Children.Add(gridSPCWarnings);

            dbSamples = new Xceed.Wpf.DataGrid.DataGridControl();
            dbSamples.SelectionChanged += dbSamples_SelectionChanged;
            dbSamples.PreviewMouseRightButtonDown += dbSamples_PreviewMouseRightDown;

            var openCloseSampleButtonStyle = new Style(typeof(Button));
            openCloseSampleButtonStyle.Setters.Add(new EventSetter(Button.ClickEvent, new RoutedEventHandler(ButtonOpenCloseSample_Click)));
            dbSamples.Resources.Add(typeof(Button), openCloseSampleButtonStyle);

            contextmenudbSamples = new ContextMenu();

            contextmenuSampleHeader = new MenuItem();
            menuitemOpenSample = new MenuItem();
            menuitemOpenSample.Click += menuitemOpenSample_Click;
            contextmenuSampleHeader.Items.Add(menuitemOpenSample);
            menuitemCloseSample = new MenuItem();
            menuitemCloseSample.Click += menuitemCloseSample_Click;
            contextmenuSampleHeader.Items.Add(menuitemCloseSample);
            menuitemChangeSample = new MenuItem();
            menuitemChangeSample.Click += menuitemChangeSample_Click;
            contextmenuSampleHeader.Items.Add(menuitemChangeSample);
            menuitemGradingRun = new MenuItem();
            menuitemGradingRun.Click += menuitemGradingRun_Click;
            contextmenuSampleHeader.Items.Add(menuitemGradingRun);
            menuItemPictureRun = new MenuItem();
            menuItemPictureRun.Click += miPictureRun_Click;
            contextmenuSampleHeader.Items.Add(menuItemPictureRun);
            menuitemSampleRemark = new MenuItem();
            menuitemSampleRemark.Click += menuitemSampleRemark_Click;
            contextmenuSampleHeader.Items.Add(menuitemSampleRemark);
            menuitemTriggerExportSample = new MenuItem();
            menuitemTriggerExportSample.Click += menuitemTriggerExportSample_Click;
            contextmenuSampleHeader.Items.Add(menuitemTriggerExportSample);
            contextmenudbSamples.Items.Add(contextmenuSampleHeader);

            contextmenuMeasurementHeader = new MenuItem();
            menuitemEnable = new MenuItem();
            menuitemEnable.Click += menuitemEnable_Click;
            contextmenuMeasurementHeader.Items.Add(menuitemEnable);
            menuitemDisable = new MenuItem();
            menuitemDisable.Click += menuitemDisable_Click;
            contextmenuMeasurementHeader.Items.Add(menuitemDisable);
            menuitemGrading = new MenuItem();
            menuitemGrading.Click += menuitemGrading_Click;
            contextmenuMeasurementHeader.Items.Add(menuitemGrading);
            menuitemMeasDelete = new MenuItem();
            menuitemMeasDelete.Click += menuitemMeasDelete_Click;
            contextmenuMeasurementHeader.Items.Add(menuitemMeasDelete);
            menuitemTransferMeasurement = new MenuItem();
            menuitemTransferMeasurement.Click += menuitemTransferMeasurement_Click;
            contextmenuMeasurementHeader.Items.Add(menuitemTransferMeasurement);
            menuitemMeasExporttoCSV = new MenuItem();
            menuitemMeasExporttoCSV.Click += menuitemMeasExporttoCSV_Click;
            contextmenuMeasurementHeader.Items.Add(menuitemMeasExporttoCSV);
            miExportToXML = new MenuItem();
            miExportToXML.Click += miExportToXML_Click;
            contextmenuMeasurementHeader.Items.Add(miExportToXML);
            menuitemMakePicture = new MenuItem();
            menuitemMakePicture.Click += menuitemMakePicture_Click;
            contextmenuMeasurementHeader.Items.Add(menuitemMakePicture);
            menuitemMeasRemark = new MenuItem();
            menuitemMeasRemark.Click += menuitemMeasRemark_Click;
            contextmenuMeasurementHeader.Items.Add(menuitemMeasRemark);
            menuitemTriggerExportMeasurement = new MenuItem();
            menuitemTriggerExportMeasurement.Click += menuitemTriggerExportMeasurement_Click;
            contextmenuMeasurementHeader.Items.Add(menuitemTriggerExportMeasurement);
            menuitemCorrelationFactor = new MenuItem();
            menuitemCorrelationFactor.Click += menuitemCorrelationFactor_Click;
            contextmenuMeasurementHeader.Items.Add(menuitemCorrelationFactor);
            contextmenudbSamples.Items.Add(contextmenuMeasurementHeader);

            dbSamples.ContextMenu = contextmenudbSamples;

            meas_code = new Xceed.Wpf.DataGrid.Column { FieldName = "meas_code" };
            dbSamples.Columns.Add(meas_code);
            meas_percentage = new Xceed.Wpf.DataGrid.Column { FieldName = "meas_percentage" };
            dbSamples.Columns.Add(meas_percentage);
            meas_remark = new Xceed.Wpf.DataGrid.Column { FieldName = "meas_remark" };
            dbSamples.Columns.Add(meas_remark);

            tbSamples = new Xceed.Wpf.DataGrid.Views.TableflowView();
            dbSamples.View = tbSamples;

            Grid.SetRow(dbSamples, 2);
            gridTestResults.Children.Add(dbSamples);

            borderSampleStatistics = new Border();
            Grid.SetRow(borderSampleStatistics, 3);
            gridTestResults.Children.Add(borderSampleStatistics);

            var stackResultButtons = new StackPanel { Orientation = Orientation.Horizontal };
            Grid.SetRow(stackResultButtons, 4);
            gridTestResults.Children.Add(stackResultButtons);

            stackRepeat = new StackPanel { Orientation = Orientation.Horizontal };
            var contextMenuRepeat = new ContextMenu();
            var menuItemConfigureStopOnExternalTrigger = new MenuItem();
            menuItemConfigureStopOnExternalTrigger.Click += miConfigureStopOnExternalTrigger_Click;
            contextMenuRepeat.Items.Add(menuItemConfigureStopOnExternalTrigger);
            stackRepeat.ContextMenu = contextMenuRepeat;
            stackResultButtons.Children.Add(stackRepeat);

            checkAllSamples = new CheckBox();
            checkAllSamples.Checked += checkAllSamples_Checked;
            checkAllSamples.Unchecked += checkAllSamples_Unchecked;
            stackResultButtons.Children.Add(checkAllSamples);

            ButtonGradingOverview = new Button();
            ButtonGradingOverview.Click += ButtonGradingOverview_Click;
            stackResultButtons.Children.Add(ButtonGradingOverview);

            ButtonClipboard = new Button();
            ButtonClipboard.Click += ButtonClipboard_Click;
            stackResultButtons.Children.Add(ButtonClipboard);

            imagePrint = new Image();
            ButtonPrint = new Button { Content = imagePrint };
            ButtonPrint.Click += ButtonPrint_Click;
            stackResultButtons.Children.Add(ButtonPrint);

            imageExport = new Image();
            ButtonExport = new Button { Content = imageExport };
            ButtonExport.Click += ButtonExport_Click;
            stackResultButtons.Children.Add(ButtonExport);

            imageEdit = new Image();
            ButtonEdit = new Button { Content = imageEdit };
            ButtonEdit.Click += ButtonEdit_Click;
            stackResultButtons.Children.Add(ButtonEdit);

            imageSaveSettings = new Image();
            ButtonSaveSettings = new Button { Content = imageSaveSettings };
            ButtonSaveSettings.Click += ButtonSaveSettings_Click;
            stackResultButtons.Children.Add(ButtonSaveSettings);

            // Graph column
            var dockGraphViews = new DockPanel();
            Grid.SetColumn(dockGraphViews, 2);
            gridMainScreen.Children.Add(dockGraphViews);

            stackGraphViews = new StackPanel { Orientation = Orientation.Horizontal };
            radionButtonShowImages = new RadioButton();
            radionButtonShowImages.Checked += radioButtonShowImages_Checked;
            stackGraphViews.Children.Add(radionButtonShowImages);
            radioButtonShowMeasGraphs = new RadioButton();
            radioButtonShowMeasGraphs.Checked += radioButtonShowMeasGraphs_Checked;
            stackGraphViews.Children.Add(radioButtonShowMeasGraphs);
            radioButtonShowStatistics = new RadioButton();
            radioButtonShowStatistics.Checked += radioButtonShowStatistics_Checked;
            stackGraphViews.Children.Add(radioButtonShowStatistics);
            radioButtonShowAllTrends = new RadioButton();
            radioButtonShowAllTrends.Checked += radioButtonShowAllTrends_Checked;
            stackGraphViews.Children.Add(radioButtonShowAllTrends);
            radioButtonShowmeasurementsinSampleTrends = new RadioButton();
            radioButtonShowmeasurementsinSampleTrends.Checked += radioButtonShowMeasurentTrendsinSample_Checked;
            stackGraphViews.Children.Add(radioButtonShowmeasurementsinSampleTrends);
            radioButtonShowSampleTrends = new RadioButton();
            radioButtonShowSampleTrends.Checked += radioButtonShowSampleTrends_Checked;
            stackGraphViews.Children.Add(radioButtonShowSampleTrends);
            radioButtonShowGradingTrends = new RadioButton();
            radioButtonShowGradingTrends.Checked += radioButtonShowGradingTrends_Checked;
            stackGraphViews.Children.Add(radioButtonShowGradingTrends);
            radioButtonShowGroupTrends = new RadioButton();
            radioButtonShowGroupTrends.Checked += radioButtonShowGroupTrends_Checked;
            stackGraphViews.Children.Add(radioButtonShowGroupTrends);
            radioButtonShowMultiTrendGraphs = new RadioButton();
            radioButtonShowMultiTrendGraphs.Checked += radioButtonShowMultiTrendGraphs_Checked;
            stackGraphViews.Children.Add(radioButtonShowMultiTrendGraphs);
            radioButtonShowSpeedGraphs = new RadioButton();
            radioButtonShowSpeedGraphs.Checked += radioButtonShowSpeedGraphs_Checked;
            stackGraphViews.Children.Add(radioButtonShowSpeedGraphs);
            radioShowDynamicCalibration = new RadioButton();
            radioShowDynamicCalibration.Checked += radioShowDynamicCalibration_Checked;
            stackGraphViews.Children.Add(radioShowDynamicCalibration);
            DockPanel.SetDock(stackGraphViews, Dock.Top);
            dockGraphViews.Children.Add(stackGraphViews);

            comboResultTypes = new ComboBox();
            comboResultTypes.SelectionChanged += comboResultTypes_SelectionChanged;
            DockPanel.SetDock(comboResultTypes, Dock.Top);
            dockGraphViews.Children.Add(comboResultTypes);

            groupGraphView = new GroupBox();
            dockGraphViews.Children.Add(groupGraphView);

            Content = gridMainScreen;
        }

        /// <summary>
        /// Opens the form settings dialog for the form chosen in comboForms and reloads the
        /// measurements when the settings are confirmed. A missing selection does nothing.
        /// </summary>
        private void ButtonForms_Click(object sender, RoutedEventArgs e)
        {
            // Every handler first records the operator action, before any work that could fail.
            Utils45.OperatorLogSend(this, "ButtonForms_Click");
            try
            {
                // The as-cast yields null for a missing selection or an item of another type, and
                // the null check below then skips all work.
                var selectedForm = comboForms.SelectedItem as FORM_Forms;
                if (selectedForm != null)
                {
                    // Form number 0 means no real form is chosen; the settings dialog is only
                    // opened for a non-zero form number.
                    if (selectedForm.FORM_FormNr == 0)
                    {
                        WELRORA.UtilsManaged.Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this), WELRORA.CondorSigma.Resources.Currently_no_form_is_selected_etc,
                            WELRORA.CondorSigma.Resources.Title_no_form_selected, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                    }
                    else
                    {
                        // The dialog is owned by the window hosting this control and receives the
                        // tester and the user-rights evaluator along with the form.
                        var windowFormSettings = new WindowFormSettings(Window.GetWindow(this), selectedForm, _tester, UserRightsEvaluator);
                        windowFormSettings.ShowDialog();
                        // SettingsConfirmed is read from the WindowFormSettings type, not from
                        // this dialog instance, so it reflects static state rather than only this
                        // window's result.
                        if (WindowFormSettings.SettingsConfirmed)
                        {
                            // The wait cursor is reset in the finally block, so it is cleared even
                            // when LoadMeasurements throws.
                            Mouse.OverrideCursor = Cursors.Wait;
                            // Runs synchronously on the UI thread, so the screen stays under the
                            // wait cursor until loading finishes.
                            LoadMeasurements();
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                Utils.HandleException(Ex);
            }
            finally
            {
                // Also runs when the cursor was never set, for example with no selection or a
                // cancelled dialog; setting it to null simply restores the normal cursor.
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Opens the sensor setup dialog for the sensor assembly that is currently active on the
        /// tester.
        /// </summary>
        private void ButtonSensorAdjustment_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonSensorAdjustment_Click");
            try
            {
                // Read once into a local, so the null check and the dialog use the same assembly.
                var currentlyActiveSensorAssembly = _tester.CurrentlyActiveSensorAssembly;
                // With no active sensor assembly the button does nothing.
                if (currentlyActiveSensorAssembly != null)
                {
                    var sensorSetupWindow = new WindowSensorSetup(Window.GetWindow(this), UserRightsEvaluator, currentlyActiveSensorAssembly, _tester);
                    sensorSetupWindow.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Opens the external-trigger configuration dialog from the repeat area's context menu.
        /// </summary>
        private void miConfigureStopOnExternalTrigger_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "miConfigureStopOnExternalTrigger_Click");
            try
            {
                // The owner passed here is the parentWindow field, whereas the other handlers use
                // Window.GetWindow(this).
                var userControlExternalTrigger = new UserControlExternalTrigger { DataContext = this };
                // The dialog's DataContext is this control, so the external-trigger settings it
                // edits are bound to properties here.
                var window = WELRORA.UtilsManaged.Utils.GetSimpleWindowClose(WELRORA.CondorSigma.Resources.Configuration_parameters_for_external_trigger, userControlExternalTrigger, parentWindow, true);
                // Minimum width keeps the configuration parameters readable in the simple close
                // window.
                window.MinWidth = 450;
                // Modal: the handler returns only after the window is closed.
                window.ShowDialog();
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc);
            }
        }

        /// <summary>
        /// Moves the tester to the sensor-specific initial position. As an async void handler, any
        /// exception raised by the awaited task is rethrown at the await and reported by the catch
        /// below.
        /// </summary>
        private async void btnGotoInitialPosition_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnGotoInitialPosition_Click");
            try
            {
                // Called on the UI thread before any worker starts. If it returned null, reading
                // InitialPosition on the next line would throw a NullReferenceException, which the
                // catch reports.
                SensorSpecificStorage sensorSpecificStorage = GetSensorSpecificStorage();
                var position = sensorSpecificStorage.InitialPosition;
                if (position.Enabled)
                {
                    // The start, unload and clean buttons share this rule: a position that is not
                    // enabled in the sensor-specific storage is a silent no-op, with no message to
                    // the operator.
                    await Task.Run(() => _tester.MoveToSensorSpecificPosition(position.Vector, "initial position"));
                }
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc);
            }
        }

        /// <summary>
        /// Moves the tester to the sensor-specific unload position, following the same pattern as
        /// the initial-position handler.
        /// </summary>
        private async void btnGotoUnloadPosition_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnGotoUnloadPosition_Click");
            try
            {
                SensorSpecificStorage sensorSpecificStorage = GetSensorSpecificStorage();
                var position = sensorSpecificStorage.UnloadPosition;
                if (position.Enabled)
                {
                    await Task.Run(() => _tester.MoveToSensorSpecificPosition(position.Vector, "unload position"));
                }
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc);
            }
        }

        /// <summary>
        /// Runs the tool cleaning procedure at the sensor-specific clean position and then marks
        /// the tester as being at that position.
        /// </summary>
        private async void btnStartToolCleaningProcess_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnStartToolCleaningProcess_Click");
            try
            {
                // The storage is captured here on the UI thread, and the worker lambda below uses
                // this same instance for the procedure parameters.
                SensorSpecificStorage sensorSpecificStorage = GetSensorSpecificStorage();
                var cleanPosition = sensorSpecificStorage.CleanPosition;
                if (cleanPosition.Enabled)
                {
                    await Task.Run(() =>
                    {
                        // Read inside the worker task, so the pinch parameters are those of the
                        // method current when the task runs; a null result from
                        // GetCurrentMethodPinchParameters passes null on to the cleaning process.
                        var pinchParameters = GetCurrentMethodPinchParameters()?.PinchParameters;
                        // Receives the clean position vector, the procedure parameters from the
                        // sensor storage, and the pinch parameters read inside the task, which may
                        // be null.
                        _tester.PerformCleanToolProcess(cleanPosition.Vector, sensorSpecificStorage.CleanToolProcedureParameters, pinchParameters);
                    });
                    // Set only after the cleaning process returned without throwing; a failed or
                    // disabled cleaning run leaves IsAtCleanPosition unchanged.
                    IsAtCleanPosition = true;
                }
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc);
            }
        }

        private void ButtonGRRTimed_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Shows the SPC fail, warning and unlock messages from the latest statistics in one
        /// message box.
        /// </summary>
        private void buttonSPCWarnings_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "buttonSPCWarnings_Click");
            try
            {
                // With no statistics computed yet the button shows nothing; otherwise the fail,
                // warning and engineer-unlock messages are shown together.
                if (measresultstats != null)
                {
                    // The title is a literal string, not a resource, and the three messages are
                    // separated by CRLF line breaks.
                    WELRORA.UtilsManaged.Utils.MessageBoxImpl.MessageBoxShow(Window.GetWindow(this), string.Format("Considered fails:\r\n{0}\r\nConsidered warnings:\r\n{1}\r\nConsidered unlock by engineer:\r\n{2}",
                        measresultstats.SPCFailMessage, measresultstats.SPCWarningMessage, measresultstats.SPCBlockMessage), "SPC Warnings", MessageBoxButton.OK);
                }
            }
            catch (Exception Ex)
            {
                Utils.HandleException(Ex);
            }
        }

        /// <summary>
        /// Opens the grading overview dialog for the currently loaded measurements.
        /// </summary>
        private void ButtonGradingOverview_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonGradingOverview_Click");
            try
            {
                // Works on a local copy of the field, so a concurrent reassignment of measurements
                // cannot change the list between the check and the view-model construction.
                var currentMeasurements = measurements;
                // The grading overview opens only when at least one measurement is loaded; a null
                // or empty list does nothing.
                if (currentMeasurements != null && currentMeasurements.Count > 0)
                {
                    // The view model receives the measurement list, the result codes, the current
                    // user and the machine parameters themselves.
                    VMWindowGradingOverview vMWindowGradingOverview = new VMWindowGradingOverview(
                        currentMeasurements,
                        resultcodes,
                        machineParameters.CurrentUser,
                        machineParameters
                    );
                    if (vMWindowGradingOverview != null)
                    {
                        ViewWindowGradingOverview obj = new ViewWindowGradingOverview
                        {
                            DataContext = vMWindowGradingOverview
                        };
                        // Modal: control returns here only after the overview window is closed.
                        obj.ShowDialog();
                    }
                }
            }
            catch (Exception Ex)
            {
                Utils.HandleException(Ex);
            }
        }

        /// <summary>
        /// sensorPosition indexes SensorAssemblies directly; a position outside the collection
        /// throws rather than returning null.
        /// </summary>
        private SSET_SensorSetting GetDboSensorBySensorPosition(int sensorPosition)
        {
            // Both locals are plain reads; a null _tester or MeasurementUnit would throw a
            // NullReferenceException on the next line.
            var tester = _tester;
            var measurementUnit = tester.MeasurementUnit;
            var sensorAssembly = measurementUnit.SensorAssemblies[sensorPosition];
            // The explicit cast throws InvalidCastException if the repository returns another
            // type; a null result passes through as null.
            return (SSET_SensorSetting)repository.GetSensorSetting(sensorAssembly);
        }

        /// <summary>
        /// Writes the method number, the form number and the cleared calibration-change flag
        /// before saving.
        /// </summary>
        private void UpdateDboSensor(int sensorPosition, int methodNumber, int formNumber)
        {
            // If the lookup returns null, the property assignments below throw, and the caller's
            // catch reports it before anything is saved.
            var dboSensor = GetDboSensorBySensorPosition(sensorPosition);

            dboSensor.SSET_MethodNr = methodNumber;
            dboSensor.SSET_FormNr = formNumber;
            // Clears SSET_CalibrationChange on every method change made through this path.
            dboSensor.SSET_CalibrationChange = false;
            // The three assignments take effect in storage only through this save; until then they
            // exist only on the in-memory entity.
            repository.SavePendingChanges();
        }

        /// <summary>
        /// Resolves the typed lookup string to a method, sets it as the selected method, stores the
        /// method and its form on the matching sensor setting, and then selects that sensor.
        /// </summary>
        private async void tbMethodLookupString_LostFocus(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "tbMethodLookupString_LostFocus");
            // Set before the try, so the finally resets it even when the service is missing and
            // nothing else runs.
            Mouse.OverrideCursor = Cursors.Wait;
            // The outer catch reports any lookup, repository or selection failure, and the finally
            // resets the wait cursor in every case, including after the awaited selection.
            try
            {
                // Without a lookup service, leaving the text box does nothing beyond logging.
                if (LookupMethodNameService != null)
                {
                    string serialNumber = _tester.SerialNumber;
                    // Maps the bound MethodLookupString to a method name, which is then resolved
                    // against the tester's serial number.
                    string methodName = LookupMethodNameService.LookupName(MethodLookupString);
                    var newDboMethod = repository.GetDboMethodByName(serialNumber, methodName);
                    var newMethod = repository.GetMethodSetting(newDboMethod);
                    // Finds which sensor assembly the method belongs to; the caller name is passed
                    // along, and the resulting position indexes SensorAssemblies in
                    // GetDboSensorBySensorPosition.
                    int sensorPosition = LookupSensorAssemblyFromMethod(newDboMethod, newMethod, "tbMethodLookupString_LostFocus");
                    // The selected method is switched before the form lookup, so it stays switched
                    // even when the form lookup fails.
                    machineParameters.CurrentlySelectedMethod = newMethod;
                    FORM_Forms newDboForm = null;
                    // A failure to find the form is reported but not fatal: the sensor is still
                    // updated, with form number 0.
                    try
                    {
                        newDboForm = repository.GetDboFormByDboMethod(serialNumber, newDboMethod);
                    }
                    catch (CollectedDatabaseFunctionsException dbException)
                    {
                        // Only this exception type is swallowed here. Any other failure propagates
                        // to the outer catch and skips UpdateDboSensor. For example, a missing
                        // form saves method 5 with form number 0, but an unrelated error saves
                        // nothing.
                        Utils.HandleException(dbException);
                    }
                    // Persists the new method for the sensor before SelectSensor runs, so the
                    // selection works on the saved setting.
                    UpdateDboSensor(sensorPosition, newDboMethod.METH_MethodNr, newDboForm?.FORM_FormNr ?? 0);
                    // SelectSensor runs on a worker thread so the UI is not blocked while the
                    // sensor is switched.
                    await Task.Run(() => SelectSensor(sensorPosition, "tbMethodLookupString_LostFocus"));
                }
            }
            catch (Exception ex)
            {
                // Reports failures from the lookup, the repository, the sensor update or the
                // awaited SelectSensor call; the method already assigned to
                // CurrentlySelectedMethod is not rolled back.
                Utils.HandleException(ex);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }
    }
}
