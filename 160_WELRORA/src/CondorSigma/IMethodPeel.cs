namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Peel test: its force graph is evaluated without the Z axis.
    /// </summary>
    public interface IMethodPeel : IMethod, IMethodRequiringBondTester
    {
    }
}
