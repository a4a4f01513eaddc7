using WELRORA.CondorSigma;

namespace WELRORA.SharedClasses
{
    /// <summary>
    /// A sample definition of an automation as the automation data service fills it from the
    /// database: its number and name, the method and form, the default result code, the force
    /// range and the sample size.
    /// </summary>
    public interface ISampleDefinition
    {
        int DefinitionNr { get; set; }
        string Name { get; set; }
        IMethod Method { get; set; }
        int? FormNr { get; set; }
        long? DefaultResultCodeNr { get; set; }
        bool FixedSampleSize { get; set; }
        double? ForceRange { get; set; }
        int SampleSize { get; set; }
    }
}
