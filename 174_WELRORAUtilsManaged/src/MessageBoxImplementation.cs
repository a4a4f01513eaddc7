/*
 * Shows WPF message boxes through overloads that all end in the virtual seven-argument
 * MessageBoxShow. That method writes the caption and text to Trace after Utils.Timestamp, then
 * opens the box, owned by a window when one is given. The shorter overloads fill in a null owner,
 * a null caption, no icon or an OK button. A subclass that overrides the virtual method therefore
 * changes every overload at once.
 */
using System.Diagnostics;
using System.Windows;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// The message boxes of the program (<see cref="Utils.MessageBoxImpl"/>): each shown message is
    /// logged unless the caller says otherwise.
    /// </summary>
    public class MessageBoxImplementation
    {
        public virtual MessageBoxResult MessageBoxShow(Window owner, string text, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult, bool log = true)
        {
            // With log false the text stays out of the trace, but the box still opens.
            if (log)
                Trace.WriteLine(Utils.Timestamp + " MessageBox: '" + caption + "': '" + text + "'");
            // A null caption is shown as an empty title.
            return owner != null
                ? MessageBox.Show(owner, text, caption ?? string.Empty, button, icon, defaultResult)
                : MessageBox.Show(text, caption ?? string.Empty, button, icon, defaultResult);
        }

        public MessageBoxResult MessageBoxShow(Window owner, string text, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult, bool log = true)
        {
            return MessageBoxShow(owner, text, null, button, icon, defaultResult, log);
        }

        /// <summary>
        /// This overload always logs, because log keeps its default true, and it shows no icon and
        /// no default result.
        /// </summary>
        public MessageBoxResult MessageBoxShow(Window owner, string text, string caption, MessageBoxButton button)
        {
            return MessageBoxShow(owner, text, caption, button, MessageBoxImage.None, MessageBoxResult.None);
        }

        public MessageBoxResult MessageBoxShow(string text, string caption, MessageBoxButton button)
        {
            return MessageBoxShow(null, text, caption, button, MessageBoxImage.None, MessageBoxResult.None);
        }

        public MessageBoxResult MessageBoxShow(string text, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult)
        {
            return MessageBoxShow(null, text, null, button, icon, defaultResult);
        }

        /// <summary>
        /// Shows an information box with only OK. For example, MessageBoxShow(null, "Saved") opens
        /// an unowned box with an empty title and logs it.
        /// </summary>
        public MessageBoxResult MessageBoxShow(Window owner, string text, bool log = true)
        {
            return MessageBoxShow(owner, text, null, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK, log);
        }

        public MessageBoxResult MessageBoxShow(string text, bool log = true)
        {
            return MessageBoxShow(null, text, log);
        }

        /// <summary>
        /// A failure the user must acknowledge.
        /// </summary>
        public MessageBoxResult MessageBoxFail(Window owner, string text)
        {
            return MessageBoxShow(owner, text, null, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
        }
    }
}
