namespace Alraro.Talranix.SecsLib.Data.Transaction
{
    /// <summary>
    /// Settings of a SECS link (HSMS or SECS-I), as ISecsCommunication.Parameters holds them.
    /// </summary>
    public interface IProtocolParameters
    {
    }
}
