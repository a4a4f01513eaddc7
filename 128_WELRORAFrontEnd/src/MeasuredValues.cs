using WELRORA.UtilsManaged45;

namespace WELRORA.FrontEnd {

    /// <summary>
    /// Values that have been retrieved from the current (possibly unsaved) settings of the ADC,
    /// that is, the values that have been read back from the ADC, or that have been obtained
	/// by reading back the ADC and rescaling of the values read back.
    /// </summary>
    public class MeasuredValues : SimpleINotifyPropertyChangedImplementation {

        double _adcOutputInADCounts;

        public double ADCOutputInADCounts {
            get { return _adcOutputInADCounts; }
            set {
                if (_adcOutputInADCounts != value) {
                    _adcOutputInADCounts = value;
                    OnPropertyChanged(nameof(ADCOutputInADCounts));
                }
            }
        }

        double _adcOutputInPercentage;

        public double ADCOutputInPercentage {
            get { return _adcOutputInPercentage; }
            set {
                if (_adcOutputInPercentage != value) {
                    _adcOutputInPercentage = value;
                    OnPropertyChanged(nameof(ADCOutputInPercentage));
                }
            }
        }

        double _adcOutputInVolt;

        public double ADCOutputInVolt {
            get { return _adcOutputInVolt; }
            set {
                if (_adcOutputInVolt != value) {
                    _adcOutputInVolt = value;
                    OnPropertyChanged(nameof(ADCOutputInVolt));
                }
            }
        }

        /// <summary>
        /// Derives percentage and volts from one raw reading. For example, 32768 counts with
        /// MaxADCount 65536 and vRef 2.5 give 50 % and 1.25 V. A MaxADCount of zero yields infinity
        /// or NaN.
        /// </summary>
        internal void UpdateADCountDependencies (double ADCount, double vRef, int MaxADCount) {
            // This must be set first, because the next two lines read the property back. Each
            // property raises a change notification only when its value actually changes.
            ADCOutputInADCounts = ADCount;
            ADCOutputInPercentage = ADCOutputInADCounts * 100.0 / (MaxADCount);
            ADCOutputInVolt = (ADCOutputInADCounts * vRef) / (MaxADCount);
        }
    }
}
