/*
 * Lists resolvable errors as check boxes. On the resolve button it collects the checked ones into
 * SelectedBaseErrors, then sets DialogResult to true.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using WELRORA.BaseClasses;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Interaction logic for WindowResolveErrors.xaml
    /// </summary>
    public partial class WindowResolveErrors : Window
    {
        /// <summary>
        /// Null until the resolve button is pressed; the caller reads it after the dialog returns.
        /// </summary>
        public List<BaseError> SelectedBaseErrors;

        public WindowResolveErrors()
        {
            InitializeComponent();
            this.DataContext = this;
        }

        public WindowResolveErrors(Window owner, IEnumerable<BaseError> resolvableErrors)
            : this()
        {
            this.Owner = owner;

            // Each error is added as a CheckBox whose DataContext is the error, which the resolve
            // button reads back from the children.
            foreach (BaseError error in resolvableErrors)
            {
                TextBlock text = new TextBlock() {Text = error.ErrorString};
                CheckBox checkbox = new CheckBox() {Content = text, DataContext = error};
                placeHolderResolvableErrors.Children.Add(checkbox);
            }

        }

        private void btnResolveSelectedItems_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "btnResolveSelectedItems_Click");
            try
            {
                UIElementCollection children = this.placeHolderResolvableErrors.Children;
                if (children != null)
                {
                    SelectedBaseErrors = new List<BaseError>();
                    // Every child is cast to CheckBox, which holds because the constructor adds
                    // nothing else to the panel.
                    foreach (CheckBox checkbox in children)
                    {
                        // An unset (null) IsChecked counts as unchecked.
                        if (checkbox.IsChecked.GetValueOrDefault())
                        {
                            BaseError error = checkbox.DataContext as BaseError;
                            if (error != null)
                                SelectedBaseErrors.Add(error);
                        }
                    }
                }

            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, showMessage: false);
            }

            // Set even after an exception, so a true result can come with a partly filled or null
            // list.
            this.DialogResult = true;
        }
    }
}
