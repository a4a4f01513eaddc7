/*
 * Builds the list of image processing services for an IoC container and hands back the builder,
 * without building it. The command services, the program service, the editor service and the
 * analyses are all registered in one fluent chain on a single GenericContainerBuilder. Each
 * registration pairs a concrete class with the interface that callers resolve it by. Code that
 * needs these services first calls Bootstrap, then builds the returned builder, and only then
 * resolves the interfaces.
 */
using WELRORA.ImageProcessing.Services;
using WELRORA.ImageProcessing.Services.AnalysisServices;
using WELRORA.ImageProcessing.Services.CommandServices;
using WELRORA.ImageProcessing.Services.ICommandServices;
using WELRORA.NuGet.GenericIocContainer;

namespace WELRORA.ImageProcessing.Bootstrap
{
    /// <summary>
    /// Registers the services of image processing: one command service per command type, the
    /// program service, the editor service and the analyses. Every service is one instance per
    /// container.
    /// </summary>
    public class ImageProcessingContainer : IImageProcessingContainer
    {
        /// <summary>
        /// Each call starts from a new GenericContainerBuilder, so separate calls share no
        /// registrations. The builder is returned unbuilt, which leaves building the container to
        /// the caller.
        /// </summary>
        public GenericContainerBuilder Bootstrap()
        {
            // In each registration the first type argument is the class that gets created and the
            // second is the interface it is resolved by; for example, asking for IThresholdService
            // yields the ThresholdService. The final call's result is the builder that is
            // returned. A service class that has no line here cannot be resolved through its
            // interface.
            return new GenericContainerBuilder()
                .RegisterSingleInstanceService<AccesChannelService, IAccessChannelService>()
                .RegisterSingleInstanceService<AnisotropicDiffusionService, IAnisotropicDiffusionService>()
                .RegisterSingleInstanceService<BarCodeOrDataCodeService, IBarCodeOrDataCodeService>()
                .RegisterSingleInstanceService<CircularityorRectangularityService, ICircularityorRectangularityService>()
                .RegisterSingleInstanceService<ClosestRegionsToRowColumnService, IClosestRegionToRowColumnService>()
                .RegisterSingleInstanceService<DeepOcrService, IDeepOcrService>()
                .RegisterSingleInstanceService<DilationService, IDilationService>()
                .RegisterSingleInstanceService<EdgeFinderBasedonContrastService, IEdgeFinderBasedonContrastService>()
                .RegisterSingleInstanceService<ErosionService, IErosionService>()
                .RegisterSingleInstanceService<FillUpShapeService, IFillUpShapeService>()
                .RegisterSingleInstanceService<InvertRegionOrImageService, IInvertRegionOrImageService>()
                .RegisterSingleInstanceService<MeasureDistancesOrAnglesBetweenRegionsService, IMeasureDistancesOrAnglesBetweenRegionsService>()
                .RegisterSingleInstanceService<MeasureSizeAreaOrAngleService, IMeasureSizeAreaOrAngleService>()
                .RegisterSingleInstanceService<RegionOfInterestService, IRegionOfInterestService>()
                .RegisterSingleInstanceService<RegionSelectionSizeOrAreaService, IRegionSelectionSizeOrAreaService>()
                .RegisterSingleInstanceService<RememberCurrentRegionService, IRememberCurrentRegionService>()
                .RegisterSingleInstanceService<ResizeRegionService, IResizeRegionService>()
                .RegisterSingleInstanceService<SetColorService, ISetColorService>()
                .RegisterSingleInstanceService<ShapeModelService, IShapeModelService>()
                .RegisterSingleInstanceService<SmoothenService, ISmoothenService>()
                .RegisterSingleInstanceService<ThresholdService, IThresholdService>()
                .RegisterSingleInstanceService<TransformRegionService, ITransformRegionService>()
                .RegisterSingleInstanceService<ImageProcessingProgramService, IImageProcessingProgramService>()
                .RegisterSingleInstanceService<EditImageProcessingService, IEditImageProcessingService>()
                .RegisterSingleInstanceService<WireDetectionAnalysisService, IWireDetectionAnalysis>()
                .RegisterSingleInstanceService<FiducialRecognitionAnalysisService, IFiducialRecognitionAnalysis>()
                .RegisterSingleInstanceService<ScannedTextAnalysisService, IScannedTextAnalysisService>()
                .RegisterSingleInstanceService<AOIAnalysisService, IAOIAnalysisSerivce>()
                .RegisterSingleInstanceService<ToolInspectionAnalysisService, IToolInspectionAnalysisService>();
        }
    }
}
