/*
 * Compares expected bytes with bytes read back and turns each kind of mismatch into an exception
 * carrying a ProgramToolFailure error. The method returns normally only when the arrays match.
 */
using System.Diagnostics;
using WELRORA.Interfaces;
using WELRORA.ResultCodesCore;
using WELRORA.UtilsManaged;

namespace WELRORA.Lib
{
    public static class ErrorHandlingUtils
    {
        /// <summary>
        /// a1 is the expected data and a2 the read-back data. The checks run in order (null, then
        /// length, then content), so each message names the first problem found.
        /// </summary>
        public static void ArraysEqualWithExceptions(byte[] a1, byte[] a2)
        {
            Trace.Assert(a1 != null);

            if (a2 == null)
            {
                ErrorMsgExtended errorMsgExtended = new ErrorMsgExtended
                {
                    enError = EnError.ProgramToolFailure,
                    ErrorString = "nothing received"
                };
                throw new FlashEepromException(errorMsgExtended);
            }

            if (a1.Length != a2.Length)
            {
                ErrorMsgExtended errorMsgExtended = new ErrorMsgExtended
                {
                    enError = EnError.ProgramToolFailure,
                    ErrorString = string.Format("expected {0} bytes while verifying, retrieved {1} bytes",
                    a1.Length, a2.Length)
                };
                throw new FlashEepromException(errorMsgExtended);
            }

            if (!Utils.ArraysEqual(a1, a2))
            {
                // we look if the whole eeprom is FF
                bool anyNotEmpty = false;
                // Any byte other than 0xff means the read-back held real data. If every byte is
                // 0xff, the method raises the separate possibly-write-protected exception instead
                // of the generic one.
                foreach (var b in a2)
                {
                    if (b != 0xff)
                    {
                        anyNotEmpty = true;
                        break;
                    }
                }
                if (!anyNotEmpty)
                {
                    ErrorMsgExtended errorMsgExtended = new ErrorMsgExtended
                    {
                        enError = EnError.ProgramToolFailure,
                        ErrorString = string.Format("The eeprom appears completely erased")
                    };
                    throw new FlashEepromMaybeWriteProtectedException(errorMsgExtended);
                }
                ErrorMsgExtended errorMsgExtended2 = new ErrorMsgExtended
                {
                    enError = EnError.ProgramToolFailure,
                    ErrorString = "verification failed"
                };
                throw new FlashEepromException(errorMsgExtended2);
            }
        }
    }
}
