/*
 * Exposes Halcon image processing to a host as modal editors and one-shot analyses, resolving
 * everything from a container that the constructor builds once. Each call rebuilds an
 * AvailableServices bundle, which also re-injects the "ShapeModel" command service into the shape
 * model singleton. Editor methods deserialize a byte-array script, show an editor limited to one
 * analysis service, and serialize the program back only on confirmation. Execute methods run a
 * script on an image file with one analysis service and return its results. Paths, the optional
 * OCR, bar/data code and tool inspection UIs, and the display flags are shared through
 * ImageProcessingEditorSingleton, which Initialize fills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WELRORA.NuGet.GenericIocContainer;
using WELRORA.ImageProcessing.Bootstrap;
using WELRORA.ImageProcessing.Models;
using WELRORA.ImageProcessing.Services.ICommandServices;
using WELRORA.ImageProcessing.Services.AnalysisServices;
using System.Windows.Controls;
using WELRORA.SigmaInterfaces;
using WELRORA.ImageProcessing.Services;
using HalconDotNet;
using WELRORA.ImageProcessing.ViewModels;
using WELRORA.ImageProcessing.Helpers;
using WELRORA.Wpf.MVVM;
using WELRORA.ImageProcessing.Views;
using System.Windows;
using WELRORA.OCR.ServiceUI;
using WELRORA.BarCodeDataCodeService;
using WELRORA.ToolInspection.ServiceUI;

namespace WELRORA.ImageProcessing.ServiceUI
{
    public class ImageProcessingServiceUI : IImageProcessingServiceUI, IAOIImageprocessingInterface
    {
        /// <summary>
        /// True from the moment the monitor window is shown until its Closed event fires.
        /// ImageProcessingMonitor(false) checks it so that it only calls Close on a window that is
        /// still open.
        /// </summary>
        private bool _isFiducialMonitorShown = false;
        /// <summary>
        /// The monitor window created by the most recent show request. A hide request sets it back
        /// to null.
        /// </summary>
        private ViewImageProcessingMonitor monitor;

        /// <summary>
        /// Built once in the constructor and reused by every method below, so all resolutions come
        /// from the same container.
        /// </summary>
        public GenericContainerBuilder EditImageProcessingcontainer { get; set; }

        public ImageProcessingServiceUI()
        {
            // Bootstrap hands back the builder and Build is called on it here, before any method
            // resolves services from it.
            EditImageProcessingcontainer = new ImageProcessingContainer().Bootstrap();
            EditImageProcessingcontainer.Build();
        }

        /// <summary>
        /// Bundles the command service dictionary, the analysis service dictionary and the program
        /// service for the editor and the analyses. As a side effect it pushes the "ShapeModel"
        /// command service into the shape model singleton, so every caller of this method refreshes
        /// that singleton.
        /// </summary>
        private AvailableServices GetAvailableServicesFromContainerBuilder(GenericContainerBuilder containerbuilder)
        {
            var imagecommandservicedict = CommandServiceResolverHelper.ResolveCommandServices(containerbuilder);
            var analysisservicedict = AnalysisServiceResolverHelper.ResolveAnalysisServices(containerbuilder);
            var imageprogramservice = containerbuilder.Resolve<IImageProcessingProgramService>();
            // FirstOrDefault on a dictionary yields a default KeyValuePair when no "ShapeModel"
            // key exists. Its Value is then null, and the singleton receives null.
            var shapemodelservice = imagecommandservicedict.FirstOrDefault(x => x.Key == "ShapeModel");
            InjectShapemodelServiceIntoShapemodelSingleton(shapemodelservice.Value);

            return new AvailableServices()
            {
                ImageprocessingProgramService = imageprogramservice,
                ImageProcessCommandServiceDictionary = imagecommandservicedict,
                AnalysisServices = analysisservicedict
            };
        }

        private void InjectShapemodelServiceIntoShapemodelSingleton(IImageProcessingCommandService shapemodelService)
        {
            // A null value passes the explicit cast unchanged. A non-null service that does not
            // implement IShapeModelService makes the cast throw InvalidCastException.
            ShapeModelDictionarySingleton.Instance.ShapeModelServiceInstance = (IShapeModelService)shapemodelService;
        }


        #region IImageProcessingServiceUI interface

        /// <summary>
        /// The Halcon path is always overwritten. Each optional UI is stored only when it is
        /// non-null, so passing null keeps any value stored earlier instead of clearing it.
        /// </summary>
        public void Initialize(string halconPath, IOCRServiceUI oCRServiceUI, IBarCodeDataCodeServiceUI barCodeOrDataServiceUI, IToolInspectionServiceUI toolInspectionServiceUI)
        {
            ImageProcessingEditorSingleton.Instance.HalconPath = halconPath;

            if (oCRServiceUI != null)
            {
                ImageProcessingEditorSingleton.Instance.OCRServiceUI = oCRServiceUI;
            }

            if (barCodeOrDataServiceUI != null)
            {
                ImageProcessingEditorSingleton.Instance.BarCodeOrDataCodeServiceUI = (barCodeOrDataServiceUI);
            }

            if (toolInspectionServiceUI != null)
            {
                ImageProcessingEditorSingleton.Instance.ToolInspectionServiceUI = (toolInspectionServiceUI);
            }
        }

        /// <summary>
        /// HalconImagePath and HalconResultImagePath are only read here. Initialize does not set
        /// them.
        /// </summary>
        public string GetHalconImagePath()
        {
            return ImageProcessingEditorSingleton.Instance.HalconImagePath;
        }

        public string GetHalconPath()
        {
            return ImageProcessingEditorSingleton.Instance.HalconPath;
        }
        public string GetHalconResultImagePath()
        {
            return ImageProcessingEditorSingleton.Instance.HalconResultImagePath;
        }

        /// <summary>
        /// Availability means only that Initialize has stored a non-null UI of that kind. This
        /// check and the next two use the same rule.
        /// </summary>
        public bool IsOCRServiceAvailable()
        {
            return ImageProcessingEditorSingleton.Instance.OCRServiceUI != null;
        }

        public bool IsBarCodeAndDataCodeServiceAvailable()
        {
            return ImageProcessingEditorSingleton.Instance.BarCodeOrDataCodeServiceUI != null;
        }

        public bool IsToolInspectionServiceAvailable()
        {
            return ImageProcessingEditorSingleton.Instance.ToolInspectionServiceUI != null;
        }

        public bool VerifyIfHalconAvailableAndHalconLicenseValid()
        {
            return HOperatorSetHelpers.VerifyIfHalconAvailableAndHalconLicenseValid();
        }

        /// <summary>
        /// Opens the editor without a loaded program and returns nothing. If the Halcon check
        /// fails, the call does nothing and reports nothing.
        /// </summary>
        public void OpenImageProcessingEditor(IList<UserControl> cameraUIs, IGetStagePosition getStagePosition)
        {
            if (HOperatorSetHelpers.VerifyIfHalconAvailableAndHalconLicenseValid())
            {
                var availableservices = GetAvailableServicesFromContainerBuilder(EditImageProcessingcontainer);
                var editImageProcessingService = EditImageProcessingcontainer.Resolve<IEditImageProcessingService>();

                editImageProcessingService.ImageProcessingEditor(availableservices, cameraUIs, getStagePosition);
            }
        }

        /// <summary>
        /// Wire detection is the only wrapper that forwards test offsets, an extra UI element and
        /// the analyzed-state callback. Each wrapper fixes the analysis service that the editor
        /// will offer.
        /// </summary>
        public byte[] OpenWireDetectionEditor(string ImageFilename, byte[] script, IImageProsessingTestOffsets testoffsets, System.Windows.UIElement additionalui, Action<bool> onIsAnalyzedChanged = null)
        {
            return this.OpenImageProcessingEditor(ImageFilename, script, testoffsets, additionalui, ENAnalysisServices.wiredetection, onIsAnalyzedChanged);
        }

        public byte[] OpenAOIMeasurementsEditor(string ImageFilename, byte[] script)
        {
            // Both context arguments are null because the AOI measurement editor needs neither
            // offsets nor cameras.
            return this.OpenImageProcessingEditor(ImageFilename, script, null, null, ENAnalysisServices.aoimeasurements);
        }

        public byte[] OpenScannedTextDetectionEditor(string ImageFilename, byte[] script, IList<UserControl> cameraUIs, IGetStagePosition getStagePosition)
        {
            return this.OpenImageProcessingEditor(ImageFilename, script, cameraUIs, getStagePosition, ENAnalysisServices.scannedtext);
        }

        /// <summary>
        /// Returns null before any editor opens when no tool inspection UI has been registered.
        /// Otherwise the tool width and range are pushed into that UI first, so the editor works
        /// with them.
        /// </summary>
        public byte[] OpenToolInspectionEditor(string ImageFilename, byte[] script, IList<UserControl> cameraUIs, IGetStagePosition getStagePosition, double toolWidthInPixels, double maxRange)
        {
            if (!IsToolInspectionServiceAvailable())
            {
                return null;
            }

            ImageProcessingEditorSingleton.Instance.ToolInspectionServiceUI.SetParameters(toolWidthInPixels, maxRange);
            return this.OpenImageProcessingEditor(ImageFilename, script, cameraUIs, getStagePosition, ENAnalysisServices.toolinspection);
        }

        public byte[] OpenFiducialDetectionEditor(string ImageFilename, byte[] script)
        {
            return this.OpenImageProcessingEditor(ImageFilename, script, null, null, ENAnalysisServices.fiducialdetection);
        }

        /// <summary>
        /// Returns null when Halcon is unavailable or the user cancels. Otherwise it returns the
        /// serialized program, holding the command list that the editor wrote back into the same
        /// program object.
        /// </summary>
        public byte[] OpenImageProcessingEditor(string ImageFilename, byte[] script, IImageProsessingTestOffsets testoffsets, System.Windows.UIElement additionalui, ENAnalysisServices analysisservice, Action<bool> onIsAnalyzedChanged = null)
        {
            if (HOperatorSetHelpers.VerifyIfHalconAvailableAndHalconLicenseValid())
            {
                var availableservices = GetAvailableServicesFromContainerBuilder(EditImageProcessingcontainer);
                var dict = availableservices.AnalysisServices;
                // Narrows the bundle's analysis services to the requested one, so the editor
                // offers only that analysis.
                availableservices.AnalysisServices = AnalysisServiceResolverHelper.FilterAnalysisServices(dict, analysisservice);
                var editImageProcessingService = EditImageProcessingcontainer.Resolve<IEditImageProcessingService>();

                var program = availableservices.ImageprocessingProgramService.SerializeFromByteArray(script, availableservices.ImageProcessCommandServiceDictionary);
                // Falls back to an empty program when deserialization returns null, so the editor
                // always receives a command list to work on.
                if (program == null)
                    program = new ImageProcessingProgram() { ImageProcessingCommandList = new List<BaseImageProcessingCommand>() };

                var result = editImageProcessingService.ImageProcessingEditor(availableservices, program, ImageFilename, testoffsets, additionalui, onIsAnalyzedChanged);
                if (result)
                {
                    // The editor service replaced program.ImageProcessingCommandList on
                    // confirmation, so serializing this same object captures the edited commands.
                    return availableservices.ImageprocessingProgramService.SerializeToByteArray(program, availableservices.ImageProcessCommandServiceDictionary);
                }
            }

            return null;
        }

        /// <summary>
        /// Serializes whatever command list the editor singleton currently holds. Unlike the other
        /// methods, it skips the Halcon check. Building the bundle here also re-injects the shape
        /// model service.
        /// </summary>
        public byte[] GetCurrentProgram()
        {
            var program = new ImageProcessingProgram() { ImageProcessingCommandList = ImageProcessingEditorSingleton.Instance.GetProgramList() };

            var availableservices = GetAvailableServicesFromContainerBuilder(EditImageProcessingcontainer);
            return availableservices.ImageprocessingProgramService.SerializeToByteArray(program, availableservices.ImageProcessCommandServiceDictionary);
        }

        /// <summary>
        /// Same flow as the offsets overload: check Halcon, filter, deserialize with an empty
        /// fallback, edit, then serialize on confirmation. It forwards camera UIs and a stage
        /// position source instead of offsets, an extra UI and a callback.
        /// </summary>
        public byte[] OpenImageProcessingEditor(string ImageFilename, byte[] script, IList<UserControl> cameraUIs, IGetStagePosition getStagePosition, ENAnalysisServices analysisservice)
        {
            if (HOperatorSetHelpers.VerifyIfHalconAvailableAndHalconLicenseValid())
            {
                var availableservices = GetAvailableServicesFromContainerBuilder(EditImageProcessingcontainer);
                var dict = availableservices.AnalysisServices;
                availableservices.AnalysisServices = AnalysisServiceResolverHelper.FilterAnalysisServices(dict, analysisservice);
                var editImageProcessingService = EditImageProcessingcontainer.Resolve<IEditImageProcessingService>();

                var program = availableservices.ImageprocessingProgramService.SerializeFromByteArray(script, availableservices.ImageProcessCommandServiceDictionary);
                if (program == null)
                    program = new ImageProcessingProgram() { ImageProcessingCommandList = new List<BaseImageProcessingCommand>() };
                var result = editImageProcessingService.ImageProcessingEditor(availableservices, program, ImageFilename, cameraUIs, getStagePosition);
                if (result)
                {
                    return availableservices.ImageprocessingProgramService.SerializeToByteArray(program, availableservices.ImageProcessCommandServiceDictionary);
                }
            }

            return null;
        }

        /// <summary>
        /// ShowResultPicture is cleared on the calling thread before the window work is handed to
        /// the dispatcher.
        /// </summary>
        public void ImageProcessingMonitor(bool show)
        {
            ImageProcessingEditorSingleton.Instance.ShowResultPicture = false;

            TaskServices.PerformInvokeDispatcherAction(() =>
            {
                if (show)
                {
                    // When a tracked parent window exists, it becomes the owner of the monitor
                    // window.
                    Window parentwindow = UtilsParentWindowTracking.GetCurrentParent();

                    monitor = new ViewImageProcessingMonitor();

                    if (parentwindow != null)
                        monitor.Owner = parentwindow;

                    _isFiducialMonitorShown = true;
                    // The flag is reset when the window closes by any route, including the user
                    // closing it.
                    monitor.Closed += (s, e) =>
                    {
                        _isFiducialMonitorShown = false;
                    };
                    monitor.Show();
                }
                else
                {
                    // If the user has already closed the window, the flag is false and Close is
                    // skipped. The reference is still dropped.
                    if (_isFiducialMonitorShown)
                        monitor.Close();
                    monitor = null;
                }
            }, nameof(ImageProcessingMonitor), true);
        }

        public bool ImageProcessingMonitorShown()
        {
            return _isFiducialMonitorShown;
        }

        public void SetImageProcessingMonitorTitle(string monitortitle)
        {
            // Only null falls back to the resource title. An empty string is stored as given.
            ImageProcessingEditorSingleton.Instance.MonitorTitleString = monitortitle ?? WELRORA.ImageProcessing.Resources.ImageProcessingMonitorTitle;
        }

        /// <summary>
        /// Runs the script against the image file with the AOI analysis service and returns its
        /// measurement results, or null when the Halcon check fails. DeterminePercentage is set on
        /// the resolved analysis service before the program runs.
        /// </summary>
        public IList<IImageMeasurementToolkitData> ExecuteAOIAnalyse(string PicturePathFileName, byte[] script, bool DeterminePercentage)
        {
            if (HOperatorSetHelpers.VerifyIfHalconAvailableAndHalconLicenseValid())
            {
                var availableservices = GetAvailableServicesFromContainerBuilder(EditImageProcessingcontainer);
                // Unlike the editor paths, this call has no empty-program fallback, so the
                // deserialized result is passed to the analysis as it is.
                var program = availableservices.ImageprocessingProgramService.SerializeFromByteArray(script, availableservices.ImageProcessCommandServiceDictionary);

                var commandProcessingService = EditImageProcessingcontainer.Resolve<IImageProcessingProgramService>();
                var analysisService = EditImageProcessingcontainer.Resolve<IAOIAnalysisSerivce>();
                analysisService.Percentage = DeterminePercentage;

                // The image is read from the file and disposed when this block ends. The results
                // are fetched before returning from inside the block.
                using (var image = HOperatorSetHelpers.ReadImage(PicturePathFileName))
                {
                    // Pixel size comes from the image file, next to the image itself and its path.
                    var viewModelDrawingItems = new ViewModelDrawingItems()
                    {
                        PixelSize = ImageConversionHelpers.GetPixelSize(PicturePathFileName),
                        GrabbedImage = image,
                        ImageFilePath = PicturePathFileName
                    };

                    using (var imageprocessingData = new ImageProcessingData(image))
                    {
                        commandProcessingService.ImageProcessingProgramAnalyse(program, availableservices.ImageProcessCommandServiceDictionary, analysisService, viewModelDrawingItems);

                        var results = analysisService.GetAnalysysResults();

                        // Refreshes the result picture and sets ShowResultPicture, which
                        // ImageProcessingMonitor clears again.
                        ImageProcessingEditorSingleton.Instance.UpdateResultPicture();
                        ImageProcessingEditorSingleton.Instance.ShowResultPicture = true;
                        return results;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the wire measurement tuple, or null when the Halcon check fails. Unlike the AOI
        /// path, no pixel size is set, and the test offsets are forwarded to the program analysis.
        /// </summary>
        public (double wireinmeters, double width, double gray)? ExecuteWireDetectAnalyse(string PicturePathFileName, byte[] script, IImageProsessingTestOffsets testoffsets)
        {
            if (HOperatorSetHelpers.VerifyIfHalconAvailableAndHalconLicenseValid())
            {
                var availableservices = GetAvailableServicesFromContainerBuilder(EditImageProcessingcontainer);
                var program = availableservices.ImageprocessingProgramService.SerializeFromByteArray(script, availableservices.ImageProcessCommandServiceDictionary);

                var commandProcessingService = EditImageProcessingcontainer.Resolve<IImageProcessingProgramService>();
                var analysisService = EditImageProcessingcontainer.Resolve<IWireDetectionAnalysis>();

                var viewModelDrawingItems = new ViewModelDrawingItems();

                using (var image = HOperatorSetHelpers.ReadImage(PicturePathFileName))
                {
                    viewModelDrawingItems.GrabbedImage = image;
                    viewModelDrawingItems.ImageFilePath = PicturePathFileName;

                    using (var imageprocessingData = new WELRORA.ImageProcessing.Models.ImageProcessingData(image))
                    {
                        commandProcessingService.ImageProcessingProgramAnalyse(program, availableservices.ImageProcessCommandServiceDictionary, analysisService, viewModelDrawingItems, testoffsets);

                        var results = analysisService.GetAnalysisResults();

                        ImageProcessingEditorSingleton.Instance.UpdateResultPicture();
                        ImageProcessingEditorSingleton.Instance.ShowResultPicture = true;
                        return results;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null both when Halcon is unavailable and when neither an OCR UI nor a bar/data
        /// code UI has been registered through Initialize. It uses the scanned text analysis
        /// service for either kind of UI.
        /// </summary>
        public string ExecuteAnalyseForOCROrBarCodeDataCode(string PicturePathFileName, byte[] script)
        {
            if (HOperatorSetHelpers.VerifyIfHalconAvailableAndHalconLicenseValid())
            {
                if (IsOCRServiceAvailable() || IsBarCodeAndDataCodeServiceAvailable())
                {
                    var availableservices = GetAvailableServicesFromContainerBuilder(EditImageProcessingcontainer);
                    var program = availableservices.ImageprocessingProgramService.SerializeFromByteArray(script, availableservices.ImageProcessCommandServiceDictionary);

                    var commandProcessingService = EditImageProcessingcontainer.Resolve<IImageProcessingProgramService>();
                    var analysisService = EditImageProcessingcontainer.Resolve<IScannedTextAnalysisService>();

                    using (var image = HOperatorSetHelpers.ReadImage(PicturePathFileName))
                    {
                        var viewModelDrawingItems = new ViewModelDrawingItems()
                        {
                            PixelSize = ImageConversionHelpers.GetPixelSize(PicturePathFileName),
                            GrabbedImage = image,
                            ImageFilePath = PicturePathFileName
                        };

                        using (var imageprocessingData = new ImageProcessingData(image))
                        {
                            commandProcessingService.ImageProcessingProgramAnalyse(program, availableservices.ImageProcessCommandServiceDictionary, analysisService, viewModelDrawingItems);

                            var results = analysisService.GetAnalysisResults();

                            ImageProcessingEditorSingleton.Instance.UpdateResultPicture();
                            ImageProcessingEditorSingleton.Instance.ShowResultPicture = true;
                            return results;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns false when Halcon is unavailable or no tool inspection UI is registered, which a
        /// caller cannot tell apart from a negative inspection result.
        /// </summary>
        public bool ExecuteAnalyseForToolInspection(string PicturePathFileName, byte[] script, double toolWidthInPixels, double maxRange)
        {
            if (HOperatorSetHelpers.VerifyIfHalconAvailableAndHalconLicenseValid() && IsToolInspectionServiceAvailable())
            {
                // Tool width and range go into the tool inspection UI before the program runs.
                ImageProcessingEditorSingleton.Instance.ToolInspectionServiceUI.SetParameters(toolWidthInPixels, maxRange);

                var availableservices = GetAvailableServicesFromContainerBuilder(EditImageProcessingcontainer);
                var program = availableservices.ImageprocessingProgramService.SerializeFromByteArray(script, availableservices.ImageProcessCommandServiceDictionary);

                var commandProcessingService = EditImageProcessingcontainer.Resolve<IImageProcessingProgramService>();
                var analysisService = EditImageProcessingcontainer.Resolve<IToolInspectionAnalysisService>();

                using (var image = HOperatorSetHelpers.ReadImage(PicturePathFileName))
                {
                    using (var imageprocessingData = new WELRORA.ImageProcessing.Models.ImageProcessingData(image))
                    {
                        var viewModelDrawingItems = new ViewModelDrawingItems()
                        {
                            PixelSize = ImageConversionHelpers.GetPixelSize(PicturePathFileName),
                            GrabbedImage = image,
                            ImageFilePath = PicturePathFileName
                        };

                        commandProcessingService.ImageProcessingProgramAnalyse(program, availableservices.ImageProcessCommandServiceDictionary, analysisService, viewModelDrawingItems);

                        var results = analysisService.ToolInspectionAnalysisResult();

                        ImageProcessingEditorSingleton.Instance.UpdateResultPicture();
                        ImageProcessingEditorSingleton.Instance.ShowResultPicture = true;
                        return results;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the fiducial offset in picture coordinates and the angle, or null when the
        /// Halcon check fails. No pixel size is supplied here.
        /// </summary>
        public (double movexinpicture, double moveyinpicture, double angle)? ExecuteFiducialAnalyse(string PicturePathFileName, byte[] script)
        {
            if (HOperatorSetHelpers.VerifyIfHalconAvailableAndHalconLicenseValid())
            {
                var availableservices = GetAvailableServicesFromContainerBuilder(EditImageProcessingcontainer);
                var program = availableservices.ImageprocessingProgramService.SerializeFromByteArray(script, availableservices.ImageProcessCommandServiceDictionary);

                var commandProcessingService = EditImageProcessingcontainer.Resolve<IImageProcessingProgramService>();
                var analysisService = EditImageProcessingcontainer.Resolve<IFiducialRecognitionAnalysis>();

                using (HObject image = HOperatorSetHelpers.ReadImage(PicturePathFileName))
                {
                    using (var imageprocessingData = new ImageProcessingData(image))
                    {
                        var viewModelDrawingItems = new ViewModelDrawingItems()
                        {
                            GrabbedImage = image,
                            ImageFilePath = PicturePathFileName
                        };

                        commandProcessingService.ImageProcessingProgramAnalyse(program, availableservices.ImageProcessCommandServiceDictionary, analysisService, viewModelDrawingItems);

                        var results = analysisService.GetAnalysisResults();

                        ImageProcessingEditorSingleton.Instance.UpdateResultPicture();
                        ImageProcessingEditorSingleton.Instance.ShowResultPicture = true;
                        return results;
                    }
                }
            }

            return null;
        }
        #endregion
    }
}
