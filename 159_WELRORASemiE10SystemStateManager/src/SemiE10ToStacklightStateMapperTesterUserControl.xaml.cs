/*
 * Code-behind for a user control that acts as a test bench for the SemiE10-to-stacklight mapper.
 * The control binds to itself, creates a mapper and runs InitializeAccordingToSemiE10 on it, and
 * lets the operator load or save the mapper's configuration as XML through the dialog service.
 * Reading passes the opened file's buffer to SetConfiguration under a fixed root element name.
 * Saving clones the mapper's view model, asks the clone for its configuration under the same root
 * name and offers the result for saving. Both handlers log the click and pass any exception to the
 * shared handler.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.SemiE10SystemStateManager
{
    /// <summary>
    /// Interaction logic for SemiE10ToStacklightStateMapperTesterUserControl.xaml
    /// </summary>
    public partial class SemiE10ToStacklightStateMapperTesterUserControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Set only by the constructor that takes a dialog service; the parameterless constructor
        /// leaves both this and the mapper null.
        /// </summary>
        readonly IDialogService dialogService;

        /// <summary>
        /// Read and save use the same root element name, so a saved file can be read back.
        /// </summary>
        private const string rootElementName = "BallufStateProviderWithDictionary";

        private SemiE10ToStacklightStateMapper _semiE10ToStacklightStateMapper;
        public SemiE10ToStacklightStateMapper SemiE10ToStacklightStateMapper
        {
            get {
                return _semiE10ToStacklightStateMapper; }
            // Raises PropertyChanged only on change, so bindings to the mapper refresh when it is
            // replaced.
            private set {
                if (_semiE10ToStacklightStateMapper != value)
                {
                    _semiE10ToStacklightStateMapper = value;
                    OnPropertyChanged();
                }
            }
        }

        #region public and internals

        public SemiE10ToStacklightStateMapperTesterUserControl()
        {
            InitializeComponent();
            // Bindings in the XAML then resolve against this control's own properties, such as
            // SemiE10ToStacklightStateMapper.
            this.DataContext = this;
        }

        public SemiE10ToStacklightStateMapperTesterUserControl(IDialogService dialogService)
            : this()
        {
            // The chained parameterless constructor has already run InitializeComponent and set
            // DataContext, so the mapper's change notification reaches live bindings.
            this.dialogService = dialogService;

            SemiE10ToStacklightStateMapper = new SemiE10ToStacklightStateMapper(dialogService);
            SemiE10ToStacklightStateMapper. InitializeAccordingToSemiE10();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region private

        #region Event handler
        private void BtnRead_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "BtnRead_Click");

            try
            {
                var buffer = dialogService.OpenFileDialog(null);

                // A null buffer leaves the current configuration unchanged.
                if (buffer != null)
                {
                    SemiE10ToStacklightStateMapper.SetConfiguration(buffer, rootElementName);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        private void BtnSaveAs_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this, "BtnSaveAs_Click");

            try
            {
                // The configuration is built from a clone rather than the live view model, and the
                // result is cast to the mapper type to reach GetConfiguration.
                var clonOfViewModel = SemiE10ToStacklightStateMapper.Clone(SemiE10ToStacklightStateMapper.ViewModel);

                var buffer = (clonOfViewModel as SemiE10ToStacklightStateMapper).GetConfiguration(rootElementName);

                // BalluffStates.xml is offered as the default file name.
                dialogService.SaveFileDialog(buffer, "BalluffStates.xml");
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }

        #endregion

        #region PropertyChanged

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the mapper's setter notifies
        /// under SemiE10ToStacklightStateMapper.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion
        #endregion
    }
}
