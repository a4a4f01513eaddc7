/*
 * Wraps a fiducial entry for a rename dialog, exposing its current name and the names already
 * taken in its parent. The entry's own name is excluded from that list, so the current name stays
 * valid. SetName hands the new name to the entry.
 */
using AutomationModel.Entries;
using System.Collections.Generic;
using System.Linq;
using WELRORA.UtilsManaged45;

namespace AutomationModel.ViewModels
{
	public class ViewModelEditFiducial : SimpleINotifyPropertyChangedImplementation
	{
        public ViewModelEditFiducial(SetFiducialEntry setFiducialEntry)
        {
            SetFiducialEntry = setFiducialEntry;
        }
        public SetFiducialEntry SetFiducialEntry { get; private set; }

		public string OriginalName
		{
			get
			{
				return SetFiducialEntry.Name;
			}
		}
		public IEnumerable<string> UnavailableNames
		{
			get
			{
				return SetFiducialEntry.GetParent().GetUnavailableNames().Where(n => n != SetFiducialEntry.Name).ToList();
			}
		}

		public void SetName(string newName)
		{
            SetFiducialEntry.SetName(newName);
		}
	}
}
