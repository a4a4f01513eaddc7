/*
 * Pairs an integer bin code with a display color, raising a change notification only when a value
 * actually changes, so bound views refresh without redundant updates.
 */
using System.Windows.Media;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
    public class BinCodeWithColor : SimpleINotifyPropertyChangedImplementation
    {
        private int _binCode;
        public int BinCode
        {
            get { return _binCode; }
            set
            {
                // Assigning the current value again is ignored and fires no notification.
                if (_binCode != value)
                {
                    _binCode = value;
                    OnPropertyChanged(nameof(BinCode));
                }
            }
        }
        /// <summary>
        /// Starts transparent, so a bin draws nothing until a color is assigned.
        /// </summary>
        private Color _binColor = Colors.Transparent;
        public Color BinColor
        {
            get { return _binColor; }
            set
            {
                if (_binColor != value)
                {
                    _binColor = value;
                    OnPropertyChanged(nameof(BinColor));
                }
            }
        }
    }
}
