/*
 * A window that shows and edits a SensorInfo: the sensor, its ADC settings, its calibration info
 * and its jig info are each bound to their own group box. The user's rights decide whether the
 * fields are editable. When the sensor type box loses focus, the typed type is looked up. If its
 * nominal or maximal force differs from the calibration info, the user is asked whether to copy
 * the looked-up values into the text boxes. The converter turns a sensor type number into its
 * display name for bindings.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using WELRORA.UtilsManaged;

namespace WELRORA.Lib
{
    public partial class WindowSensorInfo
    {
        SensorInfo sif;

        /// <summary>
        /// Each nested context is set only when its parent is non-null, so missing calibration or
        /// jig info leaves those group boxes without a DataContext. sif is kept for the LostFocus
        /// handler. Without machineParameters no rights are applied, and the controls keep their
        /// XAML defaults.
        /// </summary>
        public WindowSensorInfo(SensorInfo sif, Window ownerWindow, MachineParameters machineParameters)
        {
            InitializeComponent();

            if (ownerWindow != null)
                this.CopyWindowStyle(ownerWindow);
            if (sif != null)
            {
                DataContext = sif;

                this.sif = sif;
                gbAdcSettings.DataContext = sif.adcSettings;
                CalibrationInfo ci = sif.calibrationInfo;
                if (ci != null)
                {
                    gbCalibrationInfo.DataContext = ci;
                    JigInfo ji = ci.jigInfo;
                    if (ji != null)
                        gbJigInfo.DataContext = ji;
                }
            }
            if (machineParameters != null)
                this.EvaluateUserRights(machineParameters.currentRights);
        }
        /// <summary>
        /// Null rights change nothing. The single flag MayEditCalibrationData governs every field
        /// listed here, so a newly added editable field must be added to these arrays or it stays
        /// editable for all users.
        /// </summary>
        void EvaluateUserRights(UserRights userRights)
        {
            if (userRights != null)
            {
                System.Windows.Controls.TextBox[] ctrlsT = new System.Windows.Controls.TextBox[]{
                    tbPosition,
                    tbName,
                    tbV3xSensorType,
                    tbSerialnr,
                    tbFnom,
                    tbMeasType,
                    tbMaxLight,
                    tbToolType,
                    tbAdcChannel,
                    tbGainFactorMultiplier,
                    tbGainFactorDivider,
                    tbOffsetDif,
                    tbCalibratedByIndex,
                    tbCalibrationDate,
                    tbCalibrationExpiredDate,
                    tbCalibrationWait,
                    tbNominalValue,
                    tbMaximalValue,
                    tbPolynomeFactor3,
                    tbPolynomeFactor2,
                    tbPolynomeFactor1,
                    tbPolynomeFactor0,
                    tbDddf,
                    tbForceRangeIndex,
                    tbCalibrationFGain,
                    tbPolynomeOrder,
                    tbStartVelocity,
                    tbEndVelocity,
                    tbDistance,
                    tbBuffSize,
                    tbJigNumber,
                    tbCalibrationMethod,
                    tbAxisNumber,
                    tbDFDT
                };

                // Text boxes are made read-only; the other elements are disabled instead, because
                // UIElement has no IsReadOnly.
                bool readonlly = !userRights.MayEditCalibrationData;
                foreach (System.Windows.Controls.TextBox ctrl in ctrlsT)
                    ctrl.IsReadOnly = readonlly;

                UIElement[] ctrls = new UIElement[]{
                    cbHasPAxis
                };
                foreach (UIElement ctrl in ctrls)
                    ctrl.IsEnabled = !readonlly;
            }
        }

        /// <summary>
        /// Non-numeric text or an unknown type does nothing. The comparison uses the values stored
        /// in calibrationInfo, not the current text box contents. Answering Yes writes only the two
        /// text boxes; ci is not changed directly here.
        /// </summary>
        private void tbV3xSensorType_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                int type;
                double nominalValue, maximalValue;
                string sensorTypeString;
                SensorType st;
                if (int.TryParse(tbV3xSensorType.Text, out type))
                {
                    // In an unchecked context the cast wraps values outside 0 to 65535, so 65537
                    // becomes 1.
                    if (SensorTypeInfo.GetSensorValuesInNewton(
                        (ushort)type,
                        out nominalValue, out maximalValue, out sensorTypeString,
                        out st))
                    {
                        if (sif != null)
                        {
                            CalibrationInfo ci = sif.calibrationInfo;
                            if (ci != null)
                            {
                                // Exact double comparison: any difference at all triggers the
                                // question.
                                if (ci.nominalValue != nominalValue || ci.maximalValue != maximalValue)
                                {
                                    string s = string.Format(
                                        "This type of sensor ({0} = '{1}') has a nominal value of {2} [N] and a maximal value of {3} [N]. Change?", 
                                        type, 
                                        sensorTypeString, 
                                        nominalValue, 
                                        maximalValue);

                                    MessageBoxResult MBResult = this.MessageBoxShow(
                                        s,
                                        MessageBoxButton.YesNo,
                                        MessageBoxImage.Question,
                                        MessageBoxResult.OK);

                                    if (MBResult == MessageBoxResult.Yes)
                                    {
                                        // The values are formatted with the current culture.
                                        tbNominalValue.Text = nominalValue.ToString();
                                        tbMaximalValue.Text = maximalValue.ToString();
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex) {
                // Any exception is only traced; the user sees no error.
                Trace.WriteLine(ex.DescribeException());
            }
		}
    }

    [System.Windows.Data.ValueConversion(typeof(object), typeof(string))]
    public class WpfValueConverterSensorTypeToString : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Unboxing requires a boxed ushort, so a value of any other type (for example a boxed int)
        /// throws InvalidCastException. An unknown type yields null.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double nominalValue, maximalValue;
            string sensorTypeString;
            SensorType st;
            if (SensorTypeInfo.GetSensorValuesInNewton(
                    (ushort)value,
                    out nominalValue, out maximalValue, out sensorTypeString,
                    out st))
                return sensorTypeString;
            return null;
        }

        /// <summary>
        /// The conversion works one way only; converting back always yields null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
