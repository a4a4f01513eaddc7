/*
 * Sets up the container registrations for the recipe execution engine. Each of the two service
 * implementations is registered against its interface, and the builder is returned unbuilt so the
 * caller decides when to build it.
 */
using WELRORA.NuGet.GenericIocContainer;
using WELRORA.RecipeExecutionEngine.Services;

namespace WELRORA.RecipeExecutionEngine.Bootstrap
{
    public class RecipeExecutionEngineContainer
    {
        public GenericContainerBuilder Bootstrap()
        {
            var builder = new GenericContainerBuilder();
            builder.RegisterEnabledInterfaceInterceptorForSingleInstanceService<RecipeExecutionService, IRecipeExecutionService>();
            builder.RegisterEnabledInterfaceInterceptorForSingleInstanceService<RecipeExecutionAutomationDataService, IRecipeExecutionAutomationDataService>();

            return builder;
        }
    }
}
