/*
 * Runs a touchdown-sensor calibration for one measurement unit (mu) and shows live force readouts
 * while it runs. The operator first records the raw AD count at zero load, then the count with the
 * reference weight applied. The calculate button then sets CalibrationFactor to the weight divided
 * by the count span, and the store button writes that factor to the active sensor and saves the
 * assembly. The field f1 holds the factor currently stored on the sensor. While the control is
 * loaded, every change of the mu's AD count recomputes two forces, one from f1 and one from the
 * new factor, so the operator can compare them.
 */
namespace WELRORA.CondorSigmaMeasurementUnits
{
	#region Using directives

	using System;
	using System.Windows;
	using System.ComponentModel;
	using System.Windows.Controls;
	using WELRORA.UtilsManaged;
    using WELRORA.UtilsManaged45;
    using WELRORA.Wpf.ControlLibrary;
    using WELRORA.CondorSigma;
	#endregion

	/// <summary>
	/// Interaction logic for UserControlCalibrateTouchdownSensor.xaml
	/// </summary>
	public partial class UserControlCalibrateTouchdownSensor : UserControlNotifyPropertyChanged
	{
		#region MyProperty: CalculateButtonEnabled

        /// <summary>
        /// Gate for the calculate step; it is set true only by btnSetFullLoad_Click, and only when
        /// the full-load count is above the zero-load count.
        /// </summary>
        private bool _calculateButtonEnabled;
        public bool CalculateButtonEnabled
        {
            get
            {
                return _calculateButtonEnabled;
            }
            set
            {
                // Notifies only on a real change. The same compare-then-notify pattern is used by
                // every property in this class.
                if (_calculateButtonEnabled != value)
                {
                    _calculateButtonEnabled = value;
                    OnPropertyChanged("CalculateButtonEnabled");
                }
            }
        }

		#endregion
		#region MyProperty: TouchdownSensorForce

        /// <summary>
        /// Live force from the factor already stored on the sensor (f1). It is written only in
        /// mu_PropertyChanged.
        /// </summary>
        private double _touchdownSensorForce;
        public double TouchdownSensorForce
        {
            get
            {
                return _touchdownSensorForce;
            }
            set
            {
                if (_touchdownSensorForce != value)
                {
                    _touchdownSensorForce = value;
                    OnPropertyChanged("TouchdownSensorForce");
                }
            }
        }

		#endregion
        #region MyProperty: TouchdownSensorForceAsCalculated

        /// <summary>
        /// Live force from the factor being calibrated (CalibrationFactor), shown next to
        /// TouchdownSensorForce for comparison.
        /// </summary>
        private double _touchdownSensorForceAsCalculated;
        public double TouchdownSensorForceAsCalculated
        {
            get
            {
                return _touchdownSensorForceAsCalculated;
            }
            set
            {
                if (_touchdownSensorForceAsCalculated != value)
                {
                    _touchdownSensorForceAsCalculated = value;
                    OnPropertyChanged("TouchdownSensorForceAsCalculated");
                }
            }
        }

        #endregion

		#region MyProperty: ADCount0Load

        /// <summary>
        /// Raw AD count recorded at zero load; it is the offset subtracted from every live count.
        /// </summary>
        private double _adCount0Load;
        public double ADCount0Load
        {
            get
            {
                return _adCount0Load;
            }
            set
            {
                if (_adCount0Load != value)
                {
                    _adCount0Load = value;
                    OnPropertyChanged("ADCount0Load");
                    // Also raises change notifications for both force properties, but their values
                    // are not recomputed here; that happens on the next AD count change in
                    // mu_PropertyChanged.
                    OnPropertyChanged("TouchdownSensorForce");
                    OnPropertyChanged("TouchdownSensorForceAsCalculated");
                }
            }
        }

		#endregion
		#region MyProperty: ADCountFullLoad

        /// <summary>
        /// Raw AD count recorded with the reference weight applied; it must end up above
        /// ADCount0Load.
        /// </summary>
        private double _adCountFullLoad;
        public double ADCountFullLoad
        {
            get
            {
                return _adCountFullLoad;
            }
            set
            {
                if (_adCountFullLoad != value)
                {
                    _adCountFullLoad = value;
                    OnPropertyChanged("ADCountFullLoad");
                }
            }
        }

		#endregion
		#region MyProperty: WeightFullLoadInGram

        /// <summary>
        /// Reference weight in grams used by the calculate step; the constructor sets its default.
        /// </summary>
        private double _weightFullLoadInGram;
        public double WeightFullLoadInGram
        {
            get
            {
                return _weightFullLoadInGram;
            }
            set
            {
                if (_weightFullLoadInGram != value)
                {
                    _weightFullLoadInGram = value;
                    OnPropertyChanged("WeightFullLoadInGram");
                }
            }
        }

		#endregion
		#region MyProperty: CalibrationFactor

