using WELRORA.NuGet.GenericIocContainer;
using WELRORA.QueryModel.Context;
using WELRORA.QueryModel.Repository;
using WELRORA.QueryModel.Service;
using WELRORA.QueryModel.UnitOfWork;

namespace WELRORA.QueryModel.Bootstrap
{
    /// <summary>
    /// The query model's container: SpcQueryModelService resolves the context, unit of work,
    /// repository and service from it with their constructor arguments.
    /// </summary>
    public class ContainerBootstrapper
    {
        public GenericContainerBuilder Bootstrap()
        {
            var container = new GenericContainerBuilder();
            container.RegisterService<SpcQueryContext, ISpcQueryContext>();
            container.RegisterService<SpcQueryUnitOfWork, ISpcQueryUnitOfWork>();
            container.RegisterService<SpcQueryRepository<object>, ISpcQueryRepository<object>>();
            container.RegisterService<SpcQueryService<object>, ISpcQueryService<object>>();
            container.RegisterService<SpcQueryModelService, ISpcQueryModelService>();
            return container;
        }
    }
}
