/*
 * Checks, during a run, which leadframe type the loader has selected. The entry stores the wanted
 * type name and a flag for overwriting the current selection, and passes both to the tester's
 * leadframe loader when executed. The result of the check, and whether it throws or changes the
 * selection, depends entirely on CheckSelectedLeadframe. The list of types only feeds the user
 * interface and plays no part in execution. Each setter raises a change notification only when its
 * value changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace AutomationModel.Entries
{
    [Serializable]
    public class LeadframeSelectLeadframeType : AutomationEntry
    {
        [XmlIgnore]
        public override string TypeName
        {
            get { return Resources.Leadframe_type; }
        }

        [XmlIgnore]
        public override bool SupportEditAction
        {
            get { return true; }
        }

        /// <summary>
        /// Protected, so derived entries can set it without raising a change notification.
        /// </summary>
        protected bool _overwriteCurrentlySelectedLeadframe;
        public bool OverwriteCurrentlySelectedLeadframe
        {
            get { return _overwriteCurrentlySelectedLeadframe; }
            set
            {
                if (_overwriteCurrentlySelectedLeadframe != value)
                {
                    _overwriteCurrentlySelectedLeadframe = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// May be null when no type has been chosen. It is passed to the loader as it stands.
        /// </summary>
        protected string _leadFrameType;
        public string LeadframeType
        {
            get
            {
                return _leadFrameType;
            }
            set
            {
                if (_leadFrameType != value)
                {
                    _leadFrameType = value;
                    OnPropertyChanged();
                }
            }
        }

        private List<string> _leadframeTypes;
        /// <summary>
        /// Used in the user interface for populating the leadframe types combo box.
        /// </summary>
        public List<string> LeadframeTypes
        {
            get
            {
                return _leadframeTypes;
            }
            set
            {
                // This compares references, so adding items to the same list instance raises no
                // notification. Only assigning a different list does.
                if (_leadframeTypes != value)
                {
                    _leadframeTypes = value;
                    OnPropertyChanged();
                }
            }
        }


        public LeadframeSelectLeadframeType() // Parameterless constructor needed, so the class can be serialized to (and deserialized from) xml
        {
        }
        public override Task ExecuteAsync(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true, bool error = false)
        {
            var tester = GetTester();
            // Both the type name and the overwrite flag are passed on unchanged. This entry adds
            // no check of its own, and it passes no cancellation token.
            tester.LeadframeLoader.CheckSelectedLeadframe(LeadframeType, OverwriteCurrentlySelectedLeadframe);
            return Task.CompletedTask;
        }

        public override string ToString()
        {
            // A null type prints as empty text.
            return $"Leadframe select leadframe type entry, leadframe type : {LeadframeType}";
        }
    }
}