        /// <summary>
        /// Set only by btnCalculateCalibrationFactor_Click; it is also the value written to the
        /// sensor on store.
        /// </summary>
        private double _calibrationFactor;
        public double CalibrationFactor
        {
            get
            {
                return _calibrationFactor;
            }
            set
            {
                if (_calibrationFactor != value)
                {
                    _calibrationFactor = value;
                    OnPropertyChanged("CalibrationFactor");
                }
            }
        }

		#endregion
		#region Fields
		/// <summary>
		/// Unit whose AD count is read and whose active sensor assembly is calibrated.
		/// </summary>
		private readonly MU mu;
		/// <summary>
		/// Factor currently stored on the sensor, read at construction and replaced after a
		/// successful store; it is 0.0 when no suitable sensor was found.
		/// </summary>
		private double f1;
		#endregion
		#region Constructors
        /// <summary>
        /// Dummy constructor for InitializeComponent to fix design time problem
        /// </summary>
        public UserControlCalibrateTouchdownSensor()
        {
            InitializeComponent();
        }
		public UserControlCalibrateTouchdownSensor(MU mu)
            : this()       // call default constructor first
		{
            // Binds the XAML to this control's own properties, while the AD-count text box below
            // binds straight to the mu.
            DataContext = this;
			this.mu = mu;
			this.tbTouchdownSensorADCount.DataContext = mu;
			// Fallback of 100 g, kept when there is no active assembly or sensor.
			WeightFullLoadInGram = 100;
            // Default weight for checking full load is calculated 
            // : = 1000 * max force of touchdownsensor of this MU (kg-force) * big decent factor, e.g. 0.01
			WELRORA.CondorSigma.ISensorAssembly sa = mu.ActiveSensorAssembly;
			if (sa != null)
			{
				WELRORA.CondorSigma.ISensor s = sa.Sensor;
				if (s != null)
				{
					// GetDefaultTouchdownWeight returns kilograms, so the factor 1000 gives grams;
					// for a sensor rated between 10 and 100 kg-force this yields 0.1 * 1000 = 100
					// g.
					WeightFullLoadInGram = 1000 * GetDefaultTouchdownWeight(s.MaxValue);
				}
			}
            // Loads the stored factor into f1 before any live readout can run.
            GetTouchdownCalibrationParameters(out f1);
            // only want to listen when we're actually loaded
            this.Loaded += new RoutedEventHandler((s, e) => { mu.PropertyChanged += new PropertyChangedEventHandler(mu_PropertyChanged); });
            this.Unloaded += new RoutedEventHandler((s, e) => { mu.PropertyChanged -= new PropertyChangedEventHandler(mu_PropertyChanged); });
		}

