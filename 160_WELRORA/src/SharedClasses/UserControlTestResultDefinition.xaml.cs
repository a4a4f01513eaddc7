/*
 * Edits one test result definition by binding to it. It shows a nested SPC parameter editor only
 * while the definition has SPC parameters.
 */
using System.Windows.Controls;
using WELRORA.CondorSigma;
using WELRORA.UtilsManaged45;
using System.Diagnostics;

namespace WELRORA.SharedClasses
{
	/// <summary>
	/// Interaction logic for UserControlTestResultDefinition.xaml
	/// </summary>
	public partial class UserControlTestResultDefinition : UserControl
	{
		public UserControlTestResultDefinition()
		{
			InitializeComponent();
		}

		public UserControlTestResultDefinition(TestResultDefinition testResultDefinition) : this()
		{
			_testResultDefinition = testResultDefinition;
			DataContext = testResultDefinition;

			// Sets up the SPC group for the starting data, before any combo selection event.
			LoadSPCParameters();
		}

		private void LoadSPCParameters()
		{
			var spcParameters = _testResultDefinition.SPCParameters;
			if (spcParameters != null)
			{
				Trace.WriteLine(string.Format("{0}: SPC Parameters : {1}", Utils45.GetNameOfCallingFunction(), spcParameters));
				// A new control replaces the old content each time. It takes no data of its own
				// and inherits the DataContext through the group.
				groupSPCParameters.Content = new UserControlSPCParameters();
			}
			else
			{
				groupSPCParameters.Content = null;
			}
		}

		private void comboTestResultTypeSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Skips selection events fired while the combo is still being created, before it has
			// loaded. The constructor has already set up the SPC group by then.
			if (comboTestResultType.IsLoaded)
			{
				LoadSPCParameters();
			}
		}

		private TestResultDefinition _testResultDefinition;
	}
}
