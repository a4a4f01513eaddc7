using WELRORA.LeadframeDatastructures;

namespace WELRORA.Mock.LeadframeLoader.Interfaces
{
    /// <summary>
    /// A mock leadframe loader, as the tester recognises it to show its status-bar item. It lives
    /// in this assembly, beneath the mock loader, so the tester needs only this assembly and the
    /// mock loader (which needs the tester) does not form a cycle with it.
    /// </summary>
    public interface IMockLeadframeLoader
    {
        LeadframeLoaderModel Model { get; }
    }
}
