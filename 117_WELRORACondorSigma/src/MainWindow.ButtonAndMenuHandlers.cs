/*
 * Holds the main window's click handlers for buttons and menu items, along with a few window
 * helpers and the window's Dispose. Nearly every handler first records the operator action with
 * Utils45.OperatorLogSend, then does its work inside a try block that passes any exception to
 * Utils.HandleException. Long jobs such as report generation and the automation scan run on the
 * thread pool through Task.Run, while database backup and restore run their work through a
 * WindowModalPleaseWait. Editing the stacklight mapping replaces the shared _systemStateManager
 * and injects the new one into Tester. The remote-control indication saves the automation sub-tab
 * index in a field so it can be restored later.
 */
namespace WELRORA.CondorSigma
{
    using MvvmFoundation.Wpf;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Management;
    using System.Text;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Threading;
    using System.Xml.Serialization;
    using WELRORA.CondorSigma.Bootstrapper;
    using WELRORA.CondorSigma.Helper;
    using WELRORA.CondorSigma.ViewModels;
    using WELRORA.CondorSigma.ViewModels.Maintenance;
    using WELRORA.CondorSigma.Views;
    using WELRORA.CondorSigma.Views.Maintenance;
    using WELRORA.ImageProcessing.ServiceUI;
    using WELRORA.PluggableDeviceFactory;
    using WELRORA.SecsGemUsingFabLink;
    using WELRORA.SemiE10SystemStateManager;
    using WELRORA.SharedClasses;
    using WELRORA.SharedClasses.Users;
    using WELRORA.SigmaInterfaces;
    using WELRORA.SPCDatabase;
    using WELRORA.UtilsManaged;
    using WELRORA.UtilsManaged45;
    using System.ComponentModel.Composition.Hosting;
    using WELRORA.NuGet.GenericIocContainer;
    using WELRORA.NuGet.MainExceptionHandler;
    using WELRORA.NuGet.MainLogger;
    using WELRORA.NuGet.InfrastructureModels;
    using WELRORA.AutoFocus.Models;
    using WELRORA.AutoFocusService;
    using WELRORA.NuGet.SerializationService;
    using WELRORA.DatabaseFunctionality.TesterRepository;
    using System.Runtime.InteropServices;
    using System.ComponentModel.Composition;
    using System.Security.AccessControl;

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public sealed partial class MainWindow : Window, IDisposable
    {
        /// <summary>
        /// The handler is async void, so the try/catch around the await is the only place a failure
        /// inside the background task can be caught; the await rethrows it here.
        /// </summary>
        private async void BtnReportConfiguration_Click(object sender, RoutedEventArgs e)
        {
            // Logging happens before the try block, so the click is recorded even when the work
            // that follows throws.
            Utils45.OperatorLogSend(this);
            try
            {
                // Task.Run keeps the report generation off the UI thread; ConfigureAwait(false)
                // means nothing after the await needs the UI thread.
                await Task.Run(
                    () =>
                        {
                            Utils45.LogStartBackgroundTask();

                            // A temporary file name with an .html extension is created, the report
                            // is written to it, and the progress text is cleared before the file
                            // is opened.
                            string fn = Utils.GetTempFileName(".html");
                            Utils.ReportProgress("Generating '" + fn + "'");
                            this.GenerateReportFile(fn);
                            Utils.ClearReportProgress();
                            // The file is opened by extension, which hands the HTML report to
                            // whatever program handles that extension.
                            Utils.LaunchByExtension(fn);
                        }).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Any exception from the background task reaches this point through the await,
                // because it is rethrown there.
                Utils.HandleException(ex);
            }
        }

        private void BtnMaintenanceTasks_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // The cleanup window gets this window, the machine configuration and Tester, and
                // ShowDialog blocks the handler until it is closed.
                WindowCleanup wc = new WindowCleanup(this, this.MachineParameters.Config, Tester);
                wc.ShowDialog();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void BtnEditStacklightColors_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // The current mapper is cloned so the dialog edits a copy; if the user cancels,
                // the configured mapper is left untouched. If the mapper does not implement
                // IClone, beforeEdit is null and the dialog receives a null view model.
                ISemiE10ToStacklightStateMapper beforeEdit = ((this.MachineParameters.Config.SemiE10ToStacklightStateMapper as IClone)?.Clone()) as ISemiE10ToStacklightStateMapper;
                // Changes are applied only when the OK/Cancel dialog returns true; a false or null
                // result discards the edited copy.
                if (_dialogService.GetSimpleWindowOkCancel("Edit visibility of system states", Application.Current.Resources, beforeEdit?.ViewModel) == true)
                {
                    // Commits the edit by building a new mapper from the edited copy and its view
                    // model, and storing it in the configuration.
                    this.MachineParameters.Config.SemiE10ToStacklightStateMapper = ((SemiE10ToStacklightStateMapper)beforeEdit)?.Clone(beforeEdit?.ViewModel) as SemiE10ToStacklightStateMapper; // commit

                    var semiE10ToStacklightStateMapper = this.MachineParameters.Config.SemiE10ToStacklightStateMapper;
                    // A new SystemStateManager is built with the committed mapping. It uses the
                    // mock stacklight when no real _stackLight exists and the real one otherwise.
                    if (_stackLight == null)
                    {
                        _systemStateManager = new SystemStateManager(_mockStacklight, semiE10ToStacklightStateMapper, _dialogService);
                    }
                    else
                    {
                        IStacklight stackLight = _stackLight;
                        _systemStateManager = new SystemStateManager(stackLight, semiE10ToStacklightStateMapper, _dialogService);
                    }

                    // Tester receives the rebuilt manager; without this step Tester would keep
                    // using the manager that holds the old mapping.
                    Tester.Inject(_systemStateManager);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void MiViewLogFile_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            // Unlike the neighbouring handlers, this one and the next call Utils directly with no
            // try/catch of their own.
            Utils.ViewLogfile();
        }

        private void MiViewAllLogFiles_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            Utils.ViewAllLogfiles();
        }

