/*
 * Code-behind that loads its XAML and binds the given lift detection parameters as its
 * DataContext.
 */
using System.Windows.Controls;
using WELRORA.CondorSigma;

namespace WELRORA.SharedClasses
{
    public partial class UserControlLiftDetectionParameters : UserControl
    {
        public UserControlLiftDetectionParameters()
        {
            InitializeComponent();
        }

        public UserControlLiftDetectionParameters(LiftDetectionParameters liftDetection) : this()
        {
            DataContext = liftDetection;
        }
    }
}
