/*
 * Keeps the active PLC errors for binding. A Deactivated report removes the entry with that id;
 * any other report replaces it with a new entry at the end. PlcErrorEntry is the read-only row,
 * and the rights evaluator is only passed through as a property.
 */
using System.Collections.ObjectModel;
using System.Linq;
using WELRORA.NuGet.InfrastructureModels;
using WELRORA.SigmaInterfaces;

namespace WELRORA.AutoClamper.Models
{
    /// <summary>
    /// The active errors a PLC device reports, for the maintenance panel: an error is listed when
    /// it is reported and removed when it is reported deactivated.
    /// </summary>
    public class ViewModelErrorList : BindableBase
    {
        public ViewModelErrorList(IUserRightsEvaluator userRightsEvaluator)
        {
            UserRightsEvaluator = userRightsEvaluator;
        }

        public IUserRightsEvaluator UserRightsEvaluator { get; }

        public ObservableCollection<PlcErrorEntry> Errors { get; } = new ObservableCollection<PlcErrorEntry>();

        public void UpdateErrorList(PlcErrorTypes errorType, short errorId, PlcErrorReportType reportType, string message)
        {
            // The lookup is by id alone, and because this method removes before it adds, its own
            // updates leave at most one entry per id.
            var entry = Errors.FirstOrDefault(e => e.ErrorId == errorId);
            // Deactivating an id that is not listed changes nothing.
            if (reportType == PlcErrorReportType.Deactivated)
            {
                if (entry != null)
                {
                    Errors.Remove(entry);
                }
                return;
            }

            // Answers such as Yes or Reset also replace the entry, so it moves to the end and
            // carries the new report type and message.
            if (entry != null)
            {
                Errors.Remove(entry);
            }
            Errors.Add(new PlcErrorEntry(errorType, errorId, reportType, message));
        }
    }

    public class PlcErrorEntry
    {
        public PlcErrorEntry(PlcErrorTypes errorType, short errorId, PlcErrorReportType reportType, string message)
        {
            ErrorType = errorType;
            ErrorId = errorId;
            ReportType = reportType;
            Message = message;
        }

        public PlcErrorTypes ErrorType { get; }

        public short ErrorId { get; }

        public PlcErrorReportType ReportType { get; }

        public string Message { get; }
    }
}
