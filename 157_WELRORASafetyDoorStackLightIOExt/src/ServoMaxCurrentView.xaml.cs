namespace WELRORA.SafetyDoor_StackLight_IOExtension
{
    /// <summary>
    /// Interaction logic for ServoMaxCurrentView.xaml
    /// </summary>
    public partial class ServoMaxCurrentView
    {
        /// <summary>
        /// Loads the XAML-defined layout.
        /// </summary>
        public ServoMaxCurrentView()
        {
            InitializeComponent();
        }
    }
}
