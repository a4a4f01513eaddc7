/*
 * Exception carrying an ErrorMsgExtended, handed unchanged to the ExceptionForUI base.
 */
using WELRORA.UtilsManaged;

namespace WELRORA.Lib
{
    public class FlashEepromException : ExceptionForUI
    {
        public FlashEepromException(ErrorMsgExtended msg) : base(msg) { }

    }
}