        private void MiStartNewLogFile_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                Utils.StartNewLogfile();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // RefreshOverView runs synchronously on the UI thread inside the handler's try
                // block.
                RefreshOverView();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void MiViewMessages_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // ShowMessagesWindow queues its work and handles its own exceptions, so this catch
                // only sees failures from the queuing call itself.
                this.ShowMessagesWindow();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Handles the Click event of the ButtonImageProcessingEditor control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void ButtonImageProcessingEditor_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                IImageProcessingServiceUI imageProcessingServiceUI = GetImageProcessingService();
                // The editor opens only when image processing is both enabled and running and a
                // service was obtained; otherwise the click does nothing.
                if (this.ImageProcessingConfiguration.IsEnabled && this.ImageProcessingConfiguration.IsRunning && imageProcessingServiceUI != null)
                {
                    // Tester may be null, which yields null camera controls, and the cast yields
                    // null when Tester does not implement IGetStagePosition.
                    imageProcessingServiceUI.OpenImageProcessingEditor(Tester?.GetCameraControlsForAutomationEditor(), Tester as IGetStagePosition);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }


        /// <summary>
        /// Handles the Click event of the BtnShowWaferMap control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void BtnShowWaferMap_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // The wafer map opens only when the current content of placeHolderTestScreen
                // provides current-sample measurements; for any other content the click is
                // ignored.
                IMeasurementsCurrentSampleProvider measurementDataToDisplayProvider = placeHolderTestScreen.Content as IMeasurementsCurrentSampleProvider;
                if (measurementDataToDisplayProvider != null)
                {
                    WindowWaferMap w = new WindowWaferMap (this._tester, measurementDataToDisplayProvider, WaferMapFormatTypesList, MachineParameters, this, _reportGenerator) { Owner = this, Style = this.Style };
                    // Closing the wafer map window clears WaferMapWindowOpen; the handler catches
                    // its own exceptions because it runs outside this method's try block.
                    w.Closed += (_, _) =>
                    {
                        try
                        {
                            this.WaferMapWindowOpen = false;
                        }
                        catch (Exception ex)
                        {
                            Utils.HandleException(ex);
                        }
                    };
                    // Show is non-modal, so WaferMapWindowOpen is set to true right after the
                    // window appears, and the Closed handler sets it back to false.
                    w.Show();
                    this.WaferMapWindowOpen = true;
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void MiMoveToPositionsRelativeToReferencePoint_Click(
            object sender,
            RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // Tester builds the user control based on SoftwareAuthorisations; a null result
                // means nothing is shown.
                UIElement relTouchdownPrealignPositioning = _tester.GetUserControllMoveToRelativePositions(SoftwareAuthorisations);

                if (relTouchdownPrealignPositioning != null)
                {
                    // The control is hosted in a closable window owned by this window and shown
                    // non-modally.
                    Utils.GetSimpleWindowClose(
                        "Move to positions relative to reference point",
                        relTouchdownPrealignPositioning,
                        this,
                        true)
                        .Show();
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void BtnBackupDatabase_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            // The using block disposes the WinForms folder dialog; the backup runs only when the
            // user confirms a folder with OK.
            using (var fd = new System.Windows.Forms.FolderBrowserDialog())
            {
                if (fd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    new WindowModalPleaseWait(this, "Backing up database", null).doAction(
                        () =>
                            {
                                // Exceptions inside the action are handled there, so the success
                                // message is reported only when BackupDatabase returns without
                                // throwing.
                                Utils.ReportProgress("Backing up the database to '" + fd.SelectedPath + "' ...");
                                try
                                {
                                    this.BackupDatabase(fd.SelectedPath);
                                    Utils.ReportProgress("The database has been backed up to '" + fd.SelectedPath + "'");
                                }
                                catch (Exception ex)
                                {
                                    Utils.HandleException(ex);
                                }
                            });
                }
            }
        }

        private void BtnRestoreDatabase_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // The folder dialog opens at the automatic backups directory.
                using (var fd = new System.Windows.Forms.FolderBrowserDialog {SelectedPath = MachineParameters.AutomaticBackupsDir})
                {
                    if (fd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        new WindowModalPleaseWait(this, "Restoring database", null).doAction(
                            () =>
                            {
                                Utils.ReportProgress("Restoring the database from '" + fd.SelectedPath + "' ...");
                                try
                                {
                                    // The success message and the reconnect run only if
                                    // RestoreDatabase completes; when it throws, the catch below
                                    // skips both.
                                    this.RestoreDatabase(fd.SelectedPath);
                                    Utils.ReportProgress("The database has been restored from '" + fd.SelectedPath + "'");
                                    // After a restore the application reconnects to the database
                                    // and resets, so it works from the restored data.
                                    this.ReconnectDatabaseAndResetApplication();
                                }
                                catch (Exception ex)
                                {
                                    Utils.HandleException(ex);
                                }
                            });
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void BtnSystemChecks_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // ShowDialog makes the system checks window modal, so the handler waits until it
                // is closed.
                Utils.GetSimpleWindowClose("System checks", new UserControlSystemChecks(), this, true).ShowDialog();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Shows the buzzer window.
        /// </summary>
        private void ShowBuzzerWindow(string message)
        {
            // Buzz(1) starts the buzzer before the window is created, and the window's Closed
            // handler sends Buzz(0). The buzzer therefore sounds for as long as the dialog stays
            // open.
            Buzzer.Buzz(1);
            this.Invoke(() =>
            {
                WindowBuzzer windowBuzzer = new WindowBuzzer(message, this);
                // The Closed handler runs outside any try block of this method, so it catches and
                // reports its own exceptions.
                windowBuzzer.Closed += (_, _) => { try { Buzzer.Buzz(0); } catch (Exception ex) { Utils.HandleException(ex); } };
                windowBuzzer.ShowDialog();
            });
        }

        /// <summary>
        /// Shows the messages window.
        /// </summary>
        private void ShowMessagesWindow()
        {
            // accessing 'this' is dangerous when the main window is disposed so we need to use queue
            this.QueueInvoke(() =>
            {
                try
                {
                    // Only one messages window is kept; the first call creates and shows it, and
                    // later calls just make the existing window visible again.
                    if (this._windowSystemMessages == null)
                    {
                        this._windowSystemMessages = new WindowMessages(this.Errors, this._systemStateManager) { Owner = this };
                        this._windowSystemMessages.Show();
                    }
                    else
                    {
                        this._windowSystemMessages.Visibility = Visibility.Visible;
                    }
                }
                catch (Exception ex)
                {
                    // Failures here are only written to the trace, not reported through
                    // Utils.HandleException.
                    Trace.WriteLine(Utils.DescribeException(ex));
                }
            });
        }

        /// <summary>
        /// Returns this window instance itself.
        /// </summary>
        public Window GetMainWindow()
        {
            return this;
        }

        public void IndicateAutomationUnderRemoteControl(bool underRemoteControl)
        {
            if (underRemoteControl)
            {
                // BeginInvoke runs the tab change asynchronously on the window's dispatcher, so
                // the method can be called from any thread.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    // The current sub-tab index is stored before switching, so ending remote
                    // control can return to it.
                    this._indexPreviousSubTabAutomation = TabcontrolAutomation.SelectedIndex;
                    TabcontrolAutomation.SelectedIndex = 2; // index 2 corresponds to 'test running'
                }));
            }
            else
            {
                // The saved index is restored only when it is not 0, so a saved index of 0 leaves
                // the current tab as it is.
                if (this._indexPreviousSubTabAutomation != 0)
                {
                    // The lambda is an assignment expression, which is why it is typed as
                    // Func<int>; the returned value is not used.
                    Dispatcher.BeginInvoke(new Func<int>(() => TabcontrolAutomation.SelectedIndex = this._indexPreviousSubTabAutomation));
                }
            }
        }

        public void Dispose()
        {
            // Each member is disposed through a null-conditional call and then set to null, so
            // calling Dispose again does nothing.
            this._pluggableDeviceFactory?.Dispose();
            this._pluggableDeviceFactory = null;

            this._textualStateTimer?.Dispose();
            this._textualStateTimer = null;
        }

        private void MiTestRunningUnderRemoteControl_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            // The menu item is checkable: checked shows the indication, unchecked ends it.
            IndicateAutomationUnderRemoteControl(((MenuItem)sender).IsChecked);
        }

