namespace WELRORA.SigmaTek.ControlHighForceEngine
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for KeyenceDataView.xaml
    /// </summary>
    public partial class KeyenceDataView : UserControl
    {
        public KeyenceDataView()
        {
            // Loads the empty XAML layout for this view.
            InitializeComponent();
        }
    }
}
