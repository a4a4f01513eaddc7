/*
 * WPF view that keeps the connection and LseEasy passed in and binds to the LseEasy; the
 * parameterless constructor leaves DataContext unset.
 */
using System.Windows.Controls;
using WELRORA.SigmaTek.Base;

namespace WELRORA.Solrilin.Sigmatek.LeadframeLoader
{
	public partial class UserControlLseEasy : UserControl
	{
		private readonly SigmaTekBase sigmaTek;
		private readonly LseEasy lseEasy;

		public UserControlLseEasy()
		{
			InitializeComponent();
		}

		public UserControlLseEasy(in SigmaTekBase sigmaTek, in LseEasy lseEasy) : this()
		{
			this.sigmaTek = sigmaTek;
			this.lseEasy = lseEasy;
			DataContext = lseEasy;
		}
	}
}
