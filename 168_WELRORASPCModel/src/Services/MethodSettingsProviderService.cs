/*
 * Opens the method settings window modally for four kinds of input: an ISPCMethods with an
 * optional sensor-selection flag, an IMethod, an IMethod with a history number, or a
 * ViewModelSPCMethod. Each overload only builds the matching ViewModelMethodSettings and passes it
 * to one shared helper. The helper binds a new view to it and returns the nullable dialog result
 * from the parent-tracking wrapper.
 */
using System.Windows;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses;
using WELRORA.SPCModel.ViewModels;
using WELRORA.SPCModel.Views;
using WELRORA.Wpf.MVVM;

namespace WELRORA.SPCModel.Services
{
    public static class MethodSettingsProviderService
    {
        private static bool? CreateViewAndShow(ViewModelMethodSettings vm)
        {
            var view = new ViewMethodSettings()
            {
                DataContext = vm
            };
            // The nullable result is returned as is, so callers must tell true, false and null
            // apart themselves.
            return UtilsParentWindowTracking.WrapAroundShowDialogWindow(view);
        }

        public static bool? MethodSettings(ISPCMethods spcmethod, bool showsensorselection=false)
        {
            var viewModel = new ViewModelMethodSettings(spcmethod, showsensorselection);
            return CreateViewAndShow(viewModel);
        }

        public static bool? MethodSettings(IMethod methodsetting)
        {
            var viewModel = new ViewModelMethodSettings(methodsetting);
            return CreateViewAndShow(viewModel);
        }

        public static bool? MethodSettings(IMethod methodsetting, int historynr)
        {
            var viewModel = new ViewModelMethodSettings(methodsetting, historynr);
            return CreateViewAndShow(viewModel);
        }

        public static bool? MethodSettings(ViewModelSPCMethod viewspcmethod, bool showsensorselection = false)
        {
            var viewModel = new ViewModelMethodSettings(viewspcmethod, showsensorselection);
            return CreateViewAndShow(viewModel);
        }
    }
}
