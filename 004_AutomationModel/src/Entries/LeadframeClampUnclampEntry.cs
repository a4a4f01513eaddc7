/*
 * Defines one automation step that sets the leadframe workholder's grippers, mask and vacuum
 * clamping from three stored flags. Each flag is an editable, serialized property whose setter
 * raises a change notification only when the value really changes. Executing the step hands the
 * three flags to the tester's leadframe workholder in a fixed order: grippers, then mask, then
 * vacuum. All of the work runs synchronously, so the step finishes before it returns.
 */
using WELRORA.UtilsManaged;
using WELRORA.SharedClasses;
using System.Linq;
using WELRORA.SigmaInterfaces;
using System.Threading.Tasks;
using System.Threading;
using System;
using System.Xml.Serialization;
using AutomationModel.Helpers;
using WELRORA.MoveApi;


namespace AutomationModel.Entries
{
    [Serializable]
    public class LeadframeClampUnclampEntry : AutomationEntry
    {

        [XmlIgnore]
        public override string TypeName
        {
            get { return Resources.Leadframe_clamp; }
        }

        [XmlIgnore]
        public override bool SupportEditAction
        {
            get { return true; }
        }


        private bool _clampGripper;
        public bool ClampGripper
        {
            get { return _clampGripper; }
            set
            {
                if (_clampGripper != value)
                {
                    _clampGripper = value;
                    OnPropertyChanged();
                }
            }
        }


        private bool _clampMask;
        public bool ClampMask
        {
            get { return _clampMask; }
            set
            {
                if (_clampMask != value)
                {
                    _clampMask = value;
                    OnPropertyChanged();
                }
            }
        }


        private bool _clampVacuum;
        public bool ClampVacuum
        {
            get
			{ 
			    return _clampVacuum; 
			}

            set
			{
			    if (_clampVacuum != value)
			    {
			        _clampVacuum = value;
			        OnPropertyChanged();
                }
			}
        }

        public LeadframeClampUnclampEntry() // Parameterless constructor needed, so the class can be serialized to (and deserialized from) xml
        {
        }
        public override Task ExecuteAsync(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true, bool error = false)
        {
            // The None token means these three calls cannot be cancelled through the run's
            // cancellation token, unlike the load, index and unload entries, which pass
            // runSettings.CancellationToken.
            CancellationToken ct = CancellationToken.None;
            IWorkholderForLeadframes workholder = GetTester().WorkholderForLeadframes;
            // All three calls run on every execution, so the entry always sets the whole clamping
            // state and never changes just one part. Each flag is passed as it stands.
            workholder.ClampGrippers(ClampGripper, ct);
            workholder.ClampMask(ClampMask, ct);
            workholder.ClampLeadframeWithVacuum(ClampVacuum, ct);
            // The work above has already finished by this point, so the task handed back is
            // already complete.
            return Task.CompletedTask;
        }
        public override string ToString()
        {
            return $"Leadframe clamp/unclamp entry, Clamp gripper: {ClampGripper}, Clamp mask: {ClampMask}, Clamp vacuum: {ClampVacuum}";
        }
    }
}
