/*
 * Automation step that, when executed, stores its Offset position as the active run's current
 * offset; it moves nothing itself. It also keeps Offset.z at zero whenever the parent's
 * easy-automation mode is enabled.
 */
using System;
using System.Xml.Serialization;
using System.Threading.Tasks;
using WELRORA.MoveApi;

namespace AutomationModel.Entries
{
    [Serializable]
    public class OffsetEntry : AutomationEntry
    {
        private bool _runDialog;

        [XmlIgnore]
        public override string TypeName => Resources.Set_offset;

        public Position Offset { get; set; } = new Position();

        public bool RunDialog
        {
            get => _runDialog;
            set
            {
                if (_runDialog != value)
                {
                    _runDialog = value;
                    OnPropertyChanged(nameof(RunDialog));
                }
            }
        }

        public OffsetEntry()
        {
            CommandType =  (byte)ENAutomationCommandTypes.Offset;
        }

        public override void SetParent(AutomationEntryContainer parent)
        {
            base.SetParent(parent);
            
            // when easy automation is checked, bind the Z to 0, so no problem occurs when switching to Easy Automation later
            Parent.EasyAutomation.PropertyChanged += (s, e) =>
            {
                if(Parent.EasyAutomation.IsEnabled)
                    Offset.z = 0;
            };
        }

        public override Task ExecuteAsync(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true, bool error = false)
        {
            // Assigns the Offset instance itself rather than a copy, so later edits to this
            // entry's Offset are seen through CurrentOffset.
            GetActiveRunSettings().CurrentOffset = Offset;
            return Task.CompletedTask;
        }

        public override string ToString()
        {
            return $"Set offset entry, {Offset}";
        }
    }
}
