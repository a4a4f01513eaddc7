/*
 * Exposes a barcode, a list of leadframe parameter sets, the selected set and a persisted move-in
 * flag as notifying properties. The control itself is the DataContext, so its XAML binds to these.
 * Each setter returns early when the value is unchanged, so no redundant PropertyChanged is
 * raised.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using WELRORA.LeadframeDatastructures;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;
using WELRORA.Wpf.ControlLibrary;

namespace WELRORA.CoreCondorSigma
{
	/// <summary>
	/// Interaction logic for UserControlSelectLeadframe.xaml
	/// </summary>
	public partial class UserControlSelectLeadframe : UserControlNotifyPropertyChanged
	{
		private String _barcode;
		private IEnumerable<LeadframeParameters> _leadframes;
		private LeadframeParameters _selectedLeadframe;

		public UserControlSelectLeadframe()
		{
			InitializeComponent();
		}

		public UserControlSelectLeadframe(IEnumerable<LeadframeParameters> leadframes, LeadframeParameters selectedLeadframe)
			: this()
		{
			this.DataContext = this;
			// The list is set before the selection. Both setters notify, and those notifications
			// reach bindings because DataContext was set on the line above.
			this.Leadframes = leadframes;
			SelectedLeadframe = selectedLeadframe;
		}

		public String Barcode
		{
			get { return _barcode; }
			set
			{
				if (_barcode == value)
				{
					return;
				}

				_barcode = value;
				OnPropertyChanged("Barcode");
			}
		}

		public IEnumerable<LeadframeParameters> Leadframes
		{
			get { return _leadframes; }
			set
			{
				if (_leadframes == value)
				{
					return;
				}

				_leadframes = value;
				OnPropertyChanged("Leadframes");
			}
		}

		public LeadframeParameters SelectedLeadframe
		{
			get { return _selectedLeadframe; }
			set
			{
				if (_selectedLeadframe == value)
				{
					return;
				}

				_selectedLeadframe = value;
				OnPropertyChanged("SelectedLeadframe");
			}
		}

		public bool MoveInDirectly
		{
			// Backed by the application settings instead of a field. Each change is saved at once,
			// so it outlasts the session.
			get { return Settings.Default.LeadframeMagazineMoveInDirectlyAfterBarcodeScan; }
			set
			{
				if (Settings.Default.LeadframeMagazineMoveInDirectlyAfterBarcodeScan == value)
				{
					return;
				}

				Settings.Default.LeadframeMagazineMoveInDirectlyAfterBarcodeScan = value;
				Settings.Default.Save();
				OnPropertyChanged("MoveInDirectly");
			}
		}
	}
}
