/*
 * A WPF window whose code-behind holds only a constructor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using WELRORA.ImageProcessing.ViewModels;
using HalconDotNet;
using System.Windows.Controls.Primitives;
using WELRORA.Wpf.MVVM;
using WELRORA.UtilsManaged;
using WELRORA.SigmaInterfaces;

namespace WELRORA.ImageProcessing.Views
{
    /// <summary>
    /// Interaction logic for ViewChangeShapeModelName.xaml
    /// </summary>
    public partial class ViewChangeShapeModelName : Window
    {
        public ViewChangeShapeModelName()
        {
            // Creates the elements declared in the markup, so it must run before any named element
            // is used.
            InitializeComponent();
        }        
    }
}
