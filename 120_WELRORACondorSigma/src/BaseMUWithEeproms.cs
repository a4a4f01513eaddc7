/*
 * Decodes the eeprom events from the measurement unit's receive buffer and passes each one to a
 * handler. The EepromConfig, EepromStored and EepromData handlers store the reply in the fields
 * read by the *Sync wrappers. They hand it to the image store for that chip, and then set
 * waitReadyEeprom to release the waiting sender. EepromCleared is only logged. Event types not
 * handled here go to the base class at their original offset.
 */
using System;
using WELRORA.MeasurementUnitInterface;
using WELRORA.UtilsManaged;
using WELRORA.ImageStoreImpl;
using WELRORA.TesterInterface;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
    public abstract partial class BaseMUWithEeproms : BaseMUWithTypeInfo
    {
        #region Callback

        /// <summary>
        /// Returns the index just past the bytes the event used; i starts right after the minor
        /// command.
        /// </summary>
        public override int ParseMUEvent(byte minorCommand, byte[] data, int i)
        {
            int startIndex = i;
            
            switch ((eventGroupMU) minorCommand)
            {
                case eventGroupMU.EepromCleared:
                    {
                        MuChip chip = (MuChip) data[i++];
                        SensorState sensorStatus = (SensorState) data[i++];
                        HandleMUEventEepromCleared(chip, sensorStatus);
                        return i;
                    }
                case eventGroupMU.EepromConfig:
                    {
                        MuChip chip = (MuChip) data[i++];
                        // Multi-byte fields are 4-byte values read with TesterBitConverter. The
                        // config event takes 14 bytes, so an event starting at i = 10 returns 24.
                        uint size = TesterBitConverter.ToUInt32(data, i);
                        i += 4;
                        uint totallyStored = TesterBitConverter.ToUInt32(data, i);
                        i += 4;
                        uint maxNrOfBytesToSendInOnePackage = TesterBitConverter.ToUInt32(data, i);
                        i += 4;
                        byte byteValueWhenNotInitialized = data[i++];

                        HandleMUEventEepromConfig(chip, size, totallyStored, maxNrOfBytesToSendInOnePackage, byteValueWhenNotInitialized);
                        return i;
                    }
                case eventGroupMU.EepromStored:
                    {
                        MuChip chip = (MuChip) data[i++];
                        uint size = TesterBitConverter.ToUInt32(data, i);
                        i += 4;
                        uint stored = TesterBitConverter.ToUInt32(data, i);
                        i += 4;
                        uint totallyStored = TesterBitConverter.ToUInt32(data, i);
                        i += 4;

                        HandleMUEventEepromStored(chip, size, stored, totallyStored);
                        return i;
                    }
                case eventGroupMU.EepromData:
                    {
                        MuChip chip = (MuChip) data[i++];
                        uint destAddress = TesterBitConverter.ToUInt32(data, i);
                        i += 4;
                        uint n = TesterBitConverter.ToUInt32(data, i);
                        i += 4;

                        // The payload of n bytes follows the 9-byte header and stays in data; the
                        // returned index skips past it.
                        HandleMUEventEepromData(chip, destAddress, data, i, n);
                        i += (int)n;
                        return i;
                    }
            }

            return base.ParseMUEvent(minorCommand, data, startIndex);
        }

        private void HandleMUEventEepromCleared(MuChip chip, SensorState sensorStatus)
        {
            LogReceive(string.Format("{0}({1}, {2})", Utils45.GetNameOfCallingFunction(), chip, sensorStatus));
        }

        private void HandleMUEventEepromConfig(MuChip chip, uint size, uint totallyStored, uint maxNrOfBytesToSendInOnePackage, byte byteValueWhenNotInitialized)
        {
            // Takes one off the reported limit and caps it at 52, e.g. 64 becomes 52 and 40
            // becomes 39; a reported 0 wraps to the maximum uint and is also capped to 52.
            maxNrOfBytesToSendInOnePackage--;
            if (maxNrOfBytesToSendInOnePackage > 52u)
                maxNrOfBytesToSendInOnePackage = 52u;

            eepromConfig = new EepromConfig
            {
                size = size,
                totallyStored = totallyStored,
                maxNrOfBytesToSendInOnePackage = maxNrOfBytesToSendInOnePackage,
                byteValueWhenNotInitialized = byteValueWhenNotInitialized
            };
            // ChiptoImageStore picks this chip's store from imageStores; the same reduced package
            // limit is passed on.
            ImageStoreImpl.ImageStoreImpl imageStore = ImageStoreImpl.ImageStoreImpl.ChiptoImageStore((int)chip, imageStores);
            imageStore.HandleEepromConfig(size, totallyStored, maxNrOfBytesToSendInOnePackage, byteValueWhenNotInitialized);
            if (waitReadyEeprom != null)
                waitReadyEeprom.Set();
        }

        private void HandleMUEventEepromStored(MuChip chip, uint size, uint stored, uint totallyStored)
        {
            if (tsMuCommunication.TraceVerbose)
            {
                LogReceive(string.Format("{0}({1}, size = {2}, stored = {3}, totallyStored = {4})", Utils45.GetNameOfCallingFunction(), chip, size, stored, totallyStored));
            }

            eepromStored = new EepromStored
            {
                size = size,
                stored = stored,
                totallyStored = totallyStored
            };
            ImageStoreImpl.ImageStoreImpl imageStore = ImageStoreImpl.ImageStoreImpl.ChiptoImageStore((int)chip, imageStores);
            imageStore.HandleEepromStored(size, stored, totallyStored);

            if (waitReadyEeprom != null)
                waitReadyEeprom.Set();
        }

        private void HandleMUEventEepromData(MuChip chip, uint destAddress, byte[] data, int i, uint n)
        {
            if (tsMuCommunication.TraceVerbose)
            {
                LogReceive(string.Format("{0}({1}, destAddress = {2,5}, n = {3})", Utils45.GetNameOfCallingFunction(), chip, destAddress, n));
            }

            // Checks that the claimed payload lies within the received buffer before it is kept or
            // copied.
            if (i + n > data.Length)
                throw new EepromException("Data format error", ApplicationErrorsStorage.ERR_EEPROM_INVALID_BINARY_DATA);

            eepromData = new EepromData
            {
                destAddress = destAddress,
                data = data,
                i = i,
                n = n        // we cannot simply copy 'n' bytes from 'data' to 'eepromData.data' because
                             // 'data' is a buffer that can contain responses from various addresses, not necessarily
                             // all contiguous and not necessarily relevant to the current request.
            };

            // A non-null serialNumberBytes means FlashGetSerialNumber is waiting, so the bytes go
            // there and the image store does not see them.
            if (serialNumberBytes != null)
            {
                Buffer.BlockCopy(data, i, serialNumberBytes, 0, (int)n);
            }
            else
            {
                ImageStoreImpl.ImageStoreImpl imageStore = ImageStoreImpl.ImageStoreImpl.ChiptoImageStore((int)chip, imageStores);
                imageStore.HandleEepromData(destAddress, data, i, n);
            }

            if (waitReadyEeprom != null)
                waitReadyEeprom.Set();
        }

        #endregion
    }
}
