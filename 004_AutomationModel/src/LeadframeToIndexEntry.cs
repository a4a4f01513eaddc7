using System;
using System.Xml.Serialization;
using System.Windows;

namespace AutomationModel {
	/// <summary>
	/// Automation step that moves the leadframe mask over a chosen index, optionally after locating
	/// the leadframe's right edge first.
	/// </summary>
	[Serializable]
	public class LeadframeToIndexEntry : AutomationEntry  {
		/// <summary>
		/// One-based index as shown to the user; Execute subtracts one before passing it to the
		/// tester.
		/// </summary>
		int _index = 1;
		bool _align = false;

		[XmlIgnore]
		public override string TypeName {
			get { return "Goto leadframe index"; }
		}

		[XmlIgnore]
		public bool SupportEditAction {
			get { return true; }
		}

		public int Index {
			get { return _index; }
			set {
				if (this._index != value) {
					_index = value;
					OnPropertyChanged("Index");
				}
			}
		}

		public bool Align {
			get { return _align; }
			set {
				if (this._align != value) {
					_align = value;
					OnPropertyChanged("Align");
				}
			}
		}
  
		/// <summary>
		/// Initializes a new instance of the <see cref="AutomationModel.LeadframeToIndexEntry"/> class.
		/// </summary>
		public LeadframeToIndexEntry() {
			
		}

		/// <summary>
		/// Get a string representation of this automation entry including all parameters
		/// </summary>
		/// <returns>string representation of this automation entry including all parameters</returns>
		public override string ToString() {
			return string.Format("Leadframe goto index entry, index: {0}, align {1}", Index, Align); 
		}

		/// <summary>
		/// Requests a control that can be used to change the parameters of the automation entry.
		/// </summary>
		/// <returns>Control for editing parameters, or null if automation entry has no parameters.</returns>
		public override UIElement GetEditControl() {
			var result = new UserControlLeadframeToIndex();
			result.DataContext = this;
			return result;
		}

		/// <summary>
		/// Execute this automation command
		/// </summary>
		public override void Execute(bool safeZHeight = true) {
			// Edge detection runs before the move so the mask position is based on the freshly
			// measured leadframe edge. Both calls use CancellationToken.None, so this step cannot
			// be cancelled through a token.
			WELRORA.CondorSigma.ITester tester = GetTester();	
			if(Align)
				tester.DetectPositionOfRightEdgeOfLeadframe(System.Threading.CancellationToken.None);
			// Converts the one-based Index to the zero-based index the tester expects, e.g. Index
			// 3 moves to tester index 2.
			tester.MoveMaskOverIndex(Index-1, System.Threading.CancellationToken.None);
		}
		
	}
}
