using System.Windows;

namespace WELRORA.SigmaTek.ControlHighForceEngine
{
    public partial class ExternalMotionPlatformGen2
    {
        private UIElement _userControl;

        /// <summary>
        /// The manual-control view, made once.
        /// </summary>
        public UIElement UserControl => _userControl ?? (_userControl = new UserControlExternalMotionPlatform(this));

        /// <summary>
        /// Unlike UserControl, every read creates a new status bar item.
        /// </summary>
        public UIElement UIElementStatusBar => new UserControlStatusBarItem(this);
    }
}