        private async void MiLogAllAutomationsThatShouldBeConverted_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                await Task.Run(
                    () =>
                    {
                        // The scan reads the repository on a thread-pool thread so the UI stays
                        // responsive.
                        Utils45.LogStartBackgroundTask();

                        // GetAllAutomations is called with a null argument, and every returned
                        // automation is then checked one by one.
                        List<MACR_Automations> all = this._repository.GetAllAutomations(null);
                        List<string> notProcedureAutomations = new List<string>();
                        foreach (MACR_Automations one in all)
                        {
                            // A name is listed only when the automation has no MACR_Automation
                            // value but entries for its number still exist in the repository.
                            if (one.MACR_Automation == null && this._repository.CheckIfAutomationEntriesExistForAutomation(one.MACR_AutomationNr))
                            {
                                notProcedureAutomations.Add(one.MACR_AutomationName);
                            }
                        }

                        StringBuilder sb = new StringBuilder();
                        foreach (string item in notProcedureAutomations)
                        {
                            // Each name is quoted and followed by a comma and a space, so two
                            // names A and B produce 'A', 'B', with a trailing separator.
                            sb.Append("'" + item + "', ");
                        }

                        // The result goes only to the trace output; with no matches the text after
                        // the colon is empty.
                        Trace.WriteLine(string.Format("Automations that should be exported: {0}", sb));
                    }).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Handles the Click event of the BtnTableMapWizardAlignment control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void BtnTableMapWizardAlignment_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // The view model comes from the clicked button's DataContext; a non-button sender
                // or another DataContext type makes the click do nothing.
                Button button = sender as Button;
                if (button != null)
                {
                    ViewModelTableMapModule viewModelToStart = button.DataContext as ViewModelTableMapModule;
                    if (viewModelToStart != null)
                    {
                        viewModelToStart.PerformTableMapAlignmentProcedure();
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Handles the Click event of the BtnManuallyControlAvailableModules control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void BtnManuallyControlAvailableModules_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                Button button = sender as Button;
                if (button != null)
                {
                    // The module view model comes from the button's DataContext; any other
                    // DataContext type is ignored.
                    var dataContextAsAlsoControllableModuleViewModel = button.DataContext as ViewModelModuleBase;
                    if (dataContextAsAlsoControllableModuleViewModel != null)
                    {
                        Window newWindowWithDataTemplate = new Window();
                        newWindowWithDataTemplate.DataContext = dataContextAsAlsoControllableModuleViewModel;
                        // The window's resources are loaded from a relative XAML path, and the
                        // data templates are read from that dictionary's merged dictionaries.
                        newWindowWithDataTemplate.Resources = new ResourceDictionary { Source = new Uri("../Views/Maintenance/ViewAvailableSoftwareModules.xaml", UriKind.Relative) };
                        // Picks the first merged dictionary whose string keys include the module's
                        // ModuleTemplate value as text; when none matches, dataTemplates is null.
                        var dataTemplates = newWindowWithDataTemplate.Resources.MergedDictionaries.FirstOrDefault(c => c.Keys.OfType<string>().Contains(dataContextAsAlsoControllableModuleViewModel.ModuleTemplate.ToString()));
                        // The template is looked up by that same key; a null dictionary leaves
                        // ContentTemplate null and the view model is shown without a template.
                        newWindowWithDataTemplate.Content = new ContentControl
                        {
                            Content = dataContextAsAlsoControllableModuleViewModel,
                            ContentTemplate = (DataTemplate)dataTemplates?[dataContextAsAlsoControllableModuleViewModel.ModuleTemplate.ToString()]
                        };
                        newWindowWithDataTemplate.Title = dataContextAsAlsoControllableModuleViewModel.ModuleName;
                        newWindowWithDataTemplate.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        // The window sizes itself to its content and opens centered on the screen
                        // without an owner.
                        newWindowWithDataTemplate.SizeToContent = SizeToContent.WidthAndHeight;
                        newWindowWithDataTemplate.Show();
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// Handles the Click event of the MiManuallyControlLaunchableAssembly control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void MiManuallyControlLaunchableAssembly_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                MenuItem menuItem = sender as MenuItem;
                if (menuItem != null)
                {
                    // The assembly to show comes from the menu item's DataContext; its Name
                    // becomes the window title and its UserControl the content.
                    ILaunchableAssembly launchableAssembly = menuItem.DataContext as ILaunchableAssembly;
                    if (launchableAssembly != null)
                    {
                        // The hosting window is owned by this window and shown non-modally.
                        Utils.GetSimpleWindowClose(
                            launchableAssembly.Name,
                            launchableAssembly.UserControl,
                            this,
                            true)
                            .Show();
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void MiConvertBuildNumber_Click(object sender, RoutedEventArgs e)
        {
        }

        private void MiTestBuzzer_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // The buzzer window is shown only when a Buzzer exists; otherwise the menu item
                // does nothing.
                if (Buzzer != null)
                    ShowBuzzerWindow("Test buzzer");
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void MiCreateExportClearImportErrorOverrides_Click(object sender, RoutedEventArgs e)
        {
        }

        private void MiRunGarbageCollector_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            // The garbage collection runs synchronously on the UI thread, with no try block around
            // it.
            Utils.CollectGarbage();
        }

        /// <summary>
        /// Handles the Click event of the MenuItem_EditConfiguration control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void MenuItem_EditConfiguration_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            try
            {
                // The path is built from the configuration directory, the configuration folder
                // name and the file name, the same three parts used by the save call below.
                string applicationConfiguration = Path.Combine(this._configurationDirectoryName, MainWindow.ConfigurationFolderName, MainWindow.ConfigurationFileName);

                // The save call runs only when ApplicationConfigModel is null, and it receives
                // that model along with the three path parts.
                if (this.ApplicationConfigModel == null)
                {
                    //Save a copy of the default configuration if it does not exist
                    SigmaApplicationResolver.SigmaMainResolver.ApplicationConfigurationServiceUI.SaveConfigurationFile(
                        this.ApplicationConfigModel, 
                        this._configurationDirectoryName, 
                        MainWindow.ConfigurationFolderName, 
                        MainWindow.ConfigurationFileName);
                }

                // The configuration file is opened by its extension, so the program registered for
                // that extension opens it.
                Utils.LaunchByExtension(applicationConfiguration);
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
    }
}
