#region Using Directives

using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using WELRORA.SigmaInterfaces;
using System;
using WELRORA.NuGet.CameraService.Common.ServiceUI;

#endregion Using Directives

namespace WELRORA.BridgeInterfaces
{
    /// <summary>
    /// Analyzed is writable here while the offsets and angle are read-only, so a consumer can
    /// change the analysed flag but not the results.
    /// </summary>
    public interface IAnalyseImageProcessing
    {
        bool Analyzed { get; set; }
        double OffsetX { get; }
        double OffsetY { get; }
        double Angle { get; }
    }

    /// <summary>
    /// Every implementation is a MEF export through InheritedExport. It is also IDisposable, so
    /// whoever owns the instance, such as the MEF container that created it, must dispose it.
    /// </summary>
    [InheritedExport(typeof(IWireDetect))]
    public interface IWireDetect : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Read-only here, unlike IAnalyseImageProcessing.Analyzed, so users of this interface
        /// cannot reset it.
        /// </summary>
        bool Analyzed { get; }
        string ImageEditorTitle { get; }
        string HalconPath { get; }
        double Percentage { get; set; }
        /// <summary>
        /// WireDetect and Percentage are settable; WPF bindings to them refresh only when the
        /// implementation raises PropertyChanged.
        /// </summary>
        bool WireDetect { get; set;}

        /// <summary>
        /// checks, whether the dependencies are fullfilled and returns true if it is so
        /// </summary>
        /// <returns></returns>
        bool CheckIfAvailable();

        /// <summary>
        /// gets the TreeViewItem to be inserted as SystemComponent in SysSettingsView
        /// </summary>
        /// <param name="halconPath"></param>
        /// <param name="owner"></param>
        /// <returns></returns>
        TreeViewItem GetOverView(string halconPath, Window owner);

        /// <summary>
        /// Returns a WPF Window; like every element returned here, it belongs to the thread that
        /// created it, so show and access it on that dispatcher thread.
        /// </summary>
        Window GetAutoGradingWindow(byte[] imageprocessingProgram, string imageFilePath, string grading);

        /// <summary>
        /// executes analysis for finding eyedirection of hook and the point of intersection of tip and hook
        /// </summary>
        /// <param name="pictPath"></param>
        /// <param name="imageProcessProgramm"></param>
        /// <param name="xMidPoint"></param>
        /// <param name="yMidPoint"></param>
        /// <param name="hookAngle"></param>
        void Analysis(string pictPath, byte[] imageProcessProgramm, out double xMidPoint, out double yMidPoint,
            out double hookAngle);

        /// <summary>
        /// executes analysis for determing percentage of touching of wire with hertzdruckzone
        /// </summary>
        /// <param name="pictPath"></param>
        /// <param name="imageProcessProgramm"></param>
        /// <param name="percentage"></param>
        void GradingAnalysis(string pictPath, byte[] imageProcessProgramm, out double percentage);

        /// <summary>
        /// quality classification of the wire tip after the wire end has been separated with
        /// </summary>
        /// <param name="pictPath"></param>
        /// <param name="imageProcessProgramm"></param>
        /// <param name="percentage"></param>
        void AOIMethodAnalysis(string pictPath,
                             byte[] imageProcessProgramm,
                             bool percentage,
                             out IList<IImageMeasurementToolkitData> measurements);

        /// <summary>
        /// gets the Halcon Editor Control to be inserted in PMMonitor (usercontrol)
        /// </summary>
        /// <returns></returns>
        UIElement GetDetectionControl();

        #region Setup UI
        /// <summary>
        /// gets the Halcon Editor Control to be inserted in SysSettingsView
        /// </summary>
        /// <param name="additionalUI"></param>
        /// <returns></returns>
        UIElement GetImageProcessEditorControl(UIElement additionalUI);
        /// <summary>
        /// gets the Halcon Editor Control to be inserted in SysSettingsView and opens specific camera folder
        /// </summary>
        /// <param name="additionalUI"></param>
        /// <param name="selectedCamera"></param>
        /// <returns></returns>
        UIElement GetImageProcessEditorControl(UIElement additionalUI, ICameraServiceUi selectedCamera);
        /// <summary>
        /// gets the Halcon Editor Control to be inserted in SysSettingsView and includes rotation
        /// </summary>
        /// <param name="additionalUI"></param>
        /// <param name="cameraUIs"></param>
        /// <param name="getStagePosition"></param>
        /// <returns></returns>
        UIElement GetImageProcessEditorControl(UIElement additionalUI, IList<UserControl> cameraUIs, IGetStagePosition getStagePosition);
        /// <summary>
        /// gets the Halcon Script Monitor Control to be inserted in TsiMainView
        /// </summary>
        /// <param name="halconscript"></param>
        /// <param name="concentricitydata"></param>
        /// <returns></returns>
        UIElement GetHalconScriptMonitor(string halconscript, IConcentricityData concentricitydata);


        /// <summary>
        /// saves the halcon script in a control with ImagingProcessProgram.  
        /// This function is used when saving settings within settings-section, when clicking ok button.
        /// </summary>
        /// <param name="editElement">has to be Usercontrol</param>
        /// <param name="containsImageProcessData"></param>
        void SaveImageProcessProgramInControl(UIElement editElement, IContainsImagingProcessData containsImageProcessData);

        void SetImageProcessProgramAsByteArray(UIElement editElement, IContainsImagingProcessData containsImageProcessData);

        void SetDetectionControlSettings(IContainsImagingProcessData controlWithImagingProcessProgram);

        void SetImage(UIElement editelement, string imagePath);

        void SetImageProcessEditControl(UIElement editElement, string imagePath,
            IContainsImagingProcessData controlWithImagingProcessProgram, IImageProsessingTestOffsets testoffsets);

        string GetDefaultResultFilePath();

        /// <summary>
        /// Takes the same dictionary type as IContainsImagingProcessData.ShapeModelDictionary, so
        /// that property can be passed in directly.
        /// </summary>
        void SetShapeModelDictionary(IDictionary<string,byte[]> dictionary);

        #endregion
    }
}
