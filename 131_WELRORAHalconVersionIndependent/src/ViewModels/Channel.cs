/*
 * One selectable channel: its number within a color space and its display name.
 */
namespace WELRORA.Halcon.VersionIndependent.ViewModels
{
    public class Channel
    {
        public int ChannelNr { get; set; }
        public string ChannelName { get; set; }
    }
}
