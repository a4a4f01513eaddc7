/*
 * Backs a cockpit window that shows six camera panels and restores and saves its screen and grid
 * proportions through the application's user settings. A static constructor upgrades the user
 * settings once and traces their current values before any instance exists. The instance
 * constructor refuses to run while another cockpit is open. It then creates the command, loads the
 * saved layout and builds six panel views, each with its own view model and an index from 0 to 5.
 * The Closing command clears the open flag and writes the layout back to the settings.
 */
namespace WELRORA.CameraUtils.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Interop;
    using SigmaInterfaces;
    using Properties;
    using Wpf.MVVM;
    using Views;
    using CondorSigma;
    using UtilsManaged45;
    using Screen = System.Windows.Forms.Screen;

    public class ViewModelCockpit : ViewModelBase
    {
        #region Private Fields
        /// <summary>
        /// Static, so the open check spans every instance in the AppDomain.
        /// </summary>
        private static bool cockpitRunning;
        /// <summary>
        /// Star factors for three columns and two rows, loaded from and saved to the matching
        /// Cockpit settings; the public setters raise change notifications so a bound grid updates.
        /// </summary>
        private GridLength _column1Width;
        private GridLength _column2Width;
        private GridLength _column3Width;
        private GridLength _row1Height;
        private GridLength _row2Height;
        /// <summary>
        /// Window position in WPF device-independent units, derived in LoadPrefs from the saved
        /// screen's pixel bounds.
        /// </summary>
        private double _windowTop;
        private double _windowLeft;
        #endregion


        #region Overridden ViewModelBase Methods 
        public ICommand ClosingCommand { get; private set; }

        public override void InitCommands()
        {
            string className = nameof(ViewModelCockpit);
            // The view is expected to pass its window as the command parameter, so that SavePrefs
            // can record which screen the cockpit was on.
            ClosingCommand = new RelayCommand(Closing, className + ".Closing");
        }
        #endregion


        public UserControlCockpitCameraView CockpitCameraView1 { get; private set; }
        public UserControlCockpitCameraView CockpitCameraView2 { get; private set; }
        public UserControlCockpitCameraView CockpitCameraView3 { get; private set; }
        public UserControlCockpitCameraView CockpitCameraView4 { get; private set; }
        public UserControlCockpitCameraView CockpitCameraView5 { get; private set; }
        public UserControlCockpitCameraView CockpitCameraView6 { get; private set; }
        public GridLength Column1Width
        {
            get
            {
                return _column1Width;
            }
            set
            {
                _column1Width = value;
                OnPropertyChanged(nameof(Column1Width));
            }
        }
        public GridLength Column2Width
        {
            get
            {
                return _column2Width;
            }
            set
            {
                _column2Width = value;
                OnPropertyChanged(nameof(Column2Width));
            }
        }
        public GridLength Column3Width
        {
            get
            {
                return _column3Width;
            }
            set
            {
                _column3Width = value;
                OnPropertyChanged(nameof(Column3Width));
            }
        }
        public GridLength Row1Height
        {
            get
            {
                return _row1Height;
            }
            set
            {
                _row1Height = value;
                OnPropertyChanged(nameof(Row1Height));
            }
        }
        public GridLength Row2Height
        {
            get
            {
                return _row2Height;
            }
            set
            {
                _row2Height = value;
                OnPropertyChanged(nameof(Row2Height));
            }
        }
        public double WindowTop
        {
            get
            {
                return _windowTop;
            }
            set
            {
                _windowTop = value;
                OnPropertyChanged(nameof(WindowTop));
            }
        }
        public double WindowLeft
        {
            get
            {
                return _windowLeft;
            }
            set
            {
                _windowLeft = value;
                OnPropertyChanged(nameof(WindowLeft));
            }
        }


        // Static constructor called before an instance of this class is created.
        static ViewModelCockpit()
        {
            Trace.WriteLine($"{nameof(ToolVisualisation)}" + Utils45.GetNameOfCallingFunction());
            // Runs once before the first instance, so any settings upgrade is done before
            // LoadPrefs reads the values.
            UpgradeUserSettings();
        }


        public ViewModelCockpit(
            ITester tester,
            IUserRightsEvaluator userRightsEvaluator,
            IList<IStagePositionWithCamera> stagePositionsWithCamera,
            Dictionary<StagePosition, UserControl> userControlsSetStagePosition,
            Func<StagePosition, Window> getCameraControlWindow)
        {
            // Only one cockpit may be open at a time. The flag is set after everything else is
            // built and is cleared only by Closing, so if this constructor throws, the flag
            // stays clear.
            if (cockpitRunning)
            {
                var cameraException = new CameraException("Cockpit is already opened",
                    SigmaInterfaceApplicationErrors.CockpitAlreadyOpened)
                {
                    ShowInMessageBox = true,
                    Accumulate = true,
                };
                throw cameraException;
            }

            // The commands and saved layout are set up before the panels are built; all six panel
            // view models share the same tester, rights evaluator and lookup collections.
            InitCommands();

            LoadPrefs();

            // Each index from 0 to 5 picks this panel's entry in the saved
            // CockpitCameraPreviewStagePositions list, so the index must stay below that list's
            // count, which is six when the panel view model creates the list itself.
            CockpitCameraView1 = new UserControlCockpitCameraView(new ViewModelCockpitCameraView(
                tester, userRightsEvaluator, stagePositionsWithCamera, userControlsSetStagePosition, 0));
            CockpitCameraView2 = new UserControlCockpitCameraView(new ViewModelCockpitCameraView(
                tester, userRightsEvaluator, stagePositionsWithCamera, userControlsSetStagePosition, 1));
            CockpitCameraView3 = new UserControlCockpitCameraView(new ViewModelCockpitCameraView(
                tester, userRightsEvaluator, stagePositionsWithCamera, userControlsSetStagePosition, 2));
            CockpitCameraView4 = new UserControlCockpitCameraView(new ViewModelCockpitCameraView(
                tester, userRightsEvaluator, stagePositionsWithCamera, userControlsSetStagePosition, 3));
            CockpitCameraView5 = new UserControlCockpitCameraView(new ViewModelCockpitCameraView(
                tester, userRightsEvaluator, stagePositionsWithCamera, userControlsSetStagePosition, 4));
            CockpitCameraView6 = new UserControlCockpitCameraView(new ViewModelCockpitCameraView(
                tester, userRightsEvaluator, stagePositionsWithCamera, userControlsSetStagePosition, 5));
            cockpitRunning = true;
        }

        private void Closing(object viewCockpit)
        {
            // The flag is cleared before saving, so a failure while saving settings still lets a
            // new cockpit open.
            cockpitRunning = false;
            // The parameter is cast with as, so anything other than a Window gives null; SavePrefs
            // then keeps the previously saved screen name but still saves the grid sizes.
            SavePrefs(viewCockpit as Window);
        }

        private void LoadPrefs()
        {
            // An empty saved name, or a name that matches no connected screen, leaves WindowTop
            // and WindowLeft at their default of 0.
            if (!string.IsNullOrEmpty(Settings.Default.CockpitScreenName))
            {
                var screen = Screen.AllScreens.ToList().FirstOrDefault(
                    s => s.DeviceName == Settings.Default.CockpitScreenName);
                if (screen != null)
                {
                    // Screen bounds are in physical pixels, while SystemParameters gives the
                    // primary screen in device-independent units, so the ratio rescales them: with
                    // a 2160-pixel-high primary screen reported as 1440 units and a screen whose
                    // top is at 2160 pixels, the result is 2160 * 1440 / 2160 = 1440.
                    WindowTop = screen.Bounds.Top * SystemParameters.PrimaryScreenHeight / Screen.PrimaryScreen.Bounds.Height;
                    WindowLeft = screen.Bounds.Left * SystemParameters.PrimaryScreenWidth / Screen.PrimaryScreen.Bounds.Width;
                }
            }
            // Each stored factor is raised to at least 1 star, so a saved 0 or a negative value
            // such as -2 becomes 1* and the column or row keeps a non-zero share.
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
                // Screen.FromHandle picks the screen that holds the largest part of the window;
                // its device name is what LoadPrefs matches on the next open.
                var screen = Screen.FromHandle(new WindowInteropHelper(viewCockpit).Handle);
                Settings.Default.CockpitScreenName = screen.DeviceName;
            }
            // Value is the star factor itself, which is the form LoadPrefs reads back.
            Settings.Default.CockpitColumn1Width = Column1Width.Value;
            Settings.Default.CockpitColumn2Width = Column2Width.Value;
            Settings.Default.CockpitColumn3Width = Column3Width.Value;
            Settings.Default.CockpitRow1Height = Row1Height.Value;
            Settings.Default.CockpitRow2Height = Row2Height.Value;
            // A single Save writes the screen name and all five sizes together.
            Settings.Default.Save();
        }
        
        // Upgrade user settings and then display app.config (including user part) in Output window
        private static void UpgradeUserSettings()
        {
            var settings = Settings.Default;
            // UpgradeSettings works as a one-time marker: after Upgrade pulls values from an
            // earlier user config, setting it false and saving stops the upgrade from repeating on
            // later starts.
            if (settings.UpgradeSettings)
            {
                settings.Upgrade();
                settings.UpgradeSettings = false;
                settings.Save();
            }

            Trace.WriteLine($"App.config ({settings.GetType().FullName}):");
            Trace.WriteLine(GetAppConfig());
        }

        // Construct a string representing the current app.config (including user part)
        private static string GetAppConfig()
        {
            var settings = Settings.Default;
            var sb = new System.Text.StringBuilder();
            // Names are left-aligned in a 13-character field, and sFormat2 also quotes the value
            // so that empty strings stay visible in the trace.
            const string sFormat = "{0,-13}: {1}";
            const string sFormat2 = "{0,-13}: '{1}'";
            sb.AppendLine(string.Format(sFormat2, nameof(settings.CockpitScreenName), settings.CockpitScreenName));
            if (settings.CockpitCameraPreviewStagePositions != null)
            {
                // Each stored preview position is written on its own line under the same setting
                // name, in list order; a null list writes no lines.
                for (int i = 0; i < settings.CockpitCameraPreviewStagePositions.Count; i++)
                {
                    var s = settings.CockpitCameraPreviewStagePositions[i];
                    sb.AppendLine(string.Format(sFormat2, nameof(settings.CockpitCameraPreviewStagePositions), s));
                }
            }
            sb.AppendLine(string.Format(sFormat, nameof(settings.CockpitColumn1Width), settings.CockpitColumn1Width));
            sb.AppendLine(string.Format(sFormat, nameof(settings.CockpitColumn2Width), settings.CockpitColumn2Width));
            sb.AppendLine(string.Format(sFormat, nameof(settings.CockpitColumn3Width), settings.CockpitColumn3Width));
            sb.AppendLine(string.Format(sFormat, nameof(settings.CockpitRow1Height), settings.CockpitRow1Height));
            sb.AppendLine(string.Format(sFormat, nameof(settings.CockpitRow2Height), settings.CockpitRow2Height));
            return sb.ToString();
        }
    }
}
