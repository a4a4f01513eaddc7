/*
 * A WPF window with no logic beyond its constructor. Unlike the editor and shape model windows, it
 * does not implement IDisposable, so it has no disposal path of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;

using WELRORA.ImageProcessing.Models;
using WELRORA.ImageProcessing.Models.HalconDrawingWindow;
using WELRORA.ImageProcessing.ViewModels;


using WELRORA.SigmaInterfaces;

using WELRORA.SharedClasses;



using WELRORA.UtilsManaged;
using Microsoft.Win32;
using System.Windows.Media.Animation;

namespace WELRORA.ImageProcessing.Views
{
    /// <summary>
    /// Interaction logic for ViewImageProcessingMonitor.xaml
    /// </summary>
    public partial class ViewImageProcessingMonitor : Window
    {
        public ViewImageProcessingMonitor()
        {
            // Creates the elements declared in the markup. Nothing else runs at construction.
            InitializeComponent();
        }
    }
}
