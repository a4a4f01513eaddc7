/*
 * Declares a single parameterless Export operation for exporting types.
 */
using System.Data.SqlClient;
using System.Windows;
using WELRORA.UtilsManaged;

namespace WELRORA.CondorSigmaExport
{
	public interface IExport
	{
		void Export();
	}
}
