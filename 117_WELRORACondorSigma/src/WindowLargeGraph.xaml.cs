/*
 * Window that shows a given user control in its graph group box, clears the application-wide
 * cursor override once loaded, and closes on OK.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Interaction logic for WindowLargeGraph.xaml
    /// </summary>
    public partial class WindowLargeGraph : Window
    {
        #region CONSTRUCTOR =================================================

        public WindowLargeGraph()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Chaining to the parameterless constructor runs InitializeComponent first, so groupGraph
        /// exists before its Content is assigned.
        /// </summary>
        public WindowLargeGraph(UserControl ui)
            : this()
        {
            this.groupGraph.Content = ui;
            // Clearing Mouse.OverrideCursor on Loaded leaves any cursor override in place until
            // the window has loaded, then restores normal per-element cursors.
            this.Loaded += (s, e) => { Mouse.OverrideCursor = null; };
        }

        #endregion
        #region EVENT_HANDLERS ============================================
        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion
    }
}
