/*
 * Combines method and user reads, automation scripts, samples, measurements and result conversion
 * into one repository contract, which can also delete its database.
 */
using System.ComponentModel.Composition;

namespace WELRORA.CondorSigma
{
    /// <summary>
    /// MEF exports every implementing class under this interface type.
    /// </summary>
    [InheritedExport(typeof(ISPCRepository))]
    public interface ISPCRepository: IRead<IMethod>, IRead<User>, IAutomationScriptsRepository, ISampleRepository, IMeasurementRepository, IMeasurementResultConverters
    {
        void DeleteDatabase();
    }
}
