/*
 * Builds a table of element numbers 1 through 25, each paired with display text from the
 * MatrixElementNrToString converter, and uses it as the item source of the comboColElements combo
 * box.
 */
using System.Windows.Controls;
using System.Collections.Generic;

namespace AutomationModel
{
    /// <summary>
    /// Interaction logic for UserControlLeadframeToIndex.xaml
    /// </summary>
    public partial class UserControlLeadframeToIndex : UserControl
    {
        Dictionary<int, string> Elements;

        public UserControlLeadframeToIndex()
        {
            InitializeComponent();
            FillElements();

            // Assigned after FillElements because Elements stays null until that method runs.
            comboColElements.ItemsSource = Elements;
        }

        private void FillElements()
        {
            Elements = new Dictionary<int, string>();

            MatrixElementNrToString converter = new MatrixElementNrToString();

            for (int i = 1; i <= 25; i++)
            {
                Elements.Add(i, converter.Convert(i, typeof(string), null, System.Globalization.CultureInfo.InvariantCulture).ToString());
            }
        }
    }
}
