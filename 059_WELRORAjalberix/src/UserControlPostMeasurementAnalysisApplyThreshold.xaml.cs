/*
 * This control edits the force-threshold analysis, which it binds as its DataContext. When the
 * threshold text box loses focus, it writes the text into the bound property and then raises
 * ParametersChanged, which the analysis re-raises as its own event.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace WELRORA.jalberix
{
    /// <summary>
    /// Interaction logic for UserControlPostMeasurementAnalysisApplyThreshold.xaml
    /// </summary>
    public partial class UserControlPostMeasurementAnalysisApplyThreshold : UserControl
    {

        public event EventHandler<EventArgs> ParametersChanged;

        public UserControlPostMeasurementAnalysisApplyThreshold (PostMeasurementAnalysisApplyForceThreshold
            postMeasurementAnalysis)
        {
            InitializeComponent();
            DataContext = postMeasurementAnalysis;
        }

        protected virtual void OnParametersChanged()
        {
            if (ParametersChanged != null)
                ParametersChanged.Invoke(this, null);
        }

        private void tbThreshold_LostFocus(object sender, RoutedEventArgs e)
        {
            ((Control)sender).GetBindingExpression(TextBox.TextProperty).UpdateSource();
            OnParametersChanged();
        }
    }
}
