/*
 * Mirrors the mock leadframe workholder's state into bindable properties for a maintenance view: X
 * position, loaded flag, both leadframe edge positions and length. Initialize subscribes
 * OnValueChanged to the service. Each time the service raises it, all five properties are re-read
 * from the service together. The view model sends nothing back and is display only.
 */
using WELRORA.CondorSigma.Helper;
using WELRORA.Mock.LeadframeWorkholder.ServiceUI;
using WELRORA.SigmaInterfaces;
using System;

namespace WELRORA.CondorSigma.ViewModels.Maintenance
{
    public class ViewModelMockLeadframeWorkholderModule : ViewModelModuleBase
    {
        private IMockLeadframeWorkholderServiceUi _workholder = null;
        private double _xPos = 0;
        private bool _leadframeLoaded = false;
        private double _positionRightEdgeLeadFrame = 0;
        private double _positionLeftEdgeLeadFrame = 0;
        private double _leadFrameLength = 0;

        public double XPos
        {
            get { return _xPos; }
            set { SetProperty(ref _xPos, value); }
        }

        public bool IsLeadframeLoaded
        {
            get { return _leadframeLoaded; }
            set { SetProperty(ref _leadframeLoaded, value); }
        }

        public double PositionRightEdgeLeadframe
        {
            get { return _positionRightEdgeLeadFrame; }
            set { SetProperty(ref _positionRightEdgeLeadFrame, value); }
        }

        public double PositionLeftEdgeLeadframe
        {
            get { return _positionLeftEdgeLeadFrame; }
            set { SetProperty(ref _positionLeftEdgeLeadFrame, value); }
        }

        public double LeadframeLength
        {
            get { return _leadFrameLength; }
            set { SetProperty(ref _leadFrameLength, value); }
        }

        public void Initialize(
            IMockLeadframeWorkholderServiceUi workholder,
            IUserRightsEvaluator userRightsEvaluator)
        {
            _workholder = workholder;
            // Removing before adding keeps a repeated Initialize from registering OnValueChanged
            // twice, provided the service's remove call tolerates a handler that is not attached.
            _workholder.RemoveOnValueChangedHandler(OnValueChanged);
            _workholder.AddOnValueChangedHandler(OnValueChanged);
            UserRightsEvaluator = userRightsEvaluator;
        }

        private void OnValueChanged(object sender, EventArgs e)
        {
            // The event arguments are not used; all values are pulled from the service. Until the
            // first event fires, the properties keep their field defaults of 0 and false, because
            // Initialize does not read them.
            XPos = _workholder.XPos;
            IsLeadframeLoaded = _workholder.IsLeadframeLoaded;
            PositionRightEdgeLeadframe = _workholder.PositionRightEdgeLeadframe;
            PositionLeftEdgeLeadframe = _workholder.PositionLeftEdgeLeadframe;
            LeadframeLength = _workholder.LeadframeLength;
        }

        public override string ModuleName { get; set; } = "Mock leadframe workholder";
        public override object ModuleTemplate { get; } = "ViewMockLeadframeWorkholderTemplate";
    }
}
