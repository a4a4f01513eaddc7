/*
 * Shows the AOI measurement overview as a modal window and returns the measurements the operator
 * changed. A ViewModelAOIOverView is built from the measurements, method, user and picture path
 * and set as the window's DataContext, and the parent window is made its owner. Changed
 * measurements are read from the view model only when ShowDialog reports OK.
 */
namespace WELRORA.SharedClasses.AOIOverView
{
    using System.Collections.Generic;
    using System.Windows;
    using WELRORA.CondorSigma;
    using WELRORA.SharedClasses.AOIOverView.ViewModels;
    using WELRORA.SharedClasses.AOIOverView.Views;

    public class AOIOverViewDialog
    {
        public static void Show(List<IMeasurementAOI> measurements, IMethodAOI method, User user, string picturePath, Window parent, out List<IMeasurementAOI> changedmeasurements)
        {
            // The out parameter must be assigned on every path, so it starts as null; callers get
            // null back when the dialog is cancelled or closed.
            changedmeasurements = null;

            var viewmodel = new ViewModelAOIOverView(measurements, method, user, picturePath);

            //--- show window -----------------------------------------
            var window = new ViewAOIOverView
            {
                DataContext = viewmodel,
                Owner = parent
            };

            var result = window.ShowDialog();

            // GetValueOrDefault turns a null dialog result into false, so only an explicit OK
            // fills changedmeasurements.
            if (result.GetValueOrDefault() == true)
            {
                changedmeasurements = viewmodel.GetChangedMeasurements();
            }
        }
    }
}
