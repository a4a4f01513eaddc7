namespace WELRORA.AutoClamper.Models
{
    /// <summary>
    /// Error ids the auto clamper reports (ReportError event). The texts are the entries of the
    /// same name in AutoClamperErrorMessages; the severities are in
    /// IAutoClamperServiceUi.ErrorTypesMap. Only the motion results are known here: the device's
    /// own error list is not in the code base.
    /// </summary>
    public enum AutoClamperErrors : short
    {
        HomingFailed = 1,
        ClampingFailed = 2,
        UnclampingFailed = 3,
    }
}
