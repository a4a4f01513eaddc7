/*
 * Reads and writes a sensor EEPROM image laid out in three regions: 128 bytes of fixed front-end
 * configuration at the start, a serial number at SensorConstants.offsetToSerialNumber, and
 * compressed sensor configuration from SensorConstants.offsetToFreelyProgrammableData up to
 * sizeOfSensorEeprom. The Store and Retrieve overrides pass through the compression layer, so
 * callers hand in and get back uncompressed configuration bytes. The front-end methods move the
 * first 128 bytes raw through the base store. Read fetches the image once and decodes both the
 * front-end block and a SensorAssembly, reporting decode failures instead of throwing them.
 */
using System;
using System.Linq;
using WELRORA.ImageStoreImpl;
using WELRORA.CondorSigma;
using WELRORA.SigmaInterfaces;
using WELRORA.BaseClasses;
using WELRORA.UtilsManaged;
using System.Diagnostics;
using WELRORA.TesterInterface;
using WELRORA.MeasurementUnitInterface;
using WELRORA.FrontEnd;

namespace WELRORA.SensorAssemblies
{
	public class ImageStoreForSensorAssembly : ImageStoreForRawData, IImageStoreForFrontEndData 
	{
		public ImageStoreForSensorAssembly(String name, Int32 chip, IDeviceWithCommandsForFlashingEeprom device) :
			base(name, chip, device)
		{
		}

        public void StoreSensorConfigurationData(Byte[] data)
        {
            // Compression comes first, so the capacity limit applies to the compressed size: with
            // an offset of 128 and 900 compressed bytes, 1028 must not exceed GetMaxCapacity().
            Byte[] compressedData = WELRORA.ByteDataStore.BaseStore.CompressByteArrayForEeprom(data);
            Int32 maxCapacity = GetMaxCapacity();
            Int32 requiredCapacity = SensorConstants.offsetToFreelyProgrammableData + compressedData.Length;
            if (requiredCapacity > maxCapacity)
            {
                String message = String.Format("Attempt to store {0} bytes in a eeprom of size {1}",
                    requiredCapacity,
                    maxCapacity);
                throw new EepromHardwareException(message);
            }
            // This calls base.Store rather than the Store override, which would compress the data
            // again and reject the non-zero offset.
            base.Store(compressedData, SensorConstants.offsetToFreelyProgrammableData);
        }

        /// <summary>
        /// Expects a whole image of at least sizeOfSensorEeprom bytes, otherwise BlockCopy throws;
        /// everything from the configuration offset to the end goes to the decompressor.
        /// </summary>
        private static Byte[] RetrieveSensorConfigurationData(Byte[] wholeEeprom)
        {
            // get the data from the eeprom for the sensor
            Byte[] configurationData = new Byte[SensorConstants.sizeOfSensorEeprom - SensorConstants.offsetToFreelyProgrammableData];
            Buffer.BlockCopy(wholeEeprom, SensorConstants.offsetToFreelyProgrammableData, configurationData, 0, configurationData.Length);

            // uncompress the data
            Byte[] uncompressedConfigurationData = WELRORA.ByteDataStore.BaseStore.DecompressByteArrayFromEeprom(configurationData);
            return uncompressedConfigurationData;
        }

        public static void ReadSensorBinFile(String file)
        {
            Byte[] wholeEeprom = System.IO.File.ReadAllBytes(file);
            WriteWholeSensorEeprom(wholeEeprom);
        }

