/*
 * Two exception types derived from ExceptionForUI, each passing only its message to the base
 * constructor.
 */
using WELRORA.Lib;

namespace WELRORA.CondorDevices {
    public class NoControllerBoardException : ExceptionForUI {
        public NoControllerBoardException(string msg) : base(msg) { }
    }

    public class AsciiExpectedException : ExceptionForUI {
        public AsciiExpectedException(string msg) : base(msg) { }
    }
}
