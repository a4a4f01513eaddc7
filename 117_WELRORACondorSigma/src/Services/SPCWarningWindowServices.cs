using System.Windows;
using WELRORA.SharedClasses;
using WELRORA.SigmaInterfaces;

namespace WELRORA.CondorSigma.Services
{
    /// <summary>
    /// The unlock by an engineer that an SPC block asks for: the log-on window is shown again until
    /// a user above operator level logs on; his name is the remark of the measurement.
    /// </summary>
    public class SPCWarningWindowServices : ISPCWarningWindowServices
    {
        public string PerformBlockForOperators(Window parent)
        {
            WindowLogonUser logondialog;
            do
            {
                logondialog = new WindowLogonUser(parent, EnOperatorLevel.Supervisor);
                logondialog.ShowDialog();
            }
            while (logondialog.CurrentUser == null);
            return "Unlocked by : " + logondialog.CurrentUser.Name;
        }
    }
}
