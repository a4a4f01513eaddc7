using System.Windows;
using WELRORA.UtilsManaged;

namespace WELRORA.AutomationImpl.CommandEditUserControls
{
    /// <summary>
    /// Interaction logic for WindowOffsetMatrix.xaml
    /// </summary>
    public partial class WindowOffsetMatrix : Window
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public WindowOffsetMatrix()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Constructor that sets the parameters.
        /// </summary>
        /// <param name="defMatrix">A object to edit.</param>
        public WindowOffsetMatrix(DefineMatrixParameters defMatrix) : this()
        {
            DataContext = defMatrix;
            // The unit text is read from the preset once, when the window is built.
            textUnit.Text = UnitLengthPreset.UnitInBrackets;
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            // OK only closes without setting DialogResult, so ShowDialog returns false.
            Close();
        }
    }
}
