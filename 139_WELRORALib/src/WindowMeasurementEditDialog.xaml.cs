/*
 * Edits a BaseMeasurement bound as DataContext: the constructor offers the result codes of the
 * measurement's method group in a combo box, and EvaluateControls, run at construction and on each
 * selection change, shows or hides the grading-percentage and remark fields and sets Failed from
 * bits of the chosen result code's FailCode. OK saves the measurement and closes.
 */
using System.Windows;
using System.Windows.Controls;

using WELRORA.ResultCodesCore;
using WELRORA.UtilsManaged;

namespace WELRORA.Lib
{
	/// <summary>
	/// Interaction logic for WindowMeasurementEditDialog.xaml
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public partial class WindowMeasurementEditDialog : Window
	{
		/// <summary>
		/// These are bit masks tested against FailCode: 2 marks a failing result, and 16 a result
		/// whose remark fields are shown.
		/// </summary>
		private const int FailCodeFail = 2;
		private const int FailCodeDisableManualMove = 16;

		/// <summary>
		/// initializes a new instance of the <see cref="WindowMeasurementEditDialog"/> class.
		/// </summary>
		/// <param name="owner">The owner.</param>
        /// <param name="baseMeasurement">The BaseMeasurement</param>
        public WindowMeasurementEditDialog(Window owner, BaseMeasurement baseMeasurement)
		{
			InitializeComponent();

            if (owner != null)
            {
                Utils.CopyWindowStyle(this, owner);
            }

            if (baseMeasurement != null)
            {
                this.DataContext = baseMeasurement;

                var method = baseMeasurement.Method;
                if (method != null)
                {
                    var denominator = method.ResultCodeGroup;
                    if (denominator != null)
                    {
                        this.cbResultCode.ItemsSource = denominator.ResultCodes;
                        //In order to get the selected result code the index should be copied from Method 
                        if (baseMeasurement.ResultCode != null)
                            baseMeasurement.ResultCode.IndexResultCodeGroup = denominator.IndexResultCodeGroup;
                        // Every listed code gets the group index as well, so the measurement's
                        // code and the list entries carry the same index.
                        foreach (ResultCode resultCode in denominator.ResultCodes)
                        {
                            resultCode.IndexResultCodeGroup = denominator.IndexResultCodeGroup;
                        }
                    }
                    this.Title = string.Format("{0} measurement {1} of sample {2}", method.Name, baseMeasurement.MeasurementNr, baseMeasurement.SampleNr);
                }
            }
            // This runs even when no measurement was given; with a null DataContext it leaves the
            // controls as they are.
            this.EvaluateControls();
		}

		private void btnOkClick( object sender, RoutedEventArgs e )
		{
            var baseMeasurement = DataContext as BaseMeasurement;
		    if (baseMeasurement != null)
		    {
		        // Save is called only from OK; closing the window any other way skips it.
		        baseMeasurement.Save();
		    }
		    Close();
		}

        private void cbResultCode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Re-evaluation reads the measurement's ResultCode, not the combo box item.
            this.EvaluateControls();
        }

        private void EvaluateControls()
        {
            var measurement = this.DataContext as BaseMeasurement;
            if (measurement != null)
            {
                // When the measurement has no result code, neither the visibilities nor Failed are
                // touched.
                var resultCode = measurement.ResultCode;
                if (resultCode != null)
                {
                    if (resultCode.UsePercentage)
                    {
                        this.lblGradingPercentage.Visibility = Visibility.Visible;
                        this.tbGradingPercentage.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.lblGradingPercentage.Visibility = Visibility.Collapsed;
                        this.tbGradingPercentage.Visibility = Visibility.Collapsed;
                    }

                    // Worked example: FailCode 18 is 2 | 16, so Failed becomes true and the remark
                    // fields show; FailCode 16 leaves Failed false but still shows them; FailCode
                    // 0 clears Failed and hides them.
                    if (((int)resultCode.FailCode & FailCodeFail) == FailCodeFail)
                    {
                        measurement.Failed = true;
                    }
                    else
                    {
                        measurement.Failed = false;
                    }

                    if (((int)resultCode.FailCode & FailCodeDisableManualMove) == FailCodeDisableManualMove)
                    {
                        this.lblRemark.Visibility = Visibility.Visible;
                        this.tbRemark.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.lblRemark.Visibility = Visibility.Collapsed;
                        this.tbRemark.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }
	}
}
