/*
 * Hosts a run-automation screen whose buttons forward to a ViewModelWindowRunAutomation passed in
 * at construction. Each click is written to the operator log, and failures are reported through
 * HandleException instead of escaping. The view model is loaded when the window loads. The window
 * position is restored once the window handle exists and saved again on closing. Closing stops the
 * run, then unloads and disposes the view model, clears the field and asks for the main tester
 * screen to be reloaded. Because the field becomes null during closing, the run handler's cleanup
 * uses a null-conditional call.
 */
using AutomationModel.ViewModels;
using AutomationModel.Helpers;
using System;
using System.Windows;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using System.Diagnostics;
using AutomationModel.Properties;
using WELRORA.Wpf.MVVM;

namespace AutomationModel.Views
{
    /// <summary>
    /// Interaction logic for ViewWindowRunAutomation.xaml
    /// </summary>
    public partial class ViewWindowRunAutomation : Window
    {
        #region instance fields
        /// <summary>
        /// Stays null when the parameterless constructor is used alone. The Closing handler sets it
        /// back to null after disposing it.
        /// </summary>
        ViewModelWindowRunAutomation _viewmodel;
        #endregion instance fields

        #region constructors
        public ViewWindowRunAutomation()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to the parameterless constructor so InitializeComponent has built the controls
        /// before the data context and event handlers are attached.
        /// </summary>
        public ViewWindowRunAutomation(ViewModelWindowRunAutomation viewmodel) : this()
        {
            _viewmodel = viewmodel;
            DataContext = _viewmodel;

            // Load runs after the window has loaded. A failure is reported but leaves the window
            // open.
            this.Loaded += (s, e) =>
                                {
                                    try
                                    {
                                        _viewmodel.Load();
                                    }
                                    catch (Exception ex)
                                    {
                                        ex.HandleException(false);
                                    }
                                };

            // The handler is async void, so WPF goes on closing the window at the first await that
            // does not finish at once. Nothing here sets e.Cancel, so the cleanup in finally may
            // run after the window is gone.
            this.Closing += async (s, e) =>
                                   {
                                       try
                                       {
                                           // Placement is captured and saved before the await,
                                           // while the window still exists. The trace line logs
                                           // the stored byte count, which is blank when the
                                           // setting is null.
                                           Settings.Default.PlacementViewWindowRunAutomation = Utils.SerializeWindowPlacement(this);
                                           Trace.WriteLine($"Saving window placement of {nameof(ViewWindowRunAutomation)}, length: {((Byte[])Settings.Default.PlacementViewWindowRunAutomation)?.Length}");
                                           Settings.Default.Save();
                                           // ConfigureAwait(false) lets the rest continue without
                                           // returning to the UI thread. The main screen reload
                                           // below goes through
                                           // TaskServices.PerformInvokeDispatcherAction rather
                                           // than a direct call.
                                           await _viewmodel.Stop("Leaving run automation screen.").ConfigureAwait(false);
                                       }
                                       catch (Exception ex)
                                       {
                                           ex.HandleException(false);
                                       }
                                       finally
                                       {
                                           // Teardown sits in finally so it runs even when saving
                                           // or stopping threw. Its own try keeps a failure here
                                           // from skipping the garbage collection.
                                           try
                                           {
                                               _viewmodel.UnloadAutomation();
                                               _viewmodel?.Dispose();
                                               _viewmodel = null;
                                               TaskServices.PerformInvokeDispatcherAction(() => WindowHelper.ReloadMainTesterScreen.Invoke(), ".ctor", true);
                                           }
                                           catch (Exception exc)
                                           {
                                               exc.HandleException(false);
                                           }
                                           finally
                                           {
                                               Utils.CollectGarbage();
                                           }
                                       }
                                   };
        }

        #endregion constructors

        #region overrides

        /// <summary>
        /// Runs once the window handle exists, before the window is first shown, so the placement
        /// bytes saved by the Closing handler can be applied.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            try
            {
                base.OnSourceInitialized(e);
                _ = (Byte[])Settings.Default.PlacementViewWindowRunAutomation;
                Utils.RestoreWindowPlacement(this, (Byte[])Settings.Default.PlacementViewWindowRunAutomation);
            }
            catch (Exception exc)
            {
                exc.HandleException(false);
            }
        }

        /// <summary>
        /// Returns true when the sample is closed or the operator answers Yes to the warning.
        /// </summary>
        private bool CheckSampleIsClosed()
        {
            // No is passed as the default result, so only an explicit Yes returns true. A closed
            // sample skips the prompt entirely.
            if (!_viewmodel.CurrentSampleIsClosed())
            {
                return Utils.MessageBoxImpl.MessageBoxShow(this,
                                                    "The sample is not closed yet. Do you still want to close this window?",
                                                    MessageBoxButton.YesNo,
                                                    MessageBoxImage.Exclamation,
                                                    MessageBoxResult.No) == MessageBoxResult.Yes;
            }
            return true;
        }

        #endregion

        #region event handlers

        /// <summary>
        /// With the warning setting off, or when the check returns true, Close runs and the Closing
        /// handler does the saving and teardown.
        /// </summary>
        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, nameof(ButtonClose_Click));
            try
            {
                if (Settings.Default.WarnForUnclosedSamplesBeforeClosingWindow)
                {
                    if (!this.CheckSampleIsClosed())
                    {
                        return;
                    }
                }

                Close();
            }
            catch (Exception exc)
            {
                exc.HandleException(false);
            }
        }

        /// <summary>
        /// The token source is cleared in finally whether the run finishes, is stopped or throws.
        /// The null-conditional call covers a window closed mid-run, whose Closing handler nulls
        /// _viewmodel.
        /// </summary>
        private async void ButtonRun_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, nameof(ButtonRun_Click));
            try
            {
                if (Settings.Default.WarnForUnclosedSamplesBeforeClosingWindow)
                {
                    this.CheckSampleIsClosed();
                }

                GenericRunSettings.ParentWindow = this;
                await _viewmodel.RunAutomationAsync().ConfigureAwait(false);
                
            }
            catch (Exception exc)
            {
                exc.HandleException(false);
            }
            finally
            {
                _viewmodel?.ClearTokenSource();
            }
        }

        /// <summary>
        /// Calls the same Stop as the Closing handler, with a different reason string.
        /// </summary>
        private async void ButtonStop_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, nameof(ButtonStop_Click));
            try
            {
                await _viewmodel.Stop("Stop button clicked.").ConfigureAwait(false);
            }
            catch (Exception exc)
            {
                exc.HandleException(false);
            }
        }

        private void ButtonPause_Click(object sender, RoutedEventArgs e)
        {                       
            Utils45.OperatorLogSend(this, nameof(ButtonPause_Click));
            try
            {
                _viewmodel.Pause();
            }
            catch (Exception exc)
            {
                exc.HandleException(false);
            }
        }

        private void ButtonResume_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, nameof(ButtonResume_Click));
            try
            {
                _viewmodel.Resume();
            }
            catch (Exception exc)
            {
                exc.HandleException(false);
            }
        }

        private void ButtonMatrixOverviewSelection_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, nameof(ButtonMatrixOverviewSelection_Click));
            try
            {
                _viewmodel.SelectMatrixLocation();
            }
            catch (Exception exc)
            {
                exc.HandleException(false);
            }
        }

        #endregion event handlers
    }
}
