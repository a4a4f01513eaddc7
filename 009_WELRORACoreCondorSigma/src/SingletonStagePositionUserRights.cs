/*
 * Holds two flags, one saying whether the default camera selection is shown and one saying whether
 * it can be used, in a single shared instance created when the type is first used. Each setter
 * stores the value and calls OnPropertyChanged only when the value differs, so bound views get one
 * notification per real change. SetAuthorisations sets visibility first and enablement second, so
 * listeners can see the first change before the second.
 */
using WELRORA.UtilsManaged45;

namespace WELRORA.CoreCondorSigma
{
    public sealed class SingletonStagePositionUserRights : SimpleINotifyPropertyChangedImplementation
    {
        #region Singleton Class

        /// <summary>
        /// Every caller that reads Instance gets this same object, so flags set through it are seen
        /// wherever Instance is read.
        /// </summary>
        public static SingletonStagePositionUserRights Instance { get; } = new SingletonStagePositionUserRights();

        #endregion

        #region Properties

        private bool _isDefaultCameraSelectionVisible;
        public bool IsDefaultCameraSelectionVisible
        {
            get { return _isDefaultCameraSelectionVisible; }
            set
            {
                // An equal value returns without notifying, so repeating SetAuthorisations with
                // the same arguments raises no events.
                if (_isDefaultCameraSelectionVisible != value)
                {
                    _isDefaultCameraSelectionVisible = value;
                    OnPropertyChanged(nameof(IsDefaultCameraSelectionVisible));
                }
            }
        }

        private bool _isDefaultCameraSelectionEnabled;
        public bool IsDefaultCameraSelectionEnabled
        {
            get { return _isDefaultCameraSelectionEnabled; }
            set
            {
                if (_isDefaultCameraSelectionEnabled != value)
                {
                    _isDefaultCameraSelectionEnabled = value;
                    OnPropertyChanged(nameof(IsDefaultCameraSelectionEnabled));
                }
            }
        }

        #endregion
        
        /// <summary>
        /// Set both <see cref="IsDefaultCameraSelectionVisible"/> and <see cref="IsDefaultCameraSelectionEnabled"/>
        /// </summary>
        public void SetAuthorisations(bool isVisible, bool isEnabled)
        {
            IsDefaultCameraSelectionVisible = isVisible;
            IsDefaultCameraSelectionEnabled = isEnabled;
        }
    }
}
