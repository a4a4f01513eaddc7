/*
 * Pairs a display color with its tooltip text for a state indicator.
 */
using System.Windows.Media;

namespace WELRORA.CoreCondorSigma
{
    internal class ColorText
    {
        public Color Color;
        public string Text;
    }
}
