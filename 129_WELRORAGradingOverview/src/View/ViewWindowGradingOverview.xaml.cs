/*
 * Code-behind for the grading overview window. Its constructor only loads the XAML-defined layout
 * through InitializeComponent and adds no logic of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using WELRORA.SharedClasses;
using WELRORA.CondorSigma;
using WELRORA.Wpf.MVVM;



namespace WELRORA.GradingOverview.View
{
    /// <summary>
    /// Interaction logic for ViewWindowGradingOverview.xaml
    /// </summary>
    public partial class ViewWindowGradingOverview : Window
    {
        public ViewWindowGradingOverview()
        {
            InitializeComponent();
        }
    }
}
