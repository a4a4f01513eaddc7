using System.Collections.Generic;
using System.Windows;
using WELRORA.CondorSigma;
using WELRORA.SharedClasses;
using WELRORA.SharedClasses.Users;

namespace WELRORA.QueryModel.Service
{
    /// <summary>
    /// The query screen as the main program shows it, with its authorisations.
    /// </summary>
    public interface ISpcQueryModelService
    {
        UIElement GetQueriesOverview(ISPCServicesForQuery spcmodelqueryservices);
        List<UIAuthorisation> GetQueryScreenAuthorisations();
        void SetQueryScreenAuthorisations(List<UIAuthorisation> authorisations, bool isxyztecuser);
        string GetResultsDirectory();
    }
}
