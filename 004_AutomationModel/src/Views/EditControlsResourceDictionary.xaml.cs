using System.Linq;
using System.Windows;
using System.Windows.Interactivity;

namespace AutomationModel.Views
{
    /// <summary>
    /// Interaction logic for EditControlsResourceDictionary.xaml
    /// </summary>
    public partial class EditControlsResourceDictionary : ResourceDictionary
    {
        /// <summary>
        /// Empty constructor; the class only gives the XAML dictionary a code-behind type.
        /// </summary>
        public EditControlsResourceDictionary()
        {
        }

        /// <summary>
        /// When the next selected entry has the same type, the editor keeps the panel and only swaps
        /// its data, so Loaded does not fire again: the panel's Loaded commands run here for the new
        /// entry. A panel that is not loaded yet is left to its Loaded trigger.
        /// </summary>
        private void EntryPanel_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!((FrameworkElement)sender).IsLoaded)
                return;

            foreach (var trigger in Interaction.GetTriggers((FrameworkElement)sender).OfType<System.Windows.Interactivity.EventTrigger>().Where(t => t.EventName == nameof(FrameworkElement.Loaded)))
            {
                foreach (var action in trigger.Actions.OfType<InvokeCommandAction>())
                {
                    if (action.Command?.CanExecute(e.NewValue) == true)
                        action.Command.Execute(e.NewValue);
                }
            }
        }
    }
}
