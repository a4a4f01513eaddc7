using WELRORA.CondorSigma;
using WELRORA.QueryModel.Service;
using WELRORA.SharedClasses;

namespace WELRORA.QueryModel.ServiceUI
{
    /// <summary>
    /// Entry of the SPC query model: builds the query service for a database connection string.
    /// </summary>
    public interface ISpcQueryModelServiceUI
    {
        ISpcQueryModelService InitializeSpcQueryModelService(IApplicationDirectories applicationdirectories, IReportNameProvider reportNameProvider, string connectionString);
    }
}
