/*
 * Maps image-processing command names to their services, each resolved from the IoC container when
 * the map is built. A caller looks up a command by its string key and gets back the service that
 * runs it. Keys are plain strings compared with the default ordinal, case-sensitive comparer, so a
 * lookup must match the spelling exactly. For example, "ShapeModel" and "DeepOcrCommand" do not
 * follow the "...ImageProcessingCommand" pattern that many other keys use. Every service is
 * resolved before the dictionary is returned.
 */
using System.Collections.Generic;
using WELRORA.ImageProcessing.Services.ICommandServices;
using WELRORA.NuGet.GenericIocContainer;

namespace WELRORA.ImageProcessing.Helpers
{
    public static class CommandServiceResolverHelper
    {
        #region Methods

        /// <summary>
        /// A new dictionary and a new set of Resolve calls result from each call; any entry that
        /// fails to resolve aborts the whole map.
        /// </summary>
        public static Dictionary<string, IImageProcessingCommandService> ResolveCommandServices(GenericContainerBuilder container)
        {
            // Adding a command means adding both its key here and its container registration, and
            // reusing an existing key throws on Add.
            return new Dictionary<string, IImageProcessingCommandService>()
            {
                { "AccessChannelImageProcessingCommand", container.Resolve<IAccessChannelService>() },
                { "AnisotropicDiffusionImageProcessingCommand", container.Resolve<IAnisotropicDiffusionService>() },
                { "BarCodeOrDataCodeCommand", container.Resolve<IBarCodeOrDataCodeService>() },
                { "CircularityorRectangularityImageProcessingCommand", container.Resolve<ICircularityorRectangularityService>() },
                { "ClosestRegionsToRowColumn", container.Resolve<IClosestRegionToRowColumnService>() },
                { "DeepOcrCommand", container.Resolve<IDeepOcrService>() },
                { "DilationImageProcessingCommand", container.Resolve<IDilationService>() },
                { "EdgeFinderBasedonContrast", container.Resolve<IEdgeFinderBasedonContrastService>() },
                { "ErosionImageProcessingCommand", container.Resolve<IErosionService>() },
                { "FillUpShapeImageProcessingCommand", container.Resolve<IFillUpShapeService>() },
                { "InvertRegionOrImageImageProcessingCommand", container.Resolve<IInvertRegionOrImageService>() },
                { "MeasureDistancesOrAnglesBetweenRegions", container.Resolve<IMeasureDistancesOrAnglesBetweenRegionsService>() },
                { "MeasureSizeAreaOrAngle", container.Resolve<IMeasureSizeAreaOrAngleService>() },
                { "RegionOfInteresImageProcessingCommand", container.Resolve<IRegionOfInterestService>() },
                { "RegionSelectionSizeOrArea", container.Resolve<IRegionSelectionSizeOrAreaService>() },
                { "RememberNewCurrentRegionImageProcessingCommand", container.Resolve<IRememberCurrentRegionService>() },
                { "ResizeRegionImageProcessingCommand", container.Resolve<IResizeRegionService>() },
                { "SetColorImageProcessingCommand", container.Resolve<ISetColorService>() },
                { "ShapeModel", container.Resolve<IShapeModelService>() },
                { "SmoothenImageProcessingCommand", container.Resolve<ISmoothenService>() },
                { "ThresholdImageProcessingCommand", container.Resolve<IThresholdService>() },
                { "TransformRegionImageProcessingCommand", container.Resolve<ITransformRegionService>() }
            };
        }

        #endregion
    }
}
