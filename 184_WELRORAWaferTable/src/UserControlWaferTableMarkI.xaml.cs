/*
 * Hosts the manual-control view of a WaferTableMarkI, binding the table as data context and
 * embedding the shared wafer table control.
 */
using System.Windows.Controls;

namespace WELRORA.WaferTable
{
   /// <summary>
   /// Interaction logic for UserControlWaferTableMarkI.xaml
   /// </summary>
   public partial class UserControlWaferTableMarkI : UserControl
   {
      private WaferTableMarkI waferTable;

      public UserControlWaferTableMarkI()
      {
         InitializeComponent();
      }

      /// <summary>
      /// Chains to the parameterless constructor so the XAML parts exist before the placeholder is
      /// filled.
      /// </summary>
      public UserControlWaferTableMarkI(WaferTableMarkI waferTable) : this()
      {
         this.waferTable = waferTable;

         DataContext = waferTable;
         placeHolderUserControlWaferTableBase.Content = new UserControlWaferTable(waferTable);
      }
   }
}
