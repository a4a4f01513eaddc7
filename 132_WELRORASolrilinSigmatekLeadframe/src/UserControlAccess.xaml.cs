/*
 * WPF control whose bindings read from the Access object passed in. The parameterless constructor
 * only builds the UI and leaves DataContext unset.
 */
using System.Windows;
using System.Windows.Controls;
using WELRORA.SigmaTek.Base;

namespace WELRORA.Solrilin.Sigmatek.LeadframeLoader
{
	public partial class UserControlAccess : UserControl
	{
		private readonly SigmaTekBase sigmaTek;
		private readonly Access access;

		public UserControlAccess()
		{
			InitializeComponent();
		}

		public UserControlAccess(in SigmaTekBase sigmaTek, in Access access) : this ()
		{
			this.sigmaTek = sigmaTek;
			this.access = access;
			DataContext = access;
		}
	}
}
