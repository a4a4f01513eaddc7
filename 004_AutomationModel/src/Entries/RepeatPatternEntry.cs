/*
 * Pattern container whose content is counted as running NrRepeats times. It reports NrRepeats as
 * its repeat count and multiplies the base entry count by it, while execution itself goes through
 * PatternEntry.
 */
using System;
using System.Xml.Serialization;
using System.Threading.Tasks;

namespace AutomationModel.Entries
{
    [Serializable]
    public class RepeatPatternEntry : PatternEntry, IAmContainer
    {
		private int _NrRepeats;
		private bool _RepeatDuringVerify;

		[XmlIgnore]
		public override string TypeName => Resources.Repeat_pattern;

		public int NrRepeats
        {
            get { return _NrRepeats; }
            set
            {
                _NrRepeats = value;
                OnPropertyChanged(nameof(NrRepeats));
            }
        }

		public bool RepeatDuringVerify
		{
			get { return _RepeatDuringVerify; }
			set
			{
				_RepeatDuringVerify = value;
				OnPropertyChanged(nameof(RepeatDuringVerify));
			}
		}


		public RepeatPatternEntry()
        {
            CommandType = (byte)ENAutomationCommandTypes.RepeatPattern;
        }

        public override int GetNrOfRepeats()
        {
            return NrRepeats;
        }

        public override Task ExecuteAsync(IndexedAutomationEntry indexedentry, bool useSafeZHeight = true, bool error = false)
        {
            // overrule the externally pushed parameter, no notch down and up for subcontainers
            return base.ExecuteAsync(indexedentry, true);
        }
    
        public override int CountEntries()
        {
            // For example, NrRepeats 3 with 4 entries from the base count gives 12, and NrRepeats
            // 0 gives 0.
            return NrRepeats * base.CountEntries();
        }

		public override string ToString()
		{
			return $"Repeat pattern entry: Name {Name}, Description: {Description}, Repeats: {NrRepeats}, Repeat during verify: {RepeatDuringVerify}";
		}
    }
}
