/*
 * Defines the error codes of the leadframe handling module and the code-behind of its
 * manual-control panel. The panel uses the module as its DataContext, and each of its four buttons
 * runs the matching clamp or unclamp call on a thread-pool task, so the half-second wait inside
 * the clamp never blocks the UI thread. Exceptions from these calls are passed to HandleException
 * and are not rethrown.
 */
using System;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows;

namespace WELRORA.Indexer
{
   /// <summary>
   /// An enumeration of digital IO configuration errors.
   /// </summary>
   [ErrorCategory(ErrorCategory.LeadframeHandlingModule)]
   enum ApplicationErrorsLeadframeHandlingModule
   {
       /// <summary>
       /// These values are cast to int and used as error codes by LeadframeHandlingModuleException.
       /// </summary>
       Unspecified = 0,
       IONotConfiguredCorrectly = 1,
       ConfigurationErrorDigitalIO = 2,
   }



    /// <summary>
    /// Interaction logic for UserControlLeadframeIndexer.xaml
    /// </summary>
    public partial class UserControlLeadframeIndexer : UserControl
    {
        LeadframeHandlingModuleImpl leadframeHandlingModule;

        public UserControlLeadframeIndexer()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to this() so the XAML content exists before the DataContext is set.
        /// </summary>
        public UserControlLeadframeIndexer(LeadframeHandlingModuleImpl leadframeHandlingModule)
            : this()
        {
            this.leadframeHandlingModule = leadframeHandlingModule;

            DataContext = leadframeHandlingModule;
        }



        /// <summary>
        /// The token passed is a default token that is never cancelled, so the wait always runs in
        /// full; after ConfigureAwait(false) the catch block may run off the UI thread.
        /// </summary>
        private async void btnClampMask_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                await Task.Run(() =>
                {
                    Utils45.LogStartBackgroundTask();

                    leadframeHandlingModule.ClampMask(true, new System.Threading.CancellationToken());
                }).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                Utils.HandleException(exception, false);
            }
        }



        /// <summary>
        /// Same background pattern as btnClampMask_Click, releasing the mask instead.
        /// </summary>
        private async void btnUnclampMask_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                await Task.Run(() =>
                {
                    Utils45.LogStartBackgroundTask();

                    leadframeHandlingModule.ClampMask(false, new System.Threading.CancellationToken());
                }).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                Utils.HandleException(exception, false);
            }
        }



        /// <summary>
        /// Same background pattern, closing the grippers; ClampGrippers only writes a trace line if
        /// they are already closed.
        /// </summary>
        private async void btnClampGrippers_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                await Task.Run(() =>
                {
                    Utils45.LogStartBackgroundTask();

                    leadframeHandlingModule.ClampGrippers(true, new System.Threading.CancellationToken());
                }).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                Utils.HandleException(exception, false);
            }
        }



        /// <summary>
        /// Same background pattern, opening the grippers.
        /// </summary>
        private async void btnUnclampGrippers_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);

            try
            {
                await Task.Run(() =>
                {
                    Utils45.LogStartBackgroundTask();

                    leadframeHandlingModule.ClampGrippers(false, new System.Threading.CancellationToken());
                }).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                Utils.HandleException(exception, false);
            }
        }
    }
}
