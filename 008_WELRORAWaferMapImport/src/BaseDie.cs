/*
 * Declares an abstract die keyed by a grid index, whose text form is that index, and a selectable
 * defect entry whose selected bin codes a static helper collects.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using WELRORA.UtilsManaged45;
using WELRORA.SigmaInterfaces;

namespace WELRORA.WaferMapImport
{
	public abstract class BaseDie : SimpleINotifyPropertyChangedImplementation, IDie
	{
		private Point _index;

		public abstract List<System.Windows.Point> GetRelativeLocationsAllDefects();

		public Point Index
		{
			get => _index;
			set
			{
				if (_index != value)
				{
					_index = value;
				}
			}
		}

		public override string ToString() => Index.ToString();
	}

	public class SelectableDefect
	{
		public bool IsSelected { get; set; }

		public string Description { get; set; }

		public int BinCode { get; set; }

		/// <summary>
		/// A null sequence returns null rather than an empty list. Otherwise it returns the bin
		/// codes of selected entries in enumeration order, keeping duplicates; if none are
		/// selected, the list is empty.
		/// </summary>
		public static List<int> GetSelectedBinCodes(IEnumerable<SelectableDefect> selectableDefects)
		{
			if (selectableDefects == null)
			{
				return null;
			}

			List<int> binCodes = new List<int>();
			foreach (SelectableDefect selectableDefect in selectableDefects)
			{
				if (selectableDefect.IsSelected)
				{
					binCodes.Add(selectableDefect.BinCode);
				}
			}
			return binCodes;
		}
	}
}
