/*
 * Automation step that sets the lead frame handling module's gripper and mask clamps from two
 * stored flags. Execute passes each flag to the module, grippers first and then mask. The
 * properties raise change notifications only when a value actually changes, and GetEditControl
 * binds an editor to this entry.
 */
using System;
using System.Xml.Serialization;
using WELRORA.CondorSigma;
using System.Windows;

namespace AutomationModel
{
    [Serializable]
    public class LeadframeClampUnclampEntry : AutomationEntry
    {
        #region fields

        private bool _clampGripper;

        private bool _clampMask;

        #endregion

        #region Methods

        /// <summary>
        /// Both calls run on every execution, so one entry always sets both clamps, whether they
        /// change or not.
        /// </summary>
        public override void Execute(bool safeZHeight = true)
        {
            var handling = GetTester().LeadframeHandlingModule;

            handling.ClampGrippers(ClampGripper);

            handling.ClampMask(ClampMask);
        }

        #endregion

        #region Properties

        [XmlIgnore]
        public override string TypeName
        {
            get
            {
                return Resources.Leadframe_clamp;
            }
        }

        [XmlIgnore]
        public bool SupportEditAction
        {
            get { return true; }
        }

        public bool ClampGripper
        {
            get
            {
                return _clampGripper;
            }
            set
            {
                // No notification is raised when the same value is written again.
                if (_clampGripper != value)
                {
                    _clampGripper = value;
                    OnPropertyChanged("ClampGripper");
                }
            }
        }

        public bool ClampMask
        {
            get
            {
                return _clampMask;
            }
            set
            {
                if (_clampMask != value)
                {
                    _clampMask = value;
                    OnPropertyChanged("ClampMask");
                }
            }
        }

        #endregion

        #region publicoverride

        public override UIElement GetEditControl()
        {
            // The editor receives this entry itself as its DataContext.
            return new UserControlEditLeadframeClampUnclamp { DataContext = this };
        }
        
        public override string ToString()
        {
            return string.Format("Leadframe clamp/unclamp entry, Clamp gripper: {0}, Clamp mask: {1}",
                                 ClampGripper, ClampMask);
        }

        #endregion
    }
}
