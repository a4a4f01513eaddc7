/*
 * Declares the event raised with each new bitmap produced from the camera stream.
 */
namespace WELRORA.vEye_v1_1
{

    public partial class CameraApiImplWithvEye
    { 
        #region DG-observable properties

        public event System.EventHandler<WELRORA.SigmaInterfaces.NewBitmapEventArgs> NewBitmapArrived;
        #endregion
    }
}
