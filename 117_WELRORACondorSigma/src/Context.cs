/*
 * Holds process-wide state as a lazily created singleton: the machine parameters, a tester
 * repository and a MEF composition container, with change notification for the parameters and the
 * container. On creation it builds MachineParameters from the base directory, a dialog service
 * owned by the current main window, and a config file name.
 */
#define TRACE

using System.ComponentModel.Composition.Hosting;
using WELRORA.DatabaseFunctionality.TesterRepository;
using WELRORA.SharedClasses;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.CondorSigma
{
	public sealed class Context : SimpleINotifyPropertyChangedImplementation, IContext
	{
		#region Members

		private static Context _context;
		private IMachineParameters _machineParameters;

		#endregion

		#region Properties

		public IMachineParameters MachineParameters
		{
			get => _machineParameters;
			set
			{
				_machineParameters = value;
				OnPropertyChanged(nameof(MachineParameters));
			}
		}

		public ITesterRepository TesterRepository { get; set; }

		private CompositionContainer _compositionContainer;

		public CompositionContainer CompositionContainer
		{
			get => _compositionContainer;
			set
			{
				_compositionContainer = value;
				base.OnPropertyChanged(nameof(CompositionContainer));
			}
		}

		#endregion

		#region Constructors

		public Context()
		{
			var applArguments = System.Environment.GetCommandLineArgs();
			string configName = "Config.xml";
			// GetCommandLineArgs puts the executable path at index 0, so running App.exe Other.xml
			// selects Other.xml; with no argument, Config.xml is used.
			if (applArguments.Length > 1)
			{
				configName = applArguments[1];
			}

			var owner = new DialogServiceProvider.DialogServiceProviderImpl(System.Windows.Application.Current.MainWindow);
			this.MachineParameters = new MachineParameters(Utils.BaseDir, owner, configName);

		}

		#endregion

		#region Methods

		public static Context GetInstance()
		{
			if (_context == null)
			{
				_context = new Context();
			}
			return _context;
		}

		#endregion
	}
}
