using WELRORA.CoreCondorSigma;
using WELRORA.UtilsManaged;
using Xunit;

namespace WELRORA.CoreCondorSigmaSimulator.Tests
{
    public class NonDestructParametersTests
    {
        [Fact]
        public void CopyIntoNewInstanceTakesThePidParameters()
        {
            var source = new NonDestructParameters { ErrorThreshold = 5, PidParameters = new PIDParameters() };
            var target = new NonDestructParameters();

            // Copy must give a target without PID parameters its own, besides the plain values.
            target.Copy(source);

            Assert.Equal(5, target.ErrorThreshold);
            Assert.NotNull(target.PidParameters);
        }
    }
}
