using System.Windows;

namespace WELRORA.SafetyDoor_StackLight_IOExtension
{
    public partial class OptionalExtensions
    {
        private UIElement _userControl;

        /// <summary>
        /// The manual-control view, made once.
        /// </summary>
        public UIElement UserControl => _userControl ?? (_userControl = new OptionalExtensionsView { DataContext = new OptionalExtensionsViewModel(this) });

        /// <summary>
        /// The status-bar item with the reset buttons.
        /// </summary>
        public UIElement UIElementStatusBar => new StatusbarItemView { DataContext = new StatusbarItemViewModel(this) };
    }
}
