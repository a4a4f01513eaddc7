/*
 * Window for advanced teach settings whose only logic is a Close button that logs the click and
 * closes the window.
 */
using System; 
using System.Windows;
using System.Windows.Controls;
using WELRORA.Wpf.MVVM;
using WELRORA.UtilsManaged;
using System.Windows.Interop;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged45;

namespace WELRORA.Halcon.VersionIndependent.Views
{
    /// <summary>
    /// ViewWindowAdvancedTeachSettings.xaml의 상호 작용 논리
    /// </summary>
    public partial class ViewWindowAdvancedTeachSettings : Window
    {
        /// <summary>
        /// ViewWindowAdvancedTeachSettings의 새 인스턴스를 초기화합니다.
        /// </summary>
        public ViewWindowAdvancedTeachSettings()
        {
            InitializeComponent();
             
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            // The handler name goes to the operator log outside the try, so it is sent before
            // Close is attempted.
            Utils45.OperatorLogSend(this, "buttonClose_Click");
            try
            {
                this.Close();
            }
            catch (Exception ex)
            {
                // Exceptions from Close are passed to Utils.HandleException with false instead of
                // escaping the click event.
                Utils.HandleException(ex, false);
            }
        }
    }
}
