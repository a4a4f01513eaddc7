/*
 * Shows one sample's data through DataContext and lets the user close or reopen the sample through
 * the owning test screen. In GRR mode the remark is hidden. A comparison line is then built from
 * the sample's stored comparison value in the current user's culture, as a mass or a force
 * depending on the selected method. Otherwise the remark shows and the comparison line is hidden.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WELRORA.SharedClasses;
using WELRORA.SPCDatabase;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.CondorSigma;
using WELRORA.DatabaseFunctionality.TesterRepository;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Interaction logic for UserControlSampleData.xaml
    /// </summary>
    public partial class UserControlSampleData : UserControl
    {
        private MachineParameters machineParameters;
        private ITesterRepository repository;

        private IAutomationContainerControl _testscreen;
        private SAMP_Samples _sample;

        public UserControlSampleData()
        {
            InitializeComponent();
        }

        public UserControlSampleData(SAMP_Samples sample, bool grrmode, IAutomationContainerControl testscreen) : this()
        {
            machineParameters = App.MachineParameters;
            repository = machineParameters.repository;

            _testscreen = testscreen;
            _sample = sample;

            DataContext = sample;

            if (grrmode)
            {
                textRemark.Visibility = Visibility.Hidden;

                // For a mass method the stored newtons are divided by newtons per kilogram-force,
                // so 98.0665 N gives 10 kgf before the preset factor scales it to the display
                // unit; the remark is labelled as the weight set.
                IMethod mS = machineParameters.CurrentlySelectedMethod;
                if (mS != null)
                {
                    // The comparison line is formatted only when both a method and a user are set;
                    // without a user it keeps its XAML text but is still made visible.
                    User user = machineParameters.CurrentUser;
                    if (user != null)
                    {
                        // Decimals of stored value are used.
                        if (mS.ComparisonInputIsForce == false)
                        {
                            // Value stored: Newtons
                            textComparison.Text = string.Format(user.Culture, UnitMassPreset.Format, sample.SAMP_ComparisonValue/SiUnitsBase.NewtonPerKilogramForce * UnitMassPreset.Factor) + " " +
                                                  UnitMassPreset.Unit + ", weightset: " + sample.SAMP_Remark; 
                        }
                        else if (mS.ComparisonInputIsForce == true) 
                        {
                            // Force input skips the kilogram-force step and scales the stored
                            // newtons by the force preset factor directly, labelling the remark as
                            // the gauge.
                            textComparison.Text = string.Format(user.Culture, UnitForcePreset.Format, sample.SAMP_ComparisonValue * UnitForcePreset.Factor) + " " +
                                                  UnitForcePreset.Unit + ", gauge: " + sample.SAMP_Remark;
                        }
                    }
                    
                    textComparison.Visibility = Visibility.Visible;
                        
                }
            }
            else
            {
                textRemark.Visibility = Visibility.Visible;
                textComparison.Visibility = Visibility.Hidden;
            }
        }

        private void ButtonOpenCloseSample_Click(object sender, RoutedEventArgs e)
        {

            Utils45.OperatorLogSend(this, "ButtonOpenCloseSample_Click");
            try
            {
                // A null end date marks the sample as still open, so the button closes it; any end
                // date makes it reopen the sample, both by sample number.
                if (_sample.SAMP_EndDate == null)
                {
                    _testscreen.CloseCurrentSample(_sample.SAMP_SampNr);
                }
                else
                {
                    _testscreen.OpenCurrentSample(_sample.SAMP_SampNr);
                }
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
        }
    }
}
