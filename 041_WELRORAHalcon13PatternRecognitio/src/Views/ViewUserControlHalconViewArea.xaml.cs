/*
 * Code-behind for the HALCON view area, which sizes the window control to fit its placeholder grid
 * at a given height-to-width ratio.
 */
using HalconDotNet;
using System.Windows;
using System.Windows.Controls;

namespace WELRORA.Halcon13.PatternRecognition.Views
{
    public partial class ViewUserControlHalconViewArea : UserControl
    {
        public ViewUserControlHalconViewArea()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The ratio is height divided by width. The width fills the grid unless the height would
        /// overflow it. For example, an 800 by 400 grid with ratio 0.75 gives height 600, which is
        /// clamped to 400 with width 533.3. Returns true if either size changed.
        /// </summary>
        public bool CalculateAndSetHalconWindowSize(double aspectratio)
        {
            var height = gridPlaceHolder.ActualHeight;
            var width = gridPlaceHolder.ActualWidth;
            var calcheight = width * aspectratio;
            if (calcheight > height)
            {
                calcheight = height;
                width = calcheight / aspectratio;
            }
            var changed = false;
            if (windowHalconControl.Width != width)
            {
                windowHalconControl.Width = width;
                changed = true;
            }
            if (windowHalconControl.Height != calcheight)
            {
                windowHalconControl.Height = calcheight;
                changed = true;
            }
            return changed;
        }
    }
}
