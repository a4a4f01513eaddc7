namespace PRIDALIN.FabLink.VFLCommunication
{
    /// <summary>
    /// Collects all information provided with a custom message
    /// </summary>
    public delegate void CustomMessageReceivedHandler(CustomMessageEventArgs args);
}
