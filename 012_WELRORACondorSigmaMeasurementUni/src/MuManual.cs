/*
 * Part of MU with two helpers for the sensor front-ends. SetOutputVoltage checks the requested
 * voltage, picks an output amplifier gain and zero-DAC reference on a local ADCFrontEnd, and
 * writes three of its registers to the sensor under the front-end communication lock.
 * GetTemperatures reads the temperature at each assembly position and joins the results into one
 * line.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using WELRORA.CondorSigma;
using WELRORA.MeasurementUnitInterface;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigmaMeasurementUnits
{
    /// <summary>
    /// Implementation of a measurement unit with the various variable kinds of sensors
    /// </summary>
    public sealed partial class MU
    {
        private void SetOutputVoltage(SensorId sensorId, double voltage)
        {
            // Accepted voltages run from 0 to 4.096 V inclusive; anything else throws before any
            // register is touched.
            const double range = 4.096;
            const double halfrange = 2;

            if (voltage < 0 || voltage > range)
                throw new ArgumentOutOfRangeException("voltage", voltage, string.Format(CultureInfo.InvariantCulture, "The voltage should be between 0 and {0} [V]", range));

            var AdcFrontEnd = new FrontEnd.ADCFrontEnd();

            AdcFrontEnd.Reg01_ZeroDAC = 0x1A00;
            AdcFrontEnd.Reg02_GainDAC = 0x5FDF;
            AdcFrontEnd.Reg03_RefLin = 0x500;
            AdcFrontEnd.Reg04_GainVosCfg1 = 0x6000;
            AdcFrontEnd.Reg05_Cfg2OverUnder = 0x0;
            AdcFrontEnd.Reg02_GainDAC = 0x0001;

            // Gain bands: below 2 V gain 2, below 3 V gain 3, otherwise 4.5, and the zero-DAC
            // reference is voltage divided by gain; for example 2.5 V gives gain 3 and about 0.833
            // V, and 4.096 V gives gain 4.5 and about 0.910 V.
            if (voltage < (1 * halfrange))
            {
                AdcFrontEnd.OutputAmplifierGain = 2;
                AdcFrontEnd.ZeroDACVref = voltage / AdcFrontEnd.OutputAmplifierGain;
            }
            else if (voltage < (1.5 * halfrange))
            {
                AdcFrontEnd.OutputAmplifierGain = 3;
                AdcFrontEnd.ZeroDACVref = voltage / AdcFrontEnd.OutputAmplifierGain;
            }
            else
            {
                AdcFrontEnd.OutputAmplifierGain = 4.5;
                AdcFrontEnd.ZeroDACVref = voltage / AdcFrontEnd.OutputAmplifierGain;
            }

            // The lock keeps the three register writes together, so other front-end traffic that
            // takes syncObjectFECommunication cannot interleave with them.
            lock (syncObjectFECommunication)
            {
                SendCommandMUSetSensorSpecialRegisterValue(sensorId, FrontEndRegister.Reg01_ZeroDAC, AdcFrontEnd.Reg01_ZeroDAC);
                SendCommandMUSetSensorSpecialRegisterValue(sensorId, FrontEndRegister.Reg02_GainDAC, AdcFrontEnd.Reg02_GainDAC);
                SendCommandMUSetSensorSpecialRegisterValue(sensorId, FrontEndRegister.Reg04_GainVosCfg1, AdcFrontEnd.Reg04_GainVosCfg1);
            }
        }

        [TestOkCallableFunction(TestOkGroups.MeasurementUnit)]
        public string GetTemperatures()
        {
            var temperatures = new StringBuilder();

            // Produces entries such as "0 = 23.50 [°C], 1 = xx.xx [°C]", one for each index from 0
            // to MaxNrOfAssemblies - 1, with each index cast to a SensorId.
            for (var i = 0; i < MaxNrOfAssemblies; i++)
            {
                if (i != 0) temperatures.Append(", ");
                // Only BogusTemperatureMeasurementException is caught: it is handled and shown as
                // xx.xx, while any other exception leaves the method.
                try
                {
                    ushort temperatureRaw;
                    var temperature = RetrieveSensorTemperature((SensorId)i, out temperatureRaw);
                    temperatures.AppendFormat(CultureInfo.InvariantCulture, "{0} = {1:F2} [°C]", i, temperature);
                }
                catch (WELRORA.SigmaInterfaces.BogusTemperatureMeasurementException ex)
                {
                    ex.HandleException(false);
                    temperatures.AppendFormat(CultureInfo.InvariantCulture, "{0} = {1} [°C]", i, "xx.xx");
                }
            }

            return temperatures.ToString();
        }

    }
}
