/*
 * Builds a table of element numbers, each paired with display text from the
 * MatrixElementNrToString converter, and uses it as the item source of the comboColElements combo
 * box once the control's XAML is loaded.
 */
using System.Windows.Controls;
using System.Collections.Generic;

namespace AutomationModel
{
    /// <summary>
    /// Interaction logic for UserControlEditUseLeadframeIndex.xaml
    /// </summary>
    public partial class UserControlEditUseLeadframeIndex : UserControl
    {
        Dictionary<int, string> Elements;

        public UserControlEditUseLeadframeIndex()
        {
            InitializeComponent();

            FillElements();
            comboColElements.ItemsSource = Elements;
        }

        private void FillElements()
        {
            Elements = new Dictionary<int, string>();

            MatrixElementNrToString converter = new MatrixElementNrToString();

            // Runs from -2 through 100 inclusive, giving 103 entries.
            for (int i = -2; i <= 100; i++)
            {
                Elements.Add(i, converter.Convert(i, typeof(string), null, System.Globalization.CultureInfo.InvariantCulture).ToString());
            }
        }


    }
}
