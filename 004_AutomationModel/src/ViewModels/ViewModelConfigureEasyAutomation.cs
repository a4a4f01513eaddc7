/*
 * Edits the alignment, safe and sample heights of an EasyAutomation on a working copy and writes
 * them back to the original only when Save is called. Each Refresh method reads the stage position
 * on a background task, subtracts the tool-to-camera offset for the current stage position, and
 * stores the result in the copy. Each GoTo method adds that offset back and moves the stage there.
 * A stored height is therefore position minus offset, and GoTo reverses the subtraction. All reads
 * and moves go through the same tester instance.
 */
using System;
using System.Threading.Tasks;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.MVVM;

namespace AutomationModel.ViewModels
{
    public class ViewModelConfigureEasyAutomation : SimpleINotifyPropertyChangedImplementation
    {
        private ITester _tester;
        private EasyAutomation _originalEasyAutomation;
        private EasyAutomation _easyAutomation;

        public ViewModelConfigureEasyAutomation(EasyAutomation easyAutomation, ITester tester)
        {
            _tester = tester;
            _originalEasyAutomation = easyAutomation;

            // Refresh results land on this copy, so discarding the dialog without Save leaves the
            // original heights untouched.
            EasyAutomation = new EasyAutomation
            {
                AlignmentHeight = easyAutomation.AlignmentHeight,
                SafeHeight = easyAutomation.SafeHeight,
                SampleHeight = easyAutomation.SampleHeight
            };
        }

        public EasyAutomation EasyAutomation
        {
            get { return _easyAutomation; }
            set { _easyAutomation = value; OnPropertyChanged(nameof(EasyAutomation)); }
        }

        public bool CurrentStagePositionIsMicroscope
        {
            // True only when the tester reports StagePosition.RIGHT.
            get { return _tester.CurrentStagePosition == WELRORA.SigmaInterfaces.StagePosition.RIGHT; }
        }

        public void Save()
        {
            _originalEasyAutomation.AlignmentHeight = EasyAutomation.AlignmentHeight;
            _originalEasyAutomation.SafeHeight = EasyAutomation.SafeHeight;
            _originalEasyAutomation.SampleHeight = EasyAutomation.SampleHeight;
        }

        public async Task RefreshAlignmentHeight()
        {
            Utils45.LogFunctionCall(this, nameof(RefreshAlignmentHeight));

            // ConfigureAwait(false) means this assignment may run on a pool thread rather than the
            // caller's context.
            EasyAutomation.AlignmentHeight = await GetHeight().ConfigureAwait(false);
        }

        public async Task GoToAlignmentHeight()
        {
            Utils45.LogFunctionCall(this, nameof(GoToAlignmentHeight));

            await GoToHeight(EasyAutomation.AlignmentHeight).ConfigureAwait(false);
        }

        public async Task RefreshSafeHeight()
        {
            Utils45.LogFunctionCall(this, nameof(RefreshSafeHeight));

            EasyAutomation.SafeHeight = await GetHeight().ConfigureAwait(false);
        }

        public async Task GoToSafeHeight()
        {
            Utils45.LogFunctionCall(this, nameof(GoToSafeHeight));

            await GoToHeight(EasyAutomation.SafeHeight).ConfigureAwait(false);
        }

        public async Task RefreshSampleHeight()
        {
            Utils45.LogFunctionCall(this, nameof(RefreshSampleHeight));

            EasyAutomation.SampleHeight = await GetHeight().ConfigureAwait(false);
        }

        public async Task GoToSampleHeight()
        {
            Utils45.LogFunctionCall(this, nameof(GoToSampleHeight));

            await GoToHeight(EasyAutomation.SampleHeight).ConfigureAwait(false);
        }

        private async Task GoToHeight(double height)
        {
            await TaskServices.RunTask($"{nameof(ViewModelConfigureEasyAutomation)}.{nameof(GoToHeight)}", new Action(() =>
            {
                // Only z is replaced below, so the move keeps the current x and y.
                var pos = _tester.GetPosition(false, true);

                var offset = _tester.GetSensorSpecificOffsetFromToolToCameraAccurate(_tester.CurrentStagePosition, pos, true);

                // Example: a height of 10.0 with offset.z of 2.5 gives a target z of 12.5;
                // GetHeight at that point reads back 12.5 - 2.5 = 10.0.
                pos.z = height + offset.z;

                _tester.WrapAroundJoyStick(() =>
                {
                    _tester.GotoPositionMaxSpeed(pos);
                }, true, true, false);
            })).ConfigureAwait(false);
        }

        private async Task<double> GetHeight()
        {
            // Returned only after the task completes; if the task throws, the await rethrows and
            // this value is never returned.
            double height = 0;

            await Task.Run(() =>
            {
                // Exceptions are handled here and then rethrown, so a failed read stores no height.
                try
                {
                    Utils45.LogStartBackgroundTask((string)null, nameof(GetHeight));

                    var pos = _tester.GetPosition(false, true);

                    var offset = _tester.GetSensorSpecificOffsetFromToolToCameraAccurate(_tester.CurrentStagePosition, pos, true);

                    height = pos.z - offset.z;
                }
                catch (Exception e)
                {
                    Utils.HandleException(e, false);
                    throw;
                }
            })
            .ConfigureAwait(false);

            return height;
        }
    }
}
