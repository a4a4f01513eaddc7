/*
 * Holds, for one method and form pair, whether all samples are shown and how many repeats run.
 */
namespace WELRORA.SharedClasses
{
    public interface ISPCMethodFormSettings
    {
        int MethodNr { get; set; }

        int FormNr { get; set; }

        bool ShowAllSamples { get; set; }

        int NrOfRepeats { get; set; }
    }
}
