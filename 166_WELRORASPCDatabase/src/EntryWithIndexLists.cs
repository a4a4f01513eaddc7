/*
 * Three wrappers each pair one concrete entry type with a list of integer indexes and expose it
 * through IEntryWithIndexList as an IAutomationEntry.
 */
using System.Collections.Generic;
using WELRORA.SigmaInterfaces;

namespace WELRORA.SPCDatabase {
	public class AutomationEntryWithIndexList : IEntryWithIndexList {
		public MACR_AutomationEntries Entry { get; set; }

		public List<int> IndexList { get; set; }

		/// <summary>
		/// IndexList starts empty rather than null, so callers can add to it at once.
		/// </summary>
		public AutomationEntryWithIndexList() {
			IndexList = new List<int>();
		}

		public IAutomationEntry GetEntry() {
			return Entry;
		}

		/// <summary>
		/// A non-matching type or null fails the pattern, so Entry keeps its old value and no error
		/// is raised.
		/// </summary>
		public void SetEntry(IAutomationEntry entry) {
			if (entry is MACR_AutomationEntries t) {
				Entry = t;
			}
		}
	}

	public class PatternEntryWithIndexList : IEntryWithIndexList {
		public MACR_PatternEntries Entry { get; set; }

		public List<int> IndexList { get; set; }

		public PatternEntryWithIndexList() { IndexList = new List<int>(); }

		public IAutomationEntry GetEntry() {
			return Entry;
		}

		public void SetEntry(IAutomationEntry entry) {
			if (entry is MACR_PatternEntries t) {
				Entry = t;
			}
		}
	}

	public class FiducialEntryWithIndexList : IEntryWithIndexList {
		public MACR_FiducialEntries Entry { get; set; }

		public List<int> IndexList { get; set; }

		public FiducialEntryWithIndexList() { IndexList = new List<int>(); }

		public IAutomationEntry GetEntry() {
			return Entry;
		}

		/// <summary>
		/// As in the other wrappers, only a MACR_FiducialEntries value replaces Entry.
		/// </summary>
		public void SetEntry(IAutomationEntry entry) {
			if (entry is MACR_FiducialEntries t) {
				Entry = t;
			}
		}
	}
}
