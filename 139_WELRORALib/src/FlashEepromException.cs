using System;
using WELRORA.UtilsManaged;

namespace WELRORA.Lib
{
    /// <summary>
    /// Custom Exception for Eeprom of sensors and other devices.
    /// Reason: In order to form user conform and precise error messages this exception should
    /// be used. It forms a message with Id and UserMessage properties which should
    /// be used by the client application to be presented to the users.
    /// 
    /// Responsability:
    ///  - Provide an Id and a UserMessage.
    /// </summary>
    public class FlashEepromException : ExceptionForUI
    {
        /// <summary>
        /// Takes an ErrorMsgExtended so the caller gets an Id and a user-facing text rather than a
        /// bare string.
        /// </summary>
        public FlashEepromException(ErrorMsgExtended msg) : base(msg)
        { }
    }

    /// <summary>
    /// A separate type lets callers catch a possible write-protection case apart from other memory
    /// errors.
    /// </summary>
    public class FlashEepromMaybeWriteProtectedException : FlashEepromException
    {
        public FlashEepromMaybeWriteProtectedException(ErrorMsgExtended msg)
            : base(msg)
        { }
    }

}
