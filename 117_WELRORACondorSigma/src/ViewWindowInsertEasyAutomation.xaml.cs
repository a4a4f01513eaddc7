/*
 * Dialog where the operator records or moves to each height of an easy automation. Every button
 * hands one view model task to Run, which awaits it and reports any exception, because an
 * exception left in an async void handler would not reach the caller. Only the constructor that
 * takes a view model sets the DataContext and the field the handlers use. OK gives a true result,
 * and closing any other way leaves it unset.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using WELRORA.CondorSigma.ViewModels;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Takes the four heights of an easy automation from the tool's position; the caller inserts
    /// the automation only when this closes with OK.
    /// </summary>
    public partial class ViewWindowInsertEasyAutomation : Window
    {
        private readonly ViewModelInsertEasyAutomation _viewModel;

        public ViewWindowInsertEasyAutomation()
        {
            InitializeComponent();
        }

        public ViewWindowInsertEasyAutomation(ViewModelInsertEasyAutomation viewModel, ITester tester)
            : this()
        {
            _viewModel = viewModel;
            DataContext = viewModel;
        }

        // Handler errors are reported, so a failed move leaves the window open.
        private async void Run(Func<Task> action)
        {
            try
            {
                // The await sits inside the try, so a fault that happens later in the task is also
                // caught here, not only one thrown when the task starts.
                await action();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        /// <summary>
        /// These view model methods take no arguments and return a Task, so they can be passed as
        /// method groups; the two moves below need a token and are wrapped in lambdas.
        /// </summary>
        private void RefreshSafeHeight_Click(object sender, RoutedEventArgs e) => Run(_viewModel.RefreshSafeHeight);
        private void GoToSafeHeight_Click(object sender, RoutedEventArgs e) => Run(_viewModel.GoToSafeHeight);
        private void RefreshAlignmentHeight_Click(object sender, RoutedEventArgs e) => Run(_viewModel.RefreshAlignmentHeight);
        private void GoToAlignmentHeight_Click(object sender, RoutedEventArgs e) => Run(_viewModel.GoToAlignmentHeight);
        private void RefreshLowerLimit_Click(object sender, RoutedEventArgs e) => Run(_viewModel.RefreshLowerLimit);
        private void GoToLowerLimit_Click(object sender, RoutedEventArgs e) => Run(_viewModel.GoToLowerLimit);
        private void RefreshSampleHeight_Click(object sender, RoutedEventArgs e) => Run(_viewModel.RefreshSampleHeight);
        private void GoToSampleHeight_Click(object sender, RoutedEventArgs e) => Run(_viewModel.GoToSampleHeight);
        /// <summary>
        /// Because CancellationToken.None is passed, a started move to the tool or camera position
        /// cannot be cancelled from this window.
        /// </summary>
        private void GoToToolPosition_Click(object sender, RoutedEventArgs e) => Run(() => _viewModel.GoToToolPosition(CancellationToken.None));
        private void GoToDefaultCameraPosition_Click(object sender, RoutedEventArgs e) => Run(() => _viewModel.GoToDefaultCameraPosition(CancellationToken.None));

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window opened with ShowDialog closes it, and ShowDialog
            // then returns true.
            DialogResult = true;
        }
    }
}
