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
        /// <summary>
        /// Sets a sensor's front-end output voltage by picking an output amplifier gain for the
        /// requested voltage and setting the zero DAC reference to voltage / gain. Only the Zero,
        /// Gain and G2Offset registers are sent to the unit.
        /// </summary>
        private void SetOutputVoltage(SensorId sensorId, double voltage)
        {
            const double range = 4.096;
            const double halfrange = 2;

            // Accepted range is 0 to 4.096 V inclusive. Anything outside it throws before any
            // register is touched.
            if (voltage < 0 || voltage > range)
                throw new ArgumentOutOfRangeException("voltage", voltage, string.Format(CultureInfo.InvariantCulture, "The voltage should be between 0 and {0} [V]", range));

            var AdcFrontEnd = new FrontEnd.ADCFrontEnd();

            AdcFrontEnd.Reg01_ZeroDAC = 0x1A00;
            AdcFrontEnd.Reg02_GainDAC = 0x5FDF;
            AdcFrontEnd.Reg03_RefLin = 0x500;
            AdcFrontEnd.Reg04_GainVosCfg1 = 0x6000;
            AdcFrontEnd.Reg05_Cfg2OverUnder = 0x0;
            AdcFrontEnd.Reg02_GainDAC = 0x0001;

            // Bands, with halfrange = 2: below 2 V the gain is 2, from 2 V to below 3 V it is 3,
            // and from 3 V up it is 4.5. For example, 1 V gives 0.5 V on the zero DAC reference
            // and 3.5 V gives about 0.778 V.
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

            // The three writes are done under the front-end lock so that other code taking the
            // same lock cannot interleave its commands with them.
            lock (syncObjectFECommunication)
            {
                SendCommandMUSetSensorSpecialRegisterValue(sensorId, FrontEndRegister.Zero, AdcFrontEnd.Reg01_ZeroDAC);
                SendCommandMUSetSensorSpecialRegisterValue(sensorId, FrontEndRegister.Gain, AdcFrontEnd.Reg02_GainDAC);
                SendCommandMUSetSensorSpecialRegisterValue(sensorId, FrontEndRegister.G2Offset, AdcFrontEnd.Reg04_GainVosCfg1);
            }
        }

        /// <summary>
        /// Returns one entry per assembly index, from 0 up to MaxNrOfAssemblies - 1, separated by
        /// commas, e.g. "0 = 25.31 [°C], 1 = xx.xx [°C]".
        /// </summary>
        [TestOkCallableFunction(TestOkGroups.MeasurementUnit)]
        public string GetTemperatures()
        {
            var temperatures = new StringBuilder();

            for (var i = 0; i < MaxNrOfAssemblies; i++)
            {
                if (i != 0) temperatures.Append(", ");
                try
                {
                    ushort temperatureRaw;
                    var temperature = RetrieveSensorTemperature((SensorId)i, out temperatureRaw);
                    temperatures.AppendFormat(CultureInfo.InvariantCulture, "{0} = {1:F2} [°C]", i, temperature);
                }
                catch (WELRORA.SigmaInterfaces.BogusTemperatureMeasurementException ex)
                {
                    // A bogus reading is reported without rethrowing and shown as xx.xx, so the
                    // remaining indexes are still read. Other exception types propagate.
                    ex.HandleException(false);
                    temperatures.AppendFormat(CultureInfo.InvariantCulture, "{0} = {1} [°C]", i, "xx.xx");
                }
            }

            return temperatures.ToString();
        }

        /// <summary>
        /// The front-end index must be an integer string, or int.Parse throws. The chip is 10 +
        /// index, so "2" selects chip value 12. The stored serial number is replaced by a time
        /// string, read back, and then the original is written back.
        /// </summary>
        [TestOkCallableFunction(TestOkGroups.MeasurementUnit)]
        public string TestFlash(string frontEndIndexString)
        {
            var frontEndIndex = int.Parse(frontEndIndexString);

            MuChip chip = (MuChip)(10 + frontEndIndex);

            //Backup current serial number
            var serialNumber = FlashGetSerialNumber(chip);
            //We need a dynamic serialnumber
            var testString = DateTime.Now.ToString("HH:mm:ss");
            // The test string must differ from the stored serial, otherwise reading it back would
            // not prove the write took place.
            if (testString == serialNumber)
                testString = DateTime.Now.ToString("HH-mm-ss");

            //Erase sectors and EEPROM
            SendCommandMURebuildCacheSync(chip);
            //Program new serial number
            FlashSerialNumber(chip, testString);
            //Verify new serial number
            string currentSerialNumber = FlashGetSerialNumber(chip);
            if (testString != currentSerialNumber)
                throw new MuProductionTestException(String.Format("Programming {0} failed", chip), ApplicationErrors.ProductionTestException);

            //Write it also from EEPROM towards flash, this also erases flash
            SendCommandMUPushSectionEepromDataSync(chip, (uint)SensorConstants.offsetToSerialNumber, (uint)testString.Length);

            //Erase sectors and EEPROM again with separate cmd
            SendCommandMURebuildCacheSync(chip);
            //Finally read again
            currentSerialNumber = FlashGetSerialNumber(chip);

            //Restore original serial number
            Trace.WriteLine("Restoring previous serial number");
            // The original serial is restored before the second readback is checked, so it is
            // written back even when that check then throws.
            FlashSerialNumber(chip, serialNumber);
            //Write it also from EEPROM towards flash, this also erases flash
            SendCommandMUPushSectionEepromDataSync(chip, (uint)SensorConstants.offsetToSerialNumber, (uint)testString.Length);


            //Verify new serial number
            if (testString != currentSerialNumber)
                throw new MuProductionTestException(String.Format("Flashing {0} failed", chip), ApplicationErrors.ProductionTestException);

            return String.Format("Wrote '{0}' in to flash and read it back successfully", testString);
        }
    }
}
