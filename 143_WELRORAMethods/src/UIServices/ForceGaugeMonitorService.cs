/*
 * Owns at most one monitor window and its view model. StartMonitoring creates both once and shows
 * the window on the dispatcher. The measurement services push state and text through Measuring and
 * UpdateForceGaugeValues, which do nothing before StartMonitoring. StopMonitoring closes the
 * window but keeps both references, so a later StartMonitoring opens nothing new.
 */
using System.Windows;
using WELRORA.Methods.View;
using WELRORA.Methods.Viewmodel;
using WELRORA.SharedClasses;
using WELRORA.Wpf.MVVM;

namespace WELRORA.Methods.UIServices
{
	public class ForceGaugeMonitorService
	{
		ViewForceGaugeMonitor _view;
		ViewModelForceGaugeMonitor _viewmodel;

		public void StartMonitoring(ITester tester, Window parentwindow, string forcegaugeserialnumber)
		{
			if (_viewmodel == null && _view == null)
			{
				_viewmodel = new ViewModelForceGaugeMonitor(tester, forcegaugeserialnumber);

				TaskServices.PerformInvokeDispatcherAction(() =>
				{
					_view = new View.ViewForceGaugeMonitor()
					{
						DataContext = _viewmodel,
						Owner = parentwindow,
					};

					_view.Show();
				});
			}
		}

		public void Measuring(bool measuring)
		{
			if (_viewmodel != null)
			{
				_viewmodel.IsMeasuring = measuring;
			}
		}

		public void UpdateForceGaugeValues(string forcegaugevalue)
		{
			if (_viewmodel != null)
			{
				_viewmodel.ForceGaugeForce = forcegaugevalue;
			}
		}

		public void StopMonitoring()
		{
			TaskServices.PerformInvokeDispatcherAction(() =>
			{
				_view?.Close();
			});
		}
	}
}
