/*
 * Contract for finding a sample by id and creating one from a user, a method and a tester serial
 * number.
 */
namespace WELRORA.CondorSigma
{
    public interface ISampleRepository
    {
        Sample GetSampleById(int id);

        Sample CreateSample(User user, IMethod method, string testerSerialNumber);
    }
}
