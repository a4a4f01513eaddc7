/*
 * Hosts the image-processing editor, binding a supplied ViewModelImageProcessingEditor as
 * DataContext when one is passed in.
 */
using System.Windows;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged45;
using System.Windows.Controls;
using WELRORA.UtilsManaged;
using WELRORA.Halcon.VersionIndependent.ViewModels;

namespace WELRORA.Halcon.VersionIndependent.Views
{
    /// <summary>
    /// ViewUserControlImageProcessEditor.xaml
    /// </summary>
    public partial class ViewUserControlImageProcessEditor : UserControl
    {
        /// <summary>
        /// Remains null when the parameterless constructor is used, and DataContext is then left
        /// unset by this class.
        /// </summary>
        private ViewModelImageProcessingEditor _viewmodel = null;

        public ViewUserControlImageProcessEditor()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chaining to this() runs InitializeComponent before DataContext is assigned, so bindings
        /// resolve against the supplied view model.
        /// </summary>
        public ViewUserControlImageProcessEditor(ViewModelImageProcessingEditor viewModel) : this()
        {
            _viewmodel = viewModel;
            this.DataContext = _viewmodel;
        }

        private void cbLiveCameraImage_Checked(object sender, RoutedEventArgs e)
        {
             
        }


    }
}
