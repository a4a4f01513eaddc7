/*
 * Shows one camera full screen and blocks closing by the user; only Close, which sets a flag that
 * the Closing handler reads, lets the window shut.
 */
using System.Windows;
using System.Windows.Controls;

namespace VFUWpfDemoApp
{
    /// <summary>
    /// Interaction logic for WindowFullScreen.xaml
    /// </summary>
    public partial class WindowFullScreen : Window
    {
        private CameraWindow m_cameraWindow;
        /// <summary>
        /// Set only by Close; while false, the Closing handler cancels the close.
        /// </summary>
        private bool m_allowClosing;

        public WindowFullScreen(CameraWindow cameraWindow)
        {
            InitializeComponent();

            m_cameraWindow = cameraWindow;
            // Appends the camera name to the title set at initialization.
            Title = Title + ": " + m_cameraWindow.m_cameraName;
        }
        public void Close()
        {
            m_allowClosing = true;
            base.Close();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!m_allowClosing)
            {
                MessageBox.Show("Please uncheck \"Full screen\" in camera window to close this window!", "Information", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                e.Cancel = true;
            }
        }
    }
}
