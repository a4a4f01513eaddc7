namespace PRIDALIN.FabLink.VFLCommunication
{
    /// <summary>
    /// Collects all information provided with a command event
    /// </summary>
    public delegate void CommandEventEventHandler(CommandEventArgs args);
   
}
