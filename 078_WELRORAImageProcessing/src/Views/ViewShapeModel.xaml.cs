using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using HalconDotNet;
using Microsoft.Win32;
using WELRORA.CameraService.Core;
using WELRORA.CameraService.Core.Bitmap;
using WELRORA.CameraService.Core.ImageProcessing;
using WELRORA.ImageProcessing.Models;
using WELRORA.ImageProcessing.Models.Actions;
using WELRORA.ImageProcessing.Models.HalconDrawingWindow;
using WELRORA.ImageProcessing.Models.IProcessActionHandlers;
using WELRORA.ImageProcessing.Models.IProcessConveyorMethods;
using WELRORA.ImageProcessing.SharedClasses;
using WELRORA.ImageProcessing.ViewModels;
using WELRORA.NuGet.CameraService.Common.HalconConversions;
using WELRORA.SharedClasses;
using WELRORA.SharedClasses.Models.Recipe;
using WELRORA.SigmaInterfaces;
using WELRORA.ToolInspection.MachineBehaviour;
using WELRORA.ToolInspection.Models.Async;
using WELRORA.ToolInspection.Models.CameraSettings;
using WELRORA.ToolInspection.Models.Recipes;
using WELRORA.ToolInspection.SharedClasses;
using WELRORA.ToolInspection.ViewModels;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged.UserInteractConfirmation;
using WELRORA.UtilsManaged45.Logging;
using Cursors = System.Windows.Input.Cursors;
using Image = System.Windows.Controls.Image;
using Point = System.Windows.Point;


namespace WELRORA.ImageProcessing.Views
{
    /// <summary>
    /// Interaction logic for ViewShapeModel.xaml
    /// </summary>
    public partial class ViewShapeModel : Window, IDisposable
    {
        public ViewShapeModel()
        {
            // InitializeComponent creates the named elements, including buttonTeach, buttonRegion
            // and halconDrawingWindow. Code that uses them must run after it.
            InitializeComponent();
        }

        public void Dispose()
        {
            // A Window does not dispose its children, so the owner must call this after closing to
            // release the drawing control. The ?. skips the call when the field was never
            // assigned.
            halconDrawingWindow?.Dispose();
        }
    }
}
