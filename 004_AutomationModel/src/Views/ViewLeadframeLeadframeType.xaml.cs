/*
 * Code-behind for a user control whose content and behaviour come entirely from its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Drawing;
using Point = System.Windows.Point;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using WELRORA.CondorSigma;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using Brushes = System.Windows.Media.Brushes;
using Matrix = System.Windows.Media.Matrix;
using Color = System.Windows.Media.Color;
using WELRORA.UtilsManaged45;
using Pen = System.Windows.Media.Pen;
using Rectangle = System.Drawing.Rectangle;

namespace AutomationModel.Views
{
	/// <summary>
	/// Interaction logic for ViewLeadframeLeadframeType.xaml
	/// </summary>
	public partial class ViewLeadframeLeadframeType : UserControl
    {
        #region Constructors and Destructors
        public ViewLeadframeLeadframeType()
        {
            // Loads the XAML-defined children; they are not usable before this call.
            this.InitializeComponent();
        }
        #endregion

       
    }
}
