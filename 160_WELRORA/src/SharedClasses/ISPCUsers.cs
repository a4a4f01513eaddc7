namespace WELRORA.SharedClasses
{
    /// <summary>
    /// A user as stored in the SPC database, with the user group it belongs to.
    /// </summary>
    public interface ISPCUsers
    {
        int? GroupNr { get; }
    }
}
