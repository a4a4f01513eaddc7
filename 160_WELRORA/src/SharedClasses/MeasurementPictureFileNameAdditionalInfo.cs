/*
 * Lets the user edit the additional-info pattern for measurement picture file names in a modal
 * dialog, and evaluates such a pattern through a supplied expression evaluator.
 */
using System.Windows;
using WELRORA.SharedClasses.MeasurementFileNameAdditionalInfo.View;
using WELRORA.SharedClasses.MeasurementFileNameAdditionalInfo.ViewModel;
using WELRORA.SigmaInterfaces;

namespace WELRORA.SharedClasses
{
    public static class MeasurementPictureFileNameAdditionalInfo
    {
        /// <summary>
        /// Shows window for choose AdittionalInfo
        /// </summary>
        public static string AdditionalInfo(Window owner, string additionalinfo, System.Collections.Generic.IList<ISPCFields> fields)
        {
            var viewModel = new ViewModelMeasurementFileNameAdditionalInfo();
            viewModel.AdditionalInfoPattern = additionalinfo;
            viewModel.Fields = fields;
            var dialog = new ViewMeasurementFieldNameAdditionalInfo()
            { DataContext = viewModel, Owner = owner };
            // Blocks until the dialog closes. The view model is read only after that.
            dialog.ShowDialog();
            // The edited pattern is returned only when the dialog set Confirmed. Otherwise the
            // caller's original string comes back unchanged.
            if (viewModel.Confirmed)
                return viewModel.AdditionalInfoPattern;
            return additionalinfo;
        }

        /// <summary>
        /// Parse expression and return what will be display
        /// </summary>
        public static string Evaluate(IEvaluator evaluator, IEnvironmentForExpressionEvaluators environment, string additionalinfo)
        {
            // Any null argument gives an empty string without calling the evaluator.
            if (evaluator == null || environment == null || additionalinfo == null)
                return string.Empty;

            object result;
            result = evaluator.Eval(environment, additionalinfo);
            // If Eval returns null, the result is null rather than empty.
            return result?.ToString();
        }
    }
}
