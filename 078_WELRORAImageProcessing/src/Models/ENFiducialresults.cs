namespace WELRORA.ImageProcessing.Models
{
    /// <summary>
    /// The nine points the fiducial analysis computes around the found mark (its centre, the points
    /// along X and Y, and the corner results); used as indexes 0 to 8.
    /// </summary>
    public enum ENFiducialresults
    {
        Center,
        X,
        Y,
        ResultX1,
        ResultY1,
        ResultX1Y1,
        ResultY1X1,
        ResultX2Y2,
        ResultY2X2
    }
}
