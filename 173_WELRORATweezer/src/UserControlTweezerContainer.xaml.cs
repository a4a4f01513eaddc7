/*
 * Hosts a TweezerContainer in a view and opens a separate window for whichever tweezer is
 * currently selected. Both properties notify only on an actual change; the container can be set
 * only through the constructor, while SelectedTweezer has a public setter.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.ControlLibrary;

namespace WELRORA.Tweezer
{
    /// <summary>
    /// Interaction logic for UserControlTweezerContainer.xaml
    /// </summary>
    public partial class UserControlTweezerContainer : UserControlNotifyPropertyChanged
    {
        private TweezerContainer _tweezerContainer;
        private Tweezer _selectedTweezer;

        public TweezerContainer TweezerContainer
        {
            get => this._tweezerContainer;
            private set
            {
                if (this._tweezerContainer != value)
                {
                    this._tweezerContainer = value;
                    OnPropertyChanged();
                }
            }
        }

        public Tweezer SelectedTweezer
        {
            get => this._selectedTweezer;
            set
            {
                if (this._selectedTweezer != value)
                {
                    this._selectedTweezer = value;
                    OnPropertyChanged();
                }
            }
        }

        //////////////////////////////////////////////////////////////////////

        public UserControlTweezerContainer()
        {
            this.InitializeComponent();
        }

        //////////////////////////////////////////////////////////////////////

        public UserControlTweezerContainer(TweezerContainer tweezerContainer)
            : this()
        {
            // Goes through the private setter, so a PropertyChanged notification for
            // TweezerContainer is raised here.
            this.TweezerContainer = tweezerContainer;
        }

        //////////////////////////////////////////////////////////////////////

        private void btnControlTweezer_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnControlTweezer_Click");
            try
            {
                // If nothing is selected, tweezer is null and the next line throws, which the
                // catch below passes to the common exception handler.
                Tweezer tweezer = this.SelectedTweezer;
                // Titles the window 'serial - name' and fills it with the tweezer's own
                // UserControl; the window that holds this control is passed along as well.
                Window window = Utils.GetSimpleWindowClose(tweezer.SerialNumber + " - " + tweezer.Name, tweezer.UserControl, Window.GetWindow(this), true);
                // Show returns at once, so several tweezer windows can be open side by side.
                window.Show();
            }
            catch (Exception excp)
            {
                Utils.HandleException(excp);
            }
        }
    }
}
