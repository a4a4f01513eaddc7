/*
 * Dialog for picking a row and column of a matrix element. The constructor binds the element as
 * DataContext and asks the matrix parameters for the row and column counts of the element's
 * selected offset matrix. It turns each count into a number-to-label dictionary that feeds a combo
 * box. OK and Cancel set DialogResult to true or false and close.
 */
using System.Collections.Generic;
using System.Windows;

namespace WELRORA.AutomationImpl.CommandEditUserControls
{
    /// <summary>
    /// Interaction logic for WindowSelectMatrixElement.xaml
    /// </summary>
    public partial class WindowSelectMatrixElement : Window
    {
        private Dictionary<int, string> RowElements;
        private Dictionary<int, string> ColElements;

        /// <summary>
        /// Constructor.
        /// </summary>
        public WindowSelectMatrixElement()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Constructor that sets the parameters.
        /// </summary>
        /// <param name="matrix">Overall parameters.</param>
        /// <param name="element">A object to edit.</param>
        public WindowSelectMatrixElement(IDefineMatrixCommandParameters matrix, MatrixElementCommandParameters element) : this()
        {
            DataContext = element;
            // The fill calls must run before the ItemsSource assignments below, because those
            // assignments read the dictionary fields as they are at that moment.
            FillRowElements(matrix.GetRows(element.SelectOffsetMatrix));
            FillColumnElements(matrix.GetColumns(element.SelectOffsetMatrix));
            comboRowElements.ItemsSource = RowElements;
            comboColElements.ItemsSource = ColElements;
        }

        #region "Fill Widget"

        private void FillRowElements(int maxRows)
        {
            RowElements = new Dictionary<int, string>();
            MatrixElementNrToString converter = new MatrixElementNrToString();
            // Keys start at -2 whatever the count, so maxRows = 3 yields -2 through 3, six
            // entries; a count below -2 leaves the dictionary empty.
            for (int i = -2; i <= maxRows; i++)
            {
                // Each label is the MatrixElementNrToString converter's text for the key,
                // formatted with the invariant culture.
                RowElements.Add(i, converter.Convert(i, typeof(string), null, System.Globalization.CultureInfo.InvariantCulture).ToString());
            }
        }

        private void FillColumnElements(int maxColumns)
        {
            ColElements = new Dictionary<int, string>();
            MatrixElementNrToString converter = new MatrixElementNrToString();
            // Same range rule as the rows: keys -2 through maxColumns.
            for (int i = -2; i <= maxColumns; i++)
            {
                ColElements.Add(i, converter.Convert(i, typeof(string), null, System.Globalization.CultureInfo.InvariantCulture).ToString());
            }
        }

        #endregion

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult requires the window to have been opened with ShowDialog.
            DialogResult = true;
            Close();
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
