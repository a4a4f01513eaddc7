namespace WELRORA.SafetyDoor_StackLight_IOExtension
{
    /// <summary>
    /// Interaction logic for StatusbarItemView.xaml
    /// </summary>
    public partial class StatusbarItemView
    {
        public StatusbarItemView()
        {
            // Loads the XAML-defined layout.
            InitializeComponent();
        }
    }
}
