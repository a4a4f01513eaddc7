/*
 * Adds a production self-test for a sensor EEPROM to the MU class, and explicitly implements the
 * IMeasurementUnit and IFrontEndCommunicator members by forwarding them to the class's own
 * members. TestFlash writes a time-of-day string as the serial number and reads it back. It then
 * pushes that EEPROM section, reads again and restores the original serial. It throws
 * MuProductionTestException if either read-back does not match.
 */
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
        //================================================================================

        [UtilsManaged.TestOkCallableFunctionAttribute(UtilsManaged.TestOkGroups.AllModules)]
        public string TestFlash(string frontEndIndexString)
        {
            // int.Parse throws on a non-numeric argument. The index is added to EepromSensor0, so
            // "2" selects the chip two positions after EepromSensor0.
            int frontEndIndex = int.Parse(frontEndIndexString);
            var muChip = (MuChip)(byte)((byte)MeasurementUnitInterface.MuChip.EepromSensor0 + frontEndIndex);

            string originalSerial = FlashGetSerialNumber(muChip);
            var time=DateTime.Now.ToString("HH:mm:ss");
            // The test value must differ from the stored serial, or a failed write could not be
            // told apart from a successful one. Switching the separator from colons to dashes
            // gives a different string.
            if (time==originalSerial) {
                time=DateTime.Now.ToString("HH-mm-ss");
            }

            SendCommandMURebuildCacheSync(muChip);

            FlashSerialNumber(muChip, time);
            string resultSerial = FlashGetSerialNumber(muChip);
            if (time != resultSerial) {
                throw new MuProductionTestException(string.Format("Programming {0} failed", muChip), ApplicationErrors.ProductionTestException);
            }

            // Pushes only the serial-number section: it starts at that section's offset and is as
            // long as the test string, which is eight characters in either format.
            SendCommandMUPushSectionEepromDataSync(muChip, (uint)SensorConstants.offsetToSerialNumber, (uint)time.Length);
            SendCommandMURebuildCacheSync(muChip);
            resultSerial = FlashGetSerialNumber(muChip);

            System.Diagnostics.Trace.WriteLine("Restoring previous serial number");
            // The original serial is written back whether or not the second read matched. The
            // check on that earlier read is made only after the restore.
            FlashSerialNumber(muChip, originalSerial);
            SendCommandMUPushSectionEepromDataSync(muChip, (uint)SensorConstants.offsetToSerialNumber, (uint)time.Length);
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
