/*
 * WPF view derived from UserControlNotifyPropertyChanged. It keeps the connection and InputFilter
 * passed in and binds to the filter; the parameterless constructor only builds the UI.
 */
using WELRORA.SigmaTek.Base;
using WELRORA.Wpf.ControlLibrary;

namespace WELRORA.Solrilin.Sigmatek.LeadframeLoader
{
	public partial class UserControlInputFilter : UserControlNotifyPropertyChanged
	{
		private readonly SigmaTekBase leadframeLoader;
		private readonly InputFilter inputFilter;

		public UserControlInputFilter()
		{
			InitializeComponent();
		}

		public UserControlInputFilter(in SigmaTekBase leadframeLoader, in InputFilter inputFilter) : this()
		{
			this.leadframeLoader = leadframeLoader;
			this.inputFilter = inputFilter;
			DataContext = inputFilter;
		}
	}
}
