/*
 * Builds one dependency container when the object is created, then hands out ISpcQueryModelService
 * instances resolved from it, passing the caller's directories, report name provider and
 * connection string as named resolve parameters.
 */
namespace WELRORA.QueryModel.ServiceUI
{
    using Bootstrap;
    using NuGet.GenericIocContainer;
    using Service;
    using SharedClasses;
    using System.Collections.Generic;
    using WELRORA.CondorSigma;

    /// <summary>
    /// SPC Query Model
    /// </summary>
    public class SpcQueryModelServiceUI : ISpcQueryModelServiceUI
    {
        private readonly GenericContainerBuilder _spcQueryModelContainer;


        /// <summary>
        /// Constructor
        /// </summary>
        public SpcQueryModelServiceUI()
        {
            // Bootstrapping registers the types and Build completes the container before any
            // Resolve call uses it.
            _spcQueryModelContainer = new ContainerBootstrapper().Bootstrap();
            _spcQueryModelContainer.Build();
        }

        /// <summary>
        /// Interface method to create and initialize the service
        /// </summary>
        public ISpcQueryModelService  InitializeSpcQueryModelService(IApplicationDirectories  applicationdirectories, IReportNameProvider reportNameProvider, string connectionString)
        {
            // The container itself is passed under "sigmaMainContainer", so the resolved service
            // gets the same container it came from.
            var param = new Dictionary<string, object>
            {
                { "sigmaMainContainer", _spcQueryModelContainer },
                { "applicationdirectories", applicationdirectories },
                { "reportNameProvider", reportNameProvider },
                { "connectionString", connectionString }
            };

            return _spcQueryModelContainer.Resolve<ISpcQueryModelService>(param);
        }
    }
}
