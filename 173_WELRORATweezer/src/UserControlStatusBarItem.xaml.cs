/*
 * Status bar item bound to a single Tweezer, which becomes both its Tweezer property and its
 * DataContext; a menu command exports the tweezer's temperature course to a temporary CSV file and
 * opens it with the program registered for that extension.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.Tweezer
{
    /// <summary>
    /// Interaction logic for UserControlStatusBarItem.xaml
    /// </summary>
    public partial class UserControlStatusBarItem : UserControl, INotifyPropertyChanged
    {

        private Tweezer _tweezer;

        public Tweezer Tweezer
        {
            get => this._tweezer;
            private set
            {
                // Raises PropertyChanged only on a real reference change, so assigning the same
                // tweezer again notifies no one.
                if (this._tweezer != value)
                {
                    this._tweezer = value;
                    OnPropertyChanged();
                }
            }
        }

        public UserControlStatusBarItem()
        {
            this.InitializeComponent();
        }

        public UserControlStatusBarItem(Tweezer tweezer)
        : this()
        {
            this.Tweezer = tweezer;
            // Makes the tweezer the binding source for this control and, through DataContext
            // inheritance, for its child elements.
            this.DataContext = tweezer;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private void miDisplayTemperatureCourse_click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "miDisplayTemperatureCourse_click");
            try
            {
                string fileName = Utils.GetTempFileName(".csv");

                try
                {
                    this.Tweezer.GetTemperatureCourse();
                    System.IO.File.WriteAllText(fileName, this.Tweezer.GetTemperatureCourse());

                    Utils.LaunchByExtension(fileName,true);
                }
                finally
                {
                    // Runs whether writing or launching succeeded, so the temporary file is
                    // removed in every case; an exception from the delete itself lands in the
                    // outer catch.
                    System.IO.File.Delete(fileName);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
    }
}
