/*
 * Grant status codes 0 to 6.
 */
namespace Alraro.Talranix.SecsLib.Data
{
    public enum ProcessProgramGrantStatus
    {
        OK=0,
        AlreadyHave=1,
        NoSpace=2,
        InvalidPPID=3,
        BusyTryLater=4,
        WillNotAccept=5,
        OtherError=6,
        /// <summary>
        /// Ok, SendsLength and OK all share the value 0, and AlreadyHasSpace shares 1.
        /// </summary>
        Ok = OK,
        SendsLength = OK,
        AlreadyHasSpace = AlreadyHave
    }
}
