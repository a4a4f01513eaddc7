#region Using Directives

using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Drawing;
using System.Windows;
using WELRORA.NuGet.CameraService.Common.ServiceUI;
using WELRORA.SigmaInterfaces;

#endregion Using Directives

namespace WELRORA.BridgeInterfaces
{
    /// <summary>
    /// InheritedExport makes every implementing class a MEF export of this contract, even without
    /// its own Export attribute, so an implementation is found just by being in a composed catalog.
    /// </summary>
    [InheritedExport(typeof(IFiducialRecognitionApi))]
    public interface IFiducialRecognitionApi
    {
        string TypeName { get; }
        string FiducialTypeName { get; }
        bool ShowFiducialInCameraWindow { get; }
        byte[] FiducialByteArray { get; }
        bool ValidFiducialSet { get; set; }
        int WidthActiveFiducial { get; }
        int HeightActiveFiducial { get; }

        /// <summary>
        /// checks, whether the dependencies are fullfilled and returns true if it is so
        /// </summary>
        /// <returns></returns>
        bool CheckIfAvailable();

        bool FiducialRecognized { get; }

        double FiducialLocationXInPixels { get; }
        double FiducialLocationYInPixels { get; }

        #region Setup UI
        /// <summary>
        /// gets the Halcon Editor Control to be inserted in PMMonitor (usercontrol)
        /// </summary>
        /// <param name="control"></param>
        /// <param name="halconPath"></param>
        /// <param name="imagePath"></param>
        /// <param name="selectedCamera"></param>
        /// <returns></returns>
        UIElement GetImageProcessEditorControl(IContainsImagingProcessData control, ENFiducialresults result, string halconPath, 
            string imagePath, ICameraServiceUi selectedCamera);

        UIElement GetImageProcessMonitorControl(ENFiducialresults result);

        /// <summary>
        /// saves the halcon script in a control with ImagingProcessProgram.  
        /// This function is used when saving settings within settings-section, when clicking ok button.
        /// </summary>
        /// <param name="editElement">has to be Xaml Usercontrol</param>
        /// <param name="containsImageProcessData"></param>
        void SaveImageProcessProgramInControl(UIElement editElement, IContainsImagingProcessData containsImageProcessData);
        #endregion

        /// <summary>
        /// set the fiducial (training)
        /// </summary>
        /// <param name="bmFiducial">the bitmap of the fiducial</param>
        void SetFiducial(Bitmap bmFiducial);

        void SetFiducial(byte[] fiducialImage, byte[] fiducialRecognitionParameters);

        /// <summary>
        /// Returns whether the fiducial was found. C# requires the out values to be assigned on
        /// every normal return, so on false they still hold values that the contract gives no
        /// meaning to; check the result first.
        /// </summary>
        bool GetFiducial(Bitmap bitmap, out double fiducialLocationXInPixels, out double fiducialLocationYInPixels,
            out double fiducialAngle, out double recognitionCertainty, out string reasonOfFailure);
        /// <summary>
        /// Locates using an image file, a camera and recognition parameters instead of a trained
        /// bitmap; the result slot picks which of the nine X/Y results is addressed.
        /// </summary>
        bool GetFiducialFromCenter(string imagePath, ICameraServiceUi camera, byte[] fiducialRecognitionParameters,
            ENFiducialresults fiducialresult,
            out double fiducialLocationXInPixels, out double fiducialLocationYInPixels,
            out double fiducialAngle);

        /// <summary>
        /// returns the fiducial recognition parameters (e.g. saved in an xml-configuration file) presupposed, one of the GetFiducial... has already been executed before.
        /// </summary>
        /// <returns></returns>
        byte[] GetFiducialRecognitionParameters();
        UIElement GetUserControlFiducialRecognitionParameters();

        void SetShapeModelDictionary(IDictionary<string,byte[]> dictionary);
    }
}
