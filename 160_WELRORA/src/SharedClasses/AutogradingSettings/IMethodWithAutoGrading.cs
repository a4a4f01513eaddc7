namespace WELRORA.SharedClasses.AutogradingSettings
{
    /// <summary>
    /// A method whose measurements can be auto-graded: its settings name the classification
    /// script, the results it gives and the rules that turn them into a result code.
    /// </summary>
    public interface IMethodWithAutoGrading
    {
        AutogradingSettings AutoGradingSettings { get; }
    }
}
