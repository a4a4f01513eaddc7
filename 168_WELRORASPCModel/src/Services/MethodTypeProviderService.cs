/*
 * Shows the method type window modally and returns the chosen method type, or null when the user
 * cancels or closes the window.
 */
using WELRORA.CondorSigma;
using WELRORA.SPCModel.ViewModels;
using WELRORA.SPCModel.Views;
using WELRORA.UtilsManaged;

namespace WELRORA.SPCModel.Services
{
    public static class MethodTypeProviderService
    {
        public static IMethod MethodTypeSelector()
        {
            var viewModel = new ViewModelMethodTypes();

            var view = new ViewWindowMethodType
            {
                DataContext = viewModel
            };

            // GetValueOrDefault turns a null dialog result into false, so closing the window is
            // treated the same as Cancel.
            if(view.ShowDialog().GetValueOrDefault())
            {
                return viewModel.GetSelectedMethodType();
            }

            Utils.ReportProgress("Canceled or closed method type selection dialog. No method will be inserted");
            return null;// canceled
        }
    }
}
