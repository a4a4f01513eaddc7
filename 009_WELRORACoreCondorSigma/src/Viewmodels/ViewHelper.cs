using System.Windows;

namespace WELRORA.CoreCondorSigma.Viewmodels
{
    /// <summary>
    /// Opens and closes the views of the view models here; a command passes its view (or an
    /// element inside it) as the command parameter.
    /// </summary>
    internal static class ViewHelper
    {
        public static void CloseView(object view)
        {
            Window window = view as Window ?? (view is DependencyObject element ? Window.GetWindow(element) : null);
            window?.Close();
        }

        /// <summary>
        /// Shows <paramref name="view"/> modally with <paramref name="viewModel"/> as its data
        /// context, owned by the window of <paramref name="owner"/> when there is one.
        /// </summary>
        public static bool? OpenModalView(object viewModel, Window view, object owner)
        {
            view.DataContext = viewModel;
            Window ownerWindow = owner as Window ?? (owner is DependencyObject element ? Window.GetWindow(element) : null);
            if (ownerWindow != null && ownerWindow != view)
            {
                view.Owner = ownerWindow;
            }

            return view.ShowDialog();
        }
    }
}
