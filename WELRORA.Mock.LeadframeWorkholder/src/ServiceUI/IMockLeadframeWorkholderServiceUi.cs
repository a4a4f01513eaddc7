using System;
using WELRORA.ApplicationService.Models;
using WELRORA.SigmaInterfaces;

namespace WELRORA.Mock.LeadframeWorkholder.ServiceUI
{
    /// <summary>
    /// A simulated leadframe workholder: the loading algorithm tells it where the strip is
    /// (IControlMockWorkholderLeadframes: a strip has come onto the workholder from the loader,
    /// the grippers have pulled it further in, it has gone back into the loader), so its leadframe
    /// sensor reports what a real one would. The tester reports the X position to it.
    /// </summary>
    public interface IMockLeadframeWorkholderServiceUi : IWorkholderForLeadframes, IControlMockWorkholderLeadframes
    {
        double XPos { get; }

        bool IsLeadframeLoaded { get; }

        double PositionRightEdgeLeadframe { get; }

        double PositionLeftEdgeLeadframe { get; }

        double LeadframeLength { get; }

        void Initialize(MockLeadframeWorkholderSettings settings);

        /// <summary>
        /// The handler runs after any of the values above has changed.
        /// </summary>
        void AddOnValueChangedHandler(EventHandler handler);

        void RemoveOnValueChangedHandler(EventHandler handler);
    }
}
