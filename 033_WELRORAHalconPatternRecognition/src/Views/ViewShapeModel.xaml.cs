/*
 * Code-behind for a WPF window whose buttons forward work to a ViewModelShapeModel taken from the
 * window's DataContext. Each handler first logs its button name through Utils45.OperatorLogSend
 * and then runs inside a try/catch that passes any exception to Utils.HandleException. The view
 * model is looked up again on every click rather than stored, so whatever DataContext holds at
 * that moment is used. Both teach buttons run AdvancedTeachSettings with this window before the
 * actual teach call.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using WELRORA.UtilsManaged;
using WELRORA.Halcon.PatternRecognition.ViewModel;

using WELRORA.UtilsManaged45;

namespace WELRORA.Halcon.PatternRecognition.Views
{
    /// <summary>
    /// ViewShapeModel.xaml 的互動邏輯
    /// </summary>
    public partial class ViewShapeModel : Window
    {
        public ViewShapeModel()
        {
            InitializeComponent();
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            // The log call sits outside the try block, so an exception thrown while logging is not
            // caught by this handler's catch.
            Utils45.OperatorLogSend(this, "buttonClose_Click");

            try
            {
                this.Close();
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
                // The `as` cast gives null when DataContext is unset or holds another type, so the
                // click then does nothing instead of throwing.
                ViewModelShapeModel viewmodel = this.DataContext as ViewModelShapeModel;
                if (viewmodel != null)
                {
                    viewmodel.ImageBrowser();
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void buttonTeach_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "buttonTeach_Click");

            try
            {
                ViewModelShapeModel viewmodel = this.DataContext as ViewModelShapeModel;
                if (viewmodel != null)
                {
                    // AdvancedTeachSettings is given this window and always runs before
                    // TeachFromImage, so anything it sets up is in place before teaching starts.
                    viewmodel.AdvancedTeachSettings(this);
                    viewmodel.TeachFromImage();
                }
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
                ViewModelShapeModel viewmodel = this.DataContext as ViewModelShapeModel;
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void buttonRegion_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "buttonRegion_Click");

            try
            {
                ViewModelShapeModel viewmodel = this.DataContext as ViewModelShapeModel;
                if (viewmodel != null)
                {
                    // This is the same order as the image teach button: settings with this window
                    // first, then TeachFromRegion.
                    viewmodel.AdvancedTeachSettings(this);
                    viewmodel.TeachFromRegion();
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void buttonView_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "buttonView_Click");

            try
            {
                ViewModelShapeModel viewmodel = this.DataContext as ViewModelShapeModel;
                if (viewmodel != null)
                {
                    // ShowShapeModel runs only when the DataContext is a ViewModelShapeModel.
                    viewmodel.ShowShapeModel();
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void buttonClear_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "buttonClear_Click");

            try
            {
                ViewModelShapeModel viewmodel = this.DataContext as ViewModelShapeModel;
                if (viewmodel != null)
                {
                    // The clear button reaches the view model through the same null-checked lookup
                    // as the other buttons.
                    viewmodel.ClearSelectionAndRedraw();
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
    }
}
