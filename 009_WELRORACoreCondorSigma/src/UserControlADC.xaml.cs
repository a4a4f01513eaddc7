/*
 * Shows the sensor controller's force as two 100-sample moving averages, one in volts and one in
 * raw counts, next to two trend graphs. The controller's PropertyChanged events drive each update,
 * but only while the control is loaded: handlers are attached on Loaded and removed on Unloaded,
 * so an unloaded control stops receiving events. A nulling or calibration change restarts both
 * filters and clears both graph histories, so old samples don't mix with new ones. The null button
 * forwards to the controller and passes any failure to the shared exception handler.
 */
using System;
using System.ComponentModel;
using System.Windows;
using WELRORA.SigmaInterfaces;
using WELRORA.UtilsManaged;
using WELRORA.Wpf.ControlLibrary;
using WELRORA.UtilsManaged45;

namespace WELRORA.CoreCondorSigma
{
    /// <summary>
    /// User control for the ADC component. Presents the ADC events as a trend graph.
    /// </summary>
    internal partial class UserControlADC : UserControlNotifyPropertyChanged
    {
        private MovingAverage filterAverageValueCounts;
        private double _averageValueCounts;

        /// <summary>
        /// Moving average of 100 ADC counts,
        /// probed at SensorController.NewForceMeasurement
        /// </summary>
        public double AverageValueCounts
        {
            get { return _averageValueCounts; }
            set
            {
                // Notifies only on a real change, so an identical average doesn't refresh the
                // bindings.
                if (_averageValueCounts != value)
                {
                    _averageValueCounts = value;
                    OnPropertyChanged("AverageValueCounts");
                }
            }
        }

        private MovingAverage filterAverageValue;
        private double _averageValue;

        /// <summary>
        /// Average of 100 Volts, probed at SensorController.NewForceMeasurement
        /// </summary>
        public double AverageValue
        {
            get { return _averageValue; }
            set
            {
                if (_averageValue != value)
                {
                    _averageValue = value;
                    OnPropertyChanged("AverageValue");
                }
            }
        }

        #region constructor

        /// <summary>
        /// Builds only the XAML: the filters stay null and no handler is attached, so this
        /// constructor alone never shows averages.
        /// </summary>
        public UserControlADC()
        {
            InitializeComponent();
        }

        // Needs to be public for the UserControlManager
        public UserControlADC(ISensorController sensorController)
            : this()
        {
            this.sensorController = sensorController;
            DataContext = this;
            // Runs after InitializeComponent, reached through this(), because it clears the graphs
            // that the XAML creates; it also creates the filters before any event can arrive.
            ClearFilterHistory();

            // The handlers are captured delegates on Loaded and Unloaded, so loading the control
            // more than once attaches and detaches them again each time.
            Loaded += delegate
                          {
                              if (sensorController != null)
                              {
                                  sensorController.PropertyChanged += sensorController_PropertyChanged;
                                  sensorController.NullingOrCalibrationChanged +=
                                      sensorController_NullingOrCalibrationChanged;
                              }
                          };
            Unloaded += delegate
                            {
                                if (sensorController != null)
                                {
                                    sensorController.NullingOrCalibrationChanged -=
                                        sensorController_NullingOrCalibrationChanged;
                                    sensorController.PropertyChanged -= sensorController_PropertyChanged;
                                }
                            };
        }

        private void sensorController_NullingOrCalibrationChanged(object sender, EventArgs e)
        {
            ClearFilterHistory();
        }

        private readonly ISensorController sensorController;

        /// <summary>
        /// Subscribed to Sigma component. NewForceMeasurement events are received here,
        /// for update purposes.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void sensorController_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The property name decides which filter takes the new sample; any other property name
            // is ignored.
            switch (e.PropertyName)
            {
                case "CurrentForce": // [V]
                    if (filterAverageValue != null)
                    {
                        AverageValue = filterAverageValue.Update(sensorController.CurrentForce);
                    }
                    break;
                case "CurrentForceCount":
                    if (filterAverageValueCounts != null)
                    {
                        AverageValueCounts = filterAverageValueCounts.Update(sensorController.CurrentForceCount);
                    }
                    break;
            }
        }

        #endregion constructor

        /// <summary>
        /// Subscribed to sensorController.NullingOrCalibrationChanged events and called by the
        /// constructor to initialize the ADC filters.
        /// </summary>
        private void ClearFilterHistory()
        {
            Utils45.LogFunctionCall(this);

            // New filters drop every old sample, so both averages restart from the next reading.
            filterAverageValue = new MovingAverage(100);
            filterAverageValueCounts = new MovingAverage(100);
            tgAverageValueCounts.ClearHistory();
            tgAverageValue.ClearHistory();
        }

        #region event handling

        private void btnNullSensor_Click(object sender, RoutedEventArgs e)
        {
            Utils45.OperatorLogSend(this);
            // Any exception from nulling is caught and handed to the shared handler with false, so
            // it doesn't escape the click handler.
            try
            {
                sensorController.NullSensor();
            }
            catch (Exception ex)
            {
                Utils.HandleException(ex, false);
            }
        }

        #endregion event handling
    }
}
