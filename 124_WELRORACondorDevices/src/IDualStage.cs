/*
 * Contract for a two-axis stage: enabling and homing axes, percentage-speed moves, status and
 * position refresh, abort and recovery, and a WPF control for display.
 */
namespace WELRORA.CondorDevices
{
	using System.ComponentModel;
	using System.Windows.Controls;

	public interface IDualStage
	{
		event ProgressChangedEventHandler ProgressChanged;
		void EnableAxes(bool enable);
		void HomeAllAxes();
		UserControl GetUserControlDualStage();
		void MoveConstantVelocity(double speed0InPercentage, double speed1InPercentage);
		void UpdateStatusIfActive();
		void UpdatePosition();
		void EnterLowPowerMode();
		void Abort();
		void RecoverFromToolProtectionError();
	    bool SetAbsPositionsLinearAxes( double xPos, double yPos );
	}
}
