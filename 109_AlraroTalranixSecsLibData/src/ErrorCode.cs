namespace Alraro.Talranix.SecsLib.Data
{
    /// <summary>
    /// ERRCODE (SEMI E5), sent as U4 in the error lists of S3, S14 and S16 replies.
    /// </summary>
    public enum ErrorCode : uint
    {
        /// <summary>Unknown object in object specifier</summary>
        INVALID_OBJECT_SPECIFIER = 1,
        /// <summary>Unknown object instance</summary>
        NoSuchObject = 3,
        /// <summary>Unknown attribute name</summary>
        INVALID_ATTRIBUTE_SPECIFIER = 4,
        /// <summary>Read-only attribute, access denied</summary>
        ATTRIBUTE_READ_ONLY = 5,
        /// <summary>Object identifier in use</summary>
        OBJECT_ID_IN_USE = 11,
        AlreadyExistsControlJob = OBJECT_ID_IN_USE,
        /// <summary>Parameters improperly specified</summary>
        InvalidParameter = 12,
        /// <summary>Command not valid for current state</summary>
        NotRemote = 17,
        OnlineLocalRejected = NotRemote,
    }
}
