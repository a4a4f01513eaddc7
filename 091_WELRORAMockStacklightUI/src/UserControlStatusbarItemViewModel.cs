using WELRORA.Mock.Stacklight.ServiceUI;

namespace WELRORA.Mock.Stacklight.UI
{
    /// <summary>
    /// The status bar item of the mock stack light: shows that the stack light is simulated.
    /// </summary>
    public class UserControlStatusbarItemViewModel
    {
        public UserControlStatusbarItemViewModel(IMockStacklightServiceUI stacklight)
        {
            Stacklight = stacklight;
        }

        public IMockStacklightServiceUI Stacklight { get; }

        public string Name => "Mock stack light";
    }
}
