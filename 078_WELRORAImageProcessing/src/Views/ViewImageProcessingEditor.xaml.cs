using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using WELRORA.ImageProcessing.Models;
using WELRORA.ImageProcessing.Models.IProcessActionHandlers;
using WELRORA.ImageProcessing.Models.HalconDrawingWindow;
using WELRORA.ImageProcessing.SharedClasses;
using WELRORA.ImageProcessing.ViewModels;
using WELRORA.ToolInspection.SharedClasses;
using WELRORA.ToolInspection.ViewModels;
using WELRORA.ToolInspection.Models.CameraSettings;
using WELRORA.UtilsManaged;
using WELRORA.SigmaInterfaces;
using WELRORA.SharedClasses;
using System;
using WELRORA.UtilsManaged.UserInteractConfirmation;
using Microsoft.Win32;
using WELRORA.ToolInspection.Models.Recipes;
using WELRORA.CameraService.Core;
using WELRORA.NuGet.CameraService.Common.HalconConversions;
using WELRORA.UtilsManaged45.Logging;
using WELRORA.ImageProcessing.Models.IProcessConveyorMethods;
using WELRORA.SharedClasses.Models.Recipe;
using WELRORA.CameraService.Core.Bitmap;
using WELRORA.CameraService.Core.ImageProcessing;
using WELRORA.ToolInspection.MachineBehaviour;
using WELRORA.ImageProcessing.Models.Actions;

namespace WELRORA.ImageProcessing.Views
{
    /// <summary>
    /// Interaction logic for ViewImageProcessingEditor.xaml
    /// </summary>
    public partial class ViewImageProcessingEditor : Window, IDisposable
    {
        public ViewImageProcessingEditor()
        {
            // InitializeComponent builds the window from XAML and assigns named fields such as
            // halconDrawingWindow; they stay null until it has run.
            InitializeComponent();
        }

        public void Dispose()
        {
            // Closing the window does not call this, so the owner must call Dispose to release the
            // drawing control. The ?. skips the call when the field was never assigned.
            halconDrawingWindow?.Dispose();
        }
    }
}
