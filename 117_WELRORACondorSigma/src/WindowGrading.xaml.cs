using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using WELRORA.DatabaseFunctionality.TesterRepository;
using WELRORA.SharedClasses;
using WELRORA.SharedClasses.Users;
using WELRORA.SPCDatabase;
using WELRORA.SPCModel.Services;
using WELRORA.SPCModel.Views;
using WELRORA.TesterInterface;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// The operator picks the result code (grading) of a result code group for a measurement: with
    /// the list, a digit key or a joystick grade button (the code's key), and OK, Enter or the
    /// joystick test button. For one measurement the choice goes to the measurement and the machine
    /// parameters and the caller stores it (and asks the percentage of a code that uses one). A
    /// grading run grades every measurement of a sample in turn, stores each grading at once, and
    /// first takes the pictures of the tested positions when the run settings ask for it.
    /// </summary>
    public partial class WindowGrading : Window, IUserControlWithAuthorisations
    {
        /// <summary>
        /// True once OK stored a grading; every new window starts it at false.
        /// </summary>
        public static bool Edited;

        private readonly RCGR_ResultcodeGroups _rcgr;
        /// <summary>
        /// The codes of the group only, in key order.
        /// </summary>
        private readonly List<RCOD_Resultcodes> _groupcodes;
        private readonly ITester _tester;
        private readonly IMethod _method;
        private readonly TestResultType _resulttype;
        private readonly MachineParameters _machineParameters;
        private readonly ITesterRepository _repository;
        /// <summary>
        /// Null when one measurement is graded.
        /// </summary>
        private readonly GradingRunSettings _gradingRunSettings;
        private readonly int _samplenr;
        private readonly bool _preselect = true;
        private List<MEAS_Measurements> _measurements;
        private int _current;
        private IMeasurement _imeasurement;

        public WindowGrading()
        {
            InitializeComponent();
        }

        private WindowGrading(Window owner, RCGR_ResultcodeGroups rcgr, ObservableCollection<RCOD_Resultcodes> rcs, ITester tester, IMethod method, TestResultType resulttype)
            : this()
        {
            this.Owner = owner;
            this.ShowInTaskbar = false;
            Edited = false;

            var context = Context.GetInstance();
            _machineParameters = (MachineParameters)context.MachineParameters;
            _repository = context.TesterRepository;
            _rcgr = rcgr;
            _tester = tester;
            _method = method;
            _resulttype = resulttype;
            _groupcodes = rcs.Where(r => r.RCOD_ResultcodeGroupNr == rcgr.RCGR_ResultcodeGroupNr).OrderBy(r => r.Key).ToList();
            listResultcodes.ItemsSource = _groupcodes;

            UIAuthorisation.SetUiElementsWithAuthorizations(this, MainWindow.SoftwareAuthorisations.GetUserControlAuthorisations(this.Name));

            // The joystick handler is attached only while the dialog is loaded.
            this.Loaded += (s, e) =>
            {
                if (tester != null)
                {
                    ((ITesterSupportForEditingMethods)tester).BtnPressed += tester_BtnPressed;
                }
            };
            this.Unloaded += (s, e) =>
            {
                if (tester != null)
                {
                    ((ITesterSupportForEditingMethods)tester).BtnPressed -= tester_BtnPressed;
                }
            };
        }

        /// <summary>
        /// Grades one measurement. Its own code, or else the machine's current code, is
        /// preselected, except for a new measurement when the settings ask for no preselection.
        /// </summary>
        public WindowGrading(Window owner, RCGR_ResultcodeGroups rcgr, ObservableCollection<RCOD_Resultcodes> rcs, ITester tester, MEAS_Measurements measurement, IMeasurement imeasurement, IMethod method, TestResultType resulttype, bool newmeas)
            : this(owner, rcgr, rcs, tester, method, resulttype)
        {
            this.Title = CondorSigma.Resources.Grading;
            _preselect = !(newmeas && _machineParameters.ResultcodeNotPreselected);
            _measurements = new List<MEAS_Measurements> { measurement };
            _imeasurement = imeasurement;
            ShowCurrentMeasurement();
        }

        /// <summary>
        /// Grading run over the measurements of a sample, in measurement order.
        /// </summary>
        public WindowGrading(Window owner, RCGR_ResultcodeGroups rcgr, ObservableCollection<RCOD_Resultcodes> rcs, ITester tester, int samplenr, GradingRunSettings gradingrunsettings, IMethod method, TestResultType resulttype)
            : this(owner, rcgr, rcs, tester, method, resulttype)
        {
            this.Title = CondorSigma.Resources.Grading_run;
            _samplenr = samplenr;
            _gradingRunSettings = gradingrunsettings;
            _measurements = _repository.GetMeasurementsForSampleNr(samplenr, null).OrderBy(m => m.MEAS_MeasurementNr).ToList();
            this.Loaded += async (s, e) => await StartGradingRunAsync();
        }

        private async Task StartGradingRunAsync()
        {
            if (_measurements.Count == 0)
            {
                Close();
                return;
            }

            if (_gradingRunSettings.MoveToTestPositionWithOffset)
            {
                this.IsEnabled = false;
                try
                {
                    // One picture per measurement, at its test position, with the camera of the
                    // chosen stage position. A safe Z height of 0 is taken as not set (the
                    // tester's own height).
                    var measurements = _measurements.ToDictionary(m => (ISPCMeasurement)m, m => _repository.MeasurementReadDetails(m));
                    double? safezheight = _gradingRunSettings.SafeZHeight != 0 ? _gradingRunSettings.SafeZHeight : (double?)null;
                    await _tester.WrapAroundJoyStickAsync(() => PictureService.TakePictureAsync(measurements, _tester, _method,
                        _gradingRunSettings.GradingRunStagePosition, null, safezheight), true, true, false);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex, false);
                }
                finally
                {
                    this.IsEnabled = true;
                }
            }
            ShowCurrentMeasurement();
        }

        /// <summary>
        /// Shows the measurement's pictures and result, and selects its own code or else the
        /// machine's current code.
        /// </summary>
        private void ShowCurrentMeasurement()
        {
            try
            {
                var meas = _measurements[_current];
                if (_gradingRunSettings != null)
                {
                    textMeasurement.Text = string.Format("{0} / {1}", _current + 1, _measurements.Count);
                    _imeasurement = _repository.MeasurementReadDetails(meas);
                }
                contentPictures.Content = new UserControlMeasurementImages(meas, null, null, true);
                textResult.Text = ResultText(_imeasurement);

                listResultcodes.SelectedItem = _preselect
                    ? FindCode(meas.MEAS_ResultcodeIndex) ?? FindCode(_machineParameters.ResultCode?.RCOD_Index)
                    : null;
                if (listResultcodes.SelectedItem != null)
                {
                    listResultcodes.ScrollIntoView(listResultcodes.SelectedItem);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private RCOD_Resultcodes FindCode(long? index)
        {
            return index == null ? null : _groupcodes.Find(r => r.RCOD_Index == index.Value);
        }

        private string ResultText(IMeasurement measurement)
        {
            var result = measurement?.TestResults?.Find(r => r.TestResultType == _resulttype);
            if (result == null)
            {
                return string.Empty;
            }
            TestResultUnitSettings.SetUserUnitforTestResult(_machineParameters.CurrentUser, _resulttype);
            var value = new FormatterCurrentTestresultUserPreference().Convert(result.Value, typeof(string), null, UnitCurrentTestResultPreset.Culture);
            return string.Format("{0}: {1} {2}", _resulttype, value, UnitCurrentTestResultPreset.Unit);
        }

        /// <summary>
        /// Selects the code with this key; a key the group lacks is reported.
        /// </summary>
        private void SelectResultcodeKey(byte keynr)
        {
            if (!listResultcodes.IsEnabled)
            {
                return;
            }
            var code = _groupcodes.Find(SharedClasses.Predicates.ByResultcodeGroupandKeyNr(_rcgr.RCGR_ResultcodeGroupNr, keynr));
            if (code == null)
            {
                Utils.MessageBoxImpl.MessageBoxShow(this, string.Format(CondorSigma.Resources.F2_Grading_with_number_is_not_available_in_the_group, keynr, _rcgr.RCGR_ResultcodeGroupDescription), false);
                return;
            }
            listResultcodes.SelectedItem = code;
            listResultcodes.ScrollIntoView(code);
        }

        /// <summary>
        /// One measurement: the code goes to the measurement and the machine parameters, with no
        /// percentage (picked by hand), and the window closes. Grading run: the code, and the
        /// percentage asked for a code that uses one, are stored for the measurement, which a
        /// disabling code disables (and leaving one enables again); then the next measurement
        /// follows, and after the last the run ends.
        /// </summary>
        private void StoreGrading()
        {
            var code = listResultcodes.SelectedItem as RCOD_Resultcodes;
            if (code == null)
            {
                return;
            }
            var meas = _measurements[_current];
            _machineParameters.ResultCode = code;

            if (_gradingRunSettings == null)
            {
                meas.MEAS_ResultcodeIndex = code.RCOD_Index;
                _machineParameters.ResultcodePercentage = null;
                Edited = true;
                Close();
                return;
            }

            byte? percentage = null;
            if (code.RCOD_ResultcodePercentage)
            {
                _machineParameters.ResultcodePercentage = meas.MEAS_Percentage ?? 100;
                // Disabled meanwhile, so the joystick buttons do not reach this window.
                this.IsEnabled = false;
                try
                {
                    new ViewWindowGradingPercentage(_tester) { Owner = this }.ShowDialog();
                }
                finally
                {
                    this.IsEnabled = true;
                }
                percentage = _machineParameters.ResultcodePercentage;
            }

            var oldcode = FindCode(meas.MEAS_ResultcodeIndex);
            meas.MEAS_ResultcodeIndex = code.RCOD_Index;
            meas.MEAS_Percentage = percentage;
            // Action 4 disables the measurement.
            if (code.RCOD_ResultcodeAction == 4)
            {
                meas.MEAS_Disabled = true;
            }
            else if (oldcode != null && oldcode.RCOD_ResultcodeAction == 4)
            {
                meas.MEAS_Disabled = false;
            }
            _repository.SavePendingChanges();
            Edited = true;

            if (++_current < _measurements.Count)
            {
                ShowCurrentMeasurement();
            }
            else
            {
                FinishGradingRun();
            }
        }

        private void FinishGradingRun()
        {
            if (_gradingRunSettings.CloseSampleWhenReady)
            {
                var sample = _repository.TryGetSampleFromNr(_samplenr);
                if (sample != null && sample.SAMP_EndDate == null)
                {
                    _repository.CloseSample(sample);
                }
            }
            Close();
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "ButtonOk_Click");
            try
            {
                StoreGrading();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ListResultcodes_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (buttonOk.IsEnabled)
            {
                ButtonOk_Click(sender, e);
            }
        }

        /// <summary>
        /// Digit keys select the code with that key.
        /// </summary>
        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key >= Key.D0 && e.Key <= Key.D9)
            {
                SelectResultcodeKey((byte)(e.Key - Key.D0));
            }
            else if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
            {
                SelectResultcodeKey((byte)(e.Key - Key.NumPad0));
            }
        }

        /// <summary>
        /// Grade buttons 1 to 3 select the code with that key, the grading button the next code,
        /// the test button confirms and the delete button cancels.
        /// </summary>
        private void tester_BtnPressed(object sender, BtnPressedEventArgs e)
        {
            Utils.OperatorLogSend(string.Format("{0}.{1}('{2}')", GetType().Name, Utils45.GetNameOfCallingFunction(MethodInfo.GetCurrentMethod().Name), e.Btn));

            JoystickButtons btn = e.Btn;
            Action a = () =>
            {
                try
                {
                    switch (btn)
                    {
                        case JoystickButtons.Grade_1: SelectResultcodeKey(1); break;
                        case JoystickButtons.Grade_2: SelectResultcodeKey(2); break;
                        case JoystickButtons.Grade_3: SelectResultcodeKey(3); break;
                        case JoystickButtons.Grading:
                            if (listResultcodes.IsEnabled && _groupcodes.Count > 0)
                            {
                                listResultcodes.SelectedIndex = (listResultcodes.SelectedIndex + 1) % _groupcodes.Count;
                                listResultcodes.ScrollIntoView(listResultcodes.SelectedItem);
                            }
                            break;
                        case JoystickButtons.DoTest:
                            if (this.IsEnabled && buttonOk.IsEnabled)
                            {
                                StoreGrading();
                            }
                            break;
                        case JoystickButtons.Delete:
                            if (this.IsEnabled)
                            {
                                Close();
                            }
                            break;
                    }
                }
                catch (Exception exc)
                {
                    Utils.HandleException(exc);
                }
            };
            // Queued onto the dispatcher because tester events may be raised off the UI thread.
            this.QueueInvoke(a);
        }

        #region IUserControlWithAuthorisations

        public List<UIAuthorisation> GetUIElementsWithAuthorizations()
        {
            string group = CondorSigma.Resources.GradingWindowControlName;
            return new List<UIAuthorisation>
            {
                new UIAuthorisation(this.Name, listResultcodes.Name, group, listResultcodes.GetType().Name, CondorSigma.Resources.Grading),
                new UIAuthorisation(this.Name, buttonOk.Name, group, buttonOk.GetType().Name, CondorSigma.Resources.Regrade_measurements),
            };
        }

        #endregion IUserControlWithAuthorisations
    }
}
