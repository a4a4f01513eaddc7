namespace WELRORA.SigmaInterfaces
{
    /// <summary>
    /// The view model behind a camera preview with overlay (019's and 071's): turns a point
    /// clicked on the preview into the stage offset that brings that point under the camera.
    /// </summary>
    public interface IViewModelCameraWithOverlay
    {
        System.Windows.Vector CalculateOffsetVectorFromScreenCoordinate(double x, double y);
    }
}
