using System;
using System.Diagnostics;
using System.Windows.Controls;

namespace WELRORA.CondorDevices
{
   /// <summary>
   /// Interaction logic for UserControlAxisLinear.xaml
   /// </summary>
   public partial class UserControlAxisLinear : UserControl
   {
      /// <summary>
      /// Creates the linear axis control; if loading its XAML throws, the exception is only written
      /// to the trace, so the control may come up partly built.
      /// </summary>
      public UserControlAxisLinear()
      {
         try
         {
            InitializeComponent();
         }
         catch (Exception ex)
         {
            Trace.WriteLine(ex);
         }
      }
   }
}
