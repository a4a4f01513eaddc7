/*
 * Declares what a host calls to use image processing. Setup takes a Halcon path and three optional
 * analysis UIs, the editors take a picture file and a stored program as bytes and hand back bytes,
 * and the Execute methods run a stored program on a picture file and return a typed result, a
 * string or a bool.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using WELRORA.BarCodeDataCodeService;
using WELRORA.ImageProcessing.Models;
using WELRORA.OCR.ServiceUI;
using WELRORA.SigmaInterfaces;
using WELRORA.ToolInspection.ServiceUI;

namespace WELRORA.ImageProcessing.ServiceUI
{
    /// <summary>
    /// What the host (117, 004) uses of image processing: open the editors, run stored programs
    /// (byte[] scripts) on picture files, the monitor window, and the Halcon availability and
    /// licence check that gates all of it.
    /// </summary>
    public interface IImageProcessingServiceUI : IAOIImageprocessingInterface
    {
        /// <summary>
        /// One call hands over the Halcon path along with the OCR, bar code or data code, and tool
        /// inspection UIs, which are the three service kinds that the availability queries below
        /// ask about.
        /// </summary>
        void Initialize(string halconPath, IOCRServiceUI oCRServiceUI, IBarCodeDataCodeServiceUI barCodeOrDataServiceUI, IToolInspectionServiceUI toolInspectionServiceUI);
        string GetHalconPath();
        string GetHalconResultImagePath();
        bool IsOCRServiceAvailable();
        bool IsBarCodeAndDataCodeServiceAvailable();
        bool IsToolInspectionServiceAvailable();
        bool VerifyIfHalconAvailableAndHalconLicenseValid();

        /// <summary>
        /// This overload is the only editor call without a picture file and a program, and it
        /// returns nothing. The byte[] overloads take a program as bytes and return one.
        /// </summary>
        void OpenImageProcessingEditor(IList<UserControl> cameraUIs, IGetStagePosition getStagePosition);
        /// <summary>
        /// The analysis service value picks the kind of evaluation used in the editor, and
        /// onIsAnalyzedChanged may be left out.
        /// </summary>
        byte[] OpenImageProcessingEditor(string ImageFilename, byte[] script, IImageProsessingTestOffsets testoffsets, UIElement additionalui, ENAnalysisServices analysisservice, Action<bool> onIsAnalyzedChanged = null);
        byte[] OpenImageProcessingEditor(string ImageFilename, byte[] script, IList<UserControl> cameraUIs, IGetStagePosition getStagePosition, ENAnalysisServices analysisservice);
        byte[] OpenWireDetectionEditor(string ImageFilename, byte[] script, IImageProsessingTestOffsets testoffsets, UIElement additionalui, Action<bool> onIsAnalyzedChanged = null);
        byte[] OpenAOIMeasurementsEditor(string ImageFilename, byte[] script);
        byte[] OpenScannedTextDetectionEditor(string ImageFilename, byte[] script, IList<UserControl> cameraUIs, IGetStagePosition getStagePosition);
        /// <summary>
        /// This editor takes the same two values, toolWidthInPixels and maxRange, as
        /// ExecuteAnalyseForToolInspection.
        /// </summary>
        byte[] OpenToolInspectionEditor(string ImageFilename, byte[] script, IList<UserControl> cameraUIs, IGetStagePosition getStagePosition, double toolWidthInPixels, double maxRange);
        byte[] OpenFiducialDetectionEditor(string ImageFilename, byte[] script);
        byte[] GetCurrentProgram();

        /// <summary>
        /// These two calls only query and title the monitor window.
        /// </summary>
        bool ImageProcessingMonitorShown();
        void SetImageProcessingMonitorTitle(string monitortitle);

        (double wireinmeters, double width, double gray)? ExecuteWireDetectAnalyse(string PicturePathFileName, byte[] script, IImageProsessingTestOffsets testoffsets);
        /// <summary>
        /// OCR and bar code or data code programs share this one entry point, which gives their
        /// result as text.
        /// </summary>
        string ExecuteAnalyseForOCROrBarCodeDataCode(string PicturePathFileName, byte[] script);
        /// <summary>
        /// The result is a plain bool, with no position or value.
        /// </summary>
        bool ExecuteAnalyseForToolInspection(string PicturePathFileName, byte[] script, double toolWidthInPixels, double maxRange);
        (double movexinpicture, double moveyinpicture, double angle)? ExecuteFiducialAnalyse(string PicturePathFileName, byte[] script);
    }
}
