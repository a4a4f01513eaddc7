/*
 * A list item that, once loaded, replaces its content with the editing control of the command held
 * in its DataContext; any other DataContext leaves the content untouched.
 */
using System.Windows;
using System.Windows.Controls;

namespace WELRORA.Halcon.PatternRecognition
{
    public partial class CommandListBoxItem : ContentControl
    {
        public CommandListBoxItem()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler((s, e)=>{
                IImageProcessingCommand command = DataContext as IImageProcessingCommand;
                if (command != null)
                {
                    this.Content = command.GetUserControl();
                }
            });
        }
    }
}
