/*
 * Host command acknowledge codes 0 to 6.
 */
namespace Alraro.Talranix.SecsLib.Data
{
    public enum HostCommandAcknowledge
    {
        CommandHasBeenPerformed=0,
        CommandDoesNotExist=1,
        CannotPerformNow=2,
        ParameterInvalid=3,
        CommandWillBePerformed=4,
        Rejected=5,
        UnknownObject=6,
        /// <summary>
        /// CAnowNotEnough is an alias with value 2, the same as CannotPerformNow.
        /// </summary>
        CAnowNotEnough = CannotPerformNow
    }
}
