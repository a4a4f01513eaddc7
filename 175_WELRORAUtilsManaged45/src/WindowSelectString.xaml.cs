/*
 * Shows a list of strings and returns the one the user picks. SelectedString starts as the value
 * given to the constructor, follows every ListBox selection change, and must be non-empty before
 * OK closes the dialog with DialogResult true.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using WELRORA.UtilsManaged;

namespace WELRORA.UtilsManaged45
{
    public partial class WindowSelectString : Window
    {
        public IEnumerable<string> Strings
        { get; private set; }

        /// <summary>
        /// The ListBox binding is one-way, so this starts with the value given to the constructor and
        /// is updated from the list's selection changes.
        /// </summary>
        public string SelectedString
        { get; private set; }

        public WindowSelectString()
        {
            InitializeComponent();
            // Registering on the window catches SelectionChanged events that bubble up from any
            // Selector inside it.
            AddHandler(Selector.SelectionChangedEvent, new SelectionChangedEventHandler(List_SelectionChanged));
        }

        private void List_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The OriginalSource check ignores selection events from Selectors other than a
            // ListBox.
            if (e.OriginalSource is ListBox list) {
                // The as cast gives null when nothing is selected or the item is not a string, and
                // OK then refuses to close.
                SelectedString = list.SelectedItem as string;
            }
        }

        /// <param name="strings"></param>
        /// <param name="selectedString"></param>
        /// <param name="title"></param>
        public WindowSelectString(in IEnumerable<string> strings, string selectedString, string title)
            : this()
        {
            Strings = strings;
            SelectedString = selectedString;
            Title = title;
            // Only this constructor sets DataContext, so the parameterless one leaves Strings and
            // the title unbound.
            this.DataContext = this;
        }

        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnOk_Click");
            try {
                // The warning keeps the dialog open, so DialogResult stays unset and the caller
                // never receives an empty choice.
                if (string.IsNullOrEmpty(SelectedString)) {
                    Utils.MessageBoxImpl.MessageBoxShow(this, "Please select an item first",
                        MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK, false);
                    return;
                }

                DialogResult = true;
                Close();
            } catch (System.Exception ex) {
                Utils.HandleException(ex, false);
            }
        }
    }
}
