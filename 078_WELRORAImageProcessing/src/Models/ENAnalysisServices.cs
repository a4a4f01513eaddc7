namespace WELRORA.ImageProcessing.Models
{
    /// <summary>The kinds of analysis that run after an image processing program.</summary>
    public enum ENAnalysisServices
    {
        wiredetection,
        fiducialdetection,
        scannedtext,
        aoimeasurements,
        toolinspection
    }
}
