using WELRORA.LeadframeDatastructures;

namespace WELRORA.Mock.LeadframeLoader.UI
{
    /// <summary>
    /// Status-bar item of the mock leadframe loader: the loader's model (recipes and the one the
    /// machine is set up for).
    /// </summary>
    public class MockLeadframeLoaderStatusBarViewModel
    {
        public MockLeadframeLoaderStatusBarViewModel(LeadframeLoaderModel model)
        {
            Model = model;
        }

        public LeadframeLoaderModel Model { get; }
    }
}
