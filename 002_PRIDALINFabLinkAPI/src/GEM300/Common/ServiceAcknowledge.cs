namespace PRIDALIN.FabLink.API.GEM300.Common
{
    /// <summary>Answer of a service the host asked the tool for (sent as the reply's AckCode).</summary>
    public enum ServiceAcknowledge : byte
    {
        Ok = 0,
        Success = Ok,
        ServiceDoesNotExist = 1,
    }
}
