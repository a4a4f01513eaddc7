using System.Windows.Input;

namespace WELRORA.UtilsManaged
{
    /// <summary>
    /// State of the keyboard's modifier keys, for mouse handlers that act differently while a
    /// modifier is held.
    /// </summary>
    public static class UtilsKeys
    {
        /// <summary>
        /// True while either Alt key is held down.
        /// </summary>
        public static bool IsAltKeyPressed()
        {
            return (Keyboard.Modifiers & ModifierKeys.Alt) == ModifierKeys.Alt;
        }
    }
}
