/*
 * Lists error codes as unsigned values, with None at 0.
 */
using System;

namespace WELRORA.Lib
{
    /// <summary>
    /// Enumerator which represents the error codes.
    /// </summary>
        public enum EnError : uint
	    {
		    None,
		    Exception,
		    Timeout,
		    Aborted,
		    NoCommunicationWithCondor,
		    TouchdownFailure,
		    GeneralError,
		    ToolProtectionError,
		    /// <summary>
		    /// Numbering jumps here: 8, 10 and 13 have no member, and BinaryFormatError ends at 17.
		    /// </summary>
		    CommunicationError=9,
		    ToolNotDetected=11,
		    ProgramToolFailure,
		    Info=14,
		    Warning,
		    FileFormatError,
		    BinaryFormatError
	    }
}
