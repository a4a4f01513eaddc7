using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using WELRORA.ToolInspection.Models;
using WELRORA.ImageProcessing.ViewModels;
using HalconDotNet;
using WELRORA.CameraService.Core;
using WELRORA.CameraService.Core.Bitmap;
using System.Windows.Controls.Primitives;
using WELRORA.ToolInspection.SharedClasses;
using WELRORA.Wpf.MVVM;
using WELRORA.ImageProcessing.Models.IProcessConveyorMethods;
using WELRORA.ToolInspection.Models.Recipes;
using WELRORA.UtilsManaged45.Logging;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged.IO;
using WELRORA.UtilsManaged45.Serialization;
using WELRORA.UtilsManaged45.Timing;
using WELRORA.UtilsManaged.Threading;
using WELRORA.UtilsManaged.UserInteractConfirmation;
using WELRORA.ToolInspection.MachineBehaviour;
using WELRORA.SigmaInterfaces;
using WELRORA.ToolInspection.ViewModels;
using WELRORA.SharedClasses.Models.Recipe;

namespace WELRORA.ImageProcessing.Views
{
    /// <summary>
    /// Interaction logic for ViewChangeShapeModelName.xaml
    /// </summary>
    public partial class ViewChangeShapeModelName : Window
    {
        public ViewChangeShapeModelName()
        {
            // InitializeComponent loads the XAML and builds the window's content; it must run
            // before anything reads or changes that content.
            InitializeComponent();
        }        
    }
}
