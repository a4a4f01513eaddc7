using System;
using System.Windows;
using System.Xml.Serialization;

using WELRORA.CondorSigma;
using WELRORA.UtilsManaged;
using WELRORA.SigmaInterfaces;

namespace AutomationModel
{
	[Serializable]
	public class ExecuteCombinedFiducialsEntry : AutomationEntry
	{
		#region Properties

		[XmlIgnore]
		public bool SupportEditAction { get { return true; } }

		/// <summary>
		/// On by default. Execute passes this value for sub-containers.
		/// </summary>
		private bool _includeSubContainers = true;

		public bool IncludeSubContainers
		{
			get { return _includeSubContainers; }
			set { if (_includeSubContainers != value) { _includeSubContainers = value; OnPropertyChanged("IncludeSubContainers"); } }
		}

		#endregion

		#region AutomationEntry Overrides

		public override void Execute(bool safeZHeight = true)
		{
			// The arguments are: no safe z-height check, all fiducials rather than only matrices,
			// and whether sub-containers are included.
			Parent.ExecuteImageProcessing(false, false, IncludeSubContainers);
		}

		public override UIElement GetEditControl()
		{
			return new UserControlExecCombinedEntry() { DataContext = this };
		}

		public override string ToString()
		{
			return string.Format("Execute combined fiducials and image processing entry. Include sub containers {0}", IncludeSubContainers);
		}

		public override string TypeName
		{
			get { return Resources.ExecuteCombinedFiducials; }
		}

		#endregion
	}
}
