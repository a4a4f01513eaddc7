namespace WELRORA.SafetyDoor_StackLight_IOExtension
{
    /// <summary>
    /// Interaction logic for ServoControllerView.xaml
    /// </summary>
    public partial class ServoControllerView
    {
        public ServoControllerView()
        {
            // Loads the XAML-defined layout.
            InitializeComponent();
        }
    }
}
