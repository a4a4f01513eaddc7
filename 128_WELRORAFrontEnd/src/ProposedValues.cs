using System;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.FrontEnd {

    /// <summary>
    /// The proposed settings of the ADC. That is,
    /// The optimal settings that need to be applied to the ADC in order for the attached
    /// sensor element's signal to use as much as possible the full input range.
    ///
    /// Proposal of values that need to be applied to the AD converter's front end in
    /// order for the sensor element or signal to use as much as possible the full input range.
    /// </summary>
    public class ProposedValues : SimpleINotifyPropertyChangedImplementation {

        double _feGain;

        public double FEGain {
            get { return _feGain; }
            set {
                if (_feGain != value) {
                    _feGain = value;
                    OnPropertyChanged(nameof(FEGain));
                }
            }
        }

        double _outputAmplifierGain;

        public double OutputAmplifierGain {
            get { return _outputAmplifierGain; }
            set {
                if (_outputAmplifierGain != value) {
                    _outputAmplifierGain = value;
                    OnPropertyChanged(nameof(OutputAmplifierGain));
                }
            }
        }

        double _gainDAC;

        public double GainDAC {
            get { return _gainDAC; }
            set {
                if (_gainDAC != value) {
                    _gainDAC = value;
                    OnPropertyChanged(nameof(GainDAC));
                }
            }
        }

        double _zeroDACVref;

        public double ZeroDACVref {
            get { return _zeroDACVref; }
            set {
                if (_zeroDACVref != value) {
                    _zeroDACVref = value;
                    OnPropertyChanged(nameof(ZeroDACVref));
                }
            }
        }

        double _xtraGain = 1.0;

        double _optimalGain;

        public double OptimalGain {
            get { return _optimalGain; }
            set {
                if (_optimalGain != value) {
                    _optimalGain = value;
                    OnPropertyChanged(nameof(OptimalGain));
                }
            }
        }

        /// <summary>
        /// Splits the ideal total gain into output amplifier gain, front end gain and gain DAC,
        /// with xtraGain as a fixed factor outside the split. OptimalGain is stored and reported
        /// even when no register values are proposed.
        /// </summary>
        internal void proposeGain (ADCFrontEnd frontEnd, double idealTotalGain, double xtraGain, bool proposeNewGainRegisterValues) {
            OptimalGain = idealTotalGain;
            _xtraGain = xtraGain;
            Utils.ReportProgress(string.Format(CultureInfo.InvariantCulture, "OptimalGain = {0:F2}", OptimalGain));
            if (proposeNewGainRegisterValues) {
                Trace.WriteLine(MethodBase.GetCurrentMethod().Name);
                Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "OptimalGain         = {0,6:F2}", OptimalGain));

                // The output amplifier takes as much of the gain as possible first. For example,
                // an ideal gain of 44 with xtraGain 4.4 asks for 10 before snapping to an
                // available amplifier step.
                OutputAmplifierGain = (idealTotalGain / xtraGain);
                OutputAmplifierGain = ADCFrontEndShared.GetClosestMatchingAmplifierGain(OutputAmplifierGain);
                Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "OutputAmplifierGain = {0,5:F1}", OutputAmplifierGain));

                // The front end gain takes the remainder left by the snapped amplifier gain, so
                // the amplifier must be chosen first.
                FEGain = idealTotalGain / xtraGain / (1.0 * OutputAmplifierGain);
                FEGain = ADCFrontEndShared.GetClosestMatchingFEPgaGainHigherOnly(FEGain);
                Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "FEGain              = {0,5:F1}", FEGain));

                // The gain DAC makes up whatever factor the two stepped gains cannot realise
                // exactly.
                GainDAC = idealTotalGain / xtraGain / (FEGain * OutputAmplifierGain);
                // Keeps the gain DAC inside its usable range of 1/3 to 1. The realizable gain
                // traced below can therefore differ from OptimalGain.
                GainDAC = Math.Min(GainDAC, 1.0);
                GainDAC = Math.Max(GainDAC, 1.0 / 3.0);
                Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "GainDAC             = {0,12:F8}", GainDAC));

                Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "Realizable gain     = {0,6:F2}", OutputAmplifierGain * FEGain * GainDAC));
            }
        }

        /// <summary>
        /// Recomputes the GainDAC from the OptimalGain,
        /// keeping the current FEGain and OutputAmplifierGain.
        ///
        /// *** It assumes the remaining variables in the equations of the "ProposedValues.proposeGain" are correct. ***
        /// </summary>
        internal void proposeGainDACOnly() {
            Trace.WriteLine(MethodBase.GetCurrentMethod().Name);
            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "OptimalGain         = {0,6:F2}", OptimalGain));
            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "OutputAmplifierGain = {0,5:F1}", OutputAmplifierGain));
            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "FEGain              = {0,5:F1}", FEGain));

            // No clamping is applied here, so the result can fall outside the 1/3 to 1 range that
            // proposeGain enforces.
            GainDAC = OptimalGain / _xtraGain / (FEGain * OutputAmplifierGain);
            GainDAC = OptimalGain / _xtraGain / (FEGain * OutputAmplifierGain);
            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "GainDAC             = {0,12:F8}", GainDAC));

            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "Realizable gain     = {0,6:F2}", OutputAmplifierGain * FEGain * GainDAC));
        }

        /// <summary>
        /// Proposes a new ZeroDACVref that moves the output from the current
        /// output voltage to the ideal output value.
        ///
        /// *** Uses the front end's GainDAC, OutputAmplifierGain and ZeroDACVref to compute the new Zero vRef. ***
        /// *** The xtragain should be kept intact, as otherwise the computation will not work properly. ***
        /// </summary>
        /// <param name="frontEnd"></param>
        /// <param name="currentOutputVoltage"></param>
        /// <param name="idealOutputValue"></param>
        /// <param name="xtraGain"></param>
        internal void proposeOffsetFromVoltage(ADCFrontEnd frontEnd, double currentOutputVoltage, double idealOutputValue, double xtraGain) {
            // DAC = (Vdac * Ztotal) + (Vin * Gtotal)
            // => Vin = (DAC - (Vdac * Ztotal)) / Gtotal
            // => Vin = DAC / Gtotal - Vdac * Ztotal / Gtotal
            // => Vin = DAC / Gtotal - Vdac / (Gtotal/Ztotal)
            // => Vin = (DAC / Gtotal) - (Vdac / Gmaxadj)

            double measurementInVoltsWithoutZero = currentOutputVoltage /
                ( frontEnd.GainDAC *
                  frontEnd.OutputAmplifierGain *
                  xtraGain);

            // The ideal output is referred back through the same gain chain as the current
            // reading, so the two values can be subtracted directly.
            double outputVoltageInVoltsWithFEgainTimesGainDACAtUnity = idealOutputValue /
                ( frontEnd.GainDAC *
                  frontEnd.OutputAmplifierGain *
                  xtraGain);

            // Removes the old zero DAC voltage from the referred reading, which leaves only the
            // part caused by the input signal. The new ZeroDACVref then places that signal at the
            // ideal output.
            double zeroDACContribution = measurementInVoltsWithoutZero - frontEnd.ZeroDACVref;
            ZeroDACVref = outputVoltageInVoltsWithFEgainTimesGainDACAtUnity - zeroDACContribution;
        }
    }
}
