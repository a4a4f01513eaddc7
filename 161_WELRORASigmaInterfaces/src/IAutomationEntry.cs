/*
 * Describes an automation entry: read-only command type and automation number, settable parameter
 * bytes, optional definition, fiducial and pattern numbers, and change notification.
 */
using System.ComponentModel;

namespace WELRORA.SigmaInterfaces
{
	public interface IAutomationEntry
	{
		byte[] MACR_CommandParameters { get; set; }
		byte MACR_CommandType { get; }
		int MACR_AutomationNr { get; }
		int? MACR_DefinitionNr { get; set; }
		int? MACR_ToFiducialNr { get; set; }
		int? MACR_ToPatternNr { get; set; }

		event PropertyChangedEventHandler PropertyChanged;
	}
}
