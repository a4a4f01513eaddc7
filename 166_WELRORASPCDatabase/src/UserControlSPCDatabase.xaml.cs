/*
 * WPF control that shows an SPCDatabaseOnEF repository, set as its DataContext so the XAML binds
 * straight to it. When the control is unloaded it disposes that repository, so the control owns
 * the instance it is given. SelectedMethod raises change notification for the bound selection, and
 * the edit button opens the clicked method's own editor in a modal window.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using WELRORA.CondorSigma;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.ControlLibrary;
using WELRORA.Wpf.MVVM;

namespace WELRORA.SPCDatabase
{
    /// <summary>
    /// Interaktionslogik für UserControlSPCDatabase.xaml
    /// </summary>
    public partial class UserControlSPCDatabase : UserControlNotifyPropertyChanged
    {
        // Needs to be passed in order to work because the context-free parameterless constructor does not invoke Import
        private SPCDatabaseOnEF database;

        private IMethod _selectedMethod;

        public IMethod SelectedMethod
        {
            get
            {
                return _selectedMethod;
            }
            set
            {
                // Notify only on a real change so bindings do not refresh for the same value.
                if (_selectedMethod != value)
                {
                    _selectedMethod = value;
                    OnPropertyChanged(nameof(SelectedMethod));
                }
            }
        }

        public UserControlSPCDatabase()
        {
            InitializeComponent();

            // Disposal is tied to Unloaded, so the repository must not be used after the control
            // leaves the visual tree.
            Unloaded += (s, e) => {
                try
                {
                    database.Dispose();
                }
                catch (Exception ex)
                {
                    ex.HandleException();
                }
            };
        }

        /// <summary>
        /// Chaining to this() runs InitializeComponent and registers the Unloaded handler before
        /// the repository is stored.
        /// </summary>
        public UserControlSPCDatabase(SPCDatabaseOnEF database) : this()
        {
            this.database = database;
            // Binding doesn't work if the item passed isn't a ViewModel
            DataContext = database;
        }

        private void btnDeleteMethod_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.OperatorLogSend();
        }

        private void btnEditMethod_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.OperatorLogSend();
            try
            {
                // The clicked button's DataContext is its row item; if that is not an IMethod, no
                // window opens.
                var iMethod = (sender as Button).DataContext as IMethod;
                if (iMethod != null)
                {
                    // The editor gets a rights evaluator that allows nothing, built for the window
                    // that hosts this control.
                    Window methodWindow = new Window
                    {
                        Content = ((IMethodRequiringBondTester)iMethod).GetUserControlMethod(UserRightsEvaluatorSimple.Create_UserRightsEvaluatorNothingAllowed(Window.GetWindow(this)), null)

                    };

                    methodWindow.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                ex.HandleException();
            }
        }
    }
}
