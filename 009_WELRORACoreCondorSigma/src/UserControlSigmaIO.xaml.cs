/*
 * Lets an operator switch the core's external digital outputs on or off from buttons whose data
 * context is an output pin. The constructor that takes the core stores it and makes it the
 * control's data context, so markup bindings resolve against it. The parameterless constructor
 * only loads the markup and leaves the core unset. Each click logs the operator action first, then
 * sends the pin's index as a port number with level 0 or 1.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// Interaction logic for UserControlSigmaIO.xaml
    /// </summary>
    public partial class UserControlSigmaIO : UserControl
    {

        #region Fields (1) 

        /// <summary>
        /// Target of every output command; assigned only by the constructor that takes a core.
        /// </summary>
        CoreCondorSigma coreCondorSigma;

        #endregion Fields 

        #region Constructors (2) 

        public UserControlSigmaIO()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Chains to the parameterless constructor so the markup exists before the data context is
        /// assigned.
        /// </summary>
        public UserControlSigmaIO(CoreCondorSigma coreCondorSigma)
            : this()
        {
            this.coreCondorSigma = coreCondorSigma;
            DataContext = coreCondorSigma;
        }
        #endregion Constructors 

        #region Properties (4) 

        public double SetPointAnalogOutput0
        {
            get;
            set;
        }
       
        public double SetPointAnalogOutput1
        {
            get;
            set;
        }
       
        public double SetPointAnalogOutput2
        {
            get;
            set;
        }
        
        public double SetPointAnalogOutput3
        {
            get;
            set;
        }

        #endregion Properties 

        #region Methods (2) 

        // Private Methods (2) 

        private void btnSetOutValueOff_Click(object sender, RoutedEventArgs e)
        {
            // The name is passed to the operator log so the entry identifies which button was
            // pressed.
            const string methodName = "btnSetOutValueOff_Click";
            Utils45.OperatorLogSend(this, methodName);
            try
            {
                // The pin is read from the clicked button's own data context, not from the
                // control's; any other data context type ends the click silently.
                var digitalOutputPin = (sender as Button).DataContext as SigmaInterfaces.DigitalOutputProviderPin;
                if (digitalOutputPin == null)
                {
                    return;
                }
                // The pin index is cast to byte and then to the port enum, and level 0 turns that
                // output off.
                coreCondorSigma.SendCommandGenericSetExternalOutput((TesterInterface.GPOUT_port)(byte)digitalOutputPin.Index, 0);
            }
            catch (Exception exc)
            {
                // Failures, including a core that was never set, go to the shared handler instead
                // of escaping the click event.
                Utils.HandleException(exc, false);
            }
        }

        private void btnSetOutValueOn_Click(object sender, RoutedEventArgs e)
        {
            const string methodName = "btnSetOutValueOn_Click";
            Utils45.OperatorLogSend(this, methodName);
            try
            {
                var digitalOutputPin = (sender as Button).DataContext as SigmaInterfaces.DigitalOutputProviderPin;
                if (digitalOutputPin == null)
                {
                    return;
                }
                // On always writes the full level 1 (Off writes 0).
                coreCondorSigma.SendCommandGenericSetExternalOutput((TesterInterface.GPOUT_port)(byte)digitalOutputPin.Index, 1);
            }
            catch (Exception exc)
            {
                Utils.HandleException(exc, false);
            }
        }

        #endregion Methods 


    }
}
