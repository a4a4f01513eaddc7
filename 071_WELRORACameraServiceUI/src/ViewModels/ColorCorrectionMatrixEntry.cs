namespace WELRORA.CameraService.UI.ViewModels
{
    /// <summary>
    /// The entries of the 3 x 3 colour correction matrix, as the camera's matrix index selects
    /// them: "Gain" followed by row and column.
    /// </summary>
    public enum ColorCorrectionMatrixEntry
    {
        Gain00,
        Gain01,
        Gain02,
        Gain10,
        Gain11,
        Gain12,
        Gain20,
        Gain21,
        Gain22,
    }
}
