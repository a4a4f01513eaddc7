namespace PRIDALIN.FabLink.VFLCommunication
{
    /// <summary>
    /// Collects all information provided with a constants event
    /// </summary>
    public delegate void ConstantsEventEventHandler(ConstantsEventArgs args);
}
