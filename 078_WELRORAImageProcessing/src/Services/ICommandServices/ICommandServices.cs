/*
 * Defines the contracts between image processing programs and their commands. Every command kind
 * gets a service with the same four operations, execute, read XML, write XML and clone, and the
 * program service runs and stores whole programs through a dictionary of these services keyed by
 * string. The many empty interfaces add no members and only give each command service its own
 * type.
 */
using System.Collections.Generic;
using System.Xml;
using WELRORA.ImageProcessing.Models;
using WELRORA.ImageProcessing.Services.AnalysisServices;
using WELRORA.ImageProcessing.ViewModels;
using WELRORA.SigmaInterfaces;

namespace WELRORA.ImageProcessing.Services.ICommandServices
{
    /// <summary>
    /// The service that runs one kind of image processing command, and saves, loads and clones its
    /// settings (see BaseAbstractClassForCommandServices). The command services are looked up by
    /// the command's type name.
    /// </summary>
    public interface IImageProcessingCommandService
    {
        /// <summary>
        /// Results go into processdata. ShapeModelService, for example, stores match tuples there
        /// and replaces InputRegion.
        /// </summary>
        void Execute(BaseImageProcessingCommand command, ImageProcessingData processdata);
        /// <summary>
        /// As ShapeModelService shows, a reader consumes its command's own end tag, so the program
        /// reader can continue with the next command.
        /// </summary>
        void ReadXml(XmlReader reader, BaseImageProcessingCommand command);
        /// <summary>
        /// ShapeModelService writes one element per command, named after the command's type.
        /// </summary>
        void WriteXml(XmlWriter writer, BaseImageProcessingCommand command);
        /// <summary>
        /// The clone is a new command object; in ShapeModelService the byte arrays are shared with
        /// the original.
        /// </summary>
        BaseImageProcessingCommand Clone(BaseImageProcessingCommand command);
    }

    /// <summary>
    /// These interfaces add nothing to IImageProcessingCommandService.
    /// </summary>
    public interface IAccessChannelService : IImageProcessingCommandService { }
    public interface IAnisotropicDiffusionService : IImageProcessingCommandService { }
    public interface IBarCodeOrDataCodeService : IImageProcessingCommandService { }
    public interface ICircularityorRectangularityService : IImageProcessingCommandService { }
    public interface IClosestRegionToRowColumnService : IImageProcessingCommandService { }
    public interface IDeepOcrService : IImageProcessingCommandService { }
    public interface IDilationService : IImageProcessingCommandService { }
    public interface IEdgeFinderBasedonContrastService : IImageProcessingCommandService { }
    public interface IErosionService : IImageProcessingCommandService { }
    public interface IFillUpShapeService : IImageProcessingCommandService { }
    public interface IInvertRegionOrImageService : IImageProcessingCommandService { }
    public interface IMeasureDistancesOrAnglesBetweenRegionsService : IImageProcessingCommandService { }
    public interface IMeasureSizeAreaOrAngleService : IImageProcessingCommandService { }
    public interface IRegionOfInterestService : IImageProcessingCommandService { }
    public interface IRegionSelectionSizeOrAreaService : IImageProcessingCommandService { }
    public interface IRememberCurrentRegionService : IImageProcessingCommandService { }
    public interface IResizeRegionService : IImageProcessingCommandService { }
    public interface ISetColorService : IImageProcessingCommandService { }
    public interface ISmoothenService : IImageProcessingCommandService { }
    public interface IThresholdService : IImageProcessingCommandService { }
    public interface ITransformRegionService : IImageProcessingCommandService { }

    /// <summary>Runs whole programs on an image and reads and writes them as XML (file or bytes).</summary>
    public interface IImageProcessingProgramService
    {
        /// <summary>
        /// Analyse differs from Execute by taking an analysis service and a document flag. Both
        /// accept optional test offsets and a selected command.
        /// </summary>
        void ImageProcessingProgramAnalyse(ImageProcessingProgram program, IDictionary<string, IImageProcessingCommandService> commandServiceDictionary, IAnalysisService analysisService,
                                           ViewModelDrawingItems viewModelDrawingItems, IImageProsessingTestOffsets testOffsets = null, bool document = false, BaseImageProcessingCommand SelectedCommand = null);
        void ImageProcessingProgramExecute(ImageProcessingProgram program, IDictionary<string, IImageProcessingCommandService> commandServiceDictionary,
                                           ViewModelDrawingItems viewModelDrawingItems, IImageProsessingTestOffsets testOffsets = null, BaseImageProcessingCommand SelectedCommand = null);
        /// <summary>
        /// The file reader fills the program passed in, while the byte array reader returns a new
        /// program. All four serialization calls take the command service dictionary.
        /// </summary>
        void SerializeFromXmlFile(string filepath, ImageProcessingProgram program, IDictionary<string, IImageProcessingCommandService> commandServiceDictionary);
        void SerializeToXmlFile(string filepath, ImageProcessingProgram program, IDictionary<string, IImageProcessingCommandService> commandServiceDictionary);
        byte[] SerializeToByteArray(ImageProcessingProgram program, IDictionary<string, IImageProcessingCommandService> commandServiceDictionary);
        ImageProcessingProgram SerializeFromByteArray(byte[] bytearray, IDictionary<string, IImageProcessingCommandService> commandServiceDictionary);
    }
}

namespace WELRORA.ImageProcessing.Services.ICommandServices
{
    /// <summary>Finds a teached shape model (command "ShapeModel"); also clones commands for the shape model dictionary.</summary>
    public interface IShapeModelService : IImageProcessingCommandService { }
}
