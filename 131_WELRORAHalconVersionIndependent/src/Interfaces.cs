/*
 * Declares the contracts that keep image-processing steps, their editors and the view area
 * independent of any Halcon version. A step such as ShapeModel holds only settings. Its
 * HandleImageProcessingCommand fetches the version-dependent executor through
 * HalconVersionIndependent and hands itself to the matching per-type method, together with the run
 * data and the draw service. The view area is split into a view model that editors bind to and a
 * draw service that renders. The executor offers both of these, and the view itself. Areas,
 * regions and selections are typed as object, so no Halcon type appears on this side.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using WELRORA.SigmaInterfaces;

namespace WELRORA.Halcon.VersionIndependent
{
    /// <summary>
    /// One step of an image-processing program. The step holds only its settings; running it goes
    /// through the Halcon-version-dependent executor (see <see cref="HalconVersionIndependent"/>).
    /// </summary>
    public interface IImageProcessingCommand
    {
        /// <summary>An independent copy, so one chain can be copied into another.</summary>
        IImageProcessingCommand Clone();

        /// <summary>
        /// ShapeModel's implementation reports progress and then passes itself, the run data and
        /// the draw service unchanged to IHalconCommandExecuteSupport.ShapemodelExecute; the
        /// command itself does no image work.
        /// </summary>
        void HandleImageProcessingCommand(IIndependentImageProcessingData idprocessData, IViewAreaDrawService drawservice);

        /// <summary>Which interaction the step expects from the view (drawing, thresholds, none).</summary>
        ENListeningModes ListenMode { get; }

        /// <summary>
        /// ShapeModel builds a new control on every call and sets its DataContext to the command,
        /// so edits in the control write straight into the command's properties.
        /// </summary>
        UIElement GetUserControl();

        /// <summary>
        /// Area and region are opaque objects here; the executor also offers
        /// GetBaseBrightnessInformation and a threshold-specific GetBrightnessInformation that take
        /// the same pair.
        /// </summary>
        string GetBrightnessInformation(object area, object region);

        /// <summary>
        /// ShapeModel's version reads the nodes after the current one up to the end tag named
        /// ShapeModel and consumes that tag; ApplyTeachParameters first positions the reader on the
        /// root element with MoveToContent.
        /// </summary>
        void ReadXml(XmlReader reader);

        /// <summary>
        /// ShapeModel's version writes one element named after the runtime type, with one child
        /// element per stored setting, using invariant culture.
        /// </summary>
        void WriteXml(XmlWriter writer);
    }

    /// <summary>The data a program run works on (images, regions, results) and its drawing colours.</summary>
    public interface IIndependentImageProcessingData : IDisposable
    {
        /// <summary>
        /// All three colours can be set as well as read, so the colours used for regions, circles
        /// and lines can be changed on the data of a run.
        /// </summary>
        ENColors RegionColor { get; set; }
        ENColors CircleColor { get; set; }
        ENColors LineColor { get; set; }
    }

    /// <summary>An analysis that can be run on an image; its files live under HalconPath.</summary>
    public interface IIndependentCanAnalyze
    {
        string HalconPath { get; }
    }

    /// <summary>The state of a Halcon view area that the editors bind to.</summary>
    public interface IViewAreaDrawViewModel : INotifyPropertyChanged
    {
        string ImageFilePath { get; set; }
        bool Document { get; set; }
        ENShowStates ShowState { get; set; }
        object Selection { get; set; }
        object MouseArea { get; set; }
        object MouseRegion { get; set; }
        bool AddMode { get; set; }
        bool TriggerDown { get; set; }
        bool TriggerUp { get; set; }
        void GetMouseRowCol(out double mouserow, out double mousecol);
        void SetAnalysis(IIndependentCanAnalyze analysis);
        IIndependentCanAnalyze GetAnalysis();
    }

    /// <summary>Draws images, regions and results into a Halcon view area.</summary>
    public interface IViewAreaDrawService
    {
        void SetView(UIElement view);
        void SetViewModel(IViewAreaDrawViewModel viewModel);
        void SetImageFilePath(string imageFilePath);
        string GetImageFilePath();
        string GetHalconPath();
        void SetColor(ENColors color);
        void GetResults(out double xMid, out double yMid, out double angle);
        void PrepareImage();
        void ReleaseImages();
        void Redraw(ENShowStates showState, ImageProcessingProgram program = null);
        void SetProcessingData(IIndependentImageProcessingData procData);
        void ClearProcessingData();
        byte[] GetByteArrayFromLoadedImage(bool processedimage = false);
        string StoreByteArrayToTemporaryHalconFileAndReturnPath(byte[] imagerarray);
        void MouseRowAndColumnFromCenter(out double rowfromcenter, out double colfromcenter);
        void SetMouseStartRecordingPosition();
        void GetMouseStartRecordingPosition(out double row, out double col);
        void ClearMouseStartRecordingPosition();
    }

    /// <summary>Holds the teached shape models by name.</summary>
    public interface IContainShapeModelDictionary
    {
        /// <summary>
        /// Keys are model names, such as ShapeModel.Name; ChangeTeachedShapemodel looks up a value
        /// by Name, and ApplyTeachParameters reads that value as the XML of a whole ShapeModel.
        /// </summary>
        System.Collections.Generic.IDictionary<string, byte[]> ShapeModelDictionary { get; set; }
    }

    /// <summary>
    /// The Halcon-version-dependent side: runs programs and commands and creates the view area.
    /// A Halcon plug-in registers its implementation with HalconVersionIndependent.SetHalconVersionDependent.
    /// </summary>
    public interface IHalconCommandExecuteSupport
    {
        void SetMemoryCache();
        void ClearMemoryCache();
        IViewAreaDrawService GetDrawService();
        /// <summary>
        /// The same call serves teach and non-teach use; the flag tells the executor which one is
        /// wanted.
        /// </summary>
        IViewAreaDrawViewModel GetDrawViewModel(bool teachmode);
        UIElement GetDrawView();
        /// <summary>
        /// The redraw argument defaults to true, so callers must pass false explicitly to run a
        /// program without redrawing.
        /// </summary>
        IIndependentImageProcessingData Execute(ImageProcessingProgram program, IImageProcessingCommand selcommand, IViewAreaDrawService service, bool redraw = true);
        /// <summary>
        /// Unlike Execute, this call takes a show state and test offsets instead of a redraw flag.
        /// </summary>
        IIndependentImageProcessingData Analysis(ImageProcessingProgram program, IImageProcessingCommand selcommand, IViewAreaDrawService service, ENShowStates showstate, IImageProsessingTestOffsets offsets);
        /// <summary>
        /// Both teach calls report their outcome through message and brush, for display, rather
        /// than through a return value.
        /// </summary>
        void TeachFromImage(IViewAreaDrawService service, ShapeModel shapemodel, object selection, out string message, out SolidColorBrush brush);
        void TeachFromRegion(ShapeModel shapemodel, object selection, out string message, out SolidColorBrush brush);
        /// <summary>
        /// The region arrives as bytes and comes back as the opaque region object used across these
        /// interfaces.
        /// </summary>
        object DeSerializeRegion(byte[] region);
        void ShowShapeModel(IViewAreaDrawService service, ShapeModel shapemodel);
        object ShowDrawnRectangleAndSelection(IViewAreaDrawService service, double r1, double c1, double r2, double c2, bool drawrectangle, object selection, ENColors color);
        string GetBaseBrightnessInformation(object area, object region);
        string GetBrightnessInformation(ThresholdImageProcessingCommand command, object area, object region);
        int GetNumberOfPyramidlevelsFromShapeModel(ShapeModel command);
        /// <summary>
        /// There is one execute method per command type, each taking the command and the run data.
        /// ShapemodelExecute is the only one among them that also takes the draw service.
        /// </summary>
        void AccessChannelExecute(AccessChannelImageProcessingCommand command, IIndependentImageProcessingData idprocessData);
        void AnsitropicDiffusionExecute(AnisotropicDiffusionImageProcessingCommand command, IIndependentImageProcessingData idprocessData);
        void CircularityOrRectangularityExecute(CircularityorRectangularityImageProcessingCommand command, IIndependentImageProcessingData idprocessData);
        void ClosestRegionsToRowColumnExecute(ClosestRegionsToRowColumn command, IIndependentImageProcessingData idprocessData);
        void DilationExecute(DilationImageProcessingCommand command, IIndependentImageProcessingData idprocessData);
        void EdgefinderBasedOnContrastExecute(EdgeFinderBasedonContrast command, IIndependentImageProcessingData idprocessData);
        void ErosionExecute(ErosionImageProcessingCommand command, IIndependentImageProcessingData idprocessData);
        void FillUpShapeExecution(FillUpShapeImageProcessingCommand command, IIndependentImageProcessingData idprocessData);
        void InvertRegionOrImageExecute(InvertRegionOrImageImageProcessingCommand command, IIndependentImageProcessingData idprocessData);
        void MeasureSizeAreaOrAngleExecute(MeasureSizeAreaOrAngle command, IIndependentImageProcessingData idprocessData);
        void MeasureDistanceBetweenRegions(MeasureDistancesOrAnglesBetweenRegions command, IIndependentImageProcessingData idprocessData);
        void RegionOfInterestExecute(RegionOfInteresImageProcessingCommand command, IIndependentImageProcessingData idprocessData);
        void RegionSizeOrAreaSelectionExecute(RegionSelectionSizeOrArea command, IIndependentImageProcessingData idprocessData);
        void RememberRegionExecute(RememberNewCurrentRegionImageProcessingCommand command, IIndependentImageProcessingData idprocessData);
        void ResizeRegionExecute(ResizeRegionImageProcessingCommand command, IIndependentImageProcessingData idprocessData);
        /// <summary>
        /// This is the call that ShapeModel.HandleImageProcessingCommand makes.
        /// </summary>
        void ShapemodelExecute(ShapeModel command, IIndependentImageProcessingData idprocessData, IViewAreaDrawService drawservice);
        void SmoothenImageExecute(SmoothenImageProcessingCommand command, IIndependentImageProcessingData idprocessData);
        void ThresholdCommandExecute(ThresholdImageProcessingCommand command, IIndependentImageProcessingData idprocessData);
        void TransformRegionExecute(TransformRegionImageProcessingCommand command, IIndependentImageProcessingData idprocessData);
    }
}
