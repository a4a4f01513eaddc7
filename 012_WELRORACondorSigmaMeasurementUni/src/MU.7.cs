using WELRORA.MeasurementUnitInterface;
using WELRORA.SigmaInterfaces;
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using WELRORA.CondorSigma;
using WELRORA.FrontEnd;
using WELRORA.SharedClasses;
using Utils = WELRORA.UtilsManaged.Utils;

namespace WELRORA.CondorSigmaMeasurementUnits {
/// <summary>
/// A MU that is both a sensor holder and a force sensor
/// </summary>
public sealed partial class MU : BaseMU
{
    /// <summary>
    /// Writes one sensor's front-end output voltage. The voltage must lie in 0..4.096 V inclusive.
    /// </summary>
    void SetOutputVoltage(SensorId sensorId, double voltage)
    {
        if (voltage<0 || voltage>4.096)
        {
            throw new ArgumentOutOfRangeException("voltage", (object)voltage,
                                   string.Format(CultureInfo.InvariantCulture,
                                                 "The voltage should be between 0 and {0} [V]",
                                                 4.096));
        }

        var adc = new ADCFrontEnd
                      {
                          Reg01_ZeroDAC = 6656,
                          Reg02_GainDAC = 24543,
                          Reg03_RefLin = 1280,
                          Reg04_GainVosCfg1 = 24576,
                          Reg05_Cfg2OverUnder = 0,
        };
        adc.Reg02_GainDAC = 1;

        // Picks the amplifier gain by voltage band, so ZeroDACVref stays below 1 V. For example,
        // 1.5 V gives gain 2 and 0.75 V, 2.5 V gives gain 3 and 0.833 V, and 4.096 V gives gain
        // 4.5 and 0.910 V.
        if (voltage < 2)
        {
            adc.OutputAmplifierGain = 2.0;
            adc.ZeroDACVref = voltage / adc.OutputAmplifierGain;
        }
        else if (voltage < 3)
        {
            adc.OutputAmplifierGain = 3.0;
            adc.ZeroDACVref = voltage / adc.OutputAmplifierGain;
        }
        else
        {
            adc.OutputAmplifierGain = 4.5;
            adc.ZeroDACVref = voltage / adc.OutputAmplifierGain;
        }

        // Holding the front-end lock keeps the three register writes together, so other front-end
        // traffic on the same lock cannot interleave with them.
        lock (syncObjectFECommunication)
        {
            SendCommandMUSetSensorSpecialRegisterValue(sensorId,
                                              FrontEndRegister.RegZeroDAC,
                                              adc.Reg01_ZeroDAC);
            SendCommandMUSetSensorSpecialRegisterValue(
                sensorId,
                FrontEndRegister.RegGainDAC, adc.Reg02_GainDAC);
            SendCommandMUSetSensorSpecialRegisterValue(
                sensorId,
                FrontEndRegister.RegGainVos1, adc.Reg04_GainVosCfg1);
        }
    }

        [UtilsManaged.TestOkCallableFunctionAttribute(UtilsManaged.TestOkGroups.AllModules)]
        public string GetTemperatures()
        {
            var sb = new StringBuilder();
            for (int n = 0; n < MaxNrOfAssemblies; ++n) {
                if (n != 0) {
                    sb.Append(", ");
                }

                // A bogus reading only marks its own slot with xx.xx, and the loop goes on to the
                // next one. Any other exception propagates and ends the whole call.
                try {
                    ushort bits;
                    double temp = RetrieveSensorTemperature((SensorId)(byte)n, out bits);
                    sb.AppendFormat(CultureInfo.InvariantCulture, "{0} = {1:F2} [°C]", n, temp);
                } catch (BogusTemperatureMeasurementException exception) {
                    UtilsManaged.Utils.HandleException(exception, false);
                    sb.AppendFormat(CultureInfo.InvariantCulture, "{0} = xx.xx [°C]", n);
                }
            }

            return sb.ToString();
        }

        //================================================================================

        [UtilsManaged.TestOkCallableFunctionAttribute(UtilsManaged.TestOkGroups.AllModules)]
        public string TestFlash(string frontEndIndexString)
        {
            // Index 0 selects RFE1 and each further index selects the next chip in the enum.
            // int.Parse throws on non-numeric text.
            int frontEndIndex = int.Parse(frontEndIndexString);
            var muChip = (MuChip)(byte)((byte)MeasurementUnitInterface.MuChip.RFE1 + frontEndIndex);

            string originalSerial = FlashGetSerialNumber(muChip);
            var time=DateTime.Now.ToString("HH:mm:ss");
            // The test value must differ from the stored serial, or the readback could not prove
            // that a write happened.
            if (time==originalSerial) {
                time=DateTime.Now.ToString("HH-mm-ss");
            }

            SendCommandMURebuildCacheSync(muChip);

            FlashSerialNumber(muChip, time);
            string resultSerial = FlashGetSerialNumber(muChip);
            if (time != resultSerial) {
                throw new MuProductionTestException(string.Format("Programming {0} failed", muChip), ApplicationErrors.ProductionTestException);
            }

            // Pushes only the serial-number section, with the length of the test string.
            SendCommandMUPushSectionEepromDataSync(muChip, SensorConstants.offsetToSerialNumber, (uint)time.Length);
            SendCommandMURebuildCacheSync(muChip);
            resultSerial = FlashGetSerialNumber(muChip);

            System.Diagnostics.Trace.WriteLine("Restoring previous serial number");
            // The original serial is restored before the check below throws, so a failed check
            // still writes the old serial back.
            FlashSerialNumber(muChip, originalSerial);
            SendCommandMUPushSectionEepromDataSync(muChip, SensorConstants.offsetToSerialNumber, (uint)time.Length);
            if (time != resultSerial) {
                throw new MuProductionTestException(string.Format("Flashing {0} failed", muChip), 
                    ApplicationErrors.ProductionTestException);
            }

            return string.Format("Wrote '{0}' in to flash and read it back successfully", time);
        }

    #region IMeasurementUnit Members

    #region Implementation of IMeasurementUnit

    string IMeasurementUnit.SerialNumber {
        get { return SerialNumber; }
    }

    bool IMeasurementUnit.ConfigIsDirty {
      get {return ConfigIsDirty;}
    }

    void IMeasurementUnit.Copy(IMuCommandParser muCandidate) {
      base.Copy(muCandidate);
    }

    void IMeasurementUnit.SetExternalClampingProvider(in IClampingProvider clampingProvider) {
      SetExternalClampingProvider(in clampingProvider);
    }

    #region Implementation of IFrontEndCommunicator

    object IFrontEndCommunicator.syncObjectFECommunication {
      get {return syncObjectFECommunication;}
    }

    #endregion

    #endregion
    #endregion
  }
}
