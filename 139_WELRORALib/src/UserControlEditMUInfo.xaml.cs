/*
 * Edits a BaseMUInfo set as DataContext, making its text boxes read-only unless the current user
 * rights allow editing calibration data; rights are applied whenever MachineParameters is
 * assigned.
 */
using System.Windows;
using System.Windows.Controls;

using WELRORA.UtilsManaged;

namespace WELRORA.Lib
{
    public partial class UserControlEditMUInfo : UserControl
    {
        private MachineParameters _machineParameters = null;

        public MachineParameters MachineParameters
        {
            get { return _machineParameters; }
            set
            {
                _machineParameters = value;
                // Null parameters leave the text boxes in their XAML state.
                if (_machineParameters != null)
                {
                    EvaluateUserRights(_machineParameters.currentRights);
                }
            }
        }

        public UserControlEditMUInfo()
            : this(null, null, null)
        {
        }

        public UserControlEditMUInfo(BaseMUInfo muInfo, Window ownerWindow, MachineParameters machineParameters)
        {
            InitializeComponent();

            DataContext = muInfo;

            // Assigned after InitializeComponent, since evaluating rights touches the text boxes
            // created there.
            MachineParameters = machineParameters;
        }

        private void EvaluateUserRights(UserRights userRights)
        {
            // Null rights change nothing.
            if (userRights != null)
            {
                TextBox[] tbs = new TextBox[]
                                    {
                                        tbSerialNumber, 
                                        tbName, 
                                        tbConfiguration, 
                                        tbVersion100, 
                                        tbDate,
                                        tbMaxTimeBetweenCalibrations
                                    };
                foreach (TextBox tb in tbs)
                {
                    tb.IsReadOnly = userRights.MayEditCalibrationData ? false : true;
                }
            }
        }
    }
}
