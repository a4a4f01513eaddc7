using System;
using System.ComponentModel;
using System.Windows;
using WELRORA.SigmaInterfaces;
using WELRORA.SharedClasses;

namespace WELRORA.CondorSigma
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public sealed partial class MainWindow : Window, INotifyPropertyChanged, IMefCompositionRoot, IUserRightsEvaluator, IWindowWithRemoteControlIndication, IDisposable, IUserControlWithAuthorisations, ICalibrationPropertiesProvider, IKnownModuleEPTStatus
	{
	}
}
