/*
 * Binds a WPF view to an AirCylinder and turns its two buttons into command writes to the
 * controller. The writes run synchronously on the UI thread. Any exception is handled by
 * Utils.HandleException instead of escaping the click handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WELRORA.SigmaTek.Base;
using WELRORA.UtilsManaged;
using WELRORA.UtilsManaged45;

namespace WELRORA.Solrilin.Sigmatek.LeadframeLoader
{
	public partial class UserControlAirCylinder : UserControl
	{
		private readonly SigmaTekBase sigmaTek;
		private readonly AirCylinder airCylinder;

		public UserControlAirCylinder()
		{
			InitializeComponent();
		}

		public UserControlAirCylinder(in SigmaTekBase sigmaTek, in AirCylinder airCylinder) : this()
		{
			this.sigmaTek = sigmaTek;
			this.airCylinder = airCylinder;
			DataContext = airCylinder;
		}

		private void btnMoveOut_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this);
			try
			{
				// Both buttons write to the same Command object and differ only in the command
				// value sent.
				sigmaTek.Write(airCylinder.Command, (uint)AirCylinder.tAirCylinderCommands.Cc_MoveOut);
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex);
			}
		}

		private void btnMoveIn_Click(object sender, RoutedEventArgs e)
		{
			Utils45.OperatorLogSend(this);
			try
			{
				sigmaTek.Write(airCylinder.Command, (uint)AirCylinder.tAirCylinderCommands.Cc_MoveIn);
			}
			catch (Exception ex)
			{
				Utils.HandleException(ex);
			}
		}
	}
}
