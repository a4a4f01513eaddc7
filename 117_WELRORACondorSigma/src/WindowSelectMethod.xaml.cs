/*
 * Lets the user choose a non-automation method and returns its number through the static MethodNr,
 * which each new dialog resets to null.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using WELRORA.CondorSigma;
using WELRORA.DatabaseFunctionality.TesterRepository;
using WELRORA.SharedClasses;
using WELRORA.SPCDatabase;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Interaction logic for WindowSelectMethod.xaml
    /// </summary>
    public partial class WindowSelectMethod : Window
    {
        MachineParameters machineParameters;
        ITesterRepository repository;

        public static int? MethodNr;

        public WindowSelectMethod()
        {
            InitializeComponent();
        }
        public WindowSelectMethod(Window owner,ITester tester)
            : this()
        {
            this.Owner = owner;
            MethodNr = null;

            Context context = Context.GetInstance();
            machineParameters = (MachineParameters)context.MachineParameters;
            repository = context.TesterRepository;

            // With FilterOnTester set, only methods for this tester's serial number are requested;
            // otherwise null is passed as the serial number.
            string serialNumber = machineParameters.FilterOnTester ? tester.SerialNumber : null;
            List<METH_Methods> methods = repository.GetAllMethods(automationMethods: false, testerSerialNr: serialNumber);

            if (methods != null)
            {
                comboMethods.DataContext = methods;
                // The first method is preselected, so OK works without a click in the list.
                comboMethods.SelectedIndex = 0;
            }

            // Without a selected method the click does nothing and the window stays open; if the
            // window is closed another way, MethodNr stays null.
            buttonOK.Click += (s, e) =>
            {
                METH_Methods method = comboMethods.SelectedItem as METH_Methods;
                if (method != null)
                {
                    this.Close();
                    MethodNr = method.METH_MethodNr;
                }
            };
        }
    }
}
