/*
 * This control edits the peel-test analysis, which it binds as its DataContext. When a text box
 * loses focus, it writes that box's text into the bound margin property and then raises
 * ParametersChanged, which the analysis re-raises as its own event.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace WELRORA.jalberix
{
    /// <summary>
    /// Interaction logic for UserControlPostMeasurementAnalysisMultiplePeelTests.xaml
    /// </summary>
    public partial class UserControlPostMeasurementAnalysisMultiplePeelTests : UserControl
    {

        public event EventHandler<EventArgs> ParametersChanged;

        public UserControlPostMeasurementAnalysisMultiplePeelTests(PostMeasurementAnalysisMultiplePeelTestsSolar This)
        {
            InitializeComponent();
            DataContext = This;
        }

        protected virtual void OnParametersChanged()
        {
            if (ParametersChanged != null)
                ParametersChanged.Invoke(this, null);
        }


        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            ((Control)sender).GetBindingExpression(System.Windows.Controls.TextBox.TextProperty).UpdateSource();
            OnParametersChanged();
        }


    }
}
