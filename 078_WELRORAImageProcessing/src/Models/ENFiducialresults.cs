namespace WELRORA.ImageProcessing.Models
{
    /// <summary>
    /// Nine results named by column and row, each index running from 1 to 3.
    /// </summary>
    public enum ENFiducialresults
    {
        ResultX1Y1,
        ResultX1Y2,
        ResultX1Y3,
        ResultX2Y1,
        ResultX2Y2,
        ResultX2Y3,
        ResultX3Y1,
        ResultX3Y2,
        ResultX3Y3
    }
}
