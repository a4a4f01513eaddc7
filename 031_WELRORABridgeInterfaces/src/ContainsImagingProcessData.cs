/*
 * Declares the contract for an object holding an image-processing program as bytes, shape models
 * keyed by string and teach values, which reports its property changes.
 */
#region Using Directives

using System.Collections.Generic;
using System.ComponentModel;
using WELRORA.NuGet.CameraService.Common.ServiceUI;
using WELRORA.SigmaInterfaces;

#endregion Using Directives

namespace WELRORA.BridgeInterfaces
{
    public interface IContainsImagingProcessData : System.ComponentModel.INotifyPropertyChanged
    {
        byte[] ImageProcessingProgram { get; set; }
        IDictionary<string, byte[]> ShapeModelDictionary { get; set; }
        bool? BlueDirection { get; }
        double PixelDist { get; set; }
        double TeachedAngle { get; set; }
        bool IgnoreRotation { get; }
    }

    /// <summary>
    /// Nine values, one for each pairing of X1 to X3 with Y1 to Y3, ordered by X then Y.
    /// </summary>
    public enum ENFiducialresults { ResultX1Y1, ResultX1Y2, ResultX1Y3, ResultX2Y1, ResultX2Y2, ResultX2Y3, ResultX3Y1, ResultX3Y2, ResultX3Y3 }
}
