/*
 * Declares a single Bootstrap method that returns a GenericContainerBuilder from the generic IoC
 * container package.
 */
using WELRORA.NuGet.GenericIocContainer;

namespace WELRORA.ImageProcessing.Bootstrap
{
    public interface IImageProcessingContainer
    {
        GenericContainerBuilder Bootstrap();
    }
}
