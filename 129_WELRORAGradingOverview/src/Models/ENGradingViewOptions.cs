namespace WELRORA.GradingOverview.Models
{
    /// <summary>
    /// What the grading overview shows for each measurement. The measurement pictures come first:
    /// their values are used as an index into the list of picture files (options below 8).
    /// </summary>
    public enum ENGradingViewOptions
    {
        MeasurementPicture1,
        MeasurementPicture2,
        MeasurementPicture3,
        MeasurementPicture4,
        MeasurementPicture5,
        MeasurementPicture6,
        GradingPicture,
        AutogradingPicture,
        AutogradingPicture2,
        Results
    }
}
