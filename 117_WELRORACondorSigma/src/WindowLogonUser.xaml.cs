using System.Windows;
using WELRORA.CondorSigma.ViewModels;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Log on: a user is picked and his password checked (<see cref="ViewModelAuthenticateUser"/>).
    /// Opened by the main window, the user becomes the current user; opened to elevate, only users
    /// of the given level are offered and the current user stays.
    /// </summary>
    public partial class WindowLogonUser : Window
    {
        private readonly ViewModelAuthenticateUser _viewModel;
        private readonly bool _becomesCurrentUser;

        public WindowLogonUser(Window owner)
            : this(owner, EnOperatorLevel.None, true)
        {
        }

        public WindowLogonUser(Window owner, EnOperatorLevel minimumOperatorLevel)
            : this(owner, minimumOperatorLevel, false)
        {
        }

        private WindowLogonUser(Window owner, EnOperatorLevel minimumOperatorLevel, bool becomesCurrentUser)
        {
            InitializeComponent();
            Owner = owner;
            _becomesCurrentUser = becomesCurrentUser;
            _viewModel = new ViewModelAuthenticateUser(minimumOperatorLevel);
            DataContext = _viewModel;
        }

        /// <summary>The user who logged on; null while none did.</summary>
        public User CurrentUser { get; private set; }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            if (_viewModel.SelectedUser == null || !_viewModel.VerifyPassword(passwordBox.SecurePassword))
            {
                Utils.MessageBoxImpl.MessageBoxShow(this, "Wrong user or password.", false);
                return;
            }
            CurrentUser = Context.GetInstance().TesterRepository.GetUserSetting(_viewModel.SelectedUser);
            if (_becomesCurrentUser)
            {
                ((MachineParameters)Context.GetInstance().MachineParameters).CurrentUser = CurrentUser;
            }
            DialogResult = true;
        }
    }
}
