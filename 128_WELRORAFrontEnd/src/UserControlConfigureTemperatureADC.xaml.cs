/*
 * Fills the ADC pre-gain combo box from ADCFrontEndShared.GainSelectValues once the XAML is built,
 * adding each gain as a plain int in array order.
 */
using System;
using System.Collections.Concurrent;
using System.Windows.Controls;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.SigmaInterfaces;

namespace WELRORA.FrontEnd
{
    /// <summary>
    /// Interaction logic for 
    /// UserControlConfigureTemperatureADC.xaml
    /// </summary>
    /// 
    public partial class UserControlConfigureTemperatureADC
      : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the 
        /// UserControlConfigureTemperatureADC class.
        /// </summary>
        ///
        public UserControlConfigureTemperatureADC()
        {
            try
            {
                InitializeComponent();
                int[] vs = ADCFrontEndShared.GainSelectValues;
                // A null array leaves the combo box empty, and so does an empty one.
                if(null != vs)
                {
                    for (int i = 0; i < vs.Length; i++)
                    {
                        comboADCpregain.Items.Add(vs[i]);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from InitializeComponent, goes to HandleException
                // with false rather than leaving the constructor from here.
                Utils.HandleException(ex, false);
            }
        }
    }
}
