/*
 * Builds the query data stack through the container and hands it out as the WPF queries overview
 * screen. The constructor resolves, in order, a query context for the connection string, a unit of
 * work over that context, a repository over the unit of work, and finally the query service over
 * both. Each screen request wraps that one service in a new view model and view. Authorisations
 * are not kept on this instance but in the QueryAuthorisationsHelper singleton, which both the
 * getter and the setter go through.
 */
using System.Collections.Generic;
using System.Windows;
using WELRORA.CondorSigma;
using WELRORA.NuGet.GenericIocContainer;
using WELRORA.QueryModel.Context;
using WELRORA.QueryModel.Helper;
using WELRORA.QueryModel.Repository;
using WELRORA.QueryModel.UnitOfWork;
using WELRORA.QueryModel.ViewModels;
using WELRORA.QueryModel.Views;
using WELRORA.SharedClasses;
using WELRORA.SharedClasses.Users;

namespace WELRORA.QueryModel.Service
{
    public class SpcQueryModelService : ISpcQueryModelService
	{
		private readonly GenericContainerBuilder _sigmaMainContainer;
		private readonly IApplicationDirectories _applicationDirectories;
		private readonly IReportNameProvider _reportNameProvider;

		private readonly ISpcQueryService<object> _spcQueryService;

		/// <summary>
		/// Each Resolve is handed the object resolved just before it under a named key, so the four
		/// objects must be created in this order.
		/// </summary>
		public SpcQueryModelService(GenericContainerBuilder sigmaMainContainer, IApplicationDirectories applicationdirectories, IReportNameProvider reportNameProvider, string connectionString)
		{
			// create all instances !!!
			var spcqc = sigmaMainContainer.Resolve<ISpcQueryContext>(new Dictionary<string, object>()
			{
				{nameof(connectionString), connectionString }
			});
			var spcqu = sigmaMainContainer.Resolve<ISpcQueryUnitOfWork>(new Dictionary<string, object>()
			{
				{"spcQueryContext",spcqc}
			});
			var spcqr = sigmaMainContainer.Resolve<ISpcQueryRepository<object>>(new Dictionary<string, object>()
			{
				{"spcQueryUnitOfWork", spcqu}
			});

			_applicationDirectories = applicationdirectories;
			_reportNameProvider = reportNameProvider;
 			_sigmaMainContainer = sigmaMainContainer;
			// The service is given the same unit-of-work instance as the repository, so both hold
			// the one object built above.
			_spcQueryService = sigmaMainContainer.Resolve<ISpcQueryService<object>>(new Dictionary<string, object>()
			{
				{"spcQueryRepository", spcqr},
				{"spcQueryUnitOfWork", spcqu}
			});
		}
		public UIElement GetQueriesOverview(ISPCServicesForQuery spcmodelqueryservices)
		{
			// A new view model is built per call, and its constructor loads every query from the
			// service at that point.
			ViewModelQueriesOverview vmn = new ViewModelQueriesOverview(_spcQueryService,_reportNameProvider, _applicationDirectories);
			// The services come in after construction; the view model hands them on to every
			// editor window it opens.
			vmn.SetSPCQueryModelServices(spcmodelqueryservices);
			return new ViewUserControlQueriesOverview() { DataContext = vmn };
		}
		public List<UIAuthorisation> GetQueryScreenAuthorisations()
		{
			return QueryAuthorisationsHelper.Instance.GetAllAuthorisations();
		}

		public void SetQueryScreenAuthorisations(List<UIAuthorisation> authorisations, bool isxyztecuser)
		{
			// The flag goes to the shared helper, so it affects every screen that reads it, not
			// just ones made later by this instance.
			QueryAuthorisationsHelper.Instance.CanUserEditReports = isxyztecuser;
			// Select the queryauthorisations, because they are part of all authorisations which Main sends to us.
			List<UIAuthorisation> queryauthorisations = authorisations.FindAll(a => a.UCName == nameof(ViewUserControlQueriesOverview));
			// Only entries for the overview control are passed on, which the helper's setter name
			// suggests replace its current set.
			QueryAuthorisationsHelper.Instance.SetAuthorisationsFromList(queryauthorisations);		
		}
		public string GetResultsDirectory()
		{
			// Returns null when no directories object was supplied.
			return _applicationDirectories?.ResultsDir;
		}
	}
}
