namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Marks the repository that stores automation scripts (recipes).
    /// </summary>
    public interface IAutomationScriptsRepository
    {
    }
}
