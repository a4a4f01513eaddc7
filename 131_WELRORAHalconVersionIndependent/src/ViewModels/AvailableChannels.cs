/*
 * Supplies one shared channel entry, number 0, named All, that stands for all channels.
 */
namespace WELRORA.Halcon.VersionIndependent.ViewModels
{
    public class AvailableChannels
    {
        public static Channel All { get; } = new Channel() { ChannelNr = 0, ChannelName = "All" };
    }
}
