using System;
using System.Linq;
using System.Text;
using WELRORA.FrontEnd;
using WELRORA.ImageStoreImpl;
using WELRORA.MeasurementUnitInterface;
using WELRORA.SensorAssemblies;
using WELRORA.SigmaInterfaces;
using Xunit;

/// <summary>
/// A sensor assembly keeps its configuration on the EEPROM of the sensor: the front-end
/// registers in the first 128 bytes and the configuration XML (SensorAssembly.GetConfigAsBytes)
/// compressed behind the serial number. SensorAssembly and the sensors implement interfaces with
/// WPF types, which Mono cannot load, so the configuration bytes are written here as
/// GetConfigAsBytes gives them and the tests go through the store and the front-end image beneath.
/// </summary>
public class SensorAssemblyEepromTests
{
    /// <summary>
    /// The test's own in-memory sensor EEPROM behind the device commands, answering as the
    /// measurement unit's events do.
    /// </summary>
    private class InMemorySensorEeprom : IDeviceWithCommandsForFlashingEeprom
    {
        public readonly byte[] Memory = Enumerable.Repeat(byte.MaxValue, SensorConstants.sizeOfSensorEeprom).ToArray();
        public ImageStoreImpl Store;

        public void GetEepromConfig(int chip) => Store.HandleEepromConfig((uint)Memory.Length, 0, 52, byte.MaxValue);
        public void RetrieveEepromData(int chip, uint n, uint destAddress) => Store.HandleEepromData(destAddress, Memory, (int)destAddress, Math.Min(n, 52u));
        public void StoreEepromData(int chip, uint sourceAddress, uint destAddress, uint n, byte[] data)
        {
            Buffer.BlockCopy(data, (int)sourceAddress, Memory, (int)destAddress, (int)n);
            Store.HandleEepromStored((uint)Memory.Length, n, 0);
        }
        public void ClearEeprom(int chip) { }
        public void FlushEepromData(int chip, uint destinationAddress, uint n) { }
    }

    private static ImageStoreForSensorAssembly Over(InMemorySensorEeprom eeprom)
    {
        var store = new ImageStoreForSensorAssembly("Sensor 1", (int)MuChip.EepromSensor0, eeprom);
        eeprom.Store = store;
        return store;
    }

    private static readonly byte[] configuration = Encoding.UTF8.GetBytes(
        "<SensorAssembly type=\"WELRORA.CondorSigma.SensorAssembly\"><Disabled>False</Disabled><ClampCalibrationRequired>True</ClampCalibrationRequired>" +
        "<Sensor type=\"WELRORA.CondorSigmaSensor.PullSensor\"><Name>Pull 10 kg</Name><SerialNumber>12345678</SerialNumber><MaxValue>98.0665</MaxValue></Sensor></SensorAssembly>");

    [Fact]
    public void ConfigurationAndFrontEndStoredOnTheSensorEepromReadBack()
    {
        var eeprom = new InMemorySensorEeprom();
        var frontEnd = new ADCFrontEndEeprom { InternalVRef = 2.5, OutputAmplifierGain = 6.0, FrontEndPGAGain = 16.0, Reg06_Bit01_00_TempADCResolutionSelect = EnTempADCResolutionSelect.RES_16bits };

        Over(eeprom).StoreFrontEndData(frontEnd.ToBytes());
        Over(eeprom).Store(configuration);

        var store = Over(eeprom);
        Assert.Equal(configuration, store.Retrieve());
        ADCFrontEndEeprom readBack = ADCFrontEndEeprom.ToADCFrontEndEeprom(store.RetrieveFrontEndData());
        Assert.Equal(frontEnd, readBack);
        Assert.Equal(2.5, readBack.InternalVRef);
        Assert.Equal(16.0, readBack.FrontEndPGAGain);
    }

    [Fact]
    public void ConfigurationTooLargeForTheEepromIsRefusedBeforeWriting()
    {
        var eeprom = new InMemorySensorEeprom();
        var incompressible = new byte[SensorConstants.sizeOfSensorEeprom];
        new Random(1).NextBytes(incompressible);

        Assert.Throws<EepromHardwareException>(() => Over(eeprom).Store(incompressible));
        Assert.All(eeprom.Memory, b => Assert.Equal(byte.MaxValue, b));
    }
}
