/*
 * Builds the panel for a dual-stage controller board: when loaded, it adds one group box per axis,
 * titled with the axis name and holding the control that axis supplies, and its Home button runs
 * HomeAllAxes on a background thread so the UI stays responsive.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

using WELRORA.UtilsManaged;

namespace WELRORA.CondorDevices
{
   /// <summary>
   /// Interaction logic for UserControlDualStage.xaml
   /// </summary>
   public partial class UserControlDualStage : UserControl
   {

      public UserControlDualStage()
      {
         InitializeComponent();
         this.Loaded += new RoutedEventHandler(UserControlDualStage_Loaded);
      }


      void UserControlDualStage_Loaded(object sender, RoutedEventArgs e)
      {
        
         // The axis panels come from whatever DataContext holds when Loaded fires; if it is not a
         // CondorControllerBoardDualStage, or Axes is null, nothing is added.
         CondorControllerBoardDualStage controllerBoardDualStage = this.DataContext as CondorControllerBoardDualStage;

         if (controllerBoardDualStage != null)
         {
            AxisParameters[] axes = controllerBoardDualStage.Axes;
            if (axes != null)
            {
               foreach (var axis in axes)
               {
                  if (axis != null)
                  {
                     GroupBox groupBox = new GroupBox();
                     groupBox.Header = axis.Name;
                     groupBox.Content = axis.GetUserControl() ;
                     PlaceHolderAxisControls.Children.Add(groupBox);
                  }
               }
            }
         }
      }

      #region button event handers
      /// <summary>
      /// Runs on the BackgroundWorker thread with the board passed in as its argument; any
      /// exception from homing is only written to the trace.
      /// </summary>
      private void bw_HomeAllAxes(object sender, DoWorkEventArgs e)
      {
         CondorControllerBoardDualStage controllerBoardDualStage = e.Argument as CondorControllerBoardDualStage;

         if (controllerBoardDualStage != null)
         {
            try
            {
               controllerBoardDualStage.HomeAllAxes();
            }
            catch (Exception ex)
            {
               Trace.WriteLine(Utils.DescribeException(ex));
            }
         }
      }

      private void btnHome_Click(object sender, RoutedEventArgs e)
      {
         Trace.WriteLine(Utils.Timestamp + " " + GetType().Name + ".btnHome_Click");


         // Create the BackgroundWorker.
         BackgroundWorker bw = new BackgroundWorker();

         // Hook up the required events.
         bw.DoWork += bw_HomeAllAxes;

         // Go.
         bw.RunWorkerAsync(this.DataContext);
      }
      #endregion
   }
}
