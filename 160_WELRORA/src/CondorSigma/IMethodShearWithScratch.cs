namespace WELRORA.CondorSigma
{
    /// <summary>
    /// Scratch test: a shear test in which the Z axis moves along with the scratch, at
    /// TestSpeedZAxis (m/s).
    /// </summary>
    public interface IMethodShearWithScratch : IMethodShear
    {
        double TestSpeedZAxis { get; set; }
    }
}
