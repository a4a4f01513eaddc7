/*
 * Provides one static Channel with number zero named All, created once and shared.
 */
using System.Windows;

using WELRORA.ImageProcessing.Models;

using HALCON = HalconDotNet.HOperatorSet;

namespace WELRORA.ImageProcessing.ViewModels
{
    public class AvailableChannels
    {
        public static Channel All { get; } = new Channel { ChannelNr = 0, ChannelName = "All" };
    }
}
