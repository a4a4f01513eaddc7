using System;
using WELRORA.UtilsManaged45;

namespace AutomationModel
{
    [Serializable]
    public class EasyAutomation : SimpleINotifyPropertyChangedImplementation
    {
        private bool _isEnabled;

        /// <summary>
        /// The movement is a generic movement in which the next positions are refered to the safe position instead of the current position.
        /// </summary>
        public bool IsEnabled
        {
            // The getter also pushes the current value to the entry-command view model, so any
            // read keeps that flag in step.
            get
            {
                ViewModels.ViewModelAutomationEntryCommands.Instance.IsEasyAutomationEnabled = _isEnabled;
                return _isEnabled;
            }

            set
            {
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    ViewModels.ViewModelAutomationEntryCommands.Instance.IsEasyAutomationEnabled = _isEnabled;
                    OnPropertyChanged("IsEnabled");
                }
            }
        }

        private double _alignmentHeight;
        /// <summary>
        /// The position in which the leadframe alignment measurements are done
        /// </summary>
        public double AlignmentHeight
        {
            get
            {
                return _alignmentHeight;
            }
            set
            {
                _alignmentHeight = value;
                OnPropertyChanged("AlignmentHeight");
            }
        }

        private double _safeHeight;
        /// <summary>
        /// The origin. All movements are referenced to the Z=0 coordinate of this position.
        /// </summary>
        public double SafeHeight
        {
            get
            {
                return _safeHeight;
            }

            set
            {
                _safeHeight = value;
                OnPropertyChanged("SafeHeight");
            }
        }

        private double _sampleHeight;
        /// <summary>
        /// The position in which the sample fiducial offsets are measured
        /// </summary>
        public double SampleHeight
        {
            get
            {
                return _sampleHeight;
            }
            set
            {
                _sampleHeight = value;
                OnPropertyChanged("SampleHeight");
            }
        }
    }
}
