/*
 * Shows a text message in a window that binds to itself. The two-argument constructor stores the
 * text in Message and sets DataContext to this, so the XAML bindings can read it; the close button
 * only closes the window.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.ComponentModel; // INotifyPropertyChanged 

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Interaction logic for WindowBuzzer.xaml
    /// </summary>
    public partial class WindowBuzzer : Window, INotifyPropertyChanged
    {
        public WindowBuzzer()
        {
            InitializeComponent();
        }

        public WindowBuzzer(string ex, Window parentWindow) : this() // Default values need to be evaluated last! See http://msdn.microsoft.com/en-US/library/tydf6dzb.aspx
        {
            Message = ex;
            // DataContext is set after Message, so the first binding pass already sees the text;
            // any later change would still reach the view through PropertyChanged.
            DataContext = this;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private string _message;
        public string Message
        {
            get { return _message; }
            // The setter is private, so the text can only come from inside the class, and each
            // assignment raises PropertyChanged for "Message".
            private set
            {
                _message = value;
                OnPropertyChanged("Message");
            }
        }

        // ----------------------------------------------------------------------------
        // WINDOW CONTROL BUTTON METHODS
        // ----------------------------------------------------------------------------
        private void BtnCloseWindow_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
