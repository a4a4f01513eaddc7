/*
 * Hosts a cockpit window of six camera views, indexed 0 to 5, and keeps its grid layout and screen
 * across sessions in the user settings. A static flag lets only one cockpit be open in the
 * process. The constructor throws while the flag is set, and ClosingCommand clears it. The static
 * constructor upgrades the user settings once per process and traces their values. LoadPrefs fills
 * the bound layout properties from the settings before the views are built, and SavePrefs writes
 * them back when the window closes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using WELRORA.CameraService.UI.Helper;
using WELRORA.CameraService.UI.Views;
using WELRORA.MoveApi;
using WELRORA.NuGet.InfrastructureModels;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.Linq;
using System.Collections.Specialized;
using System.Windows.Forms;
using WELRORA.CameraService.UI.Properties;
using WELRORA.CameraUtils;
using WELRORA.SharedClasses;

namespace WELRORA.CameraService.UI.ViewModels
{
    public class ViewModelCockpit : BindableBase
    {
        /// <summary>
        /// Shared by all instances; it is set at the end of the constructor and cleared only by
        /// Closing, so a cockpit that is never closed through the command blocks every later one.
        /// </summary>
        private static bool _cockpitRunning = false;

        private GridLength _column1Width;
        private GridLength _column2Width;
        private GridLength _column3Width;
        private GridLength _row1Height;
        private GridLength _row2Height;
        private double _windowTop;
        private double _windowLeft;

        static ViewModelCockpit()
        {
            Trace.WriteLine(nameof(ToolVisualisation) + Utils45.GetNameOfCallingFunction());
            UpgradeUserSettings();
        }
        public ViewModelCockpit(ITester tester, IUserRightsEvaluator userRightsEvaluator, 
            IList<IStagePositionWithCamera> stagePositionsWithCamera, Dictionary<StagePosition, System.Windows.Controls.UserControl> userControlsSetStagePosition,
            Func<StagePosition, Window> getCameraControlWindow)
        {
            if (_cockpitRunning)
            {
                // The exception is flagged for a message box and for accumulation, so the caller
                // reports it instead of opening a second cockpit.
                var e = new CameraException("Cockpit is already opened", SigmaInterfaceApplicationErrors.ModuleCockpitIsAlreadyOpened)
                {
                    ShowInMessageBox = true,
                    Accumulate = true,
                };
                throw e;
            }
            InitCommands();
            LoadPrefs();

            CockpitCameraView1 = new UserControlCockpitCameraView(new ViewModelCockpitCameraView(tester, 
                userRightsEvaluator, stagePositionsWithCamera, userControlsSetStagePosition, 0));
            CockpitCameraView2 = new UserControlCockpitCameraView(new ViewModelCockpitCameraView(tester, 
                userRightsEvaluator, stagePositionsWithCamera, userControlsSetStagePosition, 1));
            CockpitCameraView3 = new UserControlCockpitCameraView(new ViewModelCockpitCameraView(tester, 
                userRightsEvaluator, stagePositionsWithCamera, userControlsSetStagePosition, 2));
            CockpitCameraView4 = new UserControlCockpitCameraView(new ViewModelCockpitCameraView(tester, 
                userRightsEvaluator, stagePositionsWithCamera, userControlsSetStagePosition, 3));
            CockpitCameraView5 = new UserControlCockpitCameraView(new ViewModelCockpitCameraView(tester, 
                userRightsEvaluator, stagePositionsWithCamera, userControlsSetStagePosition, 4));
            CockpitCameraView6 = new UserControlCockpitCameraView(new ViewModelCockpitCameraView(tester, 
                userRightsEvaluator, stagePositionsWithCamera, userControlsSetStagePosition, 5));
            // Set after the views are built, so a constructor that throws leaves the flag clear.
            _cockpitRunning = true;
        }

        public ICommand ClosingCommand { get; private set; }
        public void InitCommands()
        {
            // The command name string is passed to DelegateCommand alongside the Closing handler.
            ClosingCommand = new Wpf.MVVM.DelegateCommand(Closing, "ViewModelCockpit.Closing", true);
        }

        public UserControlCockpitCameraView CockpitCameraView1 { get; private set; }
        public UserControlCockpitCameraView CockpitCameraView2 { get; private set; }
        public UserControlCockpitCameraView CockpitCameraView3 { get; private set; }
        public UserControlCockpitCameraView CockpitCameraView4 { get; private set; }
        public UserControlCockpitCameraView CockpitCameraView5 { get; private set; }
        public UserControlCockpitCameraView CockpitCameraView6 { get; private set; }

        public GridLength Column1Width
        {
            get { return _column1Width; }
            set { SetProperty(ref _column1Width, value); }
        }
        public GridLength Column2Width
        {
            get { return _column2Width; }
            set { SetProperty(ref _column2Width, value); }
        }
        public GridLength Column3Width
        {
            get { return _column3Width; }
            set { SetProperty(ref _column3Width, value); }
        }
        public GridLength Row1Height
        {
            get { return _row1Height; }
            set { SetProperty(ref _row1Height, value); }
        }
        public GridLength Row2Height
        {
            get { return _row2Height; }
            set { SetProperty(ref _row2Height, value); }
        }

        public double WindowTop
        {
            get { return _windowTop; }
            set { SetProperty(ref _windowTop, value); }
        }
        public double WindowLeft
        {
            get { return _windowLeft; }
            set { SetProperty(ref _windowLeft, value); }
        }

        private void Closing(object viewCockpit)
        {
            // Cleared before saving, so a failure in SavePrefs still allows a new cockpit to open.
            _cockpitRunning = false;

            // If the parameter is not a Window, the screen name is left unchanged but the grid
            // sizes are still saved.
            SavePrefs(viewCockpit as Window);
        }

        private void LoadPrefs()
        {
            // An empty name, or a name that matches no connected screen, leaves WindowTop and
            // WindowLeft at their current values.
            if (!string.IsNullOrEmpty(Settings.Default.CockpitScreenName))
            {
                var screen = Screen.AllScreens.ToList().FirstOrDefault(s => s.DeviceName == Settings.Default.CockpitScreenName);
                if (screen != null)
                {
                    // Converts screen pixels to WPF units using the primary screen's ratio.
                    // Example: a primary screen 2160 pixels high that WPF reports as 1440 gives a
                    // factor of 2/3, so a screen whose top is at 2160 pixels maps to 1440.
                    WindowTop = screen.Bounds.Top * SystemParameters.PrimaryScreenHeight / Screen.PrimaryScreen.Bounds.Height;
                    WindowLeft = screen.Bounds.Left * SystemParameters.PrimaryScreenWidth / Screen.PrimaryScreen.Bounds.Width;
                }
            }

            // Each stored value becomes a star weight of at least 1, so a saved 0 or 0.5 is
            // restored as 1*.
            Column1Width = new GridLength(Math.Max(1, Settings.Default.CockpitColumn1Width), GridUnitType.Star);
            Column2Width = new GridLength(Math.Max(1, Settings.Default.CockpitColumn2Width), GridUnitType.Star);
            Column3Width = new GridLength(Math.Max(1, Settings.Default.CockpitColumn3Width), GridUnitType.Star);
            Row1Height = new GridLength(Math.Max(1, Settings.Default.CockpitRow1Height), GridUnitType.Star);
            Row2Height = new GridLength(Math.Max(1, Settings.Default.CockpitRow2Height), GridUnitType.Star);
        }

        private void SavePrefs(Window viewCockpit)
        {
            if (viewCockpit != null)
            {
                // The window's handle identifies the screen that holds the window, and its device
                // name is what LoadPrefs searches for next time.
                var screen = Screen.FromHandle(new System.Windows.Interop.WindowInteropHelper(viewCockpit).Handle);
                Settings.Default.CockpitScreenName = screen.DeviceName;
            }

            // Stores the star values; LoadPrefs turns them back into star GridLengths.
            Settings.Default.CockpitColumn1Width = Column1Width.Value;
            Settings.Default.CockpitColumn2Width = Column2Width.Value;
            Settings.Default.CockpitColumn3Width = Column3Width.Value;
            Settings.Default.CockpitRow1Height = Row1Height.Value;
            Settings.Default.CockpitRow2Height = Row2Height.Value;

            Settings.Default.Save();
        }

        private static void UpgradeUserSettings()
        {
            var config = Settings.Default;
            // When the flag is set, Upgrade takes over the settings saved by a previous
            // application version. Clearing and saving the flag keeps this from running again.
            if (config.UpgradeSettings)
            {
                config.Upgrade();
                config.UpgradeSettings = false;
                config.Save();
            }

            Trace.WriteLine("App.config (" + config.GetType().FullName + "):");
            Trace.WriteLine(GetAppConfig());
        }

        private static string GetAppConfig()
        {
            var config = Settings.Default;
            var s = new System.Text.StringBuilder();
            // The -13 format left-aligns each name in 13 characters, and longer names, like all
            // the ones here, are printed in full.
            s.AppendLine(string.Format("{0,-13}: '{1}'", "CockpitScreenName", config.CockpitScreenName));
            StringCollection cameraPreviewStagePositions = config.CockpitCameraPreviewStagePositions;
            if (cameraPreviewStagePositions != null)
            {
                // Every entry of the collection is written on its own line under the same name; a
                // null collection adds no lines.
                for (var i = 0; i < cameraPreviewStagePositions.Count; i++)
                {
                    var cameraPreviewStagePosition = cameraPreviewStagePositions[i];
                    s.AppendLine(string.Format("{0,-13}: '{1}'", "CockpitCameraPreviewStagePositions", cameraPreviewStagePosition));
                }
            }

            s.AppendLine(string.Format("{0,-13}: {1}", "CockpitColumn1Width", config.CockpitColumn1Width));
            s.AppendLine(string.Format("{0,-13}: {1}", "CockpitColumn2Width", config.CockpitColumn2Width));
            s.AppendLine(string.Format("{0,-13}: {1}", "CockpitColumn3Width", config.CockpitColumn3Width));
            s.AppendLine(string.Format("{0,-13}: {1}", "CockpitRow1Height", config.CockpitRow1Height));
            s.AppendLine(string.Format("{0,-13}: {1}", "CockpitRow2Height", config.CockpitRow2Height));
            return s.ToString();
        }
    }
}
