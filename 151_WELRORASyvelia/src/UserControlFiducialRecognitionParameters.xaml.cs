/*
 * Code-behind for a parameter editing panel whose bindings resolve against the recognizer passed
 * in; its only event handler restores the factory defaults.
 */
using System.Windows;
using System.Windows.Controls;

namespace WELRORA.Syvelia
{
    /// <summary>
    /// Interaction logic for UserControlFiducialRecognitionParameters.xaml
    /// </summary>
    public partial class UserControlFiducialRecognitionParameters : UserControl
    {
        /// <summary>
        /// The parameterless form only builds the XAML content and leaves DataContext unset.
        /// </summary>
        public UserControlFiducialRecognitionParameters()
        {
            InitializeComponent();
        }

        public UserControlFiducialRecognitionParameters(FiducialRecognitionApiImplWithSyvelia fiducialRecognitionApiImplWithSyvelia)
            : this()
        {
            this.fiducialRecognitionApiImplWithSyvelia = fiducialRecognitionApiImplWithSyvelia;
            this.DataContext = fiducialRecognitionApiImplWithSyvelia;
        }

        FiducialRecognitionApiImplWithSyvelia fiducialRecognitionApiImplWithSyvelia;

        /// <summary>
        /// The recognizer's setters raise change notifications, so bound fields refresh after the
        /// reset.
        /// </summary>
        private void btnSetFactoryDefaults_Click(object sender, RoutedEventArgs e)
        {
            fiducialRecognitionApiImplWithSyvelia.SetFactoryDefaults();
        }
    }
}
