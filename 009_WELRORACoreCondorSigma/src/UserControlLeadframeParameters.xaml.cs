/*
 * Binds the leadframe recipe as the data context, except its row positions, which are shown as
 * semicolon-separated invariant-culture numbers and parsed back into the recipe when the text box
 * loses focus.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WELRORA.LeadframeDatastructures;

namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// Edits one leadframe recipe; its magazine is chosen from the known magazines. The width of the
    /// handling module is shown only for a loader that adjusts itself.
    /// </summary>
    public partial class UserControlLeadframeParameters : UserControl
    {
        private readonly LeadframeParameters _leadframeParameters;

        public UserControlLeadframeParameters(LeadframeParameters leadframeParameters, IEnumerable<MagazineParameters> magazineParameters, bool showValuesForAutomaticallyAdjustableLoader)
        {
            InitializeComponent();
            _leadframeParameters = leadframeParameters;
            DataContext = leadframeParameters;
            cbMagazines.ItemsSource = magazineParameters;
            tbWidthLeadframeHandlingModule.IsEnabled = showValuesForAutomaticallyAdjustableLoader;
            // The invariant culture writes '.' as the decimal point, so it never clashes with the
            // ';' separator. A null list shows as empty text, and [1.5, 3] shows as "1.5; 3".
            tbPositionsOfElementsInARow.Text = string.Join("; ", (leadframeParameters.PositionsOfElementsInARow ?? new List<double>()).Select(x => x.ToString(CultureInfo.InvariantCulture)));
        }

        private void tbPositionsOfElementsInARow_LostFocus(object sender, RoutedEventArgs e)
        {
            // Empty entries are dropped, so "1.5;;3;" gives [1.5, 3] and empty text gives an empty
            // list; an entry that is not a number makes double.Parse throw.
            _leadframeParameters.PositionsOfElementsInARow = tbPositionsOfElementsInARow.Text
                .Split(new[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries)
                .Select(x => double.Parse(x.Trim(), CultureInfo.InvariantCulture)).ToList();
        }
    }
}
