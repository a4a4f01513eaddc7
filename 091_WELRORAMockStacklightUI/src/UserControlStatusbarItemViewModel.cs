using System.ComponentModel;
using System.Linq;
using WELRORA.Mock.Stacklight.ServiceUI;
using WELRORA.SigmaInterfaces;

namespace WELRORA.Mock.Stacklight.UI
{
    /// <summary>
    /// The status bar item of the mock stack light: shows that the stack light is simulated and
    /// which of its segments the state set last lights.
    /// </summary>
    public class UserControlStatusbarItemViewModel : INotifyPropertyChanged
    {
        public UserControlStatusbarItemViewModel(IMockStacklightServiceUI stacklight)
        {
            Stacklight = stacklight;
            Stacklight.StateChanged += (sender, e) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Lights)));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public IMockStacklightServiceUI Stacklight { get; }

        public string Name => "Mock stack light";

        /// <summary>
        /// The lit segments, for example "Red (blinking), Green"; empty while the light is cleared.
        /// </summary>
        public string Lights => string.Join(", ", (Stacklight.State?.Segments ?? Enumerable.Empty<IStacklightSegment>())
            .Where(segment => segment.SegmentColor != SegmentColors.Unused)
            .Select(segment => segment.Blink ? segment.SegmentColor + " (blinking)" : segment.SegmentColor.ToString()));
    }
}
