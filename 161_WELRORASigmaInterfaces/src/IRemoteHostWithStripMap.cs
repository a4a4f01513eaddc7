namespace WELRORA.SigmaInterfaces
{
    /// <summary>A remote host that also serves strip maps and their bin codes.</summary>
    public interface IRemoteHostWithStripMap : IRemoteHost, IGetStripmapFromRemote
    {
    }

    /// <summary>
    /// A strip-map remote host whose loader access mode and SECS/GEM connection enable can be
    /// switched from the equipment.
    /// </summary>
    public interface IRemoteHostWithStripMapAndSecsGemControlInformation : IRemoteHostWithStripMap, IRemoteHostLoaderAccessMode, IRemoteConnectionEnableMode
    {
    }
}
