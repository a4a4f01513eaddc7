namespace WELRORA.CameraService.UI.Helper
{
    /// <summary>
    /// What a drag in the camera preview draws.
    /// </summary>
    public enum DrawingTool
    {
        None,
        MeasuringRectangle,
        FocusArea,
        Vector,
        Point,
        DrawingAreaSelection,
        DrawingAreaSelectionMove,
    }
}