        /// <summary>
        /// Decodes the image into a fresh SensorAssembly through SetConfigFromBytes, then reports
        /// progress.
        /// </summary>
        private static void WriteWholeSensorEeprom(Byte[] wholeEeprom)
        {
            // create ADCEepromBlock
            Byte[] fixedConfigData = new Byte[128];
            Array.Copy(wholeEeprom, 0, fixedConfigData, 0, fixedConfigData.Length);

            // create serialNumerClass
            Byte[] serialNoArray = new Byte[SensorConstants.sizeSerialNumber];
            Buffer.BlockCopy(wholeEeprom, SensorConstants.offsetToSerialNumber, serialNoArray, 0, serialNoArray.Length);

            // get the data from the eeprom for the sensor
            Byte[] sensorData = RetrieveSensorConfigurationData(wholeEeprom);
            Trace.WriteLine(TesterBitConverter.ByteArrayToString(sensorData));

            // create sensorAssembly
            SensorAssembly sensorAssembly = new SensorAssembly();
            sensorAssembly.SetConfigFromBytes(sensorData, true);

            Utils.ReportProgress("Sensor eeprom written");
        }

        /// <summary>
        /// The array from the base store is decoded from the fixed configuration offset, so it must
        /// contain the whole image.
        /// </summary>
        public override Byte[] Retrieve(Int32 offset = 0)
        {
            Byte[] rawData = base.Retrieve(offset);
            return RetrieveSensorConfigurationData(rawData);
        }
        public override void Store(Byte[] data, Int32 offset = 0)
		{
            // The data always lands at the fixed configuration offset, so only a zero offset from
            // the caller makes sense here.
            if (offset != 0)
                throw new SensorAssemblyException("non zero offset not implemented for this storage implementation", SensorAssemblyErrors.OffsetMustBeZero);

            StoreSensorConfigurationData(data);
        }

        public Byte[] Read(Int32 sensorIndex, out SensorAssembly sensorAssembly, out ADCFrontEndEeprom eeprom)
		{
			// Both outputs start as null so that a part that fails to decode stays null for the
			// caller.
			sensorAssembly = null;
			eeprom = null;
			Byte[] wholeEeprom = base.Retrieve(0);
			Trace.Assert(wholeEeprom.Length == SensorConstants.sizeOfSensorEeprom);
			// Create ADC eeprom
			try
			{
				Byte[] fixedConfigData = new Byte[128];
				Buffer.BlockCopy(wholeEeprom, 0, fixedConfigData, 0, fixedConfigData.Length);
				eeprom = ADCFrontEndEeprom.ToADCFrontEndEeprom(fixedConfigData);
			}
			catch (ADCFrontEndEepromDataFormatException exc)
			{
				Utils.ReportError(
					new ErrorReadingSensorDataException(
						String.Format("Sensor {0} should be configured", 1 + sensorIndex),
						exc),
					true, false);
			}
			try
			{
				Byte[] serialNoArray = new Byte[SensorConstants.sizeSerialNumber];
				Buffer.BlockCopy(wholeEeprom, SensorConstants.offsetToSerialNumber, serialNoArray, 0, serialNoArray.Length);

				Byte[] configurationData = RetrieveSensorConfigurationData(wholeEeprom);

                SensorAssembly newSensorAssembly = new SensorAssembly();
				newSensorAssembly.SetConfigFromBytes(configurationData, true);
				// Assigned only after SetConfigFromBytes succeeds.
				sensorAssembly = newSensorAssembly;
			}
			catch (WELRORA.ByteDataStore.NotInitializedException exc)
			{
				Utils.ReportError(
					new ErrorReadingSensorDataException(
						String.Format("Sensor {0} should be configured", 1 + sensorIndex),
						exc),
					true, false);
			}
			// The raw image is returned whether or not decoding succeeded.
			return wholeEeprom;
        }

		public Byte[] RetrieveFrontEndData()
		{
			Byte[] wholeEeprom = base.Retrieve(0);

			Byte[] fixedConfigData = new Byte[128];
            Array.Copy(wholeEeprom, 0, fixedConfigData, 0, fixedConfigData.Length);
			return fixedConfigData;
		}

		public void StoreFrontEndData(Byte[] data)
		{
			// Written raw at offset 0 through the base store, without compression.
			Trace.Assert(data.Length == 128);
            base.Store(data, 0);
		}
    }
}
