/*
 * Builds the container setup for this module by registering MapVariableNameToFieldNameService as
 * the single-instance implementation of IMapVariableNameToFieldNameService; callers must Build the
 * returned builder before resolving from it.
 */
using WELRORA.MapToFieldNamesService.Services;
using WELRORA.NuGet.GenericIocContainer;

namespace WELRORA.MapToFieldNamesService.Bootstrapper
{
    internal class MapToFieldNamesContainer : IMapToFieldNamesContainer
    {
        public GenericContainerBuilder Bootstrap()
        {
            var containerBuilder = new GenericContainerBuilder();

            containerBuilder.RegisterEnabledInterfaceInterceptorForSingleInstanceService<MapVariableNameToFieldNameService, IMapVariableNameToFieldNameService>();

            return containerBuilder;
        }
    }

    internal interface IMapToFieldNamesContainer
    {
        GenericContainerBuilder Bootstrap();
    }
}
