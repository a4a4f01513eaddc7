/*
 * Defines one unit of messaging work, run through Process.
 */
namespace PRIDALIN.FabLink.VFLCommunication.Messaging.ActionProcessing
{
	interface IActionProcessor
	{
		#region public methods

		void Process();

		#endregion //public methods
	}
}
