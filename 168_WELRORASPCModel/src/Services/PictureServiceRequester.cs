/*
 * Declares an empty internal class in the services namespace; it has no fields, methods or
 * behaviour of its own.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using WELRORA.CameraService;
using WELRORA.NuGet.MVVM.Commands;
using WELRORA.SharedClasses;
using WELRORA.SPCModel.Services;
using WELRORA.SPCModel.ViewModels;
using WELRORA.SPCModel.Views;
using WELRORA.UtilsManaged;
using WELRORA.Wpf.ControlLibrary;
using WELRORA.Wpf.MVVM;

namespace WELRORA.SPCModel.Services
{
    internal class PictureServiceRequester
    {
    }
}