        #endregion
		#region EventHandlers: mu
		private void mu_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
            // Only AD count changes matter; other mu properties are ignored.
            if (e.PropertyName == "TouchdownSensorADCount")
            {
                try
                {
                    ushort TouchdownSensorADCount = mu.TouchdownSensorADCount;
                    // The ushort count is widened to double, so counts below the zero-load offset
                    // give a negative force. For example, f1 = 0.002, count 700 and zero load 500
                    // give 0.002 * 200 = 0.4.
                    TouchdownSensorForce = f1 * (TouchdownSensorADCount - ADCount0Load);
                    TouchdownSensorForceAsCalculated = CalibrationFactor * (TouchdownSensorADCount - ADCount0Load);
                }
                catch (Exception ex)
                {
                    Utils.HandleException(ex);
                }
            }
        }
        #endregion
		#region Private functions
		/// <summary>
		/// Returns true and the stored touchdown factor through the third out slot when the active
		/// sensor implements IHasTDSensor. Otherwise f1 is 0.0 and the result is false.
		/// </summary>
		private bool GetTouchdownCalibrationParameters(out double f1)
		{
			CondorSigma.ISensorAssembly sa = mu.ActiveSensorAssembly;
			if (sa != null)
			{
                var p = sa.Sensor as CondorSigma.IHasTDSensor;   // check the underlying sensor
				if (p != null)
				{
					double b1, a0, a1;
					p.GetCalibrationDataTouchdownSensor(out b1, out a0, out f1, out a1);
					return true;
				}
			}
			// Reached when there is no active assembly or the sensor lacks touchdown support; the
			// out parameter must still be assigned.
			f1 = 0.0;
			return false;
		}
		/// <summary>
		/// Picks a reference weight in kilograms from the sensor's maximum force, compared against
		/// kg-force limits converted through SiUnitsBase: up to 10 kg-force gives 0.01, below 100
		/// gives 0.1, and anything higher gives 0.5.
		/// </summary>
		private static double GetDefaultTouchdownWeight(double maxForce)
		{
			if (maxForce <= SiUnitsBase.FromKiloGramForce(1.0))	// if max force F_Load of sensor is less or equal 1 kg-force
			{
				return 0.01;    // return 10g
			}
			else if (maxForce < SiUnitsBase.FromKiloGramForce(10.0))	// if max force F_Load of sensor is between 1 and 10 kg-force
			{
				return 0.01;    // return 10g
			}
			else if (maxForce < SiUnitsBase.FromKiloGramForce(100.0))	// if max force F_Load of sensor is between 10 and 100 kg-force
			{
				return 0.1;    // return 100g
			}
			else if (maxForce < SiUnitsBase.FromKiloGramForce(200.0))	// if max force F_Load of sensor is between 100 and 200 kg-force
			{
				return 0.5;    // return 500g
			}
			return 0.5;     // return 500g
		}
		#endregion
		#region EventHandlers: button
		private void btnSet0Load_Click(object sender, RoutedEventArgs e)
		{
            Utils45.OperatorLogSend(this, "btnSet0Load_Click");
            ADCount0Load = mu.TouchdownSensorADCount;
            // Recording zero load can only keep or clear the flag, never set it. With zero 500 and
            // full 800 it stays enabled; re-zeroing at 900 disables it until full load is recorded
            // again.
            CalculateButtonEnabled = CalculateButtonEnabled && ADCountFullLoad > ADCount0Load;
		}
		#endregion
		#region EventHandlers: button
		private void btnSetFullLoad_Click(object sender, RoutedEventArgs e)
		{
            Utils45.OperatorLogSend(this, "btnSetFullLoad_Click");
            try
            {
                ADCountFullLoad = mu.TouchdownSensorADCount;
                // Strictly greater, so equal counts are rejected too; otherwise the span in the
                // calculate step would be zero or negative.
                if (ADCountFullLoad > ADCount0Load)
                {
                    CalculateButtonEnabled = true;
                }
                else
                {
                    CalculateButtonEnabled = false;
                    // Thrown inside the try so that the catch below passes it to
                    // Utils.HandleException; ShowInMessageBox is set on it.
                    throw new MeasurementUnitException(
                        string.Format("The ad count at full load ({0}) should be more than the ad count at zero load ({1}), else you have a hardware problem", ADCountFullLoad, ADCount0Load),
                        ApplicationErrors.CalibrationTouchdownSensorAdCountFullLoadShouldBeLessThanAdCountZeroLoad)
                    {
                        ShowInMessageBox = true,
                    };
                }
            }
            #region catches exceptions
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
            #endregion
		}
		#endregion
		#region EventHandlers: button
		private void btnCalculateCalibrationFactor_Click(object sender, RoutedEventArgs e)
		{
            Utils45.OperatorLogSend(this, "btnCalculateCalibrationFactor_Click");
            try
            {
                // Factor = converted weight / count span. For example, 100 g with counts 500 and
                // 900 gives SiUnitsBase.FromGram(100) / 400.
                CalibrationFactor = SiUnitsBase.FromGram(WeightFullLoadInGram) / (ADCountFullLoad - ADCount0Load);
                // The store button becomes usable only after a factor has been computed.
                btnStoreCalibrationFactor.IsEnabled = true;
            }
            #region catches exceptions
            catch (Exception ex)
            {
                Utils.HandleException(ex);
            }
            #endregion
		}
		#endregion
		#region EventHandlers: button
		private void btnStoreCalibrationFactor_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this, "btnStoreCalibrationFactor_Click");
			try
			{
				CondorSigma.ISensorAssembly sa = mu.ActiveSensorAssembly;
                if (sa != null)
				{
                    var p = sa.Sensor as CondorSigma.IHasTDSensor;   // check the underlying sensor
					if (p != null)
					{
						// Only the third slot carries the factor, the same slot
						// GetTouchdownCalibrationParameters reads f1 from; the other three values
						// are written as 0.0.
						p.SetCalibrationDataTouchdownSensor(0.0, 0.0, CalibrationFactor, 0.0);
						var dialog = new WindowModalPleaseWait(Window.GetWindow(this), "Store calibration parameters", () =>
						                                                                                 	{
																											   // store sensor assembly in serial eeprom
						                                                                                 		try
						                                                                                 		{
						                                                                                 			// Persists the changed assembly while the wait
						                                                                                 			// dialog is shown. f1 is replaced only if this call
						                                                                                 			// does not throw, so the "stored" readout keeps the
						                                                                                 			// old factor on failure.
						                                                                                 			mu.UpdateSensorAssembly(sa);
																												   // backup last calibration factor            
						                                                                                 			f1 = CalibrationFactor; 
						                                                                                 		}
						                                                                                 		catch (Exception ex)
						                                                                                 		{
						                                                                                 			Utils.HandleException(ex);
						                                                                                 		}
						                                                                                 	});
						// Modal, so the click handler returns only after the store action has
						// finished.
						dialog.ShowDialog();
                    }
				}
			}
			#region catches exceptions
			catch (Exception ex)
			{
			    Utils.HandleException(ex);
			}
			#endregion
		}
		#endregion
    }
}
