/*
 * Code-behind for a WPF UserControl that edits a list of image-processing commands held by a
 * ViewModelImageProcessingEditor. The view model passed to the second constructor is stored in
 * _viewmodel and also set as DataContext, and every handler calls it through that field rather
 * than through DataContext. Each handler logs its button name, then calls one view model method
 * inside a try/catch that routes exceptions to Utils.HandleException. Import and open-process-file
 * both call ProcessFileBrowser, and export and save both call SaveImageProcessingToFile.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Media;

using WELRORA.UtilsManaged;
using WELRORA.Halcon.PatternRecognition.ViewModel;
using WELRORA.UtilsManaged45;

namespace WELRORA.Halcon.PatternRecognition.Views
{
    /// <summary>
    /// ViewUserControlImageProcessEditor.xaml 的互動邏輯
    /// </summary>
    public partial class ViewUserControlImageProcessEditor : UserControl
    {
        /// <summary>
        /// This constructor leaves _viewmodel null, so clicking any button except a menu item then
        /// throws NullReferenceException, and the catch hands it to Utils.HandleException.
        /// </summary>
        public ViewUserControlImageProcessEditor()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This field is set only by the view model constructor and holds the same object as
        /// DataContext.
        /// </summary>
        private ViewModelImageProcessingEditor _viewmodel;

        /// <summary>
        /// ViewModel
        /// </summary>
        public ViewUserControlImageProcessEditor(ViewModelImageProcessingEditor viewModel)
            : this()
        {
            // The `: this()` chain has already run InitializeComponent, so DataContext is set
            // after the XAML is loaded.
            _viewmodel = viewModel;
            this.DataContext = _viewmodel;
        }

        private void buttonMenuItemClick_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "buttonMenuItemClick_Click");

            try
            {
                // Menu buttons share this handler, and the chosen item is read from the clicked
                // button's own DataContext.
                Button btn = sender as Button;
                if (btn != null && _viewmodel != null)
                {
                    // If the button's DataContext is not an ImageProcessingCommandMenuItem, the
                    // cast passes null on to AddImageProcessingCommand.
                    _viewmodel.AddImageProcessingCommand(btn.DataContext as ImageProcessingCommandMenuItem);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void buttonDelete_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "buttonDelete_Click");

            try
            {
                // Unlike the menu-item handler, this call and the ones below do not check
                // _viewmodel for null.
                _viewmodel.DeleteImageProcessingCommand();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void buttonExecute_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "buttonExecute_Click");

            try
            {
                _viewmodel.Execute();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void buttonAnalyze_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "buttonAnalyze_Click");

            try
            {
                _viewmodel.Analysis();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void buttonImage_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "buttonImage_Click");

            try
            {
                _viewmodel.ShowImage();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }

        }

        private void buttonLineUp_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "buttonLineUp_Click");

            try
            {
                // MoveUp and MoveDown (below) are two separate view model calls, one for each
                // direction.
                _viewmodel.MoveUp();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void buttonLineDn_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "buttonLineDn_Click");

            try
            {
                _viewmodel.MoveDown();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void buttonImport_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "buttonImport_Click");

            try
            {
                // This is the same call as the open-process-file button, so both buttons lead to
                // the same browse step.
                _viewmodel.ProcessFileBrowser();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void buttonExport_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "buttonExport_Click");

            try
            {
                // This is the same call as the save button, so export and save act alike.
                _viewmodel.SaveImageProcessingToFile();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void buttonOpenImage_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "buttonOpenImage_Click");

            try
            {
                // ImageBrowser is called directly on the stored view model, with no type check on
                // DataContext.
                _viewmodel.ImageBrowser();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void buttonOpenProcessFile_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "buttonOpenProcessFile_Click");

            try
            {
                _viewmodel.ProcessFileBrowser();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void buttonSave_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "buttonSave_Click");

            try
            {
                _viewmodel.SaveImageProcessingToFile();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
    }
}
