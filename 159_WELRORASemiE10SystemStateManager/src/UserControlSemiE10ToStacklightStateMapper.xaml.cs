namespace WELRORA.SemiE10SystemStateManager
{
   using System.Windows.Controls;
   
   /// <summary>
   /// Interaction logic for SemiE10ToStacklightStateMapperUserControl.xaml
   /// </summary>
   public partial class UserControlSemiE10ToStacklightStateMapper : UserControl
   {
      /// <summary>
      /// Initializes a new instance of the <see cref="UserControlSemiE10ToStacklightStateMapper"/> class.
      /// </summary>
      public UserControlSemiE10ToStacklightStateMapper()
      {
         // Loads the XAML markup; named elements such as FixedWidthColumn are only assigned after
         // this call returns.
         InitializeComponent();
      }
   }
}
