using System.Windows;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// The shorter forms of <see cref="MessageBoxImplementation.MessageBoxShow(Window, string, string, MessageBoxButton, MessageBoxImage, MessageBoxResult, bool)"/>
    /// that the main program calls (no caption, or no default result).
    /// </summary>
    public static class MessageBoxImplementationExtensions
    {
        public static MessageBoxResult MessageBoxShow(this MessageBoxImplementation impl, Window owner, string text, MessageBoxButton button, MessageBoxImage icon = MessageBoxImage.None)
        {
            return impl.MessageBoxShow(owner, text, null, button, icon, MessageBoxResult.None);
        }

        public static MessageBoxResult MessageBoxShow(this MessageBoxImplementation impl, Window owner, string text, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return impl.MessageBoxShow(owner, text, caption, button, icon, MessageBoxResult.None);
        }

        public static MessageBoxResult MessageBoxShow(this MessageBoxImplementation impl, Window owner, string text, string caption)
        {
            return impl.MessageBoxShow(owner, text, caption, MessageBoxButton.OK);
        }
    }
}
