/*
 * WPF control for one peripheral. The public constructor stores the peripheral, makes it the
 * DataContext and keeps a user-rights evaluator for bindings. SerialNumber reads the serial number
 * when the peripheral implements IHasSerialNumber. The context menu item opens the peripheral's
 * own UserControl in a separate window.
 */
namespace WELRORA.SigmaInterfaces
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;

    using WELRORA.UtilsManaged;
    using WELRORA.UtilsManaged45;

    /// <summary>
    /// Interaction logic for UserControlPeripheralOverview.xaml
    /// </summary>
    public partial class UserControlPeripheralOverview : UserControl, INotifyPropertyChanged
    {
        private readonly IPeripheral peripheral;
        private IUserRightsEvaluator _userRightsEvaluator;

        public IUserRightsEvaluator UserRightsEvaluator
        {
            get { return this._userRightsEvaluator; }
            private set
            {
                if (_userRightsEvaluator == value) return;
                this._userRightsEvaluator = value;
                this.OnPropertyChanged();
            }
        }

        public string SerialNumber
        {
            get
            {
                // A null peripheral also fails this type test, so it yields the empty string.
                if ((this.peripheral is IHasSerialNumber hasSerialNumber))
                {
                    return hasSerialNumber.SerialNumber;
                }
                else return string.Empty;
            }
        }

        /// <summary>
        /// Being private, this runs only through the public constructor's chain. The context menu
        /// lives outside the control's visual tree, so it is given the control's name scope so that
        /// its named references resolve.
        /// </summary>
        private UserControlPeripheralOverview()
        {
            this.InitializeComponent();
            foreach (var uiElement in new UIElement[] { this.contextMenu, })
            {
                NameScope.SetNameScope(uiElement, NameScope.GetNameScope(this));
            }
        }
        /// <summary>
        /// The fields and DataContext are assigned after the chained constructor has run
        /// InitializeComponent, so the XAML is already built when they arrive.
        /// </summary>
        public UserControlPeripheralOverview(in IPeripheral peripheral, in IUserRightsEvaluator userRightsEvaluator) : this()
        {
            this.peripheral = peripheral;
            this.UserRightsEvaluator = userRightsEvaluator;
            this.DataContext = peripheral;
        }

        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void miControlManually_Click(object sender, RoutedEventArgs e)
        {
            WELRORA.UtilsManaged45.Utils45.OperatorLogSend(this, "miControlManually_Click");
            try
            {
                // For example, a peripheral named "Scanner" gives the title "Configure/Manually
                // control 'Scanner'". The window opens through Show with the hosting window passed
                // in, and failures go to Utils.HandleException.
                Utils.GetSimpleWindowClose("Configure/Manually control '" + this.peripheral.Name + "'", this.peripheral.UserControl, Window.GetWindow(this), true).Show();
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc);
            }
        }


    }
}
