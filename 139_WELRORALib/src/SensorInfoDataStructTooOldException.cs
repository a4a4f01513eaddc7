using System;
using WELRORA.UtilsManaged;

namespace WELRORA.Lib
{
    /// <summary>
    /// Custom Exception for data structures of sensor and other devices.
    /// Reason: In order to form user conform and precise error messages this exception should
    /// be used. It forms a message with Id and UserMessage properties which should
    /// be used by the client application to be presented to the users.
    /// 
    /// Responsability:
    ///  - Provide an Id and a UserMessage.
    /// </summary>
    public class SensorInfoDataStructTooOldException : ExceptionForUI
    {
        /// <summary>
        /// Thrown when a head record's version is below 1.12, the oldest layout BytesToSensorInfo
        /// can read. Takes a plain message string.
        /// </summary>
        public SensorInfoDataStructTooOldException(string msg) : base(msg)
        { }
    }
}
