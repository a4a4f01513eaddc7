/*
 * Simulates a leadframe workholder in memory. The loading algorithm moves a strip with
 * SetLeadframeLoaded, PullInLeadframe and SetLeadframeUnloaded, and the tester reports its
 * position with UpdateXPos. Each change of these values runs the ValueChanged handlers. A change
 * of the loaded state also signals LeadframeDetectedChanged for code waiting on the sensor.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading;
using WELRORA.ApplicationService.Models;

namespace WELRORA.Mock.LeadframeWorkholder.ServiceUI
{
    /// <summary>
    /// The workholder in memory. A loaded strip spans from its right edge back by its length; the
    /// leadframe sensor sees it while it is loaded. Grippers, mask and vacuum only keep their state.
    /// </summary>
    [PartNotDiscoverable]
    public class MockLeadframeWorkholderServiceUi : IMockLeadframeWorkholderServiceUi
    {
        private event EventHandler ValueChanged;

        public MockLeadframeWorkholderSettings Settings { get; private set; }

        public double XPos { get; private set; }

        public bool IsLeadframeLoaded { get; private set; }

        public double PositionRightEdgeLeadframe { get; private set; }

        /// <summary>
        /// Derived, not stored: a right edge of 120 with a length of 80 gives a left edge of 40.
        /// After unloading, both are 0, so this is 0 too.
        /// </summary>
        public double PositionLeftEdgeLeadframe => PositionRightEdgeLeadframe - LeadframeLength;

        public double LeadframeLength { get; private set; }

        public bool LeadframeDetected => IsLeadframeLoaded;

        /// <summary>
        /// An AutoResetEvent releases one waiting thread per Set and then resets, so two threads
        /// waiting on one change do not both wake.
        /// </summary>
        public EventWaitHandle LeadframeDetectedChanged { get; } = new AutoResetEvent(false);

        public bool IsVacuumOn { get; private set; }

        public bool GrippersClamped { get; private set; }

        public bool MaskClamped { get; private set; }

        public void Initialize(MockLeadframeWorkholderSettings settings)
        {
            Settings = settings ?? new MockLeadframeWorkholderSettings();
        }

        public void AddOnValueChangedHandler(EventHandler handler) => ValueChanged += handler;

        public void RemoveOnValueChangedHandler(EventHandler handler) => ValueChanged -= handler;

        public void UpdateXPos(double position)
        {
            // Equal positions return early, so repeated reports of the same X raise no event.
            if (XPos == position)
            {
                return;
            }
            XPos = position;
            OnValueChanged();
        }

        public void SetLeadframeLoaded(double positionRightEdge, double leadframeLength)
        {
            PositionRightEdgeLeadframe = positionRightEdge;
            LeadframeLength = leadframeLength;
            SetLoaded(true);
        }

        public void SetLeadframeUnloaded()
        {
            PositionRightEdgeLeadframe = 0;
            LeadframeLength = 0;
            SetLoaded(false);
        }

        public void PullInLeadframe(double pullInDistance)
        {
            if (!IsLeadframeLoaded)
            {
                return;
            }
            // Only reached with a strip loaded. Example: a right edge of 120 pulled in by 30
            // becomes 150, and with a length of 80 the left edge follows to 70.
            PositionRightEdgeLeadframe += pullInDistance;
            OnValueChanged();
        }

        /// <summary>
        /// Clamp and vacuum calls only store the flag. They raise neither ValueChanged nor
        /// LeadframeDetectedChanged, and the cancellation token is not used.
        /// </summary>
        public void ClampGrippers(bool clamp, CancellationToken cancellationToken = default(CancellationToken)) => GrippersClamped = clamp;

        public void ClampMask(bool clamp, CancellationToken cancellationToken = default(CancellationToken)) => MaskClamped = clamp;

        public void ClampLeadframeWithVacuum(bool clamp, CancellationToken cancellationToken = default(CancellationToken)) => IsVacuumOn = clamp;

        public void UnclampLeadframeFromWorkholder(CancellationToken cancellationToken)
        {
            IsVacuumOn = false;
            GrippersClamped = false;
            MaskClamped = false;
        }

        private void SetLoaded(bool loaded)
        {
            // The sensor event is set only on a real transition, so loading a strip while one is
            // already loaded does not set it again. The handlers still run, because the edge and
            // length may have changed.
            var detectedChanged = IsLeadframeLoaded != loaded;
            IsLeadframeLoaded = loaded;
            if (detectedChanged)
            {
                LeadframeDetectedChanged.Set();
            }
            OnValueChanged();
        }

        private void OnValueChanged() => ValueChanged?.Invoke(this, EventArgs.Empty);
    }
}
